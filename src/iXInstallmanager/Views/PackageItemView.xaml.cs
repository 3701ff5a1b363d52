using System.Windows.Controls;

namespace iXInstallmanager.Views
{
    /// <summary>
    /// Interaktionslogik für PackageItemView.xaml
    /// </summary>
    public partial class PackageItemView : UserControl
    {
        public PackageItemView()
        {
            // The component has no logic here; it only loads its markup.
            InitializeComponent();
        }
    }
}

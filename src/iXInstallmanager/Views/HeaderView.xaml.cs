using System.Windows.Controls;

namespace iXInstallmanager.Views
{
    /// <summary>
    /// Interaktionslogik für HeaderView.xaml
    /// </summary>    
    public partial class HeaderView : UserControl
    {
        public HeaderView()
        {
            // The component has no logic here; it only loads its markup.
            InitializeComponent();
        }
    }
}

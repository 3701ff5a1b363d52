using System.Windows.Controls;

namespace iXInstallmanager.Views
{
    /// <summary>
    /// Interaktionslogik für FooterView.xaml
    /// </summary>
    public partial class FooterView : UserControl
    {
        public FooterView()
        {
            // The component has no logic here; it only loads its markup.
            InitializeComponent();
        }
    }
}

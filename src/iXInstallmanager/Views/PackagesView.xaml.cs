/*
 * Code-behind for a WPF user control whose constructor only loads its XAML layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace iXInstallmanager.Views
{
    /// <summary>
    /// Interaktionslogik für PackagesView.xaml
    /// </summary>
    public partial class PackagesView : UserControl
    {
        public PackagesView()
        {
            InitializeComponent();
        }
    }
}

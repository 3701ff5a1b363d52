/*
 * Code-behind for a WPF user control; its constructor only calls InitializeComponent to load the
 * XAML-defined layout.
 */
using System.Windows.Controls;

namespace iXInstallmanager.Views
{
    /// <summary>
    /// Interaktionslogik für PackageCollapsibleView.xaml
    /// </summary>
    public partial class PackageCollapsibleView : UserControl
    {
        public PackageCollapsibleView()
        {
            InitializeComponent();
        }
    }
}

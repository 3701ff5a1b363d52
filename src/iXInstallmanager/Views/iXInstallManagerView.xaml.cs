/*
 * Code-behind for a WPF user control; the constructor only calls InitializeComponent to build the
 * XAML-defined layout.
 */
using System.Windows.Controls;

namespace iXInstallmanager.Views
{
    /// <summary>
    /// Interaktionslogik für iXInstallManagerView.xaml
    /// </summary>
    public partial class iXInstallManagerView : UserControl
    {
        public iXInstallManagerView()
        {
            InitializeComponent();
        }
    }
}

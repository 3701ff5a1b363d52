using iXInstallmanager.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Documents;

namespace iXInstallmanager
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private UserControl _mainContent;
        private iXInstallManagerViewModel _viewModel;
        public MainWindow()
        {
            InitializeComponent();
            this._viewModel = new iXInstallManagerViewModel();
            this._mainContent = this._viewModel.SnapIn;
            this.MainContent.Content = this._mainContent;
            // OverrideMetadata can run only once for each type in an AppDomain, so creating a
            // second MainWindow would throw here.
            TextElement.FontFamilyProperty.OverrideMetadata(
              typeof(TextElement), new FrameworkPropertyMetadata(new FontFamily("Calibri"))
          );
            TextBlock.FontFamilyProperty.OverrideMetadata(
                typeof(TextBlock), new FrameworkPropertyMetadata(new FontFamily("Calibri"))
                );
        }
        
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing is cancelled while the view model reports that it cannot close yet. With no
            // view model the window closes.
            if (this._viewModel != null && !this._viewModel.IsClosing())
            {            
                    e.Cancel = true;
            }
        }
    }
}

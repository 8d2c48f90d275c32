/*
 * Code-behind of the main window: once loaded it wraps a new WinForms web browser over the banner
 * area and stores that overlay in the shared utilities, and closing the window runs the view
 * model's close command.
 */
using BelnoBex.Utils;
using BelnoBex.View.Overlays;
using BelnoBex.ViewModel;
using System.ComponentModel;
using System.Windows;

namespace BelnoBex.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            CommonUtils.WindowsFormsHostOverlay = new WindowsFormsHostOverlay(BannerArea, new System.Windows.Forms.WebBrowser());
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            ((MainWindowVM)DataContext).CloseApp.Execute(null);
        }
    }
}

/*
 * Creates the welcome overlay and binds it to a new WelcomeVM that holds the main window's view
 * model passed in.
 */
using BelnoBex.ViewModel;
using System.Windows.Controls;

namespace BelnoBex.View.Overlays
{
    /// <summary>
    /// Interaction logic for WelcomeOvelay.xaml
    /// </summary>
    public partial class WelcomeOvelay : UserControl
    {
        public WelcomeOvelay(MainWindowVM mainWindowVM)
        {
            InitializeComponent();
            DataContext = new WelcomeVM { MainWindow = mainWindowVM };
        }
    }
}

/*
 * Starts the application by setting up debug logging and asking the custom protocol manager how it
 * was launched; unless that run only registers or unregisters the protocol, or failed to parse, it
 * loads assemblies and creates the main window with its view model.
 */
using BelnoBex.Model;
using BelnoBex.Utils;
using BelnoBex.View;
using BelnoBex.ViewModel;
using IXVEVO.SupportFramework.Common.Utilities;
using System.Windows;

namespace BelnoBex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            DebugLog.Init("BelnoBex");

            CustomProtocolManager protocolManager = new CustomProtocolManager();
            if (protocolManager.ParsingError || protocolManager.RegisteringActionRequested() || protocolManager.UnregisteringActionRequested())
            {
                Shutdown();
                return;
            }

            PSDRAssemblyLoader.Load();

            // The window's visibility follows IsMainWindowVisible: it stays hidden in silent mode.
            new MainWindow { DataContext = new MainWindowVM() };
        }
    }
}

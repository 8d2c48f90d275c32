/*
 * Backs the main window by exposing visibility, title and overlay properties for binding, wiring
 * the close and about commands, and running the print spooler reset. The constructor registers
 * itself as CommonUtils.MainVMInstance and starts a reset at once in silent mode or when the
 * welcome overlay is hidden. ResetPrintSpooler prepares the XML log and runs ExecuteReset on a new
 * thread, which builds the shared state-data handler from CommandLineParser values, resets the
 * spooler and flips indicators on the UI dispatcher. OnResetPrintSpoolerCompleted then derives the
 * outcome from the XML log, stores it in the registry, posts final state data and, in silent mode,
 * exits.
 */
using IXVEVO.SupportFramework.UI.ViewModel;
using BelnoBex.Model;
using BelnoBex.Utils;
using BelnoBex.View;
using BelnoBex.View.Overlays;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Security.Principal;

using IXVEVO.SupportFramework.Common.Utilities;
using HP.OCF.StateData;
using HP.OCF.Common;
using Microsoft.Win32;

using Debug = IXVEVO.SupportFramework.Common.Utilities.DebugLog;
using IXVEVO.SupportFramework.UI.Navigation;
using System.Windows.Threading;

namespace BelnoBex.ViewModel
{
    public class MainWindowVM : ViewModelBase
    {
        #region properties

        private string _mainwindowtitle;

        private Visibility _overlayvisible = Visibility.Collapsed;
        private Visibility _isMainwindowVisible = Visibility.Collapsed;
        /// <summary>
        /// Replaced on each ResetPrintSpooler call, so only the latest worker is referenced here.
        /// </summary>
        public ThreadStart tStart;
        public Thread thread;


        private ICommand m_FeedbackCommand;

        /// <summary>
        /// Static, so the count is shared by all instances and grows by one per reset. The same
        /// value tags the tracking entry, the text-log header and the XML read in
        /// OnResetPrintSpoolerCompleted.
        /// </summary>
        private static int _executionTimes = 0;

        private static LogWriter LogWrite = new LogWriter();

        private bool _isMainWindowEnabled = true;
        private MainWindow _mainWindow;
        private UserControl _currentoverlaycontrol;
        private double _mainContentOpacity = 1;

        /// <summary>
        /// All three indicators start Hidden. ResetPrintSpooler shows Running, and ExecuteReset
        /// later hides it and shows either Reset or WithoutJobs.
        /// </summary>
        Visibility _isPrintSpoolerRunning = Visibility.Hidden;
        Visibility _isPrintSpoolerReset = Visibility.Hidden;
        Visibility _isPrintSpoolerWithoutJobs = Visibility.Hidden;

        private string _errorDetail = "";

        private int m_FeedbackContext;

        /// <summary>
        /// Supplies the translated strings for the agreement dialog, the action name and the
        /// completion text.
        /// </summary>
        public BelnoBexSettings HCSettings = new BelnoBexSettings();
       
        private Visibility _webBrowserVisibility = Visibility.Collapsed;

        #endregion

        #region Constructor

        public ICommand CloseApp { get; set; }

        public ICommand DispAboutCommand { get; set; }

        public ICommand FeedbackCommand
        {
            get
            {
                return m_FeedbackCommand;
            }
            set
            {
                m_FeedbackCommand = value;
            }
        }

        //***********************************************
        /// <summary>
        /// Constructor
        /// </summary>
        public MainWindowVM()
        {

            // The reporting agent is set first because both paths below use it, either directly or
            // through ResetPrintSpooler.
            CommonUtils.ReportingAgent = new DataReporting();
            // The welcome overlay is shown unless its own setting hides it, and that choice also
            // decides below whether the reset starts now.
            IsOverlayVisible = (new WelcomeVM()).IsHideWelcome ? Visibility.Collapsed : Visibility.Visible;
            IsMainWindowVisible = System.Windows.Visibility.Visible;

            CloseApp = new RelayCommand(HandleAppExit);
            DispAboutCommand = new RelayCommand(HandleAboutCommand);
            FeedbackCommand = new RelayCommand(HandleFeedbackCommand);            

            Navigator.OverlayVisibilityChanged += HandleOverlayVisibilityChanged;
            CommonUtils.MainVMInstance = this;

            // Silent mode hides and disables the window, skips the welcome overlay and the usage
            // property, and starts the reset without user input.
            if (CommandLineParser.IsSilentMode)
            {
                IsOverlayVisible = System.Windows.Visibility.Collapsed;
                IsMainWindowVisible = Visibility.Hidden;
                IsMainWindowEnabled = false;

                ResetPrintSpooler();

                return;
            }

            CommonUtils.ReportingAgent.Add_B_Property((int)InternalFeatures.ScanUsing);

            // When the welcome overlay is not shown the reset starts immediately; while it is
            // shown, the constructor does not start it.
            if (IsOverlayVisible == System.Windows.Visibility.Collapsed)
            {
                ResetPrintSpooler();
            }
        }

        private void HandleAppExit(object sender)
        {
            try
            {
                if (Debug.IsDebug)
                {
                    Debug.LogDebugMessage("============End session============\r\n");
                }

                // The banner unload is queued on the thread pool and not awaited, so
                // Environment.Exit below may end the process before it completes. Any exception in
                // this handler is swallowed.
                System.Threading.Tasks.Task.Run(() => CommonUtils.WindowsFormsHostOverlay.UnloadAdsBanner());

                CommonUtils.ReportingAgent.SendReportData("BelnoBex", "0");
                System.Environment.Exit(0);
            }
            catch (Exception ex)
            {
            }
        }

        public void HandleAboutCommand(object sender)
        {
            string viewerPath = IXVEVO.SupportFramework.Common.Utilities.HPSACommon.HPSFViewerPath;

            string curLang = CommonUtils.UILanguage();

            // With AppPath "C:\App" and language "en" this gives: BelnoBex_FAQ
            // "C:\App\Resources\HTML\en" ResourceName=<name> version=<version>. The folder is
            // quoted so a path with spaces stays one argument.
            string args = "BelnoBex_FAQ \"" + CommonUtils.AppPath + "\\Resources\\HTML\\" + curLang + "\" ResourceName=" +
                CommonUtils.AppName + " version=" + CommonUtils.AppVersion;

            if (Debug.IsDebug)
            {
                Debug.LogDebugMessage("Launching xml viewer: " + viewerPath + " " + args);
            }

            try
            {
                // The FAQ use is recorded before the viewer starts, so it counts even if
                // Process.Start fails.
                CommonUtils.ReportingAgent.Add_B_Property((int)InternalFeatures.DisplayedFaq);
                Process.Start(viewerPath, args);
            }
            catch (Exception ex)
            {
                if (Debug.IsDebug)
                {
                    Debug.LogDebugMessage("Exception when click About :" + Environment.NewLine + ex.ToString());
                }
            }
        }

        public void HandleFeedbackCommand(object sender)
        {
        }

        public int FeedbackContext
        {
            get { return m_FeedbackContext; }
            set
            {
                m_FeedbackContext = value;

                OnPropertyChanged("FeedbackContext");
            }
        }
        

        private void HandleOverlayVisibilityChanged(object sender, EventArgs args)
        {
            // Any sender other than a bool is ignored; true shows the overlay and false collapses
            // it.
            if (sender is bool)
            {
                if (Convert.ToBoolean(sender))
                    IsOverlayVisible = Visibility.Visible;
                else
                    IsOverlayVisible = Visibility.Collapsed;

            }
        }

        public bool IsMainWindowEnabled
        {
            get { return _isMainWindowEnabled; }
            set
            {
                // Unlike the other setters, this one skips the change notification when the value
                // is unchanged.
                if (_isMainWindowEnabled == value)
                    return;

                _isMainWindowEnabled = value;

                OnPropertyChanged("IsMainWindowEnabled");
            }
        }


        public string MainWindowTitle
        {
            get
            {
                // A null or empty title falls back to the fixed default, so setting an empty
                // string restores the default on the next read.
                if (String.IsNullOrEmpty(_mainwindowtitle))
                {
                    _mainwindowtitle = "HP  Print Job Stuck in Queue Check";
                }
                return _mainwindowtitle;
            }
            set
            {
                _mainwindowtitle = value;
                OnPropertyChanged("MainWindowTitle");
            }
        }



        public Visibility IsMainWindowVisible
        {
            get { return _isMainwindowVisible; }
            set
            {
                _isMainwindowVisible = value;
                OnPropertyChanged("IsMainWindowVisible");
            }
        }


        public double MainContentOpacity
        {
            get { return _mainContentOpacity; }
            set
            {
                _mainContentOpacity = value;
                OnPropertyChanged("MainContentOpacity");
            }
        }


        public Visibility IsOverlayVisible
        {
            get { return _overlayvisible; }
            set
            {
                _overlayvisible = value;
                OnPropertyChanged("IsOverlayVisible");
                // WebBrowserOverlayVisibility is computed from this value, so its bindings are
                // refreshed as well.
                OnPropertyChanged("WebBrowserOverlayVisibility");
            }
        }

        public Visibility IsPrintSpoolerRunning
        {
            get { return _isPrintSpoolerRunning; }
            set
            {
                _isPrintSpoolerRunning = value;
                OnPropertyChanged("IsPrintSpoolerRunning");
            }

        }

        public Visibility IsPrintSpoolerReset
        {
            get { return _isPrintSpoolerReset; }
            set
            {
                _isPrintSpoolerReset = value;
                OnPropertyChanged("IsPrintSpoolerReset");
            }

        }

        public Visibility IsPrintSpoolerWithoutJobs
        {
            get { return _isPrintSpoolerWithoutJobs; }
            set
            {
                _isPrintSpoolerWithoutJobs = value;
                OnPropertyChanged("IsPrintSpoolerWithoutJobs");
            }

        }
        
        public string ApplicationName
        {
            get { return CommonUtils.AppName; }
        }
        public string Language
        {
            get { return CommonUtils.CurrentLocale; }
        }
        public string Country
        {
            get
            {
                // Looked up through the framework by class and member name on every read; nothing
                // is cached.
                return CommonUtils.InvokeHPFrameworkCommon<String>("AppProperties.SupportAssistantCommon", "HPSFCountry");
            }
        }

        
        public Visibility WebBrowserOverlayVisibility
        {
            get
            {
                // The stored value only takes effect while no overlay is shown, so reading back
                // can give Collapsed right after Visible was written.
                if (_webBrowserVisibility == Visibility.Visible && IsOverlayVisible == Visibility.Collapsed)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            set
            {
                _webBrowserVisibility = value;
                OnPropertyChanged("WebBrowserOverlayVisibility");
            }
        }

        public String ErrorDetail
        {
            get { return _errorDetail; }
            set
            {
                _errorDetail = value;
                OnPropertyChanged("ErrorDetail");
            }
        }
        //*********************************************

        #endregion

        #region Property Change Notification
        public MainWindow MainWindow
        {
            get { return _mainWindow; }
            set
            {
                _mainWindow = value;
                OnPropertyChanged("MainWindow");
            }
        }

        public UserControl OverlayContent
        {
            get
            {
                // The welcome overlay is created on first read, bound to this view model, without
                // a change notification.
                if (_currentoverlaycontrol == null)
                {
                    _currentoverlaycontrol = new WelcomeOvelay(this);
                }

                return _currentoverlaycontrol;

            }
            set
            {
                _currentoverlaycontrol = value;
                OnPropertyChanged("OverlayContent");
            }
        }

        #endregion

        /// <summary>
        /// Function to Reset Print Spooler Monitoring Service
        /// </summary>
        public void ResetPrintSpooler()
        {
            // Each run bumps the shared counter, records a start tracking entry, writes a header
            // to the text log and recreates the XML log before any work begins.
            _executionTimes++;

            // Start Time
            CommonUtils.ReportingAgent.AddTracking(_executionTimes, DataReporting.InternalReportAttribute.p0, "");
            LogWrite.AddEntry("===================EXECUTION_COUNTER = " + _executionTimes + "===================");

            // Create XML Log
            HPPTUXMLLogging.DeleteXMLLog();
            HPPTUXMLLogging.CreateXMLLog();
            
            // Set on the calling thread before the worker starts, so the in-progress indicator is
            // showing while ExecuteReset runs.
            IsPrintSpoolerRunning = System.Windows.Visibility.Visible;

            tStart = delegate
            {
                ExecuteReset();
            };

            // A new Thread is a foreground thread by default, so the process stays alive until
            // ExecuteReset finishes unless Environment.Exit ends it first.
            thread = new Thread(tStart);
            thread.Start();

        }

        public void ExecuteReset()
        {
            // Expects a locale of the form language-country, so "en-US" gives LanguageCode "en"
            // and CountryCode "US". A locale with no '-' has no data[1].
            string[] data = CommonUtils.CurrentLocale.Split('-');
            string LanguageCode = data[0];
            string CountryCode = data[1];

            // Published in StateDataHelper before any post, and every later step, including
            // OnResetPrintSpoolerCompleted, uses this same instance.
            StateDataHelper.StateDataHandlerObject = new Utils.StateDataHandler(CommandLineParser.SessionId, CommandLineParser.IsStateDataEnabled, CommandLineParser.IsVerboseMode, CommandLineParser.Source, CountryCode, LanguageCode, CommonUtils.AppVersion,CommandLineParser.Context);

            // The agreement dialog appears only for a silent launch with a non-blank session id.
            // Declining records UserCancelled as the last run and ends the process before any
            // action is added or posted.
            if (CommandLineParser.IsSilentMode && !string.IsNullOrEmpty(CommandLineParser.SessionId) && !string.IsNullOrWhiteSpace(CommandLineParser.SessionId))
            {
                if (!StateDataHelper.StateDataHandlerObject.ShowAgreementDialog(HCSettings.getResourceTranslation("PTU_Title")))
                {
                    RegisterLastRun(StateData_StatusResult.UserCancelled);

                    if (Debug.IsDebug)
                    {
                        Debug.LogDebugMessage("Security dialog cancelled by the user. ");
                        Debug.LogDebugMessage("============End session============");
                    }

                    Environment.Exit(0);
                }
            }
            // The single reset action is registered before the initial state data is posted.
            StateDataHelper.StateDataHandlerObject.AddAction((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, HCSettings.getResourceTranslation("TaskName1"), StateData_ActionType.Unassigned);
            StateDataHelper.StateDataHandlerObject.PostInitialStateData();

            // The job count is read before the reset, and both branches run the same reset. When
            // jobs were present, it waits five more seconds and shows the reset indicator;
            // otherwise it shows the no-jobs indicator.
            if (Model.PrintSpooler.GetPrintJobsCount() > 0)
            {
                Model.PrintSpoolerPSDR.ResetPrintSpooler(this, StateDataHelper.StateDataHandlerObject);
                Thread.Sleep(5000);

                // These bound properties are set on the UI thread, and Invoke blocks this worker
                // until the update has run.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    IsPrintSpoolerRunning = System.Windows.Visibility.Collapsed;
                    IsPrintSpoolerReset = System.Windows.Visibility.Visible;
                }));
            }
            else
            {
                Model.PrintSpoolerPSDR.ResetPrintSpooler(this, StateDataHelper.StateDataHandlerObject);

                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    IsPrintSpoolerRunning = System.Windows.Visibility.Collapsed;
                    IsPrintSpoolerWithoutJobs = System.Windows.Visibility.Visible;
                }));
            }
            OnResetPrintSpoolerCompleted();
        }

        private void OnResetPrintSpoolerCompleted()
        {
            // ReadXML turns this run's log entries, selected by the counter, into error text.
            // Empty text gives All_Completed, and anything else gives Fallback_Completed.
            ErrorDetail = HPPTUXMLLogging.ReadXML(_executionTimes, StateDataHelper.StateDataHandlerObject);
            StateData_StatusResult outcome;
            if (ErrorDetail.Equals(string.Empty))
            {
                outcome = StateData_StatusResult.All_Completed;
            }
            else
            {
                outcome = StateData_StatusResult.Fallback_Completed;
            }

            // The outcome goes to the registry whether or not state data is enabled. The final
            // state-data posts follow only when it is, ending at progress 100.
            RegisterLastRun(outcome);

            if (CommandLineParser.IsStateDataEnabled)
            {
                StateDataHelper.StateDataHandlerObject?.PostCustomMessages(99);
                StateDataHelper.StateDataHandlerObject?.PostOverallStatusResult(outcome, HCSettings.getResourceTranslation("Completed"), 100);
            }

            if (CommandLineParser.IsSilentMode)
            {
                // Silent runs exit here through the same path as the close command, which sends
                // the usage report first.
                HandleAppExit(null);
            }
        }

        /// <summary>
        /// Handle Overlay content changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void HandleOverlayContentChanged(object sender, EventArgs args)
        {
            // Replaces the overlay only when the sender is a UserControl; other senders are
            // ignored.
            if (sender is UserControl)
                OverlayContent = (UserControl)sender;
        }

        private void RegisterLastRun(StateData_StatusResult resultId)
        {
            try
            {
                string hpPath = HPSACommon.Set64BitPath() + CommonUtils.GetHPPath();
                string subKeyName = "SOFTWARE\\" + hpPath + "\\HPActiveSupport\\Resources\\BelnoBex";
                // Uses the same key expression as CustomProtocolManager. Failures are logged only
                // when debug logging is on and are not passed to the caller.
                using (RegistryKey hpssKey = Registry.LocalMachine.OpenSubKey(subKeyName, true))  //Need CreateSubKey() to create the missing folders.
                {
                    DateTime utcNow = DateTime.Now.ToUniversalTime();
                    // LastRun is stored as UTC in the "yyyy-MM-ddTHH:mm:ssZ" form with a literal
                    // Z, and OverallResult is stored as the enum's integer value.
                    hpssKey.SetValue("LastRun", utcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"));
                    hpssKey.SetValue("OverallResult", ((int)resultId));
                }
            }
            catch (Exception ex)
            {
                if (Debug.IsDebug)
                {
                    Debug.LogDebugMessage("Exception in RegisterLastRun(): " + ex.Message);
                }
            }
        }
    }
}

/*
 * View model for the welcome screen: it holds the "do not show again" checkbox state and keeps the
 * matching preference in a per-user registry value. SaveCommand runs HandleSave. It hides the
 * navigation overlay and stores the preference only when the box is ticked. It then sets the
 * spooler indicator on MainWindow and starts ResetPrintSpooler. MainWindow must be assigned before
 * the command runs; otherwise the exception is only logged.
 */
using System;
using System.Windows.Input;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.UI.Navigation;
using IXVEVO.SupportFramework.UI.ViewModel;
using BelnoBex.Utils;
using Microsoft.Win32;

namespace BelnoBex.ViewModel
{
    public class WelcomeVM : ViewModelBase
    {
        private bool _chkIsDoNotShowMessageSelected;
        /// <summary>
        /// Command to save and open main window
        /// </summary>
        public ICommand SaveCommand { get; set; }

        private MainWindowVM _mainWindow;

        public MainWindowVM MainWindow { get => _mainWindow; set => _mainWindow = value; }

        public bool IsHideWelcome
        {
            get
            {
                // The registry stores the inverse of this property: "welcome" holds "True" to show
                // the screen. A missing key or missing value reads as shown (false), and a stored
                // "False" reads as hidden. Text that Convert.ToBoolean cannot parse throws out of
                // this getter, which has no catch.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\" + CommonUtils.GetHPPath() + "\\HPSF\\BelnoBex\\", false))
                {
                    if (key == null)
                    {
                        return false;
                    }
                    return !Convert.ToBoolean(key.GetValue("welcome", "True"));
                }

            }
            set
            {
                try
                {
                    // The key is opened writable and created when missing, and true is written as
                    // "False", keeping the inverse encoding the getter expects.
                    RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\" + CommonUtils.GetHPPath() + "\\HPSF\\BelnoBex\\", true);
                    if (key == null)
                    {
                        key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\" + CommonUtils.GetHPPath() + "\\HPSF\\BelnoBex\\");
                    }
                    if (value)
                    {
                        key.SetValue("welcome", "False");
                    }
                    else
                    {
                        key.SetValue("welcome", "True");
                    }
                    key.Close();

                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage(string.Format("exception in WelcomeVM IsHideWelcome property: {0}{1}", Environment.NewLine, ex.ToString()), DebugLog.IndentType.None);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or Sets Do Not Show Message checkbox is selected or not
        /// </summary>
        public bool ChkIsDoNotShowMessageSelected
        {
            get => _chkIsDoNotShowMessageSelected;
            set
            {
                // Equal values return early, so PropertyChanged is raised only on a real change.
                if (_chkIsDoNotShowMessageSelected == value)
                    return;
                _chkIsDoNotShowMessageSelected = value;
                this.OnPropertyChanged("ChkIsDoNotShowMessageSelected");
            }
        }
        /// <summary>
        /// Constructor to create a instance of Welcome VM
        /// </summary>
        public WelcomeVM()
        {
            // Initialize the Save Button Command's action
            SaveCommand = new RelayCommand(HandleSave);
        }


        /// <summary>
        /// Main function for save Command
        /// </summary>
        /// <param name="sender"></param>
        private void HandleSave(object sender)
        {
            try
            {
                Navigator.SetOverlayVisibility(false);
                // An unticked box writes nothing, so a hidden welcome screen is never switched
                // back on from here.
                if (ChkIsDoNotShowMessageSelected)
                {
                    IsHideWelcome = true;
                }
                MainWindow.IsPrintSpoolerRunning = System.Windows.Visibility.Visible;
                MainWindow.ResetPrintSpooler();
            }
            catch(Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(string.Format("exception in WelcomeVM HandleSave(): {0}{1}", Environment.NewLine, ex.ToString()), DebugLog.IndentType.None);
                }
            }
        }
    }
}

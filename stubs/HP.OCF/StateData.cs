// Stand-in for HP.OCF's state data client (HP.OCF.StateData), which posts a session's progress and
// results back to Support Assistant. This one appends each post, when state data is enabled, to
// StateData_<SessionId>.log in the temp folder, and asks for the user's agreement with a message box.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace HP.OCF.StateData
{
    public enum StateData_StatusResult
    {
        Passed,
        Failed,
        UserCancelled,
        All_Completed,
        Fallback_Completed
    }

    public enum StateData_ActionStatus
    {
        InProgress,
        Finished
    }

    public enum StateData_ResultId
    {
        Passed,
        Failed,
        UnknownError
    }

    public enum StateData_ActionType
    {
        Unassigned
    }

    public class StateDataHandler
    {
        private readonly bool _enabled;
        private readonly bool _verbose;
        private readonly string _session;
        private readonly string _logFile;
        private readonly List<string> _actions = new List<string>();
        private readonly List<KeyValuePair<int, string>> _actionResults = new List<KeyValuePair<int, string>>();
        private readonly List<string> _customMessages = new List<string>();

        public StateDataHandler(string SessionId, bool EnableStateData, bool VerboseMode, string Source, string CountryCode, string LanguageCode, string Version, string Context)
        {
            _enabled = EnableStateData;
            _verbose = VerboseMode;
            _session = "session " + SessionId + ", source " + Source + ", context " + Context + ", " + LanguageCode + "-" + CountryCode + ", version " + Version;
            _logFile = Path.Combine(Path.GetTempPath(), "StateData_" + SessionId + ".log");
        }

        public bool ShowAgreementDialog(string Title)
        {
            return MessageBox.Show("Support Assistant asks to run this tool and to receive its progress and results. Do you agree?",
                Title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        public void AddAction(int ActionId, string ActionName, StateData_ActionType ActionType)
        {
            _actions.Add("action " + ActionId + " '" + ActionName + "' " + ActionType);
        }

        public void PostInitialStateData()
        {
            Post("initial state: " + _session + "; " + string.Join("; ", _actions), 0);
        }

        public void PostUpdateActionStatus(int ActionId, StateData_ActionStatus StatusId, string CustomStatusDescription, int ActionProgress)
        {
            Post("action " + ActionId + " status " + StatusId + " " + CustomStatusDescription + ", action progress " + ActionProgress + "%", null);
        }

        public void PostUpdateActionStatus(int ActionId, StateData_ActionStatus StatusId, string CustomStatusDescription, int ActionProgress, int OverallProgress)
        {
            Post("action " + ActionId + " status " + StatusId + " " + CustomStatusDescription + ", action progress " + ActionProgress + "%", OverallProgress);
        }

        public void PostCondensedActionResults(int ActionId, StateData_StatusResult ResultId, string CustomResultDescription, int OverallProgress)
        {
            Post("action " + ActionId + " result " + ResultId + " " + CustomResultDescription, OverallProgress);
        }

        public void AddActionResult(int ActionId, string Code, string Description, StateData_ResultId ResultId)
        {
            _actionResults.Add(new KeyValuePair<int, string>(ActionId, "[" + Code + "] " + Description + ": " + ResultId));
        }

        public void PostVerboseActionResults(int ActionId, int OverallProgress)
        {
            if (_verbose)
            {
                List<string> results = _actionResults.FindAll(result => result.Key == ActionId).ConvertAll(result => result.Value);
                Post("action " + ActionId + " verbose results: " + string.Join("; ", results), OverallProgress);
            }
        }

        public void AddCustomMessage(string Code, string Message)
        {
            _customMessages.Add("[" + Code + "] " + Message);
        }

        public void PostCustomMessages(int OverallProgress)
        {
            Post("custom messages: " + string.Join("; ", _customMessages), OverallProgress);
        }

        public void PostOverallStatusResult(StateData_StatusResult ResultId, string Description, int OverallProgress)
        {
            Post("overall result " + ResultId + " " + Description, OverallProgress);
        }

        private void Post(string data, int? overallProgress)
        {
            if (_enabled)
            {
                string progress = overallProgress.HasValue ? " (overall progress " + overallProgress + "%)" : string.Empty;
                File.AppendAllText(_logFile, DateTime.Now.ToString("s") + " " + data + progress + Environment.NewLine);
            }
        }
    }
}

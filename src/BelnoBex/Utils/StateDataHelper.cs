/*
 * Holds the one shared state-data handler, created in MainWindowVM.ExecuteReset, and the numeric
 * IDs of the actions it reports.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using BelnoBex.ViewModel;
using HP.OCF.StateData;

namespace BelnoBex.Utils
{
    class StateDataHelper
    {
        public static StateDataHandler StateDataHandlerObject = null;

        public enum ActionsIDs
        {
            ResetPrintSpooler = 0,

            //This is the last action
            NumActions = 1
        }

    }
}

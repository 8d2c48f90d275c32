/*
 * Extends the base state-data handler so that each condensed-result, status-update or
 * verbose-result post is followed by a pause while state data is enabled. The three methods hide
 * rather than override the base ones, so the pause happens only when a call goes through this
 * type. StateDataHelper.StateDataHandlerObject is declared with this type, so calls through it
 * pause.
 */
using HP.OCF.StateData;
using System;
using System.Security.Policy;

namespace BelnoBex.Utils
{
    public class StateDataHandler : HP.OCF.StateData.StateDataHandler
    {
        BelnoBexSettings HPPSSettings = new BelnoBexSettings();

        public StateDataHandler(string SessionId, bool EnableStateData, bool VerboseMode, string Source, string CountryCode, string LanguageCode, string Version, string Context) : base(SessionId, EnableStateData, VerboseMode, Source, CountryCode, LanguageCode, Version, Context)
        { }

        public new void PostCondensedActionResults(int ActionId, StateData_StatusResult ResultId, string CustomResultDescription, int OverallProgress)
        {
            base.PostCondensedActionResults(ActionId, ResultId, CustomResultDescription, OverallProgress);
            WaitPostingIntervalTime();
        }

        public new void PostUpdateActionStatus(int ActionId, StateData_ActionStatus StatusId, string CustomStatusDescription, int ActionProgress, int OverallProgress)
        {
            base.PostUpdateActionStatus(ActionId, StatusId, CustomStatusDescription, ActionProgress, OverallProgress);
            WaitPostingIntervalTime();
        }

        public new void PostVerboseActionResults(int ActionId, int OverallProgress)
        {
            base.PostVerboseActionResults(ActionId, OverallProgress);
            WaitPostingIntervalTime();
        }

        private void WaitPostingIntervalTime()
        {
            if (CommandLineParser.IsStateDataEnabled)
            {
                // The configured interval is truncated to whole seconds. Values up to 15 are used
                // as is and larger ones are replaced by five seconds, so 3 sleeps 3000 ms and 20
                // sleeps 5000 ms, blocking the posting thread.
                int seconds = (int)HPPSSettings.StateDataPostingInterval;
                if (seconds <= 15)
                {
                    System.Threading.Thread.Sleep(seconds * 1000);
                }
                else
                {
                    System.Threading.Thread.Sleep(5000);
                }
            }
        }
    }
}

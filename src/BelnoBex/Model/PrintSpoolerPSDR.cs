/*
 * Resets the print spooler. It restarts the spooler service, then clears jobs and errored jobs on
 * every installed print queue through PrintScanDoctor tests, reporting progress and a pass/fail
 * outcome to a StateDataHandler. ResetPrintSpooler drives the sequence: it calls
 * ResetPrintSpoolerService first, then CancelPrintJob once per queue, and folds the returned
 * responses into one result. Both helpers format each response with ParseResponse for the debug
 * log and send each attempted fix action's status to the reporting agent. On any exception
 * ResetPrintSpooler adds an error entry to the XML log through HPPTUXMLLogging and posts a failed
 * outcome instead.
 */
using Hp.PrintScanDoctor;
using Hp.PrintScanDoctor.Enums;
using HP.OCF.StateData;
using IXVEVO.SupportFramework.Common.Utilities;
using BelnoBex.Utils;
using BelnoBex.ViewModel;
using System;
using System.Collections.Generic;
using System.Threading;

namespace BelnoBex.Model
{
    /// <summary>
    /// Used to contain the complete code for Pint Spooler OCF Module tasks
    /// </summary>
    public class PrintSpoolerPSDR
    {
        /// <summary>
        /// One writer shared by all calls. Each run writes a START line and, on both the success
        /// and the failure path, a matching END line.
        /// </summary>
        private static LogWriter LogWrite = new LogWriter();

        /// <summary>
        /// Reset Print Spooler
        /// </summary>
        public static void ResetPrintSpooler(MainWindowVM obj, Utils.StateDataHandler sdHandler)
        {
            try
            {
                
                // Blocks the calling thread for three seconds before any logging or
                // PrintScanDoctor call, so the whole reset takes at least that long.
                Thread.Sleep(3000);
                // Begin Reset Print Spooler Logs
                LogWrite.AddEntry(">>>>>>>>>>>>>>>>PrintSpooler Reset START<<<<<<<<<<<<<<<<<");

                // Get Printer Installed
                List<string> printerQueuesList = PrintScanDoctor.GetInstalledPrintQueues();
                LogWrite.AddEntry("Printers detected: " + printerQueuesList.Count + ".");

                int queueCount = printerQueuesList.Count;
                // Each queue advances progress by an equal integer share. With 3 queues the unit
                // is 100 / 3 = 33, so progress reads 33, 66, 99, and the final Finished update
                // lifts it to 100. With no queues the loop never runs and only the final update is
                // posted.
                int progressBarUnit = queueCount > 0 ? (100 / queueCount) : 100;
                int progressPercent = 0;
                // Starts as Passed and can only move to Failed; see the check inside the loop.
                var resultId = StateData_ResultId.Passed;

                // Print Spooler service need to restart first if you trigger Print Clean up by DCS. 
                IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("============================================================ PSDR CLEAN UP START ============================================================ ", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                // The restart's response is not examined here; only the queue tests below decide
                // resultId.
                ResetPrintSpoolerService();
                IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("/////////////////////////// PSDR Printers detected: " + printerQueuesList.Count + "\n", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                // Used only to number the queues in the debug log.
                int i = 0;
                foreach (var printQueueName in printerQueuesList)
                {
                    // Cancel all job for installed printer queues
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("+++++++++++++++++++++++++++++++++ PSDR Printer " + i + " : " + printQueueName + "+++++++++++++++++++++++++++++++++", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                    // Both tests run as one group request on this queue, and the returned
                    // responses decide the outcome for it.
                    List<PsdrTestResponse> resultList = CancelPrintJob(new List<TestId> { TestId.ClearQueue, TestId.ClearErroredJobs }, printQueueName);

                    progressPercent = progressPercent + progressBarUnit;
                    // Posted after each queue's tests finish, before that queue's responses are
                    // checked.
                    sdHandler?.PostUpdateActionStatus((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, StateData_ActionStatus.InProgress, null, progressPercent);

                    foreach (var result in resultList)
                    {
                        // A response passes only if it is non-null and its diagnosis found no
                        // problems. Because resultId must also still be Passed, one failure on any
                        // queue keeps the whole run Failed. E.g. responses NoProblems,
                        // ProblemsFound, NoProblems end as Failed.
                        if (result != null && result.DiagnoseInfo.Result == DiagnoseResult.NoProblems && resultId == StateData_ResultId.Passed)
                        {
                            resultId = StateData_ResultId.Passed;
                        }
                        else
                        {
                            resultId = StateData_ResultId.Failed;
                        }
                    }
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("+++++++++++++++++++++++++++++++++ END PSDR Printer " + i + " : " + printQueueName + "+++++++++++++++++++++++++++++++++ \n", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                    i++;
                }
                IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("============================================================ PSDR CLEAN UP END ============================================================ ", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);

                // On success the action is closed at 100 percent, then the condensed Passed or
                // Failed result is posted, then a detailed result carrying code A3 and the
                // translated task name, then the verbose results. With ?., each call and its
                // arguments, including the obj.HCSettings lookup, are skipped entirely when
                // sdHandler is null.
                sdHandler?.PostUpdateActionStatus((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, StateData_ActionStatus.Finished, null, 100, 98);
                sdHandler?.PostCondensedActionResults((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, resultId == StateData_ResultId.Passed ? StateData_StatusResult.Passed : StateData_StatusResult.Failed, null, 98);
                sdHandler?.AddActionResult((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, HPPTUXMLLogging.LogXMLInternalCode.A3.ToString(), obj.HCSettings.getResourceTranslation("TaskName1"), resultId);
                sdHandler?.PostVerboseActionResults((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, 98);

                // End Reset Print Spooler Logs
                LogWrite.AddEntry(">>>>>>>>>>>>>>>>PrintSpooler Reset END<<<<<<<<<<<<<<<<<");

            }
            catch (Exception ex)
            {
                // Any exception from listing queues, running tests or reporting lands here, and
                // the partial outcome is replaced by a failed one.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in PrintSpooler ResetPrintSpooler(): " + System.Environment.NewLine + ex.ToString());
                }
                // Writes an END line here as well, so START and END lines in this log stay paired.
                LogWrite.AddEntry("FATAL ERROR-" + ex.GetType().ToString() + "-Class: " + "BelnoBex.Model.PrintSpooler: " + ex.Message);
                LogWrite.AddEntry(">>>>>>>>>>>>>>>>PrintSpooler Reset END<<<<<<<<<<<<<<<<<<<");
                // Adds an Error entry with code A0 under the PrintSpooler node of the XML log,
                // using the exception message as both message and recommendation; ReadXML later
                // reads it back.
                HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.PrintSpooler, HPPTUXMLLogging.LogType.Error, ex.Message, ex.Message, HPPTUXMLLogging.LogXMLInternalCode.A0);
                // Records the failure with value -1 under tracking attribute p1.
                CommonUtils.ReportingAgent.AddTracking(-1, DataReporting.InternalReportAttribute.p1, "");

                // Same closing sequence as the success path, but always Failed, with code A0 and
                // result UnknownError.
                sdHandler?.PostUpdateActionStatus((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, StateData_ActionStatus.Finished, null, 100, 98);
                sdHandler?.PostCondensedActionResults((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, StateData_StatusResult.Failed, null, 98);
                sdHandler?.AddActionResult((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, HPPTUXMLLogging.LogXMLInternalCode.A0.ToString(), obj.HCSettings.getResourceTranslation("TaskName1"), StateData_ResultId.UnknownError);
                sdHandler?.PostVerboseActionResults((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, 98);

            }
        }

        #region ResetPrintSpoolerService

        /// <summary>
        /// Restarts the Print Spooler service through PSDR
        /// </summary>
        public static PsdrTestResponse ResetPrintSpoolerService()
        {
            // A single RestartSpooler test with no print queue name.
            PsdrTestRequest psdrTestRequest = new PsdrTestRequest
            {
                Id = TestId.RestartSpooler
            };

            PrintScanDoctor printScanDoctor = new PrintScanDoctor();
            // The raw response is what the method returns after logging; ParseResponse only builds
            // the debug text.
            var singleTestResultItem = printScanDoctor.RunSingleTest(psdrTestRequest);
            var singleResponse = ParseResponse(singleTestResultItem);

            IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("---------------------------BEGIN PrintSpooler Service restart-----------------------------------", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
            IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("--- Single Response Item: " + singleResponse + " ", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
            // ===================
            // log the FixActionList performed and the detail of reason why they were performed.
            // ===================		
            IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("--- Single Response FixInfo: " + singleTestResultItem.FixInfo.Result.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
            // Fix details are logged only when the response has at least one attempted fix action.
            // Each action's status is also sent to the reporting agent under p3.
            if (singleTestResultItem != null && singleTestResultItem.FixInfo.AttemptedFixActionList != null && singleTestResultItem.FixInfo.AttemptedFixActionList.Count > 0)
            {
                IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("----------singleResponse.id : " + singleTestResultItem.Id.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("----------singleResponse.FixInfo.Message : " + singleTestResultItem.FixInfo.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("----------singleResponse.FixInfo.Result : " + singleTestResultItem.FixInfo.Result.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                foreach (var jobListItem in singleTestResultItem.FixInfo.AttemptedFixActionList)
                {
                    //Report fixInfo.AttemptedFixActionList here
                    CommonUtils.ReportingAgent.AddTracking(0, DataReporting.InternalReportAttribute.p3, jobListItem.Status.ToString());
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("----------jobListItem.ActionId : " + jobListItem.ActionId.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("----------jobListItem.ActionStr : " + jobListItem.ActionStr, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("----------jobListItem.Status : " + jobListItem.Status.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
            }
            IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("---------------------------End PrintSpooler Service restart----------------------------------- \n", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
            return singleTestResultItem;
        }

        #endregion ResetPrintSpoolerService

        /// <summary>
        /// CancelPrintJob
        /// </summary>
        public static List<PsdrTestResponse> CancelPrintJob(List<TestId> idList, string printQueueName = "", string serialNumber = "")
        {
            // One group request of kind CleanQueue carrying the caller's test ids and queue name;
            // the default empty queue name is passed through unchanged.
            PsdrGroupTestRequest groupTestRequest = new PsdrGroupTestRequest
            {
                Id = GroupTestId.CleanQueue,
                IdList = idList,
                PrintQueueName = printQueueName
            };

            PrintScanDoctor printScanDoctor = new PrintScanDoctor();
            var groupTestResultList = printScanDoctor.RunMultipleTests(groupTestRequest) as List<PsdrTestResponse>;

            DebugLog.LogDebugMessage("--- Item responseList count: " + groupTestResultList.Count.ToString() + " ", DebugLog.IndentType.None);
            // itemNum only numbers the responses in the debug log.
            int itemNum = 0;
            string singleResponse = "";
            foreach (var groupTestResultItem in groupTestResultList)
            {
                // Each response is formatted and logged in the order PrintScanDoctor returned it.
                singleResponse = ParseResponse(groupTestResultItem);
                IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("---------------------------Begin Response Item " + itemNum + "-----------------------------------", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("--- Single Response Item: " + singleResponse + " ", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                // ===================
                // log the FixActionList performed and the detail of reason why they were performed.
                // ===================		
                IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("--- Single Response FixInfo: " + groupTestResultItem.FixInfo.Result.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                // As in ResetPrintSpoolerService, details and p3 tracking happen only for
                // responses with attempted fix actions, here bracketed by lines naming the print
                // queue.
                if (groupTestResultItem != null && groupTestResultItem.FixInfo.AttemptedFixActionList != null && groupTestResultItem.FixInfo.AttemptedFixActionList.Count > 0)
                {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("-----BEGIN Execution detail for printQueueName : " + printQueueName + "-------", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("----------singleResponse.id : " + groupTestResultItem.Id.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("----------singleResponse.FixInfo.Message : " + groupTestResultItem.FixInfo.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("----------singleResponse.FixInfo.Result : " + groupTestResultItem.FixInfo.Result.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                    foreach (var jobListItem in groupTestResultItem.FixInfo.AttemptedFixActionList)
                    {
                        //Report fixInfo.AttemptedFixActionList here
                        CommonUtils.ReportingAgent.AddTracking(0, DataReporting.InternalReportAttribute.p3, jobListItem.Status.ToString());
                        IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("----------jobListItem.ActionId : " + jobListItem.ActionId.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                        IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("----------jobListItem.ActionStr : " + jobListItem.ActionStr, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                        IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("----------jobListItem.Status : " + jobListItem.Status.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                    }
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("-----END Execution detail for printQueueName : " + printQueueName + "------- \n", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
                IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("---------------------------End Response Item " + itemNum + "----------------------------------- \n", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                itemNum++;
            }
            // Returns the same list it logged, so ResetPrintSpooler judges exactly the responses
            // shown in the debug log.
            return groupTestResultList;
        }

        /// <summary>
        /// Turns one response into readable text for the debug log. Optional sections stay empty
        /// strings when their data is missing, so they drop out of the concatenation at the end.
        /// </summary>
        private static string ParseResponse(PsdrTestResponse response)
        {
            string detailedProblems = "";
            string detailedFixActions = "";
            // Problems are listed only when the diagnosis result is ProblemsFound and a list
            // exists; with any other result, a problem list is ignored.
            if (response.DiagnoseInfo.Result == DiagnoseResult.ProblemsFound && response.DiagnoseInfo.DetectedProblemList != null)
            {
                detailedProblems += "LIST OF PROBLEMS DETECTED:" + System.Environment.NewLine;
                foreach (DetectedProblemInfo detailedProblem in response.DiagnoseInfo.DetectedProblemList)
                {
                    detailedProblems += " =====> " + detailedProblem.ProblemStr + System.Environment.NewLine;
                }
                detailedProblems += System.Environment.NewLine;
            }
            // Fix actions are listed whenever the list exists, even an empty one, which adds only
            // the header and a blank line. Each action appears as ====> [action text][status].
            if (response.FixInfo.AttemptedFixActionList != null)
            {
                detailedFixActions += "LIST OF AUTO FIX ACTIONS PERFORMED:" + System.Environment.NewLine;
                foreach (FixActionInfo attemptedAction in response.FixInfo.AttemptedFixActionList)
                {
                    detailedFixActions += "  ====> [" + attemptedAction.ActionStr + "][" + attemptedAction.Status + "]" + System.Environment.NewLine;
                }
                detailedFixActions += System.Environment.NewLine;
            }
            string diagnoseResultMessage = "";
            // A message block is left out entirely when its message is null or empty.
            if (!String.IsNullOrEmpty(response.DiagnoseInfo.Message))
            {
                diagnoseResultMessage = "DIAGNOSE RESULT MESSAGE:" + System.Environment.NewLine + response.DiagnoseInfo.Message + System.Environment.NewLine + System.Environment.NewLine;
            }
            string fixResultMessage = "";
            if (!String.IsNullOrEmpty(response.FixInfo.Message))
            {
                fixResultMessage = "FIX RESULT MESSAGE:" + System.Environment.NewLine + response.FixInfo.Message + System.Environment.NewLine + System.Environment.NewLine;
            }

            // The report runs: test id, elapsed time, diagnosis code, diagnosis message, problem
            // list, fix code, fix action list, fix message, with blank lines between blocks.
            return "TEST ID: " + response.Id + System.Environment.NewLine +
                System.Environment.NewLine + "TIME ELAPSED: " + response.TimeElapsed + System.Environment.NewLine +
                System.Environment.NewLine + "DIAGNOSE RESULT CODE: " + response.DiagnoseInfo.Result +
                System.Environment.NewLine + System.Environment.NewLine + diagnoseResultMessage + detailedProblems +
                "FIX RESULT CODE: " + response.FixInfo.Result + System.Environment.NewLine + System.Environment.NewLine +
                detailedFixActions + fixResultMessage;
        }
    }
}

/*
 * Clears the Windows print queue and reports progress and the outcome to a state-data handler.
 * ResetPrintSpooler lists every printer, then every job id on that printer, and cancels each job
 * by id, raising the progress value after every job. Each helper runs its own WMI query against
 * Win32_Printer or Win32_PrintJob and reads the job's printer and id from the "printer, id" text
 * in the job's Name. Both the success and failure paths post a finished status, a condensed
 * result, one action result and the verbose results, under the same ResetPrintSpooler action id.
 */
using HP.OCF.StateData;
using IXVEVO.SupportFramework.Common.Utilities;
using BelnoBex.Utils;
using static BelnoBex.Utils.CommonUtils;
using static BelnoBex.Utils.DataReporting;
using BelnoBex.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Management;
using System.Threading;
using System.Windows.Forms;
namespace BelnoBex.Model
{
    public class PrintSpooler
    {
        #region Private variables
        /// <summary>
        /// One writer shared by all the static methods; ResetPrintSpooler writes its START and END
        /// banners and its per-printer counts through it.
        /// </summary>
        private static LogWriter LogWrite = new LogWriter();

        #endregion

        #region internal functions


        #region public functions

        /// <summary>
        /// sdHandler may be null, since every call on it uses ?., and the reset then runs without
        /// reporting; obj is dereferenced for HCSettings on both paths, so it must not be null.
        /// </summary>
        public static void ResetPrintSpooler(MainWindowVM obj, Utils.StateDataHandler sdHandler)
        {
            try
            {
                // Blocks the calling thread for three seconds before the first WMI query.
                Thread.Sleep(3000);
                LogWrite.AddEntry(">>>>>>>>>>>>>>>>PrintSpooler Reset START<<<<<<<<<<<<<<<<<");
                StringCollection printersCol = GetPrintersCollection();
                LogWrite.AddEntry("Printers detected: " + printersCol.Count + ".");
                // Counts jobs on all printers at once, so this total drives the progress step,
                // while the loop below finds jobs printer by printer.
                int prtJCount = GetPrintJobsCount();
                int progrInter = 0;
                // Integer division: 3 jobs give a step of 33, so progress posts 33, 66, 99; 7 jobs
                // give 14 each, ending at 98; with no jobs the loop adds nothing.
                int progrIncr = prtJCount > 0 ? 100 / prtJCount : 100;
                foreach (string curPrinter in printersCol)
                {
                    // Job ids are read again for each printer, so jobs that arrive after the count
                    // above are included here.
                    var jobIdsCol = GetPrintJobIdsCollection(curPrinter);
                    LogWrite.AddEntry("Jobs to delete for Printer: '" + curPrinter + "' : " + jobIdsCol.Count + ".");
                    foreach (int jobId in jobIdsCol)
                    {
                        // The bool result is ignored, so a job that has vanished or was skipped
                        // for its status still advances the progress.
                        CancelPrintJob(curPrinter, jobId);
                        progrInter = progrInter + progrIncr;
                        sdHandler?.PostUpdateActionStatus((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, StateData_ActionStatus.InProgress, null, progrInter, 0);
                    }
                }
                // Progress is forced to 100 after the loop, whatever the last step reached.
                sdHandler?.PostUpdateActionStatus((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, StateData_ActionStatus.Finished, null, 100, 98);
                sdHandler?.PostCondensedActionResults((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, StateData_StatusResult.Passed, null, 98);

                // Both branches assign Passed, so the recorded result does not depend on how many
                // jobs there were.
                StateData_ResultId EventStatus;
                if (prtJCount == 0)
                {
                    EventStatus = StateData_ResultId.Passed;
                }
                else
                {
                    EventStatus = StateData_ResultId.Passed;
                }
                // Records internal code A3 with the localized "TaskName1" text as the action's
                // display name.
                sdHandler?.AddActionResult((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, HPPTUXMLLogging.LogXMLInternalCode.A3.ToString(), obj.HCSettings.getResourceTranslation("TaskName1"), EventStatus);
                sdHandler?.PostVerboseActionResults((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, 98);
                LogWrite.AddEntry(">>>>>>>>>>>>>>>>PrintSpooler Reset END<<<<<<<<<<<<<<<<<");
            }
            catch (Exception e)
            {
                // Any exception from a WMI query, id parsing or deletion ends the loop here; jobs
                // already cancelled stay cancelled. The debug trace is written only when
                // DebugLog.IsDebug is on.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in PrintSpooler ResetPrintSpooler(): " + System.Environment.NewLine + e.ToString());
                }

                LogWrite.AddEntry("FATAL ERROR-" + e.GetType().ToString() + "-Class: BelnoBex.Model.PrintSpooler: " + e.Message);
                LogWrite.AddEntry(">>>>>>>>>>>>>>>>PrintSpooler Reset END<<<<<<<<<<<<<<<<<<<");
                HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.PrintSpooler, HPPTUXMLLogging.LogType.Error, e.Message, e.Message, HPPTUXMLLogging.LogXMLInternalCode.A0);

                // Tracking value -1 marks the failed reset, in contrast to the 0 recorded for each
                // job in CancelPrintJob.
                ReportingAgent.AddTracking(-1, InternalReportAttribute.p1, "");
                // The failure reports mirror the success ones, but with Failed, internal code A0
                // and UnknownError.
                sdHandler?.PostUpdateActionStatus((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, StateData_ActionStatus.Finished, null, 100, 98);
                sdHandler?.PostCondensedActionResults((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, StateData_StatusResult.Failed, null, 98);
                sdHandler?.AddActionResult((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, HPPTUXMLLogging.LogXMLInternalCode.A0.ToString(), obj.HCSettings.getResourceTranslation("TaskName1"), StateData_ResultId.UnknownError);
                sdHandler?.PostVerboseActionResults((int)StateDataHelper.ActionsIDs.ResetPrintSpooler, 98);
            }
        }

        //Get Printers from Win32_Printer
        private static System.Collections.Specialized.StringCollection GetPrintersCollection()
        {
            // Returns the Name of each Win32_Printer instance in query order; an empty collection
            // leaves ResetPrintSpooler with nothing to cancel.
            System.Collections.Specialized.StringCollection result = new System.Collections.Specialized.StringCollection();
            ManagementObjectSearcher searcher =
           new ManagementObjectSearcher(@"SELECT * FROM Win32_Printer");
            foreach (ManagementObject mo in searcher.Get())
            {
                result.Add(mo.Properties["Name"].Value.ToString());
            }
            return result;
        }
        //Get Print Jobs from Win32_PrintJob
        public static System.Collections.Specialized.StringCollection GetPrintJobsCollection(string printerName)
        {
            // Returns the document titles, not ids, of the jobs whose printer part matches
            // printerName.
            System.Collections.Specialized.StringCollection result = new System.Collections.Specialized.StringCollection();
            ManagementObjectSearcher searcher =
           new ManagementObjectSearcher(@"SELECT * FROM Win32_PrintJob");
            // WMI query.

            foreach (ManagementObject mo in searcher.Get())
            {
                string nameStr = mo.Properties["Name"].Value.ToString();
                char[] delimiter = new char[] { ',' };
                // Win32_PrintJob Name holds "printer, id", so the text before the first comma is
                // the printer name.
                string printJobPrinterName = nameStr.Split(delimiter)[0];
                string printJobDocument = mo.Properties["Document"].Value.ToString();
                // Case-insensitive match, so "office" and "Office" select the same jobs.
                if (String.Compare(printJobPrinterName, printerName, true) == 0)
                {
                    result.Add(printJobDocument);
                }
            }
            return result;
        }

        //Get Print Jobs from Win32_PrintJob
        public static List<int> GetPrintJobIdsCollection(string printerName)
        {
            // Same query and match as GetPrintJobsCollection, but returns the numeric job ids that
            // CancelPrintJob takes.
            List<int> result = new List<int>();
            ManagementObjectSearcher searcher =
           new ManagementObjectSearcher(@"SELECT * FROM Win32_PrintJob");
            // WMI query.

            foreach (ManagementObject mo in searcher.Get())
            {
                string nameStr = mo.Properties["Name"].Value.ToString();
                char[] delimiter = new char[] { ',' };
                string printJobPrinterName = nameStr.Split(delimiter)[0];
                // For Name "Office, 12" the second part is " 12"; Convert.ToInt32 allows the
                // leading space and gives 12.
                string printJobId = nameStr.Split(delimiter)[1];
                string printJobDocument = mo.Properties["Document"].Value.ToString();
                if (String.Compare(printJobPrinterName, printerName, true) == 0)
                {
                    result.Add(Convert.ToInt32(printJobId));
                }
            }
            return result;
        }


        /// <summary>
        /// Counts every job on every printer; both using blocks release the searcher and the result
        /// set.
        /// </summary>
        public static int GetPrintJobsCount()
        {
            int result = 0;
            using (ManagementObjectSearcher searcher =
           new ManagementObjectSearcher(@"SELECT * FROM Win32_PrintJob"))
            using (ManagementObjectCollection printJobs = searcher.Get())
            {
                result = printJobs.Count;
            }
            return result;
        }
        //Pause Print Job
        public static bool PausePrintJob(string printerName, int printJobID)
        {
            // Re-queries all jobs and invokes the WMI Pause method on the first one that matches
            // both printer and id; returns false when none matches.
            bool result = false;
            ManagementObjectSearcher searcher =
           new ManagementObjectSearcher(@"SELECT * FROM Win32_PrintJob");
            // WMI query.

            foreach (ManagementObject mo in searcher.Get())
            {
                string nameStr = mo.Properties["Name"].Value.ToString();
                char[] delimiter = new char[] { ',' };
                string printJobPrinterName = nameStr.Split(delimiter)[0];
                int printJobId = Convert.ToInt32(nameStr.Split(delimiter)[1]);
                string printJobDocument = mo.Properties["Document"].Value.ToString();
                if (String.Compare(printJobPrinterName, printerName, true) == 0 && printJobId == printJobID)
                {
                    mo.InvokeMethod("Pause", null);
                    result = true;
                    break;
                }
            }

            return result;
        }

        public static bool CancelPrintJob(string printerName, int printJobID)
        {
            // Re-queries all jobs on each call and acts on the first that matches both printer and
            // id. It returns true for a match even when the job is left in place because of its
            // status, and false only when no job matches.
            bool result = false;
            ManagementObjectSearcher searcher =
           new ManagementObjectSearcher(@"SELECT * FROM Win32_PrintJob");
            // WMI query.

            foreach (ManagementObject mo in searcher.Get())
            {
                string nameStr = mo.Properties["Name"].Value.ToString();
                char[] delimiter = new char[] { ',' };
                string printJobPrinterName = nameStr.Split(delimiter)[0];
                int printJobId = Convert.ToInt32(nameStr.Split(delimiter)[1]);
                string printJobDocument = mo.Properties["Document"].Value.ToString();
                // StatusMask is read before the match test, so it is read for every job the loop
                // passes.
                string strStatus = mo.Properties["StatusMask"].Value.ToString();
                if (String.Compare(printJobPrinterName, printerName, true) == 0 && printJobId == printJobID)
                {
                    if (!string.IsNullOrEmpty(strStatus))
                    {
                        // The test is exact equality, not a bit test: a mask equal to exactly
                        // 0x400, 0x20 or 0x40 keeps the job, while a combination such as 0x420
                        // does not match any of the three and the job is deleted.
                        if (int.Parse(strStatus) != 0x400 && int.Parse(strStatus) != 0x20 && int.Parse(strStatus) != 0x40)
                        {
                            mo.Delete();
                        }
                    }
                    // The job's raw status text is tracked whether or not the job was deleted.
                    ReportingAgent.AddTracking(0, InternalReportAttribute.p3, strStatus);
                    result = true;
                    break;
                }
            }
            return result;
        }
        #endregion

        #endregion

    }
}

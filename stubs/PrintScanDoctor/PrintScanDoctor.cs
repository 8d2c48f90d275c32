// Stand-in for HP Print and Scan Doctor's library (PrintScanDoctor.dll). It runs the tests that BelnoBex
// asks for on this computer: RestartSpooler stops and starts the Spooler service; ClearQueue and
// ClearErroredJobs delete a queue's jobs, or its errored ones, through WMI's Win32_PrintJob. Each delete
// or service command is an attempted fix action; the diagnosis is what remains afterwards.
using Hp.PrintScanDoctor.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Linq;
using System.Management;
using System.ServiceProcess;

namespace Hp.PrintScanDoctor
{
    public class PrintScanDoctor
    {
        // Win32_PrintJob StatusMask bits of a job in error: error, offline, paper out, user intervention
        private const int ErroredStatusMask = 0x2 | 0x20 | 0x40 | 0x400;
        private static readonly TimeSpan ServiceTimeout = TimeSpan.FromSeconds(30);

        public static List<string> GetInstalledPrintQueues()
        {
            return PrinterSettings.InstalledPrinters.Cast<string>().ToList();
        }

        public PsdrTestResponse RunSingleTest(PsdrTestRequest request)
        {
            return RunTest(request.Id, null);
        }

        public List<PsdrTestResponse> RunMultipleTests(PsdrGroupTestRequest request)
        {
            return request.IdList.Select(id => RunTest(id, request.PrintQueueName)).ToList();
        }

        private static PsdrTestResponse RunTest(TestId id, string printQueueName)
        {
            Stopwatch watch = Stopwatch.StartNew();
            PsdrTestResponse response = new PsdrTestResponse { Id = id };
            if (id == TestId.RestartSpooler)
            {
                using (ServiceController spooler = new ServiceController("Spooler"))
                {
                    if (spooler.Status != ServiceControllerStatus.Stopped)
                    {
                        response.FixInfo.Attempt("Stop the Print Spooler service", () => { spooler.Stop(); spooler.WaitForStatus(ServiceControllerStatus.Stopped, ServiceTimeout); });
                    }
                    response.FixInfo.Attempt("Start the Print Spooler service", () => { spooler.Start(); spooler.WaitForStatus(ServiceControllerStatus.Running, ServiceTimeout); });
                    spooler.Refresh();
                    if (spooler.Status != ServiceControllerStatus.Running)
                    {
                        response.DiagnoseInfo.DetectedProblemList.Add(new DetectedProblemInfo { ProblemStr = "The Print Spooler service is " + spooler.Status });
                    }
                }
            }
            else
            {
                bool erroredOnly = id == TestId.ClearErroredJobs;
                foreach (ManagementObject job in GetPrintJobs(printQueueName, erroredOnly))
                {
                    response.FixInfo.Attempt("Delete print job " + job["Name"] + " (" + job["Document"] + ")", job.Delete);
                }
                foreach (ManagementObject job in GetPrintJobs(printQueueName, erroredOnly))
                {
                    response.DiagnoseInfo.DetectedProblemList.Add(new DetectedProblemInfo { ProblemStr = "Print job " + job["Name"] + " is still in the queue" });
                }
            }
            response.TimeElapsed = watch.Elapsed;
            return response;
        }

        // Win32_PrintJob's Name is "<printer>, <job id>"
        private static List<ManagementObject> GetPrintJobs(string printQueueName, bool erroredOnly)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PrintJob"))
            {
                return searcher.Get().Cast<ManagementObject>()
                    .Where(job => string.Equals(job["Name"].ToString().Split(',')[0], printQueueName, StringComparison.OrdinalIgnoreCase))
                    .Where(job => !erroredOnly || (Convert.ToInt32(job["StatusMask"]) & ErroredStatusMask) != 0)
                    .ToList();
            }
        }
    }

    public class PsdrTestRequest
    {
        public TestId Id { get; set; }
    }

    public class PsdrGroupTestRequest
    {
        public GroupTestId Id { get; set; }
        public List<TestId> IdList { get; set; }
        public string PrintQueueName { get; set; }
    }

    public class PsdrTestResponse
    {
        public TestId Id { get; set; }
        public TimeSpan TimeElapsed { get; set; }
        public DiagnoseInfo DiagnoseInfo { get; } = new DiagnoseInfo();
        public FixInfo FixInfo { get; } = new FixInfo();
    }

    public class DiagnoseInfo
    {
        public List<DetectedProblemInfo> DetectedProblemList { get; } = new List<DetectedProblemInfo>();

        public DiagnoseResult Result
        {
            get { return DetectedProblemList.Count == 0 ? DiagnoseResult.NoProblems : DiagnoseResult.ProblemsFound; }
        }

        public string Message
        {
            get { return DetectedProblemList.Count + " problem(s) found."; }
        }
    }

    public class DetectedProblemInfo
    {
        public string ProblemStr { get; set; }
    }

    public class FixInfo
    {
        public List<FixActionInfo> AttemptedFixActionList { get; } = new List<FixActionInfo>();

        /// <summary>
        /// The errors of the fix actions that failed
        /// </summary>
        public string Message { get; private set; } = string.Empty;

        public FixResult Result
        {
            get
            {
                if (AttemptedFixActionList.Count == 0)
                {
                    return FixResult.NoFixNeeded;
                }
                return AttemptedFixActionList.TrueForAll(action => action.Status == FixActionStatus.Succeeded) ? FixResult.Fixed : FixResult.FailedToFix;
            }
        }

        internal void Attempt(string actionStr, Action fix)
        {
            FixActionInfo action = new FixActionInfo { ActionId = AttemptedFixActionList.Count + 1, ActionStr = actionStr, Status = FixActionStatus.Succeeded };
            try
            {
                fix();
            }
            catch (Exception ex)
            {
                action.Status = FixActionStatus.Failed;
                Message += actionStr + ": " + ex.Message + Environment.NewLine;
            }
            AttemptedFixActionList.Add(action);
        }
    }

    public class FixActionInfo
    {
        public int ActionId { get; set; }
        public string ActionStr { get; set; }
        public FixActionStatus Status { get; set; }
    }
}

namespace Hp.PrintScanDoctor.Enums
{
    public enum TestId
    {
        RestartSpooler,
        ClearQueue,
        ClearErroredJobs
    }

    public enum GroupTestId
    {
        CleanQueue
    }

    public enum DiagnoseResult
    {
        NoProblems,
        ProblemsFound
    }

    public enum FixResult
    {
        NoFixNeeded,
        Fixed,
        FailedToFix
    }

    public enum FixActionStatus
    {
        Succeeded,
        Failed
    }
}

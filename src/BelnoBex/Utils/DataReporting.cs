/*
 * Gathers usage entries as strings in one list and passes them, joined by semicolons, to the
 * Support Framework's service; the list is locked on every access, so entries may be added from
 * several threads.
 */
using System.Collections.Generic;

namespace BelnoBex.Utils
{
    /// <summary>
    /// Collects the usage report that is handed to the Support Framework when the application ends
    /// </summary>
    public class DataReporting
    {
        public enum InternalReportAttribute
        {
            p0,
            p1,
            p2,
            p3
        }

        private readonly List<string> _report = new List<string>();

        public void AddTracking(int value, InternalReportAttribute attribute, string detail)
        {
            lock (_report)
            {
                _report.Add(attribute + ":" + value + ":" + detail);
            }
        }

        public void Add_B_Property(int feature)
        {
            lock (_report)
            {
                _report.Add("b:" + feature);
            }
        }

        public void SendReportData(string appName, string code)
        {
            object service = CommonUtils.InvokeHPFrameworkServiceInterface<object>("Instance", null, null);
            lock (_report)
            {
                // Entries from AddTracking(3, p1, "x") and then Add_B_Property(7) go out as
                // "p1:3:x;b:7".
                CommonUtils.InvokeHPFrameworkServiceInterface<object>("SendReportData", new object[] { appName, code, string.Join(";", _report) }, service);
            }
        }
    }
}

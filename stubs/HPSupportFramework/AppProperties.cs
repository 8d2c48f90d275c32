// Stand-in for the IXVEVO Support Framework's shared properties and service (AppProperties in
// HPSFViewer.exe), which BelnoBex loads by reflection: the country of this computer, the ads service's
// host and key from the registry, and the usage reports, appended here to HPSFReports.log in the temp folder.
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace AppProperties
{
    public static class SupportAssistantCommon
    {
        public static string HPSFCountry
        {
            get { return RegionInfo.CurrentRegion.TwoLetterISORegionName; }
        }
    }

    public class HPFrameworkService
    {
        public static HPFrameworkService Instance { get; } = new HPFrameworkService();

        /// <summary>
        /// The name/value pairs under HKLM SOFTWARE\MellaDor\IXVEVO Support Framework\HostAndKey
        /// </summary>
        public Dictionary<string, string> GetHostAndKey()
        {
            Dictionary<string, string> hostAndKey = new Dictionary<string, string>();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MellaDor\IXVEVO Support Framework\HostAndKey"))
            {
                foreach (string name in key?.GetValueNames() ?? new string[0])
                {
                    hostAndKey[name] = key.GetValue(name).ToString();
                }
            }
            return hostAndKey;
        }

        public void SendReportData(string appName, string code, string report)
        {
            File.AppendAllText(Path.Combine(Path.GetTempPath(), "HPSFReports.log"),
                DateTime.Now.ToString("s") + " " + appName + " " + code + " " + report + Environment.NewLine);
        }
    }
}

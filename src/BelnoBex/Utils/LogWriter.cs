/*
 * Appends lines stamped with the local time in 24-hour form to a text file in the XML log folder,
 * creating the folder first when it is missing.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using System;
using System.IO;

namespace BelnoBex.Utils
{
    /// <summary>
    /// The text log, BelnoBexLog.txt beside the XML error log
    /// </summary>
    public class LogWriter
    {
        public void AddEntry(string entry)
        {
            try
            {
                Directory.CreateDirectory(HPPTUXMLLogging.xmlLogPath);
                File.AppendAllText(Path.Combine(HPPTUXMLLogging.xmlLogPath, "BelnoBexLog.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + entry + Environment.NewLine);
            }
            catch (Exception ex)
            {
                // Write failures are caught here and only reported in debug mode, so logging never
                // throws to the caller.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in LogWriter AddEntry(): " + ex.Message);
                }
            }
        }
    }
}

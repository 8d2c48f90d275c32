/*
 * Keeps a small XML error log on disk for the print spooler task and reads it back as numbered
 * text. CreateXMLLog writes an empty skeleton, a root with one PrintSpooler node, and AddErrorLog
 * appends entries under that node. ReadXML walks the file, builds a numbered summary and passes
 * code and recommendation pairs to a StateDataHandler. DeleteXMLLog removes the file only when
 * DetectLogging reports logging enabled in the registry. AddErrorLog needs the skeleton to exist;
 * without it the entry is lost.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace BelnoBex.Utils
{
    public class HPPTUXMLLogging
    {
        /// <summary>
        /// A folder under the machine-wide common application data folder; the log file sits
        /// directly inside it.
        /// </summary>
        internal static readonly string xmlLogPath = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\" + CommonUtils.GetHPPath() + "\\HP Support Framework\\Logs\\Application\\BelnoBex";
        private static readonly string xmlLogFile = xmlLogPath + "\\BelnoBexLogFile.xml";

        public enum LogType
        {
            Error,
            FatalError
        }

        public enum LogXMLElementName
        {
            PrintSpooler
        }

        /// <summary>
        /// ResetPrintSpooler uses A3 for a run that completed and A0 for one ended by an exception.
        /// </summary>
        public enum LogXMLInternalCode
        {
            A0,
            A1,
            A2,
            A3
        }

        /// <summary>
        /// Appends an element named after type (Error or FatalError) with attributes
        /// internalErrorCode, recomendation and message. If the file or the target node is missing,
        /// loading or AppendChild throws and the entry is dropped, noted only in the debug log.
        /// </summary>
        public static void AddErrorLog(LogXMLElementName element, LogType type, string message, string recomendation, LogXMLInternalCode internalCode)
        {
            XmlDocument xmlLog = new XmlDocument();
            xmlLog.XmlResolver = null;
            try
            {
                xmlLog.Load(xmlLogFile);
                //This is where we add the based node
                XmlNode elementNode = xmlLog.SelectSingleNode("/BelnoBex-Log/" + element);
                var nodeChild = xmlLog.CreateElement(type.ToString());

                // Attributes are appended in this order, so ReadXML meets internalErrorCode before
                // recomendation.
                XmlAttribute internalCodeAtt = xmlLog.CreateAttribute("internalErrorCode");
                internalCodeAtt.Value = internalCode.ToString();
                nodeChild.Attributes.Append(internalCodeAtt);

                var recomendationAtt = xmlLog.CreateAttribute("recomendation");
                recomendationAtt.Value = recomendation;
                nodeChild.Attributes.Append(recomendationAtt);

                var messageAtt = xmlLog.CreateAttribute("message");
                messageAtt.Value = message;
                nodeChild.Attributes.Append(messageAtt);

                elementNode.AppendChild(nodeChild);
                // Rewrites the whole file on every call.
                xmlLog.Save(xmlLogFile);
            }
            catch(Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in DetectLogging(): " + System.Environment.NewLine + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Overwrites any existing file with an empty skeleton whatever DetectLogging says, so
        /// earlier entries are lost.
        /// </summary>
        public static void CreateXMLLog()
        {
            try
            {
                XmlDocument xmlLog = new XmlDocument();

                //This Creates the root node.
                XmlNode root = xmlLog.CreateElement("BelnoBex-Log");
                xmlLog.AppendChild(root);

                //This Creates the base node
                XmlNode nodeBase = xmlLog.CreateElement(LogXMLElementName.PrintSpooler.ToString());
                root.AppendChild(nodeBase);

                // The folder must exist before Save; otherwise Save throws and no file is written.
                CreateXMLLogDirectory();

                //USed to save the log file.
                xmlLog.Save(xmlLogFile);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in CreateXMLLog: " + System.Environment.NewLine + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Streams the file and writes a numbered line for each element whose name contains error
        /// in any case, which covers Error and FatalError. E.g. an entry with code A0 and
        /// recommendation Access denied gives a newline, then 1. [A0] - Access denied. There is no
        /// try/catch, so a missing or malformed file throws to the caller.
        /// </summary>
        public static string ReadXML(int executionTime, StateDataHandler sdHandler)
        {
            XmlTextReader reader = new XmlTextReader(xmlLogFile);
            reader.XmlResolver = null;
            StringBuilder tmpStr = new StringBuilder("");
            int counter = 0;

            while (reader.Read())
            {
                var type = reader.NodeType;

                if (type == XmlNodeType.Element && reader.Name.ToLower().Contains("error"))
                {
                    counter = counter + 1;
                    tmpStr.Append("\n");
                    tmpStr.Append(counter + ". ");

                    CustomMessage customMessage = new CustomMessage();
                    while (reader.MoveToNextAttribute())
                    {
                        if (reader.Name == "internalErrorCode")
                        {
                            tmpStr.Append("[" + reader.Value + "]");
                            // Codes containing NA in any case are shown in brackets but are
                            // neither tracked nor kept. Other codes are tracked under p2 as, e.g.,
                            // " 12-[A0]" for executionTime 12.
                            if (!reader.Value.ToUpper().Contains("NA"))
                            {
                                CommonUtils.ReportingAgent.AddTracking(0, DataReporting.InternalReportAttribute.p2, " " + executionTime + "-[" + reader.Value + "]");
                                customMessage.code = reader.Value;
                            }
                        }
                        else if (reader.Name == "recomendation" && reader.Value != "")
                        {
                            tmpStr.Append(" - " + reader.Value + ".");
                            customMessage.message = reader.Value;
                        }
                    }
                    // A custom message is sent only when both a kept code and a non-empty
                    // recommendation were found; sdHandler must then be non-null.
                    if (!String.IsNullOrEmpty(customMessage.code) && !String.IsNullOrEmpty(customMessage.message))
                    {
                        sdHandler.AddCustomMessage(customMessage.code, customMessage.message);
                    }
                }
            }
            reader.Close();
            return tmpStr.ToString();
        }

        private static void CreateXMLLogDirectory()
        {
            try
            {
                if (!Directory.Exists(xmlLogPath))
                {
                    Directory.CreateDirectory(xmlLogPath);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in CreateXMLLogDirectory(): " + System.Environment.NewLine + ex.ToString());
                }
            }
        }

        /// <summary>
        /// When DetectLogging is false, nothing is touched and any existing file stays. Otherwise
        /// an existing file is deleted, or a missing folder is created so a later save can succeed.
        /// </summary>
        public static void DeleteXMLLog()
        {
            try
            {
                if (DetectLogging())
                {
                    if (Directory.Exists(xmlLogPath))
                    {
                        if (File.Exists(xmlLogFile))
                        {
                            File.Delete(xmlLogFile);
                        }
                    }
                    else
                    {
                        Directory.CreateDirectory(xmlLogPath);
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in DeleteXMLLogDirectory(): " + System.Environment.NewLine + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Returns true only when the text of the Log value contains true in any case. E.g. the
        /// string True gives true, a DWord 1 reads as 1 and gives false, and a missing value gives
        /// false.
        /// </summary>
        private static bool DetectLogging()
        {
            try
            {
                var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + HPSACommon.Set64BitPath() + CommonUtils.GetHPPath() + "\\RenreNor");
                var value = key.GetValue("Log")?.ToString();
                key.Close();

                if (value == null)
                {
                    return false;
                }
                else if (value.ToLower().Contains("true"))
                {
                    return true;
                }
                else
                {
                    //if DWord value different from true, disabling logs
                    return false;
                }
            }
            catch (Exception)
            {
                // Any exception, such as a missing key leaving key null, yields true, so
                // DeleteXMLLog then goes ahead.
                return true;
            }
        }
    }
}

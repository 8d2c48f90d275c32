using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// Process-wide static debug log. While the flag is on, messages are queued and written to the
    /// file by background flushes; the flag is read from the registry at Init.
    /// </summary>
    public class DebugLog
    {
        #region Constants and variables

        /// <summary>
        /// Written into the log on each initialization so the log shows which logger wrote it.
        /// </summary>
        private static readonly string version = "2.8";

        /// <summary>
        /// The flag indicates whether debug is enabled [manual]
        /// </summary>
        private static bool m_IsDebug = false;

        /// <summary>
        /// The flag indicates whether the log file is new/doesn't exist. [manual]
        /// </summary>
        private static bool m_IsNewLogFileCreated = false;

        /// <summary>
        /// Where to put the debug log
        /// </summary>
        private static string m_LogFolder = string.Empty;

        /// <summary>
        /// The reg key for IsDebug Flag.
        /// It's a registry folder that needs to be writable.  
        /// It contains the debug flag as a registry name-value pair.
        /// </summary>
        private static RegistryKey m_DebugFlagRegkey;

        /// <summary>
        /// Logging indentation
        /// </summary>
        private static int m_IndentCount = 0;
        private static string m_IndentStr = string.Empty;

        /// <summary>
        /// FullName of Debug Logs
        /// </summary>
        private static string m_logFileFullName;

        /// <summary>
        /// Set while one flush owns the file; other flushes either wait or return.
        /// </summary>
        private static volatile bool m_FlushEntered = false;
        /// <summary>
        /// Guards m_Messages, the indent state and the file writes; a flush holds it for its whole
        /// write loop.
        /// </summary>
        private static object MessageLock = new object();
        private static object FlushEnterLock = new object();

        /// <summary>
        /// The messages.
        /// </summary>
        private static ObservableCollection<string> m_Messages;

        /// <summary>
        /// The registry path for storing the debug flag (without HKEY_LOCAL_MACHINE).
        /// </summary>
        private static string m_DebugFlagRegKeyPath = string.Empty;

        public static string DebugFlagRegKeyPath
        {
            get { return m_DebugFlagRegKeyPath; }
            set { m_DebugFlagRegKeyPath = value; }
        }

        /// <summary>
        /// The pid of this process, if needed.
        /// </summary>
        private static string PIDPrefix = string.Empty;

        #endregion Constants and variables

        #region Public property

        ///<summary>
        /// LogFolder
        /// If not set, IXVEVO SF folder will be used.
        ///</summary>
        public static string LogFolder
        {
            get { return m_LogFolder; }
            set { m_LogFolder = value; }
        }

        /// <summary>
        /// The FullName of Logfile (including the PATH)
        /// If you want to open/get last line of log, you MUST used this FullName to open your log
        /// </summary>
        public static string LogFile
        {
            get { return m_logFileFullName; }
        }

        /// <summary>
        /// Check to see if a new log file has been created.
        /// </summary>
        public static bool IsNewLogFileCreated
        {
            get { return m_IsNewLogFileCreated; }
            set { m_IsNewLogFileCreated = value; } // Shouldn't be used in app code. Just here for completeness.
        }
        /// <summary>
        /// DebugLog.IsDebug - Property to Set/Get IsDebug (true/false) flag
        /// </summary>
        public static bool IsDebug
        {
            get { return m_IsDebug; }
            set
            {
                // Also stored as the string "True" or "False" so the next Init reads it back; the
                // write fails silently when the key was only opened read-only.
                m_IsDebug = value;
                if (m_DebugFlagRegkey != null)
                {
                    try
                    {
                        m_DebugFlagRegkey.SetValue("debug", m_IsDebug.ToString());
                        m_DebugFlagRegkey.Flush();
                    }
                    catch (Exception)
                    {
                    }
                }
                // Turning the flag on after Init creates the queue and writes the version line;
                // passing false leaves an existing pid prefix in place.
                InitializeLog(false);
            }
        }

        /// <summary>
        /// flush flag
        /// </summary>
        private static bool FlushEntered
        {
            get
            {
                lock (FlushEnterLock)
                {
                    return m_FlushEntered;
                }
            }
            set
            {
                lock (FlushEnterLock)
                {
                    m_FlushEntered = value;
                }
            }
        }
        #endregion Public property

        #region internal functions

        /// <summary>
        /// AppendSpeicalLineInLog
        /// Add a line to DebugLog ( didn't control by isDebug flag )
        /// </summary>
        /// <param name="str"></param>
        public static void AppendSpeicalLineInLog(string str)
        {
            try
            {
                lock (MessageLock)
                {
                    // While debug is on, the line joins the queue so it stays in order with the
                    // other messages.
                    if (m_IsDebug)
                    {
                        m_Messages.Add(str);
                    }
                    else
                    {
                        // Nothing flushes the messages while the flag is off: write the line straight to the log.
                        Directory.CreateDirectory(m_LogFolder);
                        File.AppendAllText(m_logFileFullName, str + Environment.NewLine);
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    // Before Init the log path is null, so the append throws and ends up here.
                    recordDebuglogExceptions("AppendSpeicalLineInLog", ex);
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Records exceptions that occur during debuglog functionality.
        /// </summary>
        /// <param name="context">The relevant context.</param>
        /// <param name="exp">The exception to record.</param>
        private static void recordDebuglogExceptions(string context, Exception exp)
        {
            // With no log folder set, Path.Combine yields a bare file name and the file lands in
            // the current working directory. This call can throw too, so every caller wraps it.
            File.AppendAllText(
                Path.Combine(m_LogFolder, "DebugLogException.txt"),
                DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) +
                " in " + context + ": " + exp.ToString() +
                "; m_LogFolder=" + m_LogFolder + Environment.NewLine);
        }

        /// <summary>
        /// AppendSpeicalPreLineInLog
        /// Attach one line to end of previous line in DebugLog ( didn't control by isDebug flag )
        /// </summary>
        /// <param name="str">Str For Attach</param>
        public static void AppendSpeicalPreLineInLog(string str)
        {
            try
            {
                lock (MessageLock)
                {
                    // Only a line still waiting in the queue can be extended; once flushed, the
                    // text goes on a new line with a note.
                    if (m_IsDebug && m_Messages.Count >= 1)
                    {
                        // Replacing the item raises CollectionChanged, so a flush is scheduled
                        // just as for an added line.
                        m_Messages[m_Messages.Count - 1] += str;
                    }
                    else
                    {
                        AppendSpeicalLineInLog(str + " (Failed to Append to the previous line)");
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    recordDebuglogExceptions("AppendSpeicalPreLineInLog", ex);
                }
                catch (Exception)
                {
                    // catch and ignore exceptions thrown while reporting other exceptions
                    // this catch clause is needed for the calling method
                }
            }
        }

        /// <summary>
        /// Init - Initializes DebugLog to a specified folder and logFileName and sets to user for read-write and delete permissions
        /// Containing folder will be created/verified as is done in LogEvent().  The file itself will be deleted and recreated to set permissions.
        /// </summary>
        /// <param name="logFileName">Log file name without the extension</param>
        /// <param name="clearLog">Clear the log</param>
        public static void Init(string logFileName, bool clearLog)
        {
            Init(string.Empty, string.Empty, logFileName, clearLog, false);
        }

        /// <summary>
        /// Init - Initializes DebugLog to a specified folder and logFileName and sets to user for read-write and delete permissions
        /// Containing folder will be created/verified as is done in LogEvent().  The file itself will be deleted and recreated to set permissions.
        /// </summary>
        /// <param name="debugFlagRegKeyPath">Registry key folder that needs to be writable.  Contains the debug flag as a reg name-value pair.</param>
        /// <param name="logFolder">Full path of log folder</param>
        /// <param name="logFileName">Log file name without the extension</param>
        /// <param name="clearLog">Clear the log</param>
        public static void Init(string debugFlagRegKeyPath, string logFolder, string logFileName, bool clearLog)
        {
            Init(debugFlagRegKeyPath, logFolder, logFileName, clearLog, false);
        }

        /// <summary>
        /// Init - Initializes DebugLog to a specified folder and logFileName and sets to user for read-write and delete permissions
        /// Containing folder will be created/verified as is done in LogEvent().  The file itself will be deleted and recreated to set permissions.
        /// </summary>
        /// <param name="logFileName">Log file name without the extension</param>
        /// <param name="clearLog">Clear the log</param>
        /// <param name="usePIDPrefix">if this is true, a prefix of pid will be added to each line of debug log.</param>
        public static void Init(string logFileName, bool clearLog = false, bool usePIDPrefix = false)
        {
            Init(string.Empty, string.Empty, logFileName, clearLog, usePIDPrefix);
        }

        /// <summary>
        /// Log the main info with Entry assembly & Executing assembly.
        /// </summary>
        /// <param name="entryAssemblyName">The name of entry assembly</param>
        /// <param name="executingAssemblyName">The name of executing assembly</param>
        /// <param name="productVersion">Product version</param>
        /// <param name="isBegin">Begin</param>
        public static void LogWithProductInfo(string entryAssemblyName, string executingAssemblyName, string productVersion, bool isBegin = true)
        {
            // The End marker is followed by an extra line break, leaving a blank line after it.
            string beginOrEnd = isBegin ? "Begin" : "End";
            string prefix = isBegin ? "" : Environment.NewLine;
            DebugLog.LogDebugMessage("===== " + beginOrEnd + ": [Entry assembly: " + entryAssemblyName + "]; [Executing assembly: "
                + executingAssemblyName + ", Ver " + productVersion + "] =====" + prefix,
                DebugLog.IndentType.None);
        }

        /// <summary>
        /// Init - Initializes DebugLog to a specified folder and logFileName and sets to user for read-write and delete permissions
        /// Containing folder will be created/verified as is done in LogEvent().  The file itself will be deleted and recreated to set permissions.
        /// </summary>
        /// <param name="debugFlagRegKeyPath">Registry key folder that needs to be writable.  Contains the debug flag as a reg name-value pair.</param>
        /// <param name="logFolder">Full path of log folder</param>
        /// <param name="logFileName">Log file name without the extension</param>
        /// <param name="clearLog">Clear the log</param>
        /// <param name="usePIDPrefix">if this is true, a prefix of pid will be added to each line of debug log.</param>
        public static void Init(string debugFlagRegKeyPath, string logFolder, string logFileName, bool clearLog = false, bool usePIDPrefix = false)
        {
            //Initialize the debugflag registry

            if (!string.IsNullOrEmpty(debugFlagRegKeyPath))
            {
                // Non-empty arguments replace the stored values; empty ones keep what an earlier
                // Init or the property set, or fall back to the defaults.
                m_DebugFlagRegKeyPath = debugFlagRegKeyPath;
            }
            else if (m_DebugFlagRegKeyPath == string.Empty)
            {
                // On 64-bit Windows the default path includes Wow6432Node.
                m_DebugFlagRegKeyPath = @"Software\" +
                    (CustomProtocol.Is64Bit() ? @"Wow6432Node\" :
                    string.Empty) +
                    @"MellaDor\HPSATest";
            }
            debugFlagRegKeyPath = m_DebugFlagRegKeyPath;

            if (!string.IsNullOrEmpty(logFolder))
            {
                m_LogFolder = logFolder;
            }
            else if (m_LogFolder == string.Empty)
            {
                m_LogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"MellaDor\IXVEVO Support Framework\Debug");
            }
            logFolder = m_LogFolder;

            // OpenSubKey returns null for a missing key without throwing; the read-only retry
            // covers only the case where opening for write throws.
            try
            {
                //Attempt to open for write
                m_DebugFlagRegkey = Registry.LocalMachine.OpenSubKey(debugFlagRegKeyPath, true);
            }
            catch (Exception)
            {
                // Failed to open for write... try to open for read-o
                try
                {
                    m_DebugFlagRegkey = Registry.LocalMachine.OpenSubKey(debugFlagRegKeyPath, false);
                }
                catch (Exception)
                {
                    //Still no luck...ignore
                }
            }

            //If the regkey exists, see if it has a debug value to set
            if (m_DebugFlagRegkey != null)
            {
                // The stored value must parse as a boolean ("True" or "False", any case), or Init
                // throws here; a missing value means off.
                m_IsDebug = Convert.ToBoolean(m_DebugFlagRegkey.GetValue("debug", "False"));
            }


            // Example: folder C:\Logs and name "app" give C:\Logs\app.log.
            m_logFileFullName = Path.Combine(logFolder, logFileName + ".log");

            // If the folder cannot be created, Init returns before InitializeLog, so no queue
            // exists and later LogDebugMessage calls drop their text in its catch.
            if (m_IsDebug)
            {
                try
                {
                    //Be sure the containing folder exists.  If not, create it.
                    if (Directory.Exists(logFolder) == false)
                    {
                        Directory.CreateDirectory(logFolder);
                    }
                }
                catch (Exception)
                {   //Just give up if we can't create the folder.
                    //Logging will not succeed later, but nothing more to do here.
                    return;
                }
            }
            // If clearing log, delete the existing log
            if (clearLog && File.Exists(m_logFileFullName))
            {
                try
                {
                    File.Delete(m_logFileFullName);
                }
                catch (Exception)
                {
                    //Do Nothing
                }
            }

            //Reset the log file for debug to run in current user.            
            InitializeLog(usePIDPrefix);

        }

        /// <summary>
        /// initialize the debug log.
        /// </summary>
        private static void InitializeLog(bool usePIDPrefix = false)
        {
            // Does nothing while the flag is off, so an Init with debug off creates no queue.
            if (m_IsDebug)
            {
                try
                {
                    //Be sure the containing folder exists: the flag may have been set after Init.
                    Directory.CreateDirectory(m_LogFolder);
                }
                catch (Exception)
                {
                    //Logging will not succeed later, but nothing more to do here.
                }

                // Once set, the prefix stays for the life of the process and is placed after the
                // timestamp of each queued line.
                if (usePIDPrefix)
                {
                    //NOTE: this is a fix for the scenario that there are multiple instances.
                    PIDPrefix = " pid(" + System.Diagnostics.Process.GetCurrentProcess().Id.ToString() + ")";
                }

                //Create a collection that can be used to record the messages. Set so we can monitor
                //changes to the collection.  When changed, we will flush the contents of the collection.
                //Once made, it is kept, so that the messages still waiting are not lost.
                lock (MessageLock)
                {
                    // Kept across re-initialization so queued messages and the single event
                    // subscription survive; a second subscription would start two flush threads
                    // per change.
                    if (m_Messages == null)
                    {
                        m_Messages = new ObservableCollection<string>();
                        m_Messages.CollectionChanged += new NotifyCollectionChangedEventHandler(_messages_CollectionChanged);
                    }
                }

                //This creates a blank spot in the log.
                LogDebugMessage(null);

                //Flush to the log to save the blank spot and to start collection for the next log file
                FlushNoWait();

                //Upon successful initialization, show the version so we know what is in use
                LogDebugMessage("============ DebugLog version: " + DebugLog.version + " ============", DebugLog.IndentType.None);
            }
        }

        /// <summary>
        /// _messages_CollectionChanged - Used to monitor changes to the collection so we can flush the contents when it changes.
        /// This allows us to have logging messages that are not in sequence, but will not hold up the calling program to flush the contents
        /// of the message collection.
        /// </summary>
        /// <param name="sender">The object we are using to monitor the collection we are interested in.  Collection events will be raised through the sender.</param>
        /// <param name="e">The arguments for the changes to the monitored object.</param>
        private static void _messages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every add, remove or replace starts a thread, including the RemoveAt calls inside
            // Flush; those threads find FlushEntered set and return at once.
            new Thread(new ThreadStart(FlushNoWait)).Start();
        }

        private static void FlushNoWait()
        {
            Flush(false);
        }


        /// <summary>
        /// Flush 
        /// Public/Manual Flush Method that may be used, but NOT Required to use!
        /// </summary>
        public static void Flush(bool waitForFlush = true)
        {
            // Nothing is written while the flag is off; queued messages stay in memory until the
            // flag is turned on and InitializeLog flushes them.
            if (m_IsDebug)
            {
                //Check to see if we are already flushing out messages
                //This can happen for 2 reasons, 
                //  1. The user put this call in their code (incorrect as flush can be called if isDebug is true, but not relevant as the collection is empty.
                //  2. A previous message was waiting to flush out and the collection was modified during the flush.
                // *** In the case that the log file is locked, we loop/confinue to check until we succeed ***
                if (FlushEntered)
                {
                    int counter = 0;
                    // Waits in 5 ms steps, pumping window messages so a UI-thread caller stays
                    // responsive, for at most 1000 steps (5000 ms counted, not measured); if the
                    // other flush is still running after that, it returns.
                    if (waitForFlush)
                    {
                        while (FlushEntered)
                        {
                            Thread.Sleep(5);
                            Application.DoEvents();
                            counter += 5;
                            if (counter >= 5000)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                if (FlushEntered)
                {
                    return;
                }
                // Two callers can both get past the check above; MessageLock below is what keeps
                // their lines from interleaving.
                FlushEntered = true;
                try
                {
                    //This method could be called from any thread in user code.  
                    //We only allow 1 caller writing to this thread to keep the message collection in its proper order.
                    bool IsFileLocked = false;

                    // Note: if the file is locked, sleep between flushes to let the lock release
                    for (int tryCount = 0; tryCount < 15; tryCount++)
                    {
                        try
                        {
                            // Threads that add messages block on this lock during the write, so
                            // the file receives lines in queue order.
                            lock (MessageLock)
                            {
                                // Checked before the StreamWriter opens, because opening in append
                                // mode creates the file.
                                m_IsNewLogFileCreated = !File.Exists(m_logFileFullName); // set it in case caller need it to know if the log file has to be created

                                using (StreamWriter logFile = new StreamWriter(m_logFileFullName, true))
                                {
                                    //Add debug messages until there are no more.  If object added to list while writing, this loop
                                    //will catch changes that happen prior to exiting this lock and releasing to the next loog entry.
                                    //Being in the lock here will serially write the changes to the log.  If not lock, items may be added
                                    //to the log file during the change monitor call.
                                    int MessagesCount = m_Messages.Count;
                                    while (MessagesCount > 0)
                                    {
                                        string str = m_Messages[0];
                                        // Lines leave the queue before they are written, so a line
                                        // already taken out is not retried if the write fails.
                                        m_Messages.RemoveAt(0);   //remove the item we just logged.
                                        logFile.WriteLine(str);
                                        MessagesCount = m_Messages.Count;
                                    }
                                    logFile.Flush();
                                    logFile.Close();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                IsFileLocked = true;
                                // A failed open, as when another process holds the file, is
                                // retried up to 15 times about 5 ms apart; only the last failure
                                // is recorded.
                                Thread.Sleep(5);
                                // ignore the exception and continue
                                // except on the last try, record the exception (if another exception is being handled, abandon recording the new exception)
                                // note: this is because file lock generates an exception
                                if (tryCount == 14)
                                {
                                    recordDebuglogExceptions("Flush", ex);
                                }
                            }
                            catch (Exception)
                            {
                                // catch and ignore exceptions thrown while reporting other exceptions
                            }
                        }
                        if (IsFileLocked == false)
                        {
                            break;
                        }
                    }
                }
                finally
                {
                    // Always cleared, even after every attempt failed, so a later flush can try
                    // again.
                    FlushEntered = false;
                }
            }
        }

        public static void AddFileSecurity(string FileOrFolderName)
        {
            try
            {
                // Grants the built-in Users group full control on the file or folder; a path that
                // does not exist is left alone and all errors are ignored.
                FileSystemAccessRule rule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.FullControl, AccessControlType.Allow);
                if (File.Exists(FileOrFolderName))
                {
                    FileSecurity fileSecurity = File.GetAccessControl(FileOrFolderName);
                    fileSecurity.AddAccessRule(rule);
                    File.SetAccessControl(FileOrFolderName, fileSecurity);
                }
                else if (Directory.Exists(FileOrFolderName))
                {
                    DirectorySecurity dirSecurity = Directory.GetAccessControl(FileOrFolderName);
                    dirSecurity.AddAccessRule(rule);
                    Directory.SetAccessControl(FileOrFolderName, dirSecurity);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// DebugLog.LogDebugMessage(string logMessage, DebugLog.IndentType indent = DebugLog.IndentType.None) - Logs a string of text with optional indenting or out-denting.
        /// </summary>
        /// <param name="logMessage">The string to be logged</param>
        /// <param name="indent">Indicates if the message should indent or out-dent before or after logging the message.</param>
        public static void LogDebugMessage(string logMessage, DebugLog.IndentType indent = DebugLog.IndentType.None)
        {
            //Ignore all of this processing unless we have the debug flag set to TRUE
            if (m_IsDebug == false)
            {
                return;
            }

            lock (MessageLock)
            {
                // Indent takes effect after this message and Outdent before it. Example: at level
                // 0 an Indent message prints unindented and the following lines get two spaces;
                // the matching Outdent message prints unindented again.
                if (indent == DebugLog.IndentType.Indent)
                {
                    m_IndentCount += 2;
                }
                else if (indent == DebugLog.IndentType.Outdent)
                {
                    m_IndentCount -= 2;
                    // Extra outdents stop at zero instead of going negative.
                    if (m_IndentCount < 0)
                    {
                        m_IndentCount = 0;
                    }
                    m_IndentStr = m_IndentCount > 0 ? string.Empty.PadRight(m_IndentCount) : string.Empty;
                }

                try
                {
                    // A null message changes only the indent state.
                    if (logMessage != null)
                    {
                        // Adding raises CollectionChanged while the lock is held; the flush thread
                        // it starts waits until the lock is released.
                        m_Messages.Add(DateTime.Now.ToString() + PIDPrefix + ": " + m_IndentStr + logMessage);
                    }
                }
                catch
                {
                    // Do nothing.  Just don't break the main code
                }

                if (indent == DebugLog.IndentType.Indent)
                {
                    m_IndentStr = string.Empty.PadRight(m_IndentCount);
                }
            }
        }

        /// <summary>
        /// DebugLog.IndentType - Enumeration for tracking Indent/OutDent calls.
        /// </summary>
        public enum IndentType
        {
            None = 0,
            Indent = 1,
            Outdent = 2
        }
        #endregion internal functions
    }
}

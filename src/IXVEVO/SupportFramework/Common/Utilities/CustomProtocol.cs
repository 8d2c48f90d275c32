/*
 * Registers and removes a custom URL protocol that launches a given executable. Registration
 * writes the protocol's command under HKEY_CLASSES_ROOT, sets WarnOnOpen to 0 under the Internet
 * Explorer ProtocolExecute key, and adds or reuses an ElevationPolicy entry naming the executable.
 * When Is64Bit reports a 64-bit system, the last two steps are repeated under Wow6432Node. Removal
 * deletes those keys and also removes the protocol's entry from a browser profile's handlers.json.
 * Errors are caught and appended to a static text log, which the DebugLog property returns and
 * then clears.
 */
using Microsoft.Win32;
using System;
using System.IO;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// The class of registering\unregistering URL Protocol
    /// </summary>
    public class CustomProtocol
    {
        #region Internal Variables

        /// <summary>
        /// Null means nothing has been logged since the last read of DebugLog.
        /// </summary>
        static string debugLog;

        #endregion Internal Variables

        #region Private Methods

        /// <summary>
        /// Log the string for debug.
        /// </summary>
        /// <param name="msg">The string to be logging.</param>
        static void LogInternal(string msg)
        {
            // The first message after a read starts the text with a begin marker.
            if (debugLog == null)
            {
                debugLog = "---CustomProtocol logging begin---\r\n";
            }
            // Each entry is the local time, a tab, the message and CRLF, appended to one growing
            // string.
            debugLog += DateTime.Now.ToString() + ": \t" + msg + "\r\n";
        }

        /// <summary>
        /// Returns the collected log text and clears it.
        /// </summary>
        public static string DebugLog
        {
            get
            {
                // If nothing was logged, debugLog is null, and concatenation treats it as empty,
                // so only the end marker is returned.
                string log = debugLog + DateTime.Now.ToString() + ": ---CustomProtocol logging end---";
                // Reading drains the log, so a second read returns only a fresh end marker.
                debugLog = null;
                return log;
            }
        }

        /// <summary>
        /// Disable the warning window with "open or cancel"
        /// </summary>
        /// <param name="regPath"></param>
        static void disableOpenWarning(string regPath)
        {
            try
            {
                // Remove warning prompt by the way from http://blogs.msdn.com/b/ieinternals/archive/2010/09/14/how-websites-can-avoid-the-links-are-not-safe-prompt-by-enabling-protected-mode-in-internet-explorer.aspx
                RegistryKey warningKey = Registry.LocalMachine.OpenSubKey(regPath, true);
                // OpenSubKey returns null when the key is missing, so it is created instead;
                // CreateSubKey returns the key writable.
                if (warningKey == null)
                {
                    warningKey = Registry.LocalMachine.CreateSubKey(regPath);
                }
                // Written as a DWORD 0. A failure here, for example from missing rights on HKLM,
                // is only logged, so RegisterUrlProtocol still returns true.
                warningKey.SetValue("WarnOnOpen", 0x0, RegistryValueKind.DWord);
                warningKey.Close();
            }
            catch (Exception ex)
            {
                LogInternal(string.Format("exception in method disableOpenWarning: {0}", ex.Message));
            }

        }

        /// <summary>
        /// Insert or remove the security warning registry for launching appliction
        /// </summary>
        /// <param name="regPath"></param>
        /// <param name="exePath"></param>
        /// <param name="addKey"></param>
        static void AddOrRemoveSecurityWarningKey(string regPath, string exePath, bool addKey)
        {
            try
            {
                string warningKeyName = null;
                // Splits at the last backslash: "C:\App\tool.exe" gives AppName "tool.exe" and
                // AppPath "C:\App". Without a backslash the next line's Substring throws, the
                // catch logs it, and nothing is written.
                string strFileName = exePath.Substring(exePath.LastIndexOf("\\") + 1);
                string strFilePath = exePath.Substring(0, exePath.LastIndexOf("\\"));

                // If the policy key does not exist, this is null and GetSubKeyNames throws, so the
                // catch logs it and no entry is added or removed.
                using (RegistryKey warningKeyPath = Registry.LocalMachine.OpenSubKey(regPath, true))
                {
                    RegistryKey warningKey = null;

                    // if we find the warning key, use that one and don't create a new one
                    bool keyExists = false;
                    // Finds an existing entry by comparing only the file name with AppName
                    // (case-sensitive), so an entry for the same file name in another folder is
                    // reused and its AppPath is overwritten.
                    foreach (string subkeyName in warningKeyPath.GetSubKeyNames())
                    {
                        warningKeyName = subkeyName;
                        warningKey = Registry.LocalMachine.OpenSubKey(regPath + "\\" + warningKeyName);
                        // The match is kept open read-only, which is enough for removal because
                        // deletion goes through the writable parent.
                        if (warningKey != null && (warningKey.GetValue("AppName", string.Empty).ToString() == strFileName))
                        {
                            LogInternal("Elevation key exists at " + regPath + "\\" + warningKeyName);
                            keyExists = true;
                            break;
                        }
                        // Non-matching keys are closed at once; after the loop, warningKeyName may
                        // name the last key scanned, but warningKey is null, so it is not used.
                        warningKey?.Close();
                        warningKey = null;
                    }

                    if (keyExists)
                    {
                        if (addKey)
                        {
                            // Reopened writable, because the scan opened it read-only and SetValue
                            // below needs write access.
                            warningKey.Close();
                            warningKey = Registry.LocalMachine.OpenSubKey(regPath + "\\" + warningKeyName, true);
                        }
                    }
                    else
                    {
                        if (addKey)
                        {
                            LogInternal("Elevation key didnt exist, so creating new one");
                            // New entries get a braced GUID as their subkey name, e.g. "{…}", so
                            // they never collide with existing ones.
                            warningKeyName = "{" + Guid.NewGuid().ToString() + "}";
                            warningKey = Registry.LocalMachine.CreateSubKey(regPath + "\\" + warningKeyName);
                        }
                    }

                    // Null here means removal was requested and no matching entry exists, so
                    // nothing is done.
                    if (warningKey != null)
                    {
                        if (addKey)
                        {
                            LogInternal("Setting app settings at " + regPath + "\\" + warningKeyName);
                            warningKey.SetValue("AppName", strFileName);
                            warningKey.SetValue("AppPath", strFilePath);
                            // Policy is written as DWORD 3 alongside the executable's name and
                            // folder.
                            warningKey.SetValue("Policy", 0x3, RegistryValueKind.DWord);
                            warningKey.Close();
                        }
                        else
                        {
                            LogInternal("Deleting elevation key from " + regPath + "\\" + warningKeyName);
                            warningKey.Close();
                            // The child handle is closed first, and the subtree is then deleted
                            // through the parent opened writable at the top.
                            warningKeyPath.DeleteSubKeyTree(warningKeyName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogInternal(string.Format("exception in method AddOrRemoveSecurityWarningKey: {0}", ex.Message));
            }
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Register the URL Protocol
        /// URL protocol is in registry HKEY_CLASSES_ROOT. And HKEY_CLASSES_ROOT is 
        /// Merge of HKEY_LOCAL_MACHINE\Software\Classes and HKEY_CURRENT_USER\Software\Classes
        /// Following write to HKLM should be separated from HKCU for not copy URL protocol to every user
        /// http://msdn.microsoft.com/en-us/library/ms724475(VS.85).aspx
        /// </summary>
        /// <param name="UrlProtocol">URLProtocol</param>
        /// <param name="exePath">Exe path</param>
        /// <returns>true for success, false for failure</returns>
        public static bool RegisterUrlProtocol(string UrlProtocol, string exePath)
        {
            // Returns false only when the HKEY_CLASSES_ROOT writes throw; the warning and
            // elevation helpers swallow their own errors, so failures there still return true.
            try
            {
                // Opened writable so an existing registration is overwritten in place rather than
                // recreated.
                RegistryKey rk = Registry.ClassesRoot.OpenSubKey(UrlProtocol, true);
                if (rk == null)
                {
                    rk = Registry.ClassesRoot.CreateSubKey(UrlProtocol);
                }
                rk.SetValue("", "URL: " + UrlProtocol + " Protocol");
                // The empty "URL Protocol" value is what marks the key as a URL protocol handler
                // in Windows.
                rk.SetValue("URL Protocol", "");
                RegistryKey protocolKey = rk;
                // CreateSubKey opens or creates all three nested levels in one call; protocolKey
                // keeps the parent so it can be closed.
                rk = rk.CreateSubKey("shell\\open\\command");
                protocolKey.Close();
                // For exePath C:\App\tool.exe the command becomes "C:\App\tool.exe" %1, and
                // Windows substitutes the invoked URL for %1.
                rk.SetValue("", "\"" + exePath + "\" %1");
                if (rk != null)
                {
                    rk.Close();
                }

                disableOpenWarning("Software\\Microsoft\\Internet Explorer\\ProtocolExecute\\" + UrlProtocol);
                // On a 64-bit system the 32-bit registry view under Wow6432Node gets the same
                // settings.
                if (Is64Bit())
                {
                    disableOpenWarning("Software\\Wow6432Node\\Microsoft\\Internet Explorer\\ProtocolExecute\\" + UrlProtocol);
                }

                AddOrRemoveSecurityWarningKey("Software\\Microsoft\\Internet Explorer\\Low Rights\\ElevationPolicy", exePath, true);
                if (Is64Bit())
                {
                    AddOrRemoveSecurityWarningKey("Software\\Wow6432Node\\Microsoft\\Internet Explorer\\Low Rights\\ElevationPolicy", exePath, true);
                }

                return true;
            }
            catch (Exception ex)
            {
                LogInternal("RegisterUrlProtocol error: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Unregister the customer URL protocol.
        /// </summary>
        /// <param name="UrlProtocol">CustomerURLProtocol.</param>
        public static void UnregisterUrlProtocol(string UrlProtocol, string exePath)
        {
            try
            {
                // The false argument makes each delete a no-op when the key is already absent, so
                // unregistering twice does not fail.
                Registry.ClassesRoot.DeleteSubKeyTree(UrlProtocol, false);
                Registry.LocalMachine.DeleteSubKeyTree("Software\\Microsoft\\Internet Explorer\\ProtocolExecute\\" + UrlProtocol, false);
                if (Is64Bit())
                {
                    Registry.LocalMachine.DeleteSubKeyTree("Software\\Wow6432Node\\Microsoft\\Internet Explorer\\ProtocolExecute\\" + UrlProtocol, false);
                }

                AddOrRemoveSecurityWarningKey("Software\\Microsoft\\Internet Explorer\\Low Rights\\ElevationPolicy", exePath, false);
                if (Is64Bit())
                {
                    AddOrRemoveSecurityWarningKey("Software\\Wow6432Node\\Microsoft\\Internet Explorer\\Low Rights\\ElevationPolicy", exePath, false);
                }

                // The name is wrapped in quotes, e.g. myproto becomes "myproto", to match the JSON
                // property name in the handlers file.
                ClearFirefox("\"" + UrlProtocol + "\"");
            }
            catch (Exception ex)
            {
                LogInternal("UnregisterUrlProtocol error: " + ex.Message);
            }
        }

        /// <summary>
        /// Detects whether the current operating system is x64.
        /// </summary>
        /// <returns>True or false.</returns>
        public static bool Is64Bit()
        {
            // Checks for notepad.exe in syswow64 on the system drive: SystemDirectory
            // C:\Windows\system32 gives root C:\ and the path C:\windows\syswow64\notepad.exe.
            return File.Exists(Path.GetPathRoot(Environment.SystemDirectory) + "windows\\syswow64\\notepad.exe");
        }

        /// <summary>
        /// Removes the protocol's handler entry from the Firefox handlers file.
        /// </summary>
        private static void ClearFirefox(string customerProtocol)
        {
            try
            {
                // GetHandlersPath returns an empty string when nothing is found, and File.Exists
                // is false for it, so the method returns early.
                string handlersFile = GetHandlersPath();
                if (!File.Exists(handlersFile))
                    return;
                string content = File.ReadAllText(handlersFile);
                if (string.IsNullOrEmpty(content))
                    return;

                //Record the offset and length of the handler content text, and delete it.
                int start = content.IndexOf(customerProtocol.ToLowerInvariant());
                // The search text is lowercased; a match at index 0 is ignored, since start must
                // be positive.
                if (start > 0)
                {
                    // The entry ends at the first closing brace after the name, so for
                    // `{"a":{…},"myproto":{"action":2}}` the removed text is
                    // `,"myproto":{"action":2}`.
                    int end = content.IndexOf("}", start);
                    if (end > start)
                    {
                        // A preceding comma is removed too, so the remaining list stays
                        // comma-separated.
                        if (content[start - 1] == ',')
                            start--;
                        string deletedStr = content.Substring(start, end - start + 1);
                        // Replace removes every occurrence of that exact text, not only the one
                        // found.
                        content = content.Replace(deletedStr, "");
                        File.WriteAllText(handlersFile, content);
                    }
                }
            }
            catch (Exception ex)
            {
                LogInternal("Program - ClearFirefox() - Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Return the handlers path of Firefox folder.
        /// </summary>
        /// <returns></returns>
        public static string GetHandlersPath()
        {
            // Each missing step (the Mozilla folder, the firefox folder, profiles.ini, or a
            // non-empty file) returns an empty string rather than throwing.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mozilla");
            if (!Directory.Exists(path))
                return string.Empty;

            string ffPath = Path.Combine(path, "firefox");
            if (!Directory.Exists(ffPath))
                return string.Empty;

            string profilePath = Path.Combine(ffPath, "profiles.ini");
            if (!File.Exists(profilePath))
                return string.Empty;

            string[] lines = File.ReadAllLines(profilePath);
            if ((lines == null) || (lines.Length == 0))
                return string.Empty;

            // Profiles are tried in file order, and the first one with an existing handlers.json
            // wins.
            for (int j = 0; j < lines.Length; j++)
            {
                string line = lines[j];
                if (!string.IsNullOrEmpty(line))
                {
                    if (line.Contains("Path="))
                    {
                        // Takes the text after the first "="; for a relative value such as
                        // "Profiles/abc.default" it is combined under the firefox folder, while an
                        // absolute value is used as-is because Path.Combine keeps a rooted second
                        // path.
                        string profileFolder = line.Split(new string[] { "=" }, StringSplitOptions.None)[1];
                        string handlerPath = Path.Combine(Path.Combine(ffPath, profileFolder), "handlers.json");
                        if (File.Exists(handlerPath))
                            return handlerPath;
                    }
                }
            }

            return string.Empty;
        }

        #endregion Public Methods
    }

}

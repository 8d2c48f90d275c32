/*
 * Registers and removes the app's custom URL protocol and its related registry markers. The
 * constructor runs CommandLineParser.ParseCommandLine on the process arguments and records a
 * rejection or exception in ParsingError; on success it keeps the executing assembly's path, which
 * the protocol calls receive. Each Requested method acts only when the parser set its matching
 * flag, then writes or deletes values under a local-machine key and sets or clears a present key
 * through PsdrCheckFactory. Every step catches its own exceptions and logs them only when debug
 * logging is on.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using System;
using System.Reflection;
using HP.OCF.Common.Factory;

using Debug = IXVEVO.SupportFramework.Common.Utilities.DebugLog;

namespace BelnoBex.Utils
{
    class CustomProtocolManager
    {
        private string appProcessFile = null;
        private string appProcess = null;
        private string appPath = null;

        // Hive.PathToKey
        private static string _hpPath = IXVEVO.SupportFramework.Common.Utilities.HPSACommon.Set64BitPath() + CommonUtils.GetHPPath();
        /// <summary>
        /// Built once when the type is first used, from the same expression CreateRegistryEntry
        /// uses for the parent Resources key plus a final BelnoBex segment.
        /// </summary>
        private static string _keyName = "SOFTWARE\\" + _hpPath + "\\HPActiveSupport\\Resources\\BelnoBex";
        /// <summary>
        /// True when the command line was rejected or the constructor threw. The Requested methods
        /// do not read it themselves.
        /// </summary>
        public bool ParsingError
        {
            get; set;
        }

        public CustomProtocolManager()
        {
            try
            {
                if (!CommandLineParser.ParseCommandLine(Environment.GetCommandLineArgs()))
                {
                    if (Debug.IsDebug)
                    {
                        Debug.LogDebugMessage("Parse command line failed. Exit.");
                    }
                    ParsingError = true;
                    return;
                }

                // Retrieve app's process name
                appProcessFile = Assembly.GetExecutingAssembly().Location;
                // For a location such as "C:\Apps\BelnoBex.exe" this gives appProcess
                // "BelnoBex.exe" and appPath "C:\Apps\". The last four characters are then
                // removed, so appProcess becomes "BelnoBex".
                appProcess = appProcessFile.Substring(appProcessFile.LastIndexOf(@"\") + 1);
                appPath = appProcessFile.Substring(0, appProcessFile.Length - appProcess.Length);
                appProcess = appProcess.Substring(0, appProcess.Length - 4);

                // Proceed too
                ParsingError = false;
                return;
            }
            catch (Exception ex)
            {
                if (Debug.IsDebug)
                {
                    Debug.LogDebugMessage("Exception on CustomProtocolManager() => " + ex.Message);
                }
                ParsingError = true;
            }
        }


        /// <summary>
        /// Returns true only when "/Register" was parsed and RegisterUrlProtocol returned without
        /// throwing. The state-data and present-key steps run afterwards, and their failures are
        /// logged inside them without altering the result.
        /// </summary>
        public bool RegisteringActionRequested()
        {
            bool actionRequested = false;
            try
            {
                if (CommandLineParser.Register)
                {
                    // Register app's custom protocol
                    IXVEVO.SupportFramework.Common.Utilities.CustomProtocol.RegisterUrlProtocol(CommandLineParser.AppProtocolPrefix, appProcessFile);
                    if (Debug.IsDebug)
                    {
                        Debug.LogDebugMessage(IXVEVO.SupportFramework.Common.Utilities.CustomProtocol.DebugLog);
                    }
                    actionRequested = true;
                    RegisterStateDataSuppport();
                    RegisterPSDRPresent();
                }
            }
            catch (Exception ex)
            {
                if (Debug.IsDebug)
                {
                    Debug.LogDebugMessage("Exception caught on RegisteringActionRequested() => " + ex.Message);
                }
            }
            return actionRequested;
        }


        /// <summary>
        /// Follows the same pattern for "/Unregister": the protocol is removed first, then the
        /// state-data values and the present key.
        /// </summary>
        public bool UnregisteringActionRequested()
        {
            bool actionRequested = false;
            try
            {
                if (CommandLineParser.Unregister)
                {
                    // Unregister app custom protocol
                    IXVEVO.SupportFramework.Common.Utilities.CustomProtocol.UnregisterUrlProtocol(CommandLineParser.AppProtocolPrefix, appProcessFile);
                    if (Debug.IsDebug)
                    {
                        Debug.LogDebugMessage(IXVEVO.SupportFramework.Common.Utilities.CustomProtocol.DebugLog);
                    }
                    actionRequested = true;
                    UnregisterStateDataSuppport();
                    UnregisterPSDRPresent();
                }
            }
            catch (Exception ex)
            {
                if (Debug.IsDebug)
                {
                    Debug.LogDebugMessage("Exception caught on UnregisteringActionRequested() => " + ex.Message);
                }
            }

            return actionRequested;
        }


        private void RegisterStateDataSuppport()
        {
            try
            {
                // Ensures the parent Resources key exists before the app's own key is opened or
                // created. Writing under HKEY_LOCAL_MACHINE normally needs administrator rights,
                // and an access failure is caught below.
                CreateRegistryEntry();

                using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey(_keyName, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    regKey.SetValue("StateDataSupport", true);
                    regKey.SetValue("StateDataSupportVersion", "1.0.0.0");
                }
            }
            catch (Exception e)
            {
                if (Debug.IsDebug)
                {
                    Debug.LogDebugMessage("Exception in RegisterStateDataSuppport(): " + e.Message);
                }
            }
        }


        private void UnregisterStateDataSuppport()
        {
            try
            {
                // If the key or the first value is absent, the exception is caught below and the
                // remaining deletion is skipped.
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(_keyName, true))
                {
                    regKey.DeleteValue("StateDataSupport");
                    regKey.DeleteValue("StateDataSupportVersion");
                }
            }
            catch (Exception e)
            {
                if (Debug.IsDebug)
                {
                    Debug.LogDebugMessage("Exception in UnregisterStateDataSuppport(): " + e.Message);
                }
            }
        }


        private void CreateRegistryEntry()
        {
            try
            {
                string _subKeyName = "SOFTWARE\\" + IXVEVO.SupportFramework.Common.Utilities.HPSACommon.Set64BitPath() + CommonUtils.GetHPPath() + "\\HPActiveSupport\\Resources";
                // Opened writable only to test whether the key exists; the handle from either
                // OpenSubKey or CreateSubKey is closed straight away.
                RegistryKey rkResources = Registry.LocalMachine.OpenSubKey(_subKeyName, true);

                if (rkResources == null)
                {
                    rkResources = Registry.LocalMachine.CreateSubKey(_subKeyName);
                }
                rkResources.Close();
            }
            catch (Exception e)
            {
                if (Debug.IsDebug)
                {
                    Debug.LogDebugMessage("Exception in CreateRegistryEntry(): " + e.Message);
                }
            }
        }


        private void RegisterPSDRPresent()
        {
            try
            {
                // Gets an instance from PsdrCheckFactory for the given version and sets its
                // present key, passing null. UnregisterPSDRPresent asks for the same version
                // before removing the key.
                PsdrCheckFactory.GetInstance(new Version("3.2.0.0")).SetPSDRPresentKey(null);
            }
            catch (Exception e)
            {
                if (Debug.IsDebug)
                {
                    Debug.LogDebugMessage("Exception in RegisterPSDRPresent(): " + e.Message);
                }
            }
        }


        private void UnregisterPSDRPresent()
        {
            try
            {
                PsdrCheckFactory.GetInstance(new Version("3.2.0.0")).RemovePSDRPresentKey();
            }
            catch (Exception e)
            {
                if (Debug.IsDebug)
                {
                    Debug.LogDebugMessage("Exception in UnregisterPSDRPresent(): " + e.Message);
                }
            }
        }

    }
}

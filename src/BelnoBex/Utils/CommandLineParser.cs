/*
 * Parses the process arguments at startup into static flags and values that the rest of the app
 * reads directly, such as the silent, verbose and state-data switches and the launch point.
 * ParseCommandLine recognises three shapes: a custom-protocol URL whose query string carries
 * name=value pairs, a "/Register" or "/Unregister" switch, and plain launches that yield a numeric
 * launch point. Its boolean result tells the caller whether to go on, but properties set while
 * parsing keep their values even when it returns false. Nothing resets them, so a second call only
 * overwrites the fields it parses again.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using System;
using System.Reflection;

using Debug = IXVEVO.SupportFramework.Common.Utilities.DebugLog;

namespace BelnoBex.Utils
{
    class CommandLineParser
    {
        public static string AllArgs = string.Empty;
        public static string AppProtocolPrefix = "BelnoBex";
        private static string launcherprotocol = AppProtocolPrefix.ToLower() + "://";

        /// <summary>
        /// Set only by the "/Register" branch of ParseCommandLine; CustomProtocolManager reads it
        /// to decide whether to register the URL protocol.
        /// </summary>
        public static bool Register
        {
            get; set;
        }
        public static bool Unregister
        {
            get; set;
        }
        /// <summary>
        /// Kept as a string, but it is only ever assigned text that parsed as an int, or "0". If it
        /// is left empty, a protocol launch fails the final check.
        /// </summary>
        public static string LaunchPoint
        {
            get; set;
        }

        // Reset Print Spooler State Data Capability: SessionId, IsStateDataEnabled
        public static string SessionId
        {
            get; set;
        }
        public static bool IsSilentMode
        {
            get; set;
        }
        public static bool IsStateDataEnabled
        {
            get; set;
        }
        public static bool IsVerboseMode
        {
            get; set;
        }
        public static string Context
        {
            get; set;
        }
        public static string Source
        {
            get; set;
        }

        /// <summary>
        /// Parse the Request on the command line
        /// </summary>
        /// <param name="args"> String Argument: 
        /// [case Launcher] "BelnoBex://?LaunchPoint=3"
        /// [other cases]   "XX...XX.EXE" / "XX...XX.DLL" / ...
        /// </param>
        /// <returns>Boolean</returns>
        public static bool ParseCommandLine(string[] args)
        {
            char[] ampchar = { '&' };
            char[] equalchar = { '=' };

            string sParm = string.Empty;
            string sValue = string.Empty;
            string sLoweredArg = string.Empty;
            string launcher = string.Empty;
            string allParams = string.Empty;

            if (Debug.IsDebug)
            {
                Debug.LogDebugMessage("args.length=" + args.Length + "\r\nargs: " + string.Join(" ", args));
            }

            //Make sure the args parameter exists and has at least 1 value
            bool isNotEmpty = true;

            // A single null or empty element rejects the whole command line, and the method then
            // falls through to return false.
            for (int i = 0; i < args.Length; i++)
            {
                if (string.IsNullOrEmpty(args[i]))
                    isNotEmpty = false;
            }

            if (isNotEmpty == true)
            {
                for (int i = ((args.Length > 1) ? 1 : 0); i < args.Length; i++)
                {
                    allParams += args[i] + " ";
                }
                allParams = allParams.Trim();

                if (allParams.Substring(allParams.Length - 1) == "/" && !allParams.ToLower().Equals(launcherprotocol))
                    allParams = allParams.Substring(0, allParams.Length - 1);
                if (Debug.IsDebug)
                {
                    Debug.LogDebugMessage("InputParameters = " + allParams.Trim());
                }

                // The first one is the call that HPSS launches and identifies itself as the parent:
                sLoweredArg = allParams.ToLower();
                // A bare protocol with nothing after it is accepted without setting any property.
                if (sLoweredArg.Equals(launcherprotocol))
                {
                    return true;
                }
                else if (sLoweredArg.StartsWith(launcherprotocol))
                {
                    int actlen = sLoweredArg.Length; // get actual length
                    int protolen = launcherprotocol.Length; // get actual length

                    if (actlen > protolen) // Retrieve parameters
                    {
                        // The remainder is cut from allParams rather than the lowered copy, so
                        // parameter values keep their original case even though the prefix was
                        // matched case-insensitively.
                        launcher = allParams.Substring(protolen, actlen - protolen); // eliminate protocol prefix
                        if (Debug.IsDebug)
                        {
                            Debug.LogDebugMessage("Input = " + launcher);
                        }
                    }

                    // Find the beginning of the query string (the first '?' starts the params)
                    int queryStringIndex = launcher.IndexOf("?");
                    if (queryStringIndex < 0)
                    {
                        return false;
                    }

                    launcher = launcher.Substring(queryStringIndex + 1);
                    if (string.IsNullOrEmpty(launcher))
                    {
                        return true; //This is for launchpoint = 3 case, where there is no parameter but just protocol
                    }

                    //LaunchPoint=3&SessionId=123&SilentMode=False&VerboseMode=True&EnableStateData=True
                    foreach (var pair in launcher.Split(ampchar))
                    {
                        // Splitting with a limit of two keeps any further '=' inside the value,
                        // and a pair with no '=' gets an empty value. Names are matched
                        // case-insensitively, and a repeated name overwrites the earlier value.
                        var parm = pair.Split(equalchar, 2);
                        var numpm = parm.Length;
                        sParm = parm[0];
                        sValue = numpm == 1 ? "" : parm[1];

                        switch (sParm.ToLower())
                        {
                            case ("launchpoint"):
                                int aux;
                                // A non-integer launch point is ignored, which leaves LaunchPoint
                                // unset and fails the check after the loop.
                                if (int.TryParse(sValue, out aux))
                                {
                                    LaunchPoint = sValue;
                                }
                                break;
                            case ("sessionid"):
                                SessionId = sValue;
                                break;
                            case ("silentmode"):
                                // Only a case-insensitive "true" turns a switch on; "1", "yes" or
                                // an empty value all give false.
                                IsSilentMode = sValue.ToLower() == "true" ? true : false;
                                break;
                            case ("verbosemode"):
                                IsVerboseMode = sValue.ToLower() == "true" ? true : false;
                                break;
                            case ("enablestatedata"):
                                IsStateDataEnabled = sValue.ToLower() == "true" ? true : false;
                                break;
                            case ("context"):
                                Context = sValue;
                                break;
                            case ("source"):
                                Source = sValue;
                                break;
                            default:
                                if (Debug.IsDebug)
                                {
                                    Debug.LogDebugMessage("Unsupported parameter: " + sParm);
                                }
                                break;
                        }
                    }

                    bool state = true;
                    // LaunchPoint is always required. When EnableStateData is true, SessionId,
                    // Source and Context must also be non-empty, so
                    // "?LaunchPoint=3&EnableStateData=True&SessionId=1" returns false because
                    // Source and Context are missing.
                    if (string.IsNullOrEmpty(LaunchPoint) || (IsStateDataEnabled && (string.IsNullOrEmpty(SessionId) || string.IsNullOrEmpty(Source) || string.IsNullOrEmpty(Context))))
                    {
                        state = false;
                    }
                    return state;
                }
                else if (args.Length > 1 && args[1] == "/Register")
                {
                    // Reached only when the second argument is exactly "/Register". Unlike the
                    // protocol check, this comparison is case-sensitive.
                    Register = true;
                    return true; // Continue with registering because is needed.
                }
                else if (args.Length > 1 && args[1] == "/Unregister")
                {
                    Unregister = true;
                    return true; // Continue with Unregistering because is needed.
                }
                // Legacy cases are for we will remove the support of legacy launching from GUI App; or put here for log
                else if (args.Length > 1)
                {
                    // Any other multi-argument launch takes its launch point from a "/p" switch
                    // through getLaunchPoint, which defaults to "0".
                    LaunchPoint = getLaunchPoint();
                    return true;
                }
                else if (args.Length == 1 &&
                        (args[0].ToLower() == Assembly.GetExecutingAssembly().Location.ToLower() ||
                        args[0].ToLower() == Assembly.GetExecutingAssembly().GetName().Name.ToLower() ||
                        args[0].ToLower() == Assembly.GetExecutingAssembly().GetName().Name.ToLower() + ".exe"))
                {
                    // Reached when the single argument names this assembly by full path, by name,
                    // or by name plus ".exe", compared case-insensitively. Any other single
                    // argument returns false.
                    LaunchPoint = "0";
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads Environment.GetCommandLineArgs rather than the array given to ParseCommandLine,
        /// and returns the integer text after the first "/p" in any case. For example "app.exe /P
        /// 5" gives "5", "/p abc" gives "0", and a trailing "/p" with no value also gives "0".
        /// </summary>
        private static string getLaunchPoint()
        {
            string launchPoint = "0";
            string[] args = Environment.GetCommandLineArgs();

            for (int i = 0; i <= args.Length - 1; i++)
            {
                if (args[i].ToLower().Equals("/p"))
                {
                    if (args.Length > i + 1)
                    {
                        int aux = 0;
                        launchPoint = args[i + 1];
                        if (!int.TryParse(launchPoint, out aux))
                        {
                            launchPoint = "0"; // In case the value was out of range or in a bad format
                        }
                    }
                    // Only the first "/p" is considered, whether or not it had a valid value.
                    break;
                }
            }

            return launchPoint;
        }
    }
}

/*
 * Loads four DLLs from a folder named in the application's configuration file, then hands them to
 * the runtime whenever it fails to resolve an assembly by name. Load sets the current directory
 * and asks GetPSDRAssembliesPath for the probing folder. It loads each file with Assembly.LoadFrom
 * into a dictionary keyed by simple name, then registers an AssemblyResolve handler that looks
 * requested names up in that dictionary. Load has to run before any code that needs these
 * assemblies is resolved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using IXVEVO.SupportFramework.Common.Utilities;
using BelnoBex.Utils;

namespace BelnoBex.Model
{
    public static class PSDRAssemblyLoader
    {
        public static void Load()
        {
            try
            {
                // *** Create PSDR assembly file list. This files should be cleaned up in installer
                System.Collections.Generic.List<string> psdrFileList = new System.Collections.Generic.List<string>();
                psdrFileList.Add("Logging.dll");
                psdrFileList.Add("Newtonsoft.Json.dll");
                psdrFileList.Add("PrintScanDoctor.dll");
                psdrFileList.Add("RpcClient.dll");

                // *** New way to use PSDR COM object. It works on no COM-Reference mode
                System.Collections.Generic.IDictionary<string, System.Reflection.Assembly> psdrAssemblies = new System.Collections.Generic.Dictionary<string, System.Reflection.Assembly>();
                // *** Point to the directory where assemblies are deployed and load all the assemblies in first place
                Directory.SetCurrentDirectory(CommonUtils.AppPath);
                // The folder may be relative or empty. LoadFrom resolves a relative path against
                // the current directory set just above, so an empty folder means the files are
                // read straight from CommonUtils.AppPath.
                string psdrAssembliesPath = GetPSDRAssembliesPath();
                foreach (string dllName in psdrFileList)
                {
                    // Files load in list order. If one fails, the exception skips the remaining
                    // files and the resolve handler below is never registered.
                    Assembly assembly = Assembly.LoadFrom(Path.Combine(psdrAssembliesPath, dllName));
                    // Keeps the simple name before the first comma, so "Logging, Version=...,
                    // Culture=neutral" becomes "Logging", which matches AssemblyName.Name in the
                    // handler.
                    string assemblyName = assembly.FullName.Substring(0, assembly.FullName.IndexOf(","));
                    // Skipping an existing key stops Add from throwing if two files report the
                    // same simple name; the first one loaded is kept.
                    if (psdrAssemblies !=null && !psdrAssemblies.ContainsKey(assemblyName))
                    {
                        psdrAssemblies.Add(assemblyName, assembly);
                    }
                }

                // The handler closes over psdrAssemblies, so every later resolution request is
                // answered from the assemblies loaded here.
                AppDomain.CurrentDomain.AssemblyResolve += (sender, resolveEventArgs) =>
                {
                    AssemblyName aName = new AssemblyName(resolveEventArgs.Name);
                    Assembly tmpAssembly;
                    // will return false if assemblyName doesn't exist, but code path here 
                    // means assemblyName should have been loaded
                    psdrAssemblies.TryGetValue(aName.Name, out tmpAssembly);
                    // Null when the name is not in the dictionary, which tells the runtime this
                    // handler cannot supply the assembly.
                    return tmpAssembly;
                };
            }
            catch (Exception ex)
            {
                // Failures are written only to the debug log, and only when debug logging is on;
                // the caller gets no signal.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in PSDRAssemblyLoader.Load(): " + ex.Message);
                }
            }
        }
        // returns assembly folderPath
        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        private static string GetPSDRAssembliesPath()
        {
            // Stays empty when there is no config file or no probing element, or when an exception
            // is thrown before it is set; Load then reads the DLLs from the current directory.
            var folderPath = string.Empty;
            try
            {
                var assembliesConfigPath = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                if (!string.IsNullOrEmpty(assembliesConfigPath))
                {
                    if (File.Exists(assembliesConfigPath))
                    {
                        //Read AppConfig file and discover probing folder
                        var appXmlConfig = XElement.Load(assembliesConfigPath);
                        if (appXmlConfig != null)
                        {
                            XNamespace ns = "urn:schemas-microsoft-com:asm.v1";
                            // The runtime element carries no namespace, while assemblyBinding and
                            // probing must be matched in the assembly-binding namespace, or
                            // nothing is found.
                            var assemblyBinding = appXmlConfig.Descendants("runtime").Descendants(ns + "assemblyBinding").Descendants(ns + "probing");
                            if (assemblyBinding != null && assemblyBinding.Count() > 0)
                            {
                                // Takes the value of the first attribute on the first probing
                                // element, whatever that attribute is named.
                                folderPath = assemblyBinding.FirstOrDefault()?.FirstAttribute.Value;
                                // Ensures exactly one trailing backslash: a value of lib or lib\
                                // both become lib\.
                                folderPath = folderPath.TrimEnd('\\') + @"\";
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetPSDRAssembliesPath(): " + ex.Message);
                }
            }

            return folderPath;
        }
    }
}

using IXVEVO.SupportFramework.Common.Utilities;
using BelnoBex.View.Overlays;
using BelnoBex.ViewModel;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace BelnoBex.Utils
{
    /// <summary>
    /// What the application's parts share: paths, names, locale, and the calls into the Support Framework
    /// </summary>
    public static class CommonUtils
    {
        private const string HPFrameworkServiceType = "AppProperties.HPFrameworkService";

        public static DataReporting ReportingAgent { get; set; }

        public static MainWindowVM MainVMInstance { get; set; }

        public static WindowsFormsHostOverlay WindowsFormsHostOverlay { get; set; }

        /// <summary>
        /// The company folder under SOFTWARE and ProgramData
        /// </summary>
        public static string GetHPPath()
        {
            return "MellaDor";
        }

        public static string AppPath
        {
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        public static string AppName
        {
            get { return Assembly.GetExecutingAssembly().GetName().Name; }
        }

        public static string AppVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public static string CurrentLocale
        {
            get { return CultureInfo.CurrentUICulture.Name; }
        }

        /// <summary>
        /// The current locale where its HTML pages ship, else en-US
        /// </summary>
        public static string UILanguage()
        {
            return Directory.Exists(Path.Combine(AppPath, "Resources", "HTML", CurrentLocale)) ? CurrentLocale : "en-US";
        }

        /// <summary>
        /// Reads a static property of a type of the Support Framework
        /// </summary>
        public static T InvokeHPFrameworkCommon<T>(string typeName, string propertyName)
        {
            return InvokeHPFramework<T>(typeName, propertyName, null, null);
        }

        /// <summary>
        /// Calls a member of the Support Framework's service, a static one when instance is null
        /// </summary>
        public static T InvokeHPFrameworkServiceInterface<T>(string memberName, object[] args, object instance)
        {
            return InvokeHPFramework<T>(HPFrameworkServiceType, memberName, args, instance);
        }

        private static T InvokeHPFramework<T>(string typeName, string memberName, object[] args, object instance)
        {
            try
            {
                Type type = Assembly.LoadFrom(HPSACommon.HPSFViewerPath).GetType(typeName, true);
                BindingFlags flags = BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.GetProperty | (instance == null ? BindingFlags.Static : BindingFlags.Instance);
                return (T)type.InvokeMember(memberName, flags, null, instance, args);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in InvokeHPFramework(" + typeName + "." + memberName + "): " + ex.Message);
                }
                return default(T);
            }
        }
    }
}

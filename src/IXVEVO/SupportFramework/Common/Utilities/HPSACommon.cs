using Microsoft.Win32;
using System.IO;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// Paths shared by the Support Framework's tools
    /// </summary>
    public static class HPSACommon
    {
        /// <summary>
        /// The registry node of 32-bit software on a 64-bit Windows, else empty.
        /// </summary>
        public static string Set64BitPath()
        {
            return CustomProtocol.Is64Bit() ? "Wow6432Node\\" : string.Empty;
        }

        /// <summary>
        /// HPSFViewer.exe in the folder where the Support Framework is installed.
        /// </summary>
        public static string HPSFViewerPath
        {
            get
            {
                string installPath = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\" + Set64BitPath() + "MellaDor\\IXVEVO Support Framework", "InstallPath", null);
                return Path.Combine(installPath ?? string.Empty, "HPSFViewer.exe");
            }
        }
    }
}

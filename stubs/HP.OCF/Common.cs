// Stand-in for HP.OCF's common parts (HP.OCF.Common): the feature ids of the usage report, the record
// that Print and Scan Doctor is present (a registry value), and the ads service's device attributes,
// taken here from the printers installed on this computer.
using HP.OCF.Common.AdsService;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;

namespace HP.OCF.Common
{
    public enum InternalFeatures
    {
        ScanUsing,
        DisplayedFaq
    }
}

namespace HP.OCF.Common.Factory
{
    public static class PsdrCheckFactory
    {
        public static PsdrCheck GetInstance(Version version)
        {
            return new PsdrCheck(version);
        }
    }

    public class PsdrCheck
    {
        private const string KeyName = @"SOFTWARE\MellaDor\HPActiveSupport\Resources\PSDR";
        private readonly Version _version;

        internal PsdrCheck(Version version)
        {
            _version = version;
        }

        /// <summary>
        /// Records that this version of PSDR is present; path is where it lives, unused here.
        /// </summary>
        public void SetPSDRPresentKey(string path)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyName))
            {
                key.SetValue("PSDRPresent", _version.ToString());
            }
        }

        public void RemovePSDRPresentKey()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyName, true))
            {
                key?.DeleteValue("PSDRPresent", false);
            }
        }
    }

    public static class AdsServiceFactory
    {
        public static IAdsService GetInstance()
        {
            return new PrinterAdsService();
        }
    }
}

namespace HP.OCF.Common.AdsService
{
    public interface IAdsService
    {
        Dictionary<string, IDeviceAttributes> GetAttributes();
    }

    public interface IDeviceAttributes
    {
        string BOD { get; }
        string CED { get; }
        string Dynamic { get; }
        string EOSDate { get; }
        string HPSAVersion { get; }
        string InkLevels { get; }
        string MASL { get; }
        string PCount { get; }
        string PrimaryDevice { get; }
        string ProductAudience { get; }
        string ProductBigSeriesOid { get; }
        string ProductLineCode { get; }
        string ProductLineGroup { get; }
        string ProductNameOid { get; }
        string ProductNumber { get; }
        string ProductSeriesOid { get; }
        string ProductType { get; }
        string SysID { get; }
        string WED { get; }
        string WinVersion { get; }
        string WSD { get; }
    }

    internal class PrinterAdsService : IAdsService
    {
        /// <summary>
        /// One entry per installed printer, keyed by its name; the default printer is the primary device.
        /// </summary>
        public Dictionary<string, IDeviceAttributes> GetAttributes()
        {
            string defaultPrinter = new PrinterSettings().PrinterName;
            Dictionary<string, IDeviceAttributes> attributes = new Dictionary<string, IDeviceAttributes>();
            foreach (string printer in PrinterSettings.InstalledPrinters)
            {
                attributes[printer] = new DeviceAttributes
                {
                    PrimaryDevice = printer == defaultPrinter ? "true" : "false",
                    ProductNumber = printer,
                    WinVersion = Environment.OSVersion.Version.ToString()
                };
            }
            return attributes;
        }
    }

    internal class DeviceAttributes : IDeviceAttributes
    {
        public string BOD { get; set; } = string.Empty;
        public string CED { get; set; } = string.Empty;
        public string Dynamic { get; set; } = string.Empty;
        public string EOSDate { get; set; } = string.Empty;
        public string HPSAVersion { get; set; } = string.Empty;
        public string InkLevels { get; set; } = string.Empty;
        public string MASL { get; set; } = string.Empty;
        public string PCount { get; set; } = string.Empty;
        public string PrimaryDevice { get; set; } = string.Empty;
        public string ProductAudience { get; set; } = string.Empty;
        public string ProductBigSeriesOid { get; set; } = string.Empty;
        public string ProductLineCode { get; set; } = string.Empty;
        public string ProductLineGroup { get; set; } = string.Empty;
        public string ProductNameOid { get; set; } = string.Empty;
        public string ProductNumber { get; set; } = string.Empty;
        public string ProductSeriesOid { get; set; } = string.Empty;
        public string ProductType { get; set; } = string.Empty;
        public string SysID { get; set; } = string.Empty;
        public string WED { get; set; } = string.Empty;
        public string WinVersion { get; set; } = string.Empty;
        public string WSD { get; set; } = string.Empty;
    }
}

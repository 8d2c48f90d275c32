using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using System;
using System.IO;
using System.Threading;
using Xunit;

// DebugLog and CommandLineParser keep their state in static members.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelnoBex.Tests
{
    public class DebugLogTests : IDisposable
    {
        private const string DebugFlagKey = @"Software\MellaDor\HPSATest";
        private readonly string _logFolder = Path.Combine(Path.GetTempPath(), "BelnoBexDebugLog" + Guid.NewGuid().ToString("N"));

        public DebugLogTests()
        {
            // Init works the key out from the system directory, which Mono has not; this is the same key.
            DebugLog.DebugFlagRegKeyPath = DebugFlagKey;
            DebugLog.LogFolder = _logFolder;
        }

        public void Dispose()
        {
            SetDebugFlag("False");
            DebugLog.Init("BelnoBex");
            Registry.LocalMachine.DeleteSubKeyTree(DebugFlagKey, false);
            if (Directory.Exists(_logFolder))
            {
                Directory.Delete(_logFolder, true);
            }
        }

        [Fact]
        public void WritesTheMessageWhenTheFlagIsOn()
        {
            SetDebugFlag("True");
            DebugLog.Init("BelnoBex");
            DebugLog.LogDebugMessage("============End session============");

            // The log is written by background threads.
            for (int wait = 0; wait < 100 && !LogHolds("============End session============"); wait++)
            {
                Thread.Sleep(50);
                DebugLog.Flush(false);
            }
            Assert.True(LogHolds("============End session============"));
        }

        [Fact]
        public void WritesNothingWhenTheFlagIsOff()
        {
            SetDebugFlag("False");
            DebugLog.Init("BelnoBex");
            DebugLog.LogDebugMessage("============End session============");
            DebugLog.Flush();

            Assert.False(File.Exists(DebugLog.LogFile));
        }

        private static void SetDebugFlag(string value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(DebugFlagKey))
            {
                key.SetValue("debug", value);
            }
        }

        private bool LogHolds(string message)
        {
            return File.Exists(DebugLog.LogFile) && File.ReadAllText(DebugLog.LogFile).Contains(message);
        }
    }
}

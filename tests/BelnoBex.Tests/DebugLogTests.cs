/*
 * Exercises DebugLog against test registry keys under HKLM and a fresh temp folder. The
 * constructor points the static key path and log folder at them, and each test sets the debug flag
 * value, calls Init, writes, and reads the log file back. Because the log is written on background
 * threads, positive checks poll the file and flush between tries, while the flag-off check flushes
 * once and expects no file. Dispose sets the flag to False, runs Init again, and deletes both keys
 * and the folder, so static state does not carry into the next test.
 */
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
        private const string OtherDebugFlagKey = @"Software\MellaDor\HPSATestOther";
        /// <summary>
        /// xUnit creates a new instance for each test, so the GUID gives each test its own folder.
        /// </summary>
        private readonly string _logFolder = Path.Combine(Path.GetTempPath(), "BelnoBexDebugLog" + Guid.NewGuid().ToString("N"));

        public DebugLogTests()
        {
            // Init works the key out from the system directory, which Mono has not; this is the same key.
            DebugLog.DebugFlagRegKeyPath = DebugFlagKey;
            DebugLog.LogFolder = _logFolder;
        }

        public void Dispose()
        {
            DebugLog.DebugFlagRegKeyPath = DebugFlagKey;
            SetDebugFlag("False");
            DebugLog.Init("BelnoBex");
            Registry.LocalMachine.DeleteSubKeyTree(DebugFlagKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(OtherDebugFlagKey, false);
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

            Assert.True(WaitForLogHolds("============End session============"));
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

        [Fact]
        public void InitUsesTheKeyAndFolderItIsGiven()
        {
            SetDebugFlag("False");
            SetDebugFlag("True", OtherDebugFlagKey);
            string otherFolder = Path.Combine(_logFolder, "Other");
            DebugLog.Init(OtherDebugFlagKey, otherFolder, "BelnoBex");
            DebugLog.LogDebugMessage("============End session============");

            // Given a key and a folder, the log file is the folder joined with the name passed in,
            // here Other\BelnoBex.log.
            Assert.Equal(Path.Combine(otherFolder, "BelnoBex.log"), DebugLog.LogFile);
            Assert.True(WaitForLogHolds("============End session============"));
        }

        [Fact]
        public void TurningTheFlagOnWithoutItsKeyStartsTheLog()
        {
            // IsDebug becomes true only after Init has run with no key present. The test expects
            // that to start the log, including its DebugLog version line.
            DebugLog.IsDebug = false;
            Registry.LocalMachine.DeleteSubKeyTree(DebugFlagKey, false);
            DebugLog.Init("BelnoBex");
            DebugLog.IsDebug = true;
            DebugLog.LogDebugMessage("============End session============");

            Assert.True(WaitForLogHolds("============End session============"));
            Assert.True(LogHolds("DebugLog version"));
        }

        [Fact]
        public void WritesTheSpecialLineWhenTheFlagIsOff()
        {
            SetDebugFlag("False");
            DebugLog.Init("BelnoBex");
            // The special line is expected even with the flag off. It is checked at once, without
            // polling.
            DebugLog.AppendSpeicalLineInLog("BelnoBex 1.0 started");

            Assert.True(LogHolds("BelnoBex 1.0 started"));
        }

        private static void SetDebugFlag(string value, string keyPath = DebugFlagKey)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
            {
                key.SetValue("debug", value);
            }
        }

        private bool WaitForLogHolds(string message)
        {
            // The log is written by background threads.
            for (int wait = 0; wait < 100 && !LogHolds(message); wait++)
            {
                Thread.Sleep(50);
                DebugLog.Flush(false);
            }
            return LogHolds(message);
        }

        private bool LogHolds(string message)
        {
            return File.Exists(DebugLog.LogFile) && File.ReadAllText(DebugLog.LogFile).Contains(message);
        }
    }
}

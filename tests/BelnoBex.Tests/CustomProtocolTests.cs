/*
 * Checks that registering a URL protocol writes a quoted open command under the classes root and
 * sets WarnOnOpen to 0 under the machine's ProtocolExecute key. It then checks that unregistering
 * removes both keys. The finally block deletes them again, so a failed assertion leaves no keys
 * behind for the next run.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using Xunit;

namespace BelnoBex.Tests
{
    public class CustomProtocolTests
    {
        private const string Protocol = "BelnoBexTest";
        private const string Exe = @"C:\Program Files\MellaDor\BelnoBex\BelnoBex.exe";
        private const string WarningKey = @"Software\Microsoft\Internet Explorer\ProtocolExecute\" + Protocol;

        [Fact]
        public void RegisterWritesTheOpenCommandAndUnregisterRemovesIt()
        {
            try
            {
                // Is64Bit() throws under Mono, which has no system directory, once these keys are written.
                CustomProtocol.RegisterUrlProtocol(Protocol, Exe);
                using (RegistryKey command = Registry.ClassesRoot.OpenSubKey(Protocol + @"\shell\open\command"))
                {
                    // The expected value is the executable path in quotes, then a space and %1.
                    // The quotes keep the spaces in the Program Files path from splitting it into
                    // separate arguments.
                    Assert.Equal("\"" + Exe + "\" %1", command.GetValue(""));
                }
                using (RegistryKey warning = Registry.LocalMachine.OpenSubKey(WarningKey))
                {
                    Assert.Equal(0, warning.GetValue("WarnOnOpen"));
                }

                CustomProtocol.UnregisterUrlProtocol(Protocol, Exe);
                Assert.Null(Registry.ClassesRoot.OpenSubKey(Protocol));
                Assert.Null(Registry.LocalMachine.OpenSubKey(WarningKey));
            }
            finally
            {
                // Passing false makes the delete do nothing when the key is already gone, which is
                // the case after a passing run.
                Registry.ClassesRoot.DeleteSubKeyTree(Protocol, false);
                Registry.LocalMachine.DeleteSubKeyTree(WarningKey, false);
            }
        }
    }
}

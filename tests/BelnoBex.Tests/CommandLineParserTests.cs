using BelnoBex.Utils;
using Xunit;

namespace BelnoBex.Tests
{
    public class CommandLineParserTests
    {
        private const string Exe = @"C:\Program Files\MellaDor\BelnoBex\BelnoBex.exe";

        /// <summary>
        /// xUnit builds a new instance of the class for each test, so these resets run before every
        /// test and a value left by an earlier test cannot make a later assertion pass.
        /// </summary>
        public CommandLineParserTests()
        {
            // The parser keeps what it reads in static properties.
            CommandLineParser.Register = false;
            CommandLineParser.Unregister = false;
            CommandLineParser.LaunchPoint = null;
            CommandLineParser.SessionId = null;
            CommandLineParser.IsSilentMode = false;
            CommandLineParser.IsVerboseMode = false;
            CommandLineParser.IsStateDataEnabled = false;
            CommandLineParser.Source = null;
            CommandLineParser.Context = null;
        }

        [Fact]
        public void ProtocolLineIsAcceptedWithEachValueRead()
        {
            Assert.True(CommandLineParser.ParseCommandLine(new[] { Exe, "belnobex://?LaunchPoint=3&SessionId=s-42&SilentMode=True&VerboseMode=true&EnableStateData=True&Source=HPSA&Context=Printers/" }));

            Assert.Equal("3", CommandLineParser.LaunchPoint);
            Assert.Equal("s-42", CommandLineParser.SessionId);
            // The two flags are given as "True" and "true", and both must read as true.
            Assert.True(CommandLineParser.IsSilentMode);
            Assert.True(CommandLineParser.IsVerboseMode);
            Assert.True(CommandLineParser.IsStateDataEnabled);
            Assert.Equal("HPSA", CommandLineParser.Source);
            // The line ends in "Printers/", so the trailing slash must be dropped from the last
            // value.
            Assert.Equal("Printers", CommandLineParser.Context);
        }

        /// <summary>
        /// The first line has no SessionId, SilentMode or VerboseMode, and the second has no "?"
        /// before its query.
        /// </summary>
        [Theory]
        [InlineData("belnobex://?LaunchPoint=3&EnableStateData=True&Source=HPSA&Context=Printers")]
        [InlineData("belnobex://LaunchPoint=3")]
        public void ProtocolLineIsRefused(string line)
        {
            Assert.False(CommandLineParser.ParseCommandLine(new[] { Exe, line }));
        }

        [Fact]
        public void RegisterAndUnregisterSetTheirFlags()
        {
            Assert.True(CommandLineParser.ParseCommandLine(new[] { Exe, "/Register" }));
            Assert.True(CommandLineParser.Register);
            Assert.False(CommandLineParser.Unregister);

            // No reset runs between the two calls, so Register may still be true from /Register,
            // and only Unregister is asserted.
            Assert.True(CommandLineParser.ParseCommandLine(new[] { Exe, "/Unregister" }));
            Assert.True(CommandLineParser.Unregister);
        }
    }
}

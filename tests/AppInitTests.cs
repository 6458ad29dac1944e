/*
 * Runs the start-up argument parser against the shared UnitAccess singleton. The DebugOptions are
 * captured when each test instance is built and restored in Dispose, so one test's options never
 * reach another.
 */
using System;
using AppWindows;
using KVMClient;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The start-up's command-line options (AppInit.SetOptionsFromCommandLineArgs), which App.OnStartup
    /// passes to UnitAccess.Instance.DebugOptions before discovery starts.
    /// </summary>
    public class AppInitTests : IDisposable
    {
        private readonly DebugOptions previousOptions = UnitAccess.Instance.DebugOptions;

        public void Dispose()
        {
            UnitAccess.Instance.DebugOptions = previousOptions;
        }

        [Fact]
        public void CommandLineOptions_SetTheDebugOptions()
        {
            AppInit.SetOptionsFromCommandLineArgs(new[] { "--record", "--append", "--file", "units.rec", "--noproxy" });

            var options = UnitAccess.Instance.DebugOptions;
            Assert.True(options.IsRecordingActive);
            Assert.True(options.IsRecordingAppended);
            Assert.Equal("units.rec", options.RecordingLocation);
            Assert.True(options.IgnoreProxy);
            Assert.False(options.IsPlaybackActive);
            Assert.False(options.IsPlaybackFastForwarded);

            // A second parse replaces every option rather than merging: recording and noproxy from
            // the first call read back false.
            AppInit.SetOptionsFromCommandLineArgs(new[] { "--playback", "--ff", "--file", "--record" });

            options = UnitAccess.Instance.DebugOptions;
            Assert.True(options.IsPlaybackActive);
            Assert.True(options.IsPlaybackFastForwarded);
            // The word after --file is taken as the location even when it looks like an option.
            Assert.Equal("--record", options.RecordingLocation);
            Assert.False(options.IsRecordingActive);
            Assert.False(options.IgnoreProxy);
        }

        [Theory]
        [InlineData("--record", "--playback")]
        [InlineData("--playback", "--fastforward", "--record")]
        [InlineData("--verbose")]
        [InlineData("--ff", "--file")]
        public void InvalidCommandLine_ThrowsAndKeepsTheOptions(params string[] args)
        {
            AppInit.SetOptionsFromCommandLineArgs(new[] { "--noproxy" });
            var options = UnitAccess.Instance.DebugOptions;

            var exception = Assert.Throws<ArgumentException>(() => AppInit.SetOptionsFromCommandLineArgs(args));

            // A rejected command line leaves the very same options object in place, not a reset
            // copy.
            Assert.Same(options, UnitAccess.Instance.DebugOptions);
            // Only the unknown-argument case checks the message text; the other inputs only have
            // to throw.
            if (args[0] == "--verbose")
            {
                Assert.Contains("Unknown argument --verbose", exception.Message);
            }
        }
    }
}

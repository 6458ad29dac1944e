/*
 * Checks the SV2 encoder and decoder controllers against running units. Credentials are set on
 * UnitAccess before any call. The decoder tests add the unit, read its context, and send settings
 * back. They also upload a local file in parts and download it again, checking the bytes and the
 * progress percentages. The encoder test sends audio requests and drive ejects. The file test
 * works in a uniquely named temporary folder that it always deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DeviceStandIn;
using KVMClient;
using Xunit;

namespace Tests
{
    public class EncoderDecoderTests
    {
        [Fact]
        public async Task Decoder_IsMonitoredWithItsContextAndTakesSettings()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Sv2Decoder, "Wall 1", "dec-1", "127.0.0.5"));
            // Credentials are set before the add so the controllers contact the decoder as this
            // user; AreCredentialsSet is checked at the end.
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;
            var uri = StandIn.UriOf("127.0.0.5");

            Assert.True(await UnitAccess.Instance.Monitor.TryAddUnitAsync(UnitURN.Sv2Decoder, new UnitUri("http://127.0.0.5"), CancellationToken.None, true));
            // The wait tests the context's type, so it ends only once the decoder's own context
            // has arrived.
            Assert.True(await StandIn.WaitUntil(() => StandIn.Unit("dec-1")?.Context is QUALETRO.Types.Decoder.Context));
            var context = (QUALETRO.Types.Decoder.Context)StandIn.Unit("dec-1").Context;
            Assert.True(context.MarkMap.ContainsKey("General.BootKey"));

            // The unit's MarkMap is sent with an empty Settings. The call returns a result and a
            // fresh snapshot, whose context must still be the decoder type.
            var (result, snapshot) = await UnitAccess.Instance.SV2DecController.SetSettingsAsync("dec-1", uri, context.MarkMap, new QUALETRO.Types.Settings());

            Assert.True(result.IsSuccess, result.ToString());
            Assert.IsType<QUALETRO.Types.Decoder.Context>(snapshot?.Context);
            Assert.True(UnitAccess.Instance.SV2DecController.AreCredentialsSet);
        }

        [Fact]
        public async Task Decoder_LocalFilesGoUpAndComeBackInParts()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Sv2Decoder, "Wall 2", "dec-2", "127.0.0.6"));
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;
            var uri = StandIn.UriOf("127.0.0.6");
            // A unique folder per run; the finally deletes it with its contents even when an
            // assertion fails.
            var folder = Path.Combine(Path.GetTempPath(), "EncoderDecoderTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var local = Path.Combine(folder, "clip.ts");
                // Byte values cycle from 0 to 250, so a part placed at the wrong offset would
                // change the bytes compared after the round trip.
                var bytes = Enumerable.Range(0, 2500).Select(i => (byte)(i % 251)).ToArray();
                File.WriteAllBytes(local, bytes);
                var reports = new List<long>();
                var progress = new SynchronousProgress<DownloadFileProgressInfo>(p => reports.Add(p.TotalProgressPercentage));

                var up = await UnitAccess.Instance.SV2DecController.UploadLocalFilesAsync("dec-2", uri, new List<SV2DecController.FileUploadInfo> { new SV2DecController.FileUploadInfo(local, "media/clip.ts") }, 1000, progress);
                Assert.True(up.IsSuccess, up.ToString());
                // The expected percentages follow from 2500 bytes in parts of 1000: 1000 bytes is
                // 40, 2000 is 80, and the final 500 bring it to 100.
                Assert.Equal(new long[] { 40, 80, 100 }, reports);

                // The back folder is not created here, so the download must create it for
                // ReadAllBytes to succeed.
                var back = Path.Combine(folder, "back", "clip.ts");
                var down = await UnitAccess.Instance.SV2DecController.DownloadLocalFilesAsync("dec-2", uri, new List<SV2DecController.FileDownloadInfo> { new SV2DecController.FileDownloadInfo("media/clip.ts", back) }, 1000, null);
                Assert.True(down.IsSuccess, down.ToString());
                Assert.Equal(bytes, File.ReadAllBytes(back));

                // A remote name with no uploaded file must give a failed result.
                var missing = await UnitAccess.Instance.SV2DecController.DownloadLocalFilesAsync("dec-2", uri, new List<SV2DecController.FileDownloadInfo> { new SV2DecController.FileDownloadInfo("media/none.ts", back) }, 1000, null);
                Assert.False(missing.IsSuccess);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public async Task Encoder_TakesAudioRequestsAndEjectsItsDrive()
        {
            using var units = StandIn.Start(
                new StandInUnitSpec(StandInUnitKind.Sv2Encoder, "Cam 1", "enc-1", "127.0.0.7"),
                new StandInUnitSpec(StandInUnitKind.Sv2Decoder, "Wall 3", "dec-3", "127.0.0.8"));
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;
            var controller = UnitAccess.Instance.SV2Controller;
            System.Uri encoder = StandIn.UriOf("127.0.0.7");

            // Audio calls target input or output index 0; the gain and volume calls return tuples
            // whose first item is the result.
            Assert.True((await controller.SetAudioInputMute("enc-1", encoder, 0, true)).IsSuccess);
            Assert.True((await controller.SetAudioInputGain("enc-1", encoder, 0, 30)).Item1.IsSuccess);
            Assert.True((await controller.SetAudioOutputMute("enc-1", encoder, 0, false)).IsSuccess);
            Assert.True((await controller.SetAudioOuputVolume("enc-1", encoder, 0, 50)).Item1.IsSuccess);
            Assert.True((await controller.EjectDriveAsync("enc-1", StandIn.UriOf("127.0.0.7"))).IsSuccess);
            // Ejecting succeeds on the encoder and is expected to fail on the decoder.
            Assert.False((await controller.EjectDriveAsync("dec-3", StandIn.UriOf("127.0.0.8"))).IsSuccess);
        }

        /// <summary>Reports on the calling thread, so that the reports are all in when the call returns.</summary>
        private sealed class SynchronousProgress<T> : IProgress<T>
        {
            private readonly Action<T> handler;

            public SynchronousProgress(Action<T> handler) => this.handler = handler;

            public void Report(T value) => handler(value);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DeviceStandIn;
using Extio3.Types;
using KVMClient;
using Xunit;

namespace Tests
{
    public class SV2ControllerTests
    {
        /// <summary>
        /// Read from UnitAccess on every use, so it is the instance the credentials were set on.
        /// </summary>
        private static SV2Controller Controller => UnitAccess.Instance.SV2Controller;

        private static StandInUnits StartRxAndTx()
        {
            var units = StandIn.Start(
                new StandInUnitSpec(StandInUnitKind.Receiver, "Desk 2", "rx-2", "127.0.0.2"),
                new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack 3", "tx-3", "127.0.0.3"));
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;
            return units;
        }

        [Fact]
        public async Task Settings_AreAppliedAndReadBack()
        {
            using var units = StartRxAndTx();
            var settings = (CommonSettings)units["tx-3"].CommonSettings.DeepClone();
            settings.FriendlyName = "Rack 3 renamed";

            // The second value of the returned tuple is not used; both trailing arguments are null
            // here.
            var (result, _) = await Controller.SetSettingsAsync("tx-3", StandIn.UriOf("127.0.0.3"), UnitURN.Extio3Tx, settings, null, null);

            Assert.True(result.IsSuccess, result.ToString());
            lock (units["tx-3"].Sync) Assert.Equal("Rack 3 renamed", units["tx-3"].CommonSettings.FriendlyName);
        }

        [Fact]
        public async Task Receiver_ConnectsSwitchesAndDisconnects()
        {
            using var units = StartRxAndTx();
            var rx = StandIn.UriOf("127.0.0.2");

            Assert.True((await Controller.ConnectAsync("rx-2", rx, "tx-3")).IsSuccess);
            lock (units["rx-2"].Sync) Assert.Equal("tx-3", units["rx-2"].RxInformation.ConnectionId);
            // Switching to the transmitter that is already connected must also succeed.
            Assert.True((await Controller.SwitchAsync("rx-2", rx, "tx-3")).IsSuccess);
            Assert.True((await Controller.DisconnectAsync("rx-2", rx, "tx-3")).IsSuccess);
            lock (units["rx-2"].Sync) Assert.Null(units["rx-2"].RxInformation.ConnectionId);
        }

        [Fact]
        public async Task Aggregations_AreSetListedAndMigrated()
        {
            using var units = StartRxAndTx();
            var rx = StandIn.UriOf("127.0.0.2");
            var aggregation = new AggregationConfigDetails("Wall", "agg-1", new ConnectionMapping());

            Assert.True((await Controller.SetAllAggregationAsync("rx-2", rx, new List<AggregationConfigDetails> { aggregation })).IsSuccess);
            var listing = await Controller.GetAggregationsListingAsync("rx-2", rx);
            Assert.Equal("Wall", Assert.Single(listing).Name);

            lock (units["rx-2"].Sync) units["rx-2"].LocalAggregations["admin"] = new List<AggregationConfigDetails> { new AggregationConfigDetails("Local", "agg-2", new ConnectionMapping()) };
            Assert.True((await Controller.MigrateLocalAggregationsAsync("rx-2", rx)).IsSuccess);
            Assert.Contains(await Controller.GetAggregationsListingAsync("rx-2", rx), a => a.Name == "Local");
        }

        [Fact]
        public async Task IdentificationMode_IsSwitchedOnAndOff()
        {
            using var units = StartRxAndTx();
            var tx = StandIn.UriOf("127.0.0.3");

            Assert.True((await Controller.EnableIdentificationModeAsync("tx-3", tx)).IsSuccess);
            lock (units["tx-3"].Sync) Assert.True(units["tx-3"].CommonInformation.IsIdentificationModeEnabled);
            Assert.True((await Controller.DisableIdentificationModeAsync("tx-3", tx)).IsSuccess);
            lock (units["tx-3"].Sync) Assert.False(units["tx-3"].CommonInformation.IsIdentificationModeEnabled);
        }

        [Fact]
        public async Task Passwords_AreChanged_AndWrongCredentialsAreRefused()
        {
            using var units = StartRxAndTx();
            var tx = StandIn.UriOf("127.0.0.3");
            var wrong = new Credentials { UserName = StandInUnit.DefaultAdminUserName, Password = "wrong" };

            Assert.True((await Controller.GetUserPrivilegesAsync("tx-3", tx, StandIn.DefaultAdmin)).IsAdmin);
            // A refused request may yield null, which is treated as not authorized.
            Assert.False((await Controller.GetUserPrivilegesAsync("tx-3", tx, wrong))?.IsAuthorized ?? false);
            Assert.Equal(ResultValue.AuthenticationFailed, (await Controller.ChangeCurrentPasswordAsync("tx-3", tx, wrong, "new-secret")).Value);

            Assert.True((await Controller.ChangeCurrentPasswordAsync("tx-3", tx, StandIn.DefaultAdmin, "new-secret")).IsSuccess);
            lock (units["tx-3"].Sync) Assert.Equal("new-secret", units["tx-3"].FindUser(StandInUnit.DefaultAdminUserName).Password);
        }

        [Fact]
        public async Task DeviceSecret_IsSetAndRemoved()
        {
            using var units = StartRxAndTx();
            var tx = StandIn.UriOf("127.0.0.3");
            // The default enum value serves as the secret type for both setting and removing.
            var type = default(DeviceSecretType);

            Assert.True((await Controller.SetDeviceSecretAsync("tx-3", tx, type, "0123456789abcdef")).IsSuccess);
            lock (units["tx-3"].Sync) Assert.Equal("0123456789abcdef", units["tx-3"].DeviceSecrets[type]);
            Assert.True((await Controller.RemoveDeviceSecretAsync("tx-3", tx, type)).IsSuccess);
            lock (units["tx-3"].Sync) Assert.False(units["tx-3"].DeviceSecrets.ContainsKey(type));
        }

        [Fact]
        public async Task LogFiles_AreDownloadedToAFolder_AndDeleted()
        {
            using var units = StartRxAndTx();
            var tx = StandIn.UriOf("127.0.0.3");
            // A unique temp folder per run; the finally removes it with its contents even when an
            // assertion fails.
            var folder = Path.Combine(Path.GetTempPath(), "logs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var result = await Controller.DownloadLogFilesAsync("tx-3", tx, "pw", folder, LogFileType.Private, CancellationToken.None);

                Assert.True(result.IsSuccess, result.ToString());
                Assert.NotEmpty(Directory.GetFiles(folder));
                Assert.True((await Controller.DeleteLogFilesAsync("tx-3", tx, LogFileType.Private)).IsSuccess);
                Assert.Empty(Directory.GetFiles(units["tx-3"].LogFilesFolder));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public async Task FailureFromTheUnit_ReachesTheCallerUnchanged()
        {
            using var units = StartRxAndTx();

            var result = await Controller.UpdateWanMode("tx-3", StandIn.UriOf("127.0.0.3"), true);

            Assert.Equal(ResultValue.NotSupported, result.Value);
        }
    }
}

/*
 * Checks two jobs that run against process-wide singletons. The first swaps IoCContainer.Container
 * and the UnitAccess credentials, has the users-management view model add a group name while no
 * directory server is reachable, and restores both singletons in finally. The second starts one
 * transmitter, opens its settings page, downloads its audit files into a new temporary folder with
 * a password, then erases the unit's log files and checks that its log folder is empty.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppCommon;
using AppCommon.ViewModels;
using AppWindows;
using Autofac;
using DeviceStandIn;
using Extio3.Types;
using KVMClient;
using Xunit;
using IoCContainer = AppCommon.IoCContainer;

namespace Tests
{
    public class SharedJobsTests
    {
        [Fact]
        public void GroupImport_WhenNoDirectoryServerIsReachable_AddsTheNameAsAUser()
        {
            // Both values are saved because other tests in the same process read these singletons;
            // the finally block puts them back.
            var previous = IoCContainer.Container;
            var previousCredentials = UnitAccess.Instance.SV2Credentials;
            var builder = new ContainerBuilder();
            builder.RegisterType<ADHelper>().As<IADHelper>();
            IoCContainer.Container = builder.Build();
            // The .invalid top-level domain is reserved and never resolves, so no directory server
            // can be reached for this user or for the name added below.
            UnitAccess.Instance.SV2Credentials = new Credentials { UserName = "me@directory.invalid", Password = "pw" };
            try
            {
                var viewModel = new Sv2UsersManagementViewModel(null, "me@directory.invalid");
                Sv2PreImportViewModel offered = null;
                // If a pre-import offer were raised, this handler would record it and select every
                // listed user; the null check below proves the name was added directly, without an
                // offer.
                viewModel.PreImportRequested += (s, e) =>
                {
                    offered = e.Value;
                    e.Value.GetUsers();
                    e.Value.SelectedUsers = e.Value.Users.Select(u => u.LogonName).ToList();
                };

                Assert.True(viewModel.AddUserToTable("admins@directory.invalid"));

                Assert.Null(offered);
                Assert.Contains("admins@directory.invalid", viewModel.ParameterTable.Rows.Cast<DataRow>().Select(r => (string)r[0]));
            }
            finally
            {
                UnitAccess.Instance.SV2Credentials = previousCredentials;
                IoCContainer.Container = previous;
            }
        }

        [Fact]
        public async Task AuditsOfThisUnitLandInTheChosenFolder_ThenAreErased()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack 5", "tx-5", "127.0.0.5"));
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;
            Assert.True(await UnitAccess.Instance.Monitor.TryAddUnitAsync(UnitURN.Extio3Tx, StandIn.UriOf("127.0.0.5"), CancellationToken.None, true));
            // Waits up to 20 seconds, because the settings page reads the unit's settings from the
            // snapshot's context.
            Assert.True(await StandIn.WaitUntil(() => StandIn.Unit("tx-5")?.Context != null));
            var page = new TxSettingsViewModel(false);
            page.ActivateViewModel(StandIn.Unit("tx-5"), null);
            page.Synchronize();
            var password = new AuditLogPasswordViewModel { Password = "Audit42" };
            Assert.True(password.IsValid);
            // The "N" format gives 32 hex digits with no hyphens, so each run gets its own folder,
            // which finally removes.
            var folder = Path.Combine(Path.GetTempPath(), "audits-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var result = await page.AuditsFileDownloadViewModel.StartDownloadAsync(new Progress<DownloadFileProgressInfo>(), folder, password.Password);

                Assert.True(result.IsSuccess, result.ToString());
                Assert.NotEmpty(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
                var erased = await UnitAccess.Instance.SV2Controller.DeleteLogFilesAsync(page.CommonDeviceProperties.Uuid, page.CommonDeviceProperties.Uri, LogFileType.None, CancellationToken.None, TimeSpan.Zero);
                Assert.True(erased.IsSuccess, erased.ToString());
                // The unit's own log folder is read, so the erase is checked on the unit side and
                // not only through the returned result.
                Assert.Empty(Directory.GetFiles(units["tx-5"].LogFilesFolder));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}

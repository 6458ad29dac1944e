using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using KVMClient;
using MaevexResult = Maevex.Types.Result;
using MaevexResultValue = Maevex.Types.ResultValue;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// The device password of the older encoder and decoder units (one "admin" account per unit):
    /// whether a unit still has the password it came with, and setting or changing it on one unit
    /// or on every monitored one.
    /// </summary>
    public partial class CredentialsViewModel
    {
        /// <summary>
        /// Whether the monitored unit <paramref name="uuid"/> still accepts the password it came
        /// with; false for a unit that is not monitored.
        /// </summary>
        public Task<bool> IsUnitDefaultPasswordAsync(string uuid, CancellationToken cancellationToken)
        {
            var unit = UnitAccess.Instance.Monitor.Units.FirstOrDefault(u => u.Uuid == uuid);
            return unit == null ? Task.FromResult(false) : UnitAccess.Instance.MaevexController.IsDefaultPasswordAsync(unit.Uuid, unit.UnitUri, cancellationToken);
        }

        /// <summary>
        /// The monitored Maevex units that are present and still accept the password they came
        /// with.
        /// </summary>
        public async Task<List<UnitSnapshot>> GetMaevex1UnitsWithDefaultPasswordAsync(CancellationToken cancellationToken)
        {
            var controller = UnitAccess.Instance.MaevexController;
            var units = UnitAccess.Instance.Monitor.Units.Where(u => IsMaevex1Unit(u) && u.IsPresent).ToList();
            var isDefault = await Task.WhenAll(units.Select(u => controller.IsDefaultPasswordAsync(u.Uuid, u.UnitUri, cancellationToken))).ConfigureAwait(true);
            return units.Where((u, i) => isDefault[i]).ToList();
        }

        /// <summary>
        /// Sets <paramref name="newPassword"/> on every monitored Maevex unit; one task per unit,
        /// keyed to its friendly name or else its host. <paramref name="option"/> tells which
        /// password the units are changed from: <paramref name="oldPassword"/> (None), the password
        /// they came with (UpdateUnitsWithDefaultPasswordOnly), or either
        /// (UpdateIncludeUnitsWithDefaultPassword).
        /// </summary>
        public Dictionary<Task<TaskCompletionInfo>, TaskInfo> UpdatePasswordMaevex1Devices(string oldPassword, string newPassword, PasswordOperationOption option, CancellationToken cancellationToken)
        {
            var tasksWithInfo = new Dictionary<Task<TaskCompletionInfo>, TaskInfo>();
            foreach (var unit in UnitAccess.Instance.Monitor.Units.Where(IsMaevex1Unit))
            {
                var task = Task.Run(async () => ToTaskCompletionInfo(await ChangeMaevex1PasswordAsync(unit, oldPassword, newPassword, option, cancellationToken).ConfigureAwait(false)));
                tasksWithInfo.Add(task, new TaskInfo(string.IsNullOrWhiteSpace(unit.LastKnownFriendlyName) ? unit.UnitUri.Primary.Host : unit.LastKnownFriendlyName));
            }

            return tasksWithInfo;
        }

        /// <summary>
        /// Sets <paramref name="newPassword"/> on the unit <paramref name="uuid"/> when it still has
        /// the password it came with.
        /// </summary>
        public Task<PasswordChangeResults> UpdateMaevex1PasswordIfDefaultAsync(string uuid, string newPassword, CancellationToken cancellationToken)
        {
            var unit = UnitAccess.Instance.Monitor.Units.FirstOrDefault(u => u.Uuid == uuid);
            return unit == null ? Task.FromResult(PasswordChangeResults.DeviceUnavailable)
                : ChangeMaevex1PasswordAsync(unit, null, newPassword, PasswordOperationOption.UpdateUnitsWithDefaultPasswordOnly, cancellationToken);
        }

        /// <summary>
        /// Changes the password of this view model's unit (Uuid) from <paramref name="oldPassword"/>
        /// to <paramref name="newPassword"/>: Success, DeviceAccessDenied when the unit refuses the
        /// old password, DeviceUnavailable when it is not reached, DeviceInternalError otherwise.
        /// </summary>
        public async Task<PasswordChangeResults> ChangeMaevex1PasswordAsync(string oldPassword, string newPassword, CancellationToken cancellationToken)
        {
            var unit = UnitAccess.Instance.Monitor.Units.FirstOrDefault(u => u.Uuid == Uuid);
            if (unit == null)
            {
                return PasswordChangeResults.DeviceUnavailable;
            }

            var result = await ChangeMaevex1PasswordAsync(unit, oldPassword, newPassword, PasswordOperationOption.None, cancellationToken).ConfigureAwait(true);
            return result == PasswordChangeResults.PasswordSucessfullyUpdated ? PasswordChangeResults.Success : result;
        }

        private static bool IsMaevex1Unit(UnitSnapshot unit)
        {
            return string.Equals(unit.Urn, UnitURN.MaevexEncoder, StringComparison.OrdinalIgnoreCase)
                   || string.Equals(unit.Urn, UnitURN.MaevexDecoder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Changes the unit's password from the one <paramref name="option"/> picks (see
        /// UpdatePasswordMaevex1Devices); a blank old password stands for the one the unit came
        /// with.
        /// </summary>
        private static async Task<PasswordChangeResults> ChangeMaevex1PasswordAsync(UnitSnapshot unit, string oldPassword, string newPassword, PasswordOperationOption option, CancellationToken cancellationToken)
        {
            if (!unit.IsPresent || unit.Responsiveness != UnitResponsiveness.Responding)
            {
                return PasswordChangeResults.DeviceNotConnected;
            }

            var controller = UnitAccess.Instance.MaevexController;
            MaevexResult result = await controller.ChangePasswordAsync(unit.Uuid, unit.UnitUri, option == PasswordOperationOption.UpdateUnitsWithDefaultPasswordOnly ? null : oldPassword, newPassword, cancellationToken).ConfigureAwait(false);
            if (option == PasswordOperationOption.UpdateIncludeUnitsWithDefaultPassword && result.Value == MaevexResultValue.InvalidCredentials)
            {
                result = await controller.ChangePasswordAsync(unit.Uuid, unit.UnitUri, null, newPassword, cancellationToken).ConfigureAwait(false);
            }

            switch (result.Value)
            {
                case MaevexResultValue.Success:
                    return PasswordChangeResults.PasswordSucessfullyUpdated;
                case MaevexResultValue.InvalidCredentials:
                case MaevexResultValue.AuthenticationNeeded:
                    return PasswordChangeResults.DeviceAccessDenied;
                case MaevexResultValue.RequestTimeout:
                case MaevexResultValue.NetworkCommunicationError:
                    return PasswordChangeResults.DeviceNotConnected;
                default:
                    return PasswordChangeResults.DeviceInternalError;
            }
        }

        private static TaskCompletionInfo ToTaskCompletionInfo(PasswordChangeResults changeResult)
        {
            switch (changeResult)
            {
                case PasswordChangeResults.PasswordSucessfullyUpdated:
                    return new TaskCompletionInfo { IsSuccess = true, Details = StringProvider.LoadString("PasswordUpdateSuccess") };
                case PasswordChangeResults.DeviceAccessDenied:
                    return new TaskCompletionInfo { IsSuccess = false, Details = StringProvider.LoadString("PasswordUpdateAccessDenied") };
                case PasswordChangeResults.DeviceNotConnected:
                    return new TaskCompletionInfo { IsSuccess = false, Details = StringProvider.LoadString("PasswordUpdateInaccessibleDevicesExist") };
                default:
                    return new TaskCompletionInfo { IsSuccess = false, Details = StringProvider.LoadString("PasswordUpdateFailed") + Environment.NewLine + changeResult.ToString() };
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Extio3.Types;
using Extio3.WebServiceModel;

namespace KVMClient
{
    /// <summary>
    /// Public members of the SV2Controller. Each request checks its arguments and, when the Unit
    /// requires them, that credentials are set (otherwise the credentials re-check is raised and
    /// AuthenticationFailed returned), then hands on to its *NoValidationAsync body.
    /// </summary>
    public sealed partial class SV2Controller
    {
        #region Credentials

        /// <summary>
        /// Gets a value indicating whether credentials (a user name) are set.
        /// </summary>
        public bool AreCredentialsSet => !string.IsNullOrEmpty(Credentials?.UserName);

        /// <summary>
        /// Gets the user name of the credentials set, or null.
        /// </summary>
        public string UserName => Credentials?.UserName;

        /// <summary>
        /// Gets a value indicating whether <paramref name="credentials"/> are the credentials set:
        /// same user name (case ignored) and same password.
        /// </summary>
        public bool DoCredentialsMatch(Credentials credentials)
        {
            var current = Credentials;
            return current != null && credentials != null &&
                string.Equals(current.UserName, credentials.UserName, StringComparison.OrdinalIgnoreCase) &&
                current.Password == credentials.Password;
        }

        #endregion Credentials

        #region Settings

        /// <summary>
        /// Applies settings to the Unit: the common part and the receiver or transmitter part (the part that does not match <paramref name="urn"/> is not sent; null parts are left unchanged). Returns the Unit's result and its snapshot updated with the context it returned.
        /// </summary>
        public Task<Tuple<Result, UnitSnapshot>> SetSettingsAsync(string uuid, UnitUri uri, string urn, CommonSettings commonSettings, RxSettings rxSettings, TxSettings txSettings, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(new Tuple<Result, UnitSnapshot>(invalid, null)) : SetSettingsNoValidationAsync(uuid, uri, commonSettings, urn == UnitURN.Extio3Tx ? null : rxSettings, urn == UnitURN.Extio3Rx ? null : txSettings, cancelToken);
        }

        /// <summary>
        /// Sends a debug control string (JSON) to the Unit.
        /// </summary>
        public Task<Result> ConfigureDebugOptionsAsync(string uuid, UnitUri uri, string options, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(invalid) : ConfigureDebugOptionsNoValidationAsync(uuid, uri, options, cancelToken);
        }

        /// <summary>
        /// Sets the Unit's time and time settings.
        /// </summary>
        public Task<Result> SetSystemTimeAsync(string uuid, UnitUri uri, SystemTime time, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(invalid) : SetTimeNoValidationAsync(uuid, uri, time, cancelToken);
        }

        /// <summary>
        /// Asks the receiver to enable or disable WAN mode.
        /// </summary>
        public Task<Result> UpdateWanMode(string uuid, UnitUri uri, bool enableWanMode, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(invalid) : UpdateWanModeNoValidationAsync(uuid, uri, enableWanMode, cancelToken);
        }

        #endregion Settings

        #region Connections

        /// <summary>
        /// Connects the receiver to the transmitter or aggregation <paramref name="connectionId"/>.
        /// </summary>
        public Task<Result> ConnectAsync(string uuid, UnitUri uri, string connectionId, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(invalid) : ConnectNoValidationAsync(uuid, uri, connectionId, cancelToken);
        }

        /// <summary>
        /// Connects the receiver as <paramref name="connectionMapping"/> describes.
        /// </summary>
        public Task<Result> ConnectAsync(string uuid, UnitUri uri, ConnectionMapping connectionMapping, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(invalid) : ConnectNoValidationAsync(uuid, uri, connectionMapping, cancelToken);
        }

        /// <summary>
        /// Switches the connected receiver to <paramref name="connectionId"/>.
        /// </summary>
        public Task<Result> SwitchAsync(string uuid, UnitUri uri, string connectionId, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(invalid) : SwitchNoValidationAsync(uuid, uri, connectionId, cancelToken);
        }

        /// <summary>
        /// Disconnects the receiver from <paramref name="connectionId"/>.
        /// </summary>
        public Task<Result> DisconnectAsync(string uuid, UnitUri uri, string connectionId, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(invalid) : DisconnectNoValidationAsync(uuid, uri, connectionId, cancelToken);
        }

        /// <summary>
        /// Turns on the transmitter's identification LED.
        /// </summary>
        public Task<Result> EnableIdentificationModeAsync(string uuid, UnitUri uri, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(invalid) : EnableIdentificationModeNoValidationAsync(uuid, uri, cancelToken);
        }

        /// <summary>
        /// Turns off the transmitter's identification LED.
        /// </summary>
        public Task<Result> DisableIdentificationModeAsync(string uuid, UnitUri uri, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(invalid) : DisableIdentificationModeNoValidationAsync(uuid, uri, cancelToken);
        }

        /// <summary>
        /// Sets the Unit's receiver siblings.
        /// </summary>
        public Task<Result> AssignClusterSiblingsAsync(string uuid, UnitUri uri, IEnumerable<string> siblingUuids, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(invalid) : AssignClusterSiblingsNoValidationAsync(uuid, uri, siblingUuids ?? new string[0], cancelToken);
        }

        /// <summary>
        /// Clears the Unit's receiver siblings.
        /// </summary>
        public Task<Result> DeleteClusterSiblingsAsync(string uuid, UnitUri uri, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(invalid) : DeleteClusterSiblingsNoValidationAsync(uuid, uri, cancelToken);
        }

        #endregion Connections

        #region Aggregations and layouts

        /// <summary>
        /// Gets the receiver's aggregations; null on failure.
        /// </summary>
        public Task<List<AggregationConfigDetails>> GetAggregationsListingAsync(string uuid, UnitUri uri, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, false);
            return invalid != null ? Task.FromResult<List<AggregationConfigDetails>>(null) : GetAggregationsListingNoValidationAsync(uuid, uri, cancelToken);
        }

        /// <summary>
        /// Gets one aggregation of the receiver; null on failure.
        /// </summary>
        public Task<AggregationConfigDetails> GetAggregationAsync(string uuid, UnitUri uri, string aggregationId, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, false);
            return invalid != null ? Task.FromResult<AggregationConfigDetails>(null) : GetAggregationNoValidationAsync(uuid, uri, aggregationId, cancelToken);
        }

        /// <summary>
        /// Deletes one aggregation of the receiver.
        /// </summary>
        public Task<Result> DeleteAggregationAsync(string uuid, UnitUri uri, string aggregationId, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(invalid) : DeleteAggregationNovalidationAsync(uuid, uri, aggregationId, cancelToken);
        }

        /// <summary>
        /// Replaces all the receiver's aggregations.
        /// </summary>
        public Task<Result> SetAllAggregationAsync(string uuid, UnitUri uri, List<AggregationConfigDetails> aggregationList, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(invalid) : SetAllAggregationNoValidationAsync(uuid, uri, aggregationList, cancelToken);
        }

        /// <summary>
        /// Gets the receiver's local (per-user) aggregations.
        /// </summary>
        public Task<Tuple<Result, Dictionary<string, List<AggregationConfigDetails>>>> GetLocalAggregationsAsync(string uuid, UnitUri uri, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(new Tuple<Result, Dictionary<string, List<AggregationConfigDetails>>>(invalid, null)) : GetLocalAggregationsNoValidationAsync(uuid, uri, cancelToken);
        }

        /// <summary>
        /// Turns the receiver's local aggregations into shared ones.
        /// </summary>
        public Task<Result> MigrateLocalAggregationsAsync(string uuid, UnitUri uri, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(invalid) : MigrateLocalAggregationsNoValidationAsync(uuid, uri, cancelToken);
        }

        /// <summary>
        /// Gets the receiver's display output layouts; null on failure.
        /// </summary>
        public Task<Tuple<Result, List<DisplayOutputLayoutRegions>>> GetDisplayOutputLayoutRegionsAsync(string uuid, UnitUri uri, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, false);
            return invalid != null ? Task.FromResult<Tuple<Result, List<DisplayOutputLayoutRegions>>>(null) : GetDisplayOutputLayoutRegionsNoValidationAsync(uuid, uri, cancelToken);
        }

        /// <summary>
        /// Gets the OSD languages and keyboard layouts of the receiver; null on failure.
        /// </summary>
        public Task<Tuple<List<LocaleDetails>, List<KeyboardLayoutDetails>>> GetAvailableLanguagesAndKeyboardsAsync(string uuid, UnitUri uri, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, false);
            return invalid != null ? Task.FromResult<Tuple<List<LocaleDetails>, List<KeyboardLayoutDetails>>>(null) : GetAvailableLanguagesAndKeyboardsNoValidationAsync(uuid, uri, cancelToken);
        }

        /// <summary>
        /// Gets the transmitter's fixed EDID settings by display port index; null on failure.
        /// </summary>
        public Task<Dictionary<int, EdidSettings>> GetFixedEdidSettingsAsync(string uuid, UnitUri uri, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult<Dictionary<int, EdidSettings>>(null) : GetFixedEdidSettingsNoValidationAsync(uuid, uri, Credentials, cancelToken);
        }

        /// <summary>
        /// Sets the transmitter's fixed EDID settings.
        /// </summary>
        public Task<AggregateResult> SetFixedEdidSettingsAsync(string uuid, UnitUri uri, Dictionary<int, EdidSettings> edidByDisplayPortIndex, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(new AggregateResult(invalid)) : SetFixedEdidSettingsNoValidationAsync(uuid, uri, Credentials, edidByDisplayPortIndex, cancelToken);
        }

        #endregion Aggregations and layouts

        #region Users and passwords

        /// <summary>
        /// Gets the privileges of the user of <paramref name="credentials"/> on the Unit; not authorized when the Unit refuses them, null on other failures.
        /// </summary>
        public Task<UserPrivileges> GetUserPrivilegesAsync(string uuid, UnitUri uri, Credentials credentials, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, false);
            return invalid != null ? Task.FromResult<UserPrivileges>(null) : GetUserPrivilegesNoValidationAsync(uuid, uri, credentials, cancelToken);
        }

        /// <summary>
        /// Gets the privileges of the current user with <paramref name="password"/> on the Unit.
        /// </summary>
        public Task<UserPrivileges> GetUserPrivilegesAsync(string uuid, UnitUri uri, string password, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, false);
            return invalid != null ? Task.FromResult<UserPrivileges>(null) : GetUserPrivilegesNoValidationAsync(uuid, uri, new Credentials { UserName = UserName, Password = password }, cancelToken);
        }

        /// <summary>
        /// Changes the password of the user of <paramref name="currentCredentials"/>, authenticated with them.
        /// </summary>
        public Task<Result> ChangeCurrentPasswordAsync(string uuid, UnitUri uri, Credentials currentCredentials, string newPassword, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, false);
            return invalid != null ? Task.FromResult(invalid) : ChangeUserPasswordNoValidationAsync(uuid, uri, currentCredentials, currentCredentials?.UserName, newPassword, cancelToken);
        }

        /// <summary>
        /// Sets the password of the local user <paramref name="userName"/>, authenticated with <paramref name="credentials"/>.
        /// </summary>
        public Task<Result> ChangeUserPasswordAsync(string uuid, UnitUri uri, Credentials credentials, string userName, string password, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, false);
            return invalid != null ? Task.FromResult(invalid) : ChangeUserPasswordNoValidationAsync(uuid, uri, credentials, userName, password, cancelToken);
        }

        /// <summary>
        /// Gets the users registered on the Unit.
        /// </summary>
        public Task<Tuple<Result, List<User>>> GetUsersAsync(string uuid, UnitUri uri, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(new Tuple<Result, List<User>>(invalid, null)) : GetUsersNoValidationAsync(uuid, uri, cancelToken);
        }

        /// <summary>
        /// Replaces the users allowed on the Unit; returns its user list afterwards.
        /// </summary>
        public Task<Tuple<Result, List<User>>> UpdateUsersAsync(string uuid, UnitUri uri, List<UserEdition> users, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(new Tuple<Result, List<User>>(invalid, null)) : UpdateUsersNoValidationAsync(uuid, uri, users, cancelToken);
        }

        /// <summary>
        /// Gets the receiver's automatic-login user; null when disabled or on failure.
        /// </summary>
        public Task<string> GetAutomaticLoginUserNameAsync(string uuid, UnitUri uri, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult<string>(null) : GetAutomaticLoginUserNameNoValidationAsync(uuid, uri, Credentials, cancelToken);
        }

        /// <summary>
        /// Sets (or, with null, disables) the receiver's automatic-login user.
        /// </summary>
        public Task<Tuple<Result, string>> SetAutomaticLoginUserNameAsync(string uuid, UnitUri uri, string userNameForAutomaticLogin, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(new Tuple<Result, string>(invalid, null)) : SetAutomaticLoginUserNameNoValidationAsync(uuid, uri, Credentials, userNameForAutomaticLogin, cancelToken);
        }

        /// <summary>
        /// Sets the Unit's device secret (e.g. the streaming encryption key).
        /// </summary>
        public Task<Result> SetDeviceSecretAsync(string uuid, UnitUri uri, DeviceSecretType secretType, string secret, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(invalid) : SetDeviceSecretNoValidationAsync(uuid, uri, secretType, secret, cancelToken);
        }

        /// <summary>
        /// Removes the Unit's device secret.
        /// </summary>
        public Task<Result> RemoveDeviceSecretAsync(string uuid, UnitUri uri, DeviceSecretType secretType, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(invalid) : RemoveDeviceSecretNoValidationAsync(uuid, uri, secretType, cancelToken);
        }

        #endregion Users and passwords

        #region Logs and diagnostics

        /// <summary>
        /// Has the Unit package its logs of <paramref name="packageType"/> and downloads the packages into <paramref name="localFolder"/>.
        /// </summary>
        public Task<AggregateResult> DownloadLogFilesAsync(string uuid, UnitUri uri, string packagePassword, string localFolder, LogFileType packageType, CancellationToken cancelToken, IProgress<DownloadFileProgressInfo> progress = null, TimeSpan transferChunkTimeout = default(TimeSpan))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(new AggregateResult(invalid)) : DownloadLogFilesNoValidationAsync(uuid, uri, packagePassword, localFolder, packageType, cancelToken, progress, transferChunkTimeout);
        }

        /// <summary>
        /// Empties the Unit's log files (the Unit erases all of them, whatever <paramref name="logFileType"/>).
        /// </summary>
        public Task<Result> DeleteLogFilesAsync(string uuid, UnitUri uri, LogFileType logFileType, CancellationToken cancelToken = default(CancellationToken), TimeSpan timeout = default(TimeSpan))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(invalid) : DeleteLogFilesNoValidationAsync(uuid, uri, LogDeletionCriteria.All, cancelToken, timeout);
        }

        /// <summary>
        /// Starts the Unit's part of a network bandwidth test (the transmitter as server, the receiver as client of <paramref name="serverAddress"/>).
        /// </summary>
        public Task<Result> StartNetworkBandwidthTestAsync(string uuid, UnitUri uri, bool isServer, string serverAddress, int maximumBandwidth, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(invalid) : NetworkBandwidthTestNoValidationAsync(uuid, uri, true, isServer, serverAddress, maximumBandwidth, cancelToken);
        }

        /// <summary>
        /// Stops the Unit's network bandwidth test.
        /// </summary>
        public Task<Result> StopNetworkBandwidthTestAsync(string uuid, UnitUri uri, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(invalid) : NetworkBandwidthTestNoValidationAsync(uuid, uri, false, false, null, 0, cancelToken);
        }

        /// <summary>
        /// Gets the result of the Unit's latest network bandwidth test; null on failure.
        /// </summary>
        public Task<NetworkBandwidthTestResultResponse> GetNetworkBandwidthTestResultAsync(string uuid, UnitUri uri, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult<NetworkBandwidthTestResultResponse>(null) : GetNetworkBandwidthTestResultNoValidationAsync(uuid, uri, cancelToken);
        }

        /// <summary>
        /// Has the encoder or decoder package its logs of <paramref name="packageType"/> and downloads the packages into <paramref name="localFolder"/>.
        /// </summary>
        public Task<AggregateResult> DownloadLogFilesAsync(string uuid, UnitUri uri, string packagePassword, string localFolder, QUALETRO.Types.LogFileType packageType, CancellationToken cancelToken, IProgress<DownloadFileProgressInfo> progress = null, TimeSpan transferChunkTimeout = default(TimeSpan))
        {
            return DownloadLogFilesAsync(uuid, uri, packagePassword, localFolder, ToLogFileType(packageType), cancelToken, progress, transferChunkTimeout);
        }

        /// <summary>
        /// Empties the encoder's or decoder's log files (the Unit erases all of them, whatever <paramref name="logFileType"/>).
        /// </summary>
        public Task<Result> DeleteLogFilesAsync(string uuid, UnitUri uri, QUALETRO.Types.LogFileType logFileType, CancellationToken cancelToken = default(CancellationToken), TimeSpan timeout = default(TimeSpan))
        {
            return DeleteLogFilesAsync(uuid, uri, ToLogFileType(logFileType), cancelToken, timeout);
        }

        #endregion Logs and diagnostics

        #region Encoder and thumbnails

        /// <summary>
        /// Mutes or unmutes the encoder's audio input <paramref name="portIndex"/> at once (outside of the settings).
        /// </summary>
        public Task<Result> SetAudioInputMute(string uuid, Uri uri, int portIndex, bool mute, CancellationToken cancelToken = default(CancellationToken))
        {
            var unitUri = ToUnitUri(uri);
            var invalid = ValidateRequest(uuid, unitUri, true);
            return invalid != null ? Task.FromResult(invalid) : SendAudioRequestNoValidationAsync(uuid, unitUri, new UpdateAudioInputMuteRequest { PortIndex = portIndex, Mute = mute }, cancelToken);
        }

        /// <summary>
        /// Sets the gain of the encoder's audio input <paramref name="portIndex"/> at once. Returns the Unit's result and its snapshot.
        /// </summary>
        public async Task<Tuple<Result, UnitSnapshot>> SetAudioInputGain(string uuid, Uri uri, int portIndex, int gain, CancellationToken cancelToken = default(CancellationToken))
        {
            var unitUri = ToUnitUri(uri);
            var result = ValidateRequest(uuid, unitUri, true) ?? await SendAudioRequestNoValidationAsync(uuid, unitUri, new UpdateAudioInputGainRequest { PortIndex = portIndex, Gain = gain }, cancelToken).ConfigureAwait(false);
            return new Tuple<Result, UnitSnapshot>(result, FindSnapshot(uuid));
        }

        /// <summary>
        /// Mutes or unmutes the encoder's audio output (headphone) <paramref name="portIndex"/> at once.
        /// </summary>
        public Task<Result> SetAudioOutputMute(string uuid, Uri uri, int portIndex, bool mute, CancellationToken cancelToken = default(CancellationToken))
        {
            var unitUri = ToUnitUri(uri);
            var invalid = ValidateRequest(uuid, unitUri, true);
            return invalid != null ? Task.FromResult(invalid) : SendAudioRequestNoValidationAsync(uuid, unitUri, new UpdateAudioOutputMuteRequest { PortIndex = portIndex, Mute = mute }, cancelToken);
        }

        /// <summary>
        /// Sets the volume of the encoder's audio output (headphone) <paramref name="portIndex"/> at once. Returns the Unit's result and its snapshot.
        /// </summary>
        public async Task<Tuple<Result, UnitSnapshot>> SetAudioOuputVolume(string uuid, Uri uri, int portIndex, int volume, CancellationToken cancelToken = default(CancellationToken))
        {
            var unitUri = ToUnitUri(uri);
            var result = ValidateRequest(uuid, unitUri, true) ?? await SendAudioRequestNoValidationAsync(uuid, unitUri, new UpdateAudioOutputVolumeRequest { PortIndex = portIndex, Volume = volume }, cancelToken).ConfigureAwait(false);
            return new Tuple<Result, UnitSnapshot>(result, FindSnapshot(uuid));
        }

        /// <summary>
        /// Has the encoder unmount its removable recording drive.
        /// </summary>
        public Task<Result> EjectDriveAsync(string uuid, UnitUri uri, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult(invalid) : EjectDriveNoValidationAsync(uuid, uri, cancelToken);
        }

        /// <summary>
        /// Gets the thumbnails of every input of the transmitter, by input port index; null on failure.
        /// </summary>
        public Task<Dictionary<int, ImageFileContent>> GetAllThumbnailsAsync(string uuid, UnitUri uri, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, true);
            return invalid != null ? Task.FromResult<Dictionary<int, ImageFileContent>>(null) : GetAllThumbnailsNoValidationAsync(uuid, uri, cancelToken);
        }

        #endregion Encoder and thumbnails

        #region Validation

        /// <summary>
        /// Returns the failure Result of a request that cannot be sent, or null when it can: a
        /// blank UUID or no URI gives InvalidValue; no credentials (when
        /// <paramref name="requiresCredentials"/>) raise the credentials re-check and give
        /// AuthenticationFailed.
        /// </summary>
        private Result ValidateRequest(string uuid, UnitUri uri, bool requiresCredentials, [CallerMemberName] string callSite = "")
        {
            if (string.IsNullOrWhiteSpace(uuid) || uri?.Primary == null)
            {
                Log.Error($"{callSite}: uuid or uri missing; unable to proceed with requested operation");
                return new Result(ResultValue.InvalidValue, callSite, "uuid or uri missing");
            }

            if (requiresCredentials && !AreCredentialsSet)
            {
                ValidateCredentials();
                return new Result(ResultValue.AuthenticationFailed, callSite);
            }

            return null;
        }

        #endregion Validation
    }
}

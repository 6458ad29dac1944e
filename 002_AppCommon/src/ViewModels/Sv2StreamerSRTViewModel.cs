/*
 * Exposes one SRT streamer's settings to the UI, reading and writing straight through to the
 * module's Settings object, so every edit lands in the module itself. Most setters skip equal
 * values, raise a change notification, then recompute dirty state against the reference module and
 * rebuild the invalid-property flags. UpdateHasInvalidSettings combines the base class flags with
 * SRT checks on time to live, the unicast address for the active IP family, passphrase length and
 * latency. UpdateInformation feeds the device-reported credential state into CredentialsExist,
 * which decides whether the passphrase is checked at all. The constructor subscribes to a static
 * event that copies BasePort into PassphraseKey, and RemoveSelf undoes that subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using QUALETRO.Types;
using SharedResources;
using SharedResources.Utilities.Public.Shared;
using Utilities.Internal.Shared;

namespace AppCommon.ViewModels
{
    public class Sv2StreamerSRTViewModel : Sv2StreamerBaseViewModel
    {
        #region Fields

        /// <summary>
        /// Same module that is handed to the base constructor, kept here with its SRT-typed
        /// settings so the properties below can reach SRT fields without casting.
        /// </summary>
        private QUALETRO.Types.Streamer<SRTSettings> streamerModule;
        /// <summary>
        /// True when encryption is on and a passphrase has been typed; recomputed in
        /// UpdateAreSettingsDirty.
        /// </summary>
        private bool areCredentialsDirty;
        /// <summary>
        /// Set from device information: true only when the device reports credentials and no local
        /// PassphraseKey exists.
        /// </summary>
        private bool credentialsExist;

        /// <summary>
        /// Starts true and is corrected in the constructor by UpdatePassphraseControls once the
        /// encryption mode is known.
        /// </summary>
        private bool enableEncryptionControls = true;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="streamerModule"></param>
        /// <param name="pipeline"></param>
        /// <param name="availableStreamingNetworkInterfaces"></param>
        public Sv2StreamerSRTViewModel(
            QUALETRO.Types.Streamer<SRTSettings> streamerModule,
            QUALETRO.Types.Streamer<SRTSettings> referenceStreamerModule,
            Pipeline pipeline,
            string unitAddress,
            List<StreamingNetworkInterfaceViewModel> availableStreamingNetworkInterfaces,
            DateTime currentDeviceTime)
            : base(streamerModule, referenceStreamerModule, pipeline, streamerModule.Settings, unitAddress, availableStreamingNetworkInterfaces, currentDeviceTime)
        {
            // Assigned before the update calls below, because each of them reads
            // streamerModule.Settings.
            this.streamerModule = streamerModule;

            // ObservablePropertyChanged is accessed through the type, so it is shared by all
            // observable objects; the handler therefore filters on sender, and RemoveSelf must
            // detach it or the event keeps this view model reachable.
            ObservableObject.ObservablePropertyChanged += this.ObservablePropertyChangedHandler;

            // Goes through the RoutingScheme setter, so a stored non-unicast scheme is overwritten
            // and then shows as dirty against the reference module.
            this.UpdateRoutingSchemeControls();

            this.UpdatePassphraseControls();

            // Runs last so validation sees the routing scheme and passphrase state set just above.
            this.UpdateHasInvalidSettings();
        }

        #endregion

        #region Public Properties

        public bool CredentialsExist
        {
            get { return credentialsExist; }
            set
            {
                if (credentialsExist != value)
                {
                    credentialsExist = value;
                    SignalPropertyChanged(nameof(CredentialsExist));
                    // The passphrase check depends on this flag, so a change must re-validate.
                    UpdateHasInvalidSettings();
                }
            }
        }

        public bool AreCredentialsDirty
        {
            get { return areCredentialsDirty; }
            set
            {
                if (areCredentialsDirty != value)
                {
                    areCredentialsDirty = value;
                    SignalPropertyChanged(nameof(AreCredentialsDirty));

                    // Re-entrant: UpdateAreSettingsDirty assigns this property again, but on the
                    // second pass the value is unchanged, so the setter returns without recursing
                    // further.
                    UpdateAreSettingsDirty();
                }
            }
        }

        /// <summary>
        /// RoutingScheme.
        /// </summary>
        public RoutingScheme RoutingScheme
        {
            get
            {
                return streamerModule.Settings.RoutingScheme;
            }
            set
            {
                if (streamerModule.Settings.RoutingScheme != value)
                {
                    // Written straight into the module settings, which UpdateAreSettingsDirty then
                    // compares with the reference module's settings.
                    streamerModule.Settings.RoutingScheme = value;
                    SignalPropertyChanged(nameof(RoutingScheme));

                    UpdateAreSettingsDirty();
                    UpdateHasInvalidSettings();
                }
            }
        }

        /// <summary>
        /// HasUnicastAddress.
        /// Always true.
        /// </summary>
        public bool HasUnicastAddress
        {
            get { return true; }
        }

        /// <summary>
        /// UnicastAddress.
        /// Only applicable if RoutingScheme == RoutingScheme.Unicast.
        /// </summary>
        public string UnicastAddress
        {
            get
            {
                return streamerModule.Settings.UnicastAddress;
            }
            set
            {
                if (streamerModule.Settings.UnicastAddress != value)
                {
                    streamerModule.Settings.UnicastAddress = value;
                    SignalPropertyChanged(nameof(UnicastAddress));

                    UpdateAreSettingsDirty();
                    UpdateHasInvalidSettings();
                }
            }
        }

        /// <summary>
        /// IPv6 Unicast Address.
        /// Only applicable when on an IPv6 stream and RoutingScheme == RoutingScheme.Unicast.
        /// </summary>
        public string IPv6UnicastAddress
        {
            get
            {
                return this.streamerModule.Settings.IPv6UnicastAddress;
            }
            set
            {
                if (this.streamerModule.Settings.IPv6UnicastAddress != value)
                {
                    this.streamerModule.Settings.IPv6UnicastAddress = value;
                    SignalPropertyChanged(nameof(IPv6UnicastAddress));

                    UpdateAreSettingsDirty();
                    UpdateHasInvalidSettings();
                }
            }
        }

        /// <summary>
        /// TimeToLive.
        /// </summary>
        public int TimeToLive
        {
            get
            {
                return streamerModule.Settings.TimeToLive;
            }
            set
            {
                // Validated against MinTimeToLive and MaxTimeToLive in UpdateHasInvalidSettings;
                // out-of-range values are stored anyway and only flagged.
                if (streamerModule.Settings.TimeToLive != value)
                {
                    streamerModule.Settings.TimeToLive = value;
                    SignalPropertyChanged(nameof(TimeToLive));

                    UpdateAreSettingsDirty();
                    UpdateHasInvalidSettings();
                }
            }
        }

        /// <summary>
        /// SRTEnabled.
        /// </summary>
        public bool SRTEnabledAtInit
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// SRT is always enabled.
        /// </summary>
        public bool EnableSRT
        {
            get
            {
                return true;
            }
            // Deliberately ignores writes, so EnableSRT stays true and the SRT checks in
            // UpdateHasInvalidSettings always run.
            set
            {
            }
        }

        /// <summary>
        /// Encryption.
        /// </summary>
        public AES Encryption
        {
            get
            {
                return streamerModule.Settings.Encryption;
            }
            set
            {
                if (streamerModule.Settings.Encryption != value)
                {
                    streamerModule.Settings.Encryption = value;
                    SignalPropertyChanged(nameof(Encryption));

                    // Runs before validation so that switching to AES.None clears the passphrase
                    // flag and disables the passphrase controls first.
                    this.UpdatePassphraseControls();

                    UpdateAreSettingsDirty();
                    UpdateHasInvalidSettings();
                }
            }
        }

        /// <summary>
        /// Latency in milliseconds.
        /// </summary>
        public int Latency
        {
            get
            {
                return streamerModule.Settings.Latency;
            }
            set
            {
                if (streamerModule.Settings.Latency != value)
                {
                    // Stored even when outside 20 to 2000; UpdateHasInvalidSettings flags it
                    // instead of rejecting it.
                    streamerModule.Settings.Latency = value;
                    SignalPropertyChanged(nameof(Latency));

                    UpdateAreSettingsDirty();
                    UpdateHasInvalidSettings();
                }
            }
        }

        /// <summary>
        /// Passphrase key.
        /// </summary>
        public string PassphraseKey { get; set; }

        /// <summary>
        /// Passphrase.
        /// </summary>
        public string Passphrase
        {
            get
            {
                return streamerModule.Settings.Passphrase;
            }
            set
            {
                if (streamerModule.Settings.Passphrase != value)
                {
                    streamerModule.Settings.Passphrase = value;
                    SignalPropertyChanged(nameof(Passphrase));

                    UpdateAreSettingsDirty();
                    UpdateHasInvalidSettings();
                }
            }
        }

        /// <summary>
        /// Enable Encryption controls
        /// </summary>
        public bool EnableEncryptionControls
        {
            get { return enableEncryptionControls; }
            set
            {
                if (enableEncryptionControls != value)
                {
                    enableEncryptionControls = value;
                    SignalPropertyChanged(nameof(EnableEncryptionControls));
                }
            }
        }

        /// <summary>
        /// Indicates that the stream was generated for a IPv6 network interface.
        /// </summary>
        public bool IsNetworkInterfaceIPv6
        {
            get
            {
                return this.streamerModule.Settings.IsNetworkInterfaceIPv6;
            }
            set
            {
                // Re-runs no validation, so the address flags keep the old IP family until
                // UpdateHasInvalidSettings runs again, for example through
                // RefreshHasInvalidSettings.
                if (this.streamerModule.Settings.IsNetworkInterfaceIPv6 != value)
                {
                    this.streamerModule.Settings.IsNetworkInterfaceIPv6 = value;
                    SignalPropertyChanged(nameof(IsNetworkInterfaceIPv6));
                }
            }
        }

        /// <summary>
        /// Connection mode
        /// </summary>
        public SrtConnectionMode SrtConnectionMode
        {
            get
            {
                return this.streamerModule.Settings.SrtConnectionMode;
            }
            // A mode change re-validates here, because the address check depends on this mode.
            set
            {
                if (this.streamerModule.Settings.SrtConnectionMode != value)
                {
                    this.streamerModule.Settings.SrtConnectionMode = value;
                    SignalPropertyChanged(nameof(SrtConnectionMode));
                    UpdateAreSettingsDirty();
                    UpdateHasInvalidSettings();
                }
            }
        }

        /// <summary>
        /// Requested Quality of Service.
        /// </summary>
        public byte IpTos
        {
            get
            {
                return this.streamerModule.Settings.IpTos;
            }
            set
            {
                // Only dirty state is updated because no validation rule reads IpTos.
                if (this.streamerModule.Settings.IpTos != value)
                {
                    this.streamerModule.Settings.IpTos = value;
                    SignalPropertyChanged(nameof(IpTos));

                    UpdateAreSettingsDirty();
                }
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Each assignment goes through its property: the key is a plain auto-property, while
        /// clearing Passphrase re-runs the dirty and validity checks.
        /// </summary>
        public void ResetCredentials()
        {
            PassphraseKey = string.Empty;
            Passphrase = string.Empty;
        }

        public override void RefreshHasInvalidSettings()
        {
            this.UpdateHasInvalidSettings();
        }

        public override void PropagateStreamingNetworkInterfaceChange()
        {
            var settings = this.streamerModule.Settings;
            // The interface counts as IPv6 when the source address is an IPv6 unicast literal or
            // the automatic IPv6 marker; anything else, including the automatic IPv4 marker,
            // selects IPv4.
            this.IsNetworkInterfaceIPv6 = IPAddressStringHelper.IsIPv6UnicastAddress(settings.StreamSourceAddress)
                || settings.StreamSourceAddress == StreamSourceAddressAutomatic.Ipv6;
        }

        public override void RemoveSelf()
        {
            ObservableObject.ObservablePropertyChanged -= this.ObservablePropertyChangedHandler;

            base.RemoveSelf();
        }

        public override void UpdateInformation(IPipelineInformation info, DateTime currentDeviceTime)
        {
            var information = info as Information;

            // The base update runs before the null check, so base state is refreshed even when no
            // information arrives.
            base.UpdateInformation(info, currentDeviceTime);

            if (info == null)
                return;

            // When no stream matches this module's ID, the default entry has a null Value and the
            // ?? below makes CredentialsExist false.
            var streamInformation =
                information.StreamsInformation.FirstOrDefault(c => c.Value.StreamerModuleID == Module.ModuleID);
            // A non-empty PassphraseKey, which the BasePort handler sets, hides stored
            // credentials; the passphrase is then validated again even for a saved encrypted
            // stream.
            this.CredentialsExist = (streamInformation.Value?.AreCredentialsSet ?? false)
                                    && string.IsNullOrEmpty(PassphraseKey);
        }

        #endregion

        #region Protected Methods

        protected override void UpdateHasInvalidSettings()
        {
            // ForceLocalDestination is cleared from the base flags, so that base check never marks
            // an SRT streamer invalid.
            var invalidProperties = (this.GetBaseInvalidProperties() &
                                    ~InvalidProperty.ForceLocalDestination);

            var settings = this.streamerModule.Settings;

            if (settings.TimeToLive < MinTimeToLive
                || settings.TimeToLive > MaxTimeToLive)
            {
                invalidProperties |= InvalidProperty.TimeToLive;
            }

            // In Listener mode no remote address is validated, so an empty unicast address is
            // accepted there.
            if (settings.RoutingScheme == RoutingScheme.Unicast && SrtConnectionMode != SrtConnectionMode.Listener)
            {
                //IPv6
                if (this.IsNetworkInterfaceIPv6)
                {
                    // An address passes if it is an IPv6 literal or a host name accepted by the
                    // DNS helper; null is passed as an empty string to the host check.
                    if (!IPAddressStringHelper.IsIPv6UnicastAddress(settings.IPv6UnicastAddress) &&
                        !DnsHostLookupHelper.IsHostValid(settings.IPv6UnicastAddress ?? string.Empty))
                    {
                        invalidProperties |= InvalidProperty.IPv6UnicastAddress;
                    }
                }
                //IPv4
                else if (!IPAddressStringHelper.IsIPv4UnicastAddress(settings.UnicastAddress) &&
                    !DnsHostLookupHelper.IsHostValid(settings.UnicastAddress ?? string.Empty))
                {
                    invalidProperties |= InvalidProperty.UnicastAddress;
                }
            }

            if (EnableSRT)
            {
                // The passphrase is checked only when no stored credentials exist, or when the
                // user has started typing a new passphrase or key. This lets a saved encrypted
                // stream stay valid with an empty passphrase box.
                if (!CredentialsExist || Passphrase?.Length > 0 || PassphraseKey?.Length > 0)
                {
                    if (Encryption != AES.None)
                    {
                        // The accepted length is 10 to 79 characters, so 80 is rejected. A null
                        // passphrase counts as empty, so it is rejected too.
                        if ((Passphrase?.Length ?? 0) < 10 || Passphrase.Length >= 80)
                        {
                            invalidProperties |= InvalidProperty.PassphraseRequired;
                        }
                    }
                }

                // Bounds are inclusive: 20 and 2000 pass, while 19 or 2001 set LowLatency.
                if (Latency < 20 || Latency > 2000)
                {
                    invalidProperties |= InvalidProperty.LowLatency;
                }
            }

            InvalidProperties = invalidProperties;
            // Any set flag, including ones from the base class, marks the settings invalid.
            HasLocalInvalidSettings = (uint)invalidProperties != 0;
        }

        /// <summary>
        /// The passphrase is in the settings compared below, so a new one counts as an unsaved
        /// change. A missing reference module always counts as dirty.
        /// </summary>
        protected override void UpdateAreSettingsDirty()
        {
            // Without a reference module nothing can be compared, so the settings count as dirty.
            AreLocalSettingsDirty = ReferenceModule == null ||
                streamerModule.Settings != ((QUALETRO.Types.Streamer<SRTSettings>)this.ReferenceModule).Settings;
            // Assigning through the property triggers one more UpdateAreSettingsDirty pass when
            // the value changes.
            AreCredentialsDirty = Encryption != AES.None && !String.IsNullOrEmpty(Passphrase);
        }
        #endregion

        #region Private Methods

        private void UpdateRoutingSchemeControls()
        {
            if (this.EnableSRT)
            {
                // EnableSRT is always true, so SRT streams are forced to unicast and the routing
                // scheme control below is always disabled.
                this.RoutingScheme = RoutingScheme.Unicast;
            }
            this.EnableRoutingSchemeControl = !this.EnableSRT;
        }

        private void UpdatePassphraseControls()
        {
            // This local shadows the field of the same name; the field changes only through the
            // property assignment at the end.
            bool enableEncryptionControls = true;
            if (Encryption == AES.None)
            {
                enableEncryptionControls = false;
                // Clears the flag at once so a stale passphrase error disappears before full
                // validation runs.
                InvalidProperties &= ~InvalidProperty.PassphraseRequired;
            }

            EnableEncryptionControls = enableEncryptionControls;
        }

        /// <summary>
        /// Handler for the ObservablePropertyChanged event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ObservablePropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // The static event also fires for other objects' changes, so only this instance's
            // BasePort changes are handled.
            if (sender as Sv2StreamerBaseViewModel == this)
            {
                if (e?.PropertyName == nameof(this.BasePort))
                {
                    // The key follows the port number, for example a BasePort of 5000 gives
                    // "5000"; this raises no validation, so its effect on CredentialsExist appears
                    // at the next information update.
                    PassphraseKey = this.BasePort.ToString();
                }
            }
        }
        #endregion
    }
}

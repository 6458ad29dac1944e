/*
 * Edits one RTP output. Each setter writes into the streamer module's Settings and raises its
 * notification, then refreshes dirtiness against the reference module and runs validation.
 * Validation keeps all base checks, including the base port checks. It adds the time-to-live range
 * and then checks either the multicast group or the unicast host, depending on the routing scheme.
 * Only the address for the selected scheme is checked, so the other one may hold anything.
 */
using System;
using System.Collections.Generic;
using QUALETRO.Types;
using SharedResources.Utilities.Public.Shared;
using Utilities.Internal.Shared;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// View model for one RTP streamer output: the stream is sent over UDP to a multicast group or
    /// to one unicast destination, from the streamer's base port.
    /// </summary>
    public class Sv2StreamerRTPViewModel : Sv2StreamerBaseViewModel
    {
        private readonly Streamer<RTPSettings> streamerModule;

        public Sv2StreamerRTPViewModel(Streamer<RTPSettings> streamerModule,
                                       Streamer<RTPSettings> referenceStreamerModule,
                                       Pipeline pipeline,
                                       string unitAddress,
                                       List<StreamingNetworkInterfaceViewModel> availableStreamingNetworkInterfaces,
                                       DateTime currentDeviceTime)
            : base(streamerModule, referenceStreamerModule, pipeline, streamerModule.Settings, unitAddress, availableStreamingNetworkInterfaces, currentDeviceTime)
        {
            this.streamerModule = streamerModule;
            // Runs once the typed field is assigned, so InvalidProperties reflects the loaded
            // settings before any edit.
            UpdateHasInvalidSettings();
        }

        public override StreamingProtocol Protocol
        {
            get { return StreamingProtocol.Rtp; }
        }

        public RoutingScheme RoutingScheme
        {
            get { return streamerModule.Settings.RoutingScheme; }
            set
            {
                // An unchanged value returns early; switching the scheme triggers validation
                // because the scheme decides which address is checked.
                if (streamerModule.Settings.RoutingScheme != value)
                {
                    streamerModule.Settings.RoutingScheme = value;
                    SignalPropertyChanged(nameof(RoutingScheme));
                    UpdateAreSettingsDirty();
                    UpdateHasInvalidSettings();
                }
            }
        }

        public string MulticastAddress
        {
            get { return streamerModule.Settings.MulticastAddress; }
            set
            {
                if (streamerModule.Settings.MulticastAddress != value)
                {
                    streamerModule.Settings.MulticastAddress = value;
                    SignalPropertyChanged(nameof(MulticastAddress));
                    UpdateAreSettingsDirty();
                    UpdateHasInvalidSettings();
                }
            }
        }

        public string UnicastAddress
        {
            get { return streamerModule.Settings.UnicastAddress; }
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

        public int TimeToLive
        {
            get { return streamerModule.Settings.TimeToLive; }
            set
            {
                if (streamerModule.Settings.TimeToLive != value)
                {
                    streamerModule.Settings.TimeToLive = value;
                    SignalPropertyChanged(nameof(TimeToLive));
                    UpdateAreSettingsDirty();
                    UpdateHasInvalidSettings();
                }
            }
        }

        public override void RefreshHasInvalidSettings()
        {
            UpdateHasInvalidSettings();
        }

        protected override void UpdateHasInvalidSettings()
        {
            InvalidProperty result = GetBaseInvalidProperties();
            var settings = streamerModule.Settings;

            // Both bounds are inclusive: a value equal to MinTimeToLive or MaxTimeToLive passes,
            // and one step outside either sets the flag.
            if (settings.TimeToLive < MinTimeToLive || settings.TimeToLive > MaxTimeToLive)
            {
                result |= InvalidProperty.TimeToLive;
            }

            // Every scheme other than Multicast is validated as unicast in the else branch.
            if (settings.RoutingScheme == RoutingScheme.Multicast)
            {
                if (!settings.MulticastAddress.IsIPv4MulticastAddress() && !settings.MulticastAddress.IsIPv6MulticastAddress())
                {
                    result |= InvalidProperty.MulticastAddress;
                }
            }
            else if (!(settings.UnicastAddress ?? string.Empty).IsHostValid())
            {
                // A null unicast address is turned into an empty string before IsHostValid, so an
                // unset destination is checked as an empty host.
                result |= InvalidProperty.UnicastAddress;
            }

            // HasLocalInvalidSettings follows from the combined flags, so a base flag alone also
            // marks the output invalid.
            InvalidProperties = result;
            HasLocalInvalidSettings = result != InvalidProperty.None;
        }

        protected override void UpdateAreSettingsDirty()
        {
            // Without a reference module the settings always count as dirty; otherwise the !=
            // comparison of the two Settings objects decides.
            AreLocalSettingsDirty = ReferenceModule == null || streamerModule.Settings != ((Streamer<RTPSettings>)ReferenceModule).Settings;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using QUALETRO.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// View model for an RTMP streamer set up for a streaming service (YouTube, Facebook, Twitch,
    /// ...). The service's ingest server is the push location and its stream key the stream name;
    /// both are also kept in the local provider settings so the next streamer starts with them.
    /// </summary>
    public class Sv2StreamerCdnGenericViewModel : Sv2StreamerRTMPViewModel
    {
        private readonly ContentDeliveryProviderTargetInfo cdnProviderInfo;
        private bool isStreamingKeyVisible;
        private bool friendlyNameModifiedByUser;

        public Sv2StreamerCdnGenericViewModel(Streamer<RTMPSettings> streamerModule,
                                              Streamer<RTMPSettings> referenceStreamerModule,
                                              Pipeline pipeline,
                                              string unitAddress,
                                              List<StreamingNetworkInterfaceViewModel> availableStreamingNetworkInterfaces,
                                              DateTime currentDeviceTime,
                                              ContentDeliveryProviderTargetInfo providerTargetInfo)
            : base(streamerModule, referenceStreamerModule, pipeline, unitAddress, availableStreamingNetworkInterfaces, currentDeviceTime)
        {
            cdnProviderInfo = providerTargetInfo;
            UseAuthentication = false;

            // A new streamer starts from the stored server and key of the service; a streamer read
            // from the unit keeps its own and a custom name counts as chosen by the user.
            if (referenceStreamerModule == null)
            {
                if (string.IsNullOrWhiteSpace(PushLocation))
                {
                    PushLocation = cdnProviderInfo.GetHostServerUrl();
                }

                if (string.IsNullOrWhiteSpace(PathSuffix))
                {
                    PathSuffix = cdnProviderInfo.GetKey();
                }
            }
            else
            {
                friendlyNameModifiedByUser = FriendlyName != GetDefaultFriendlyName();
            }

            UpdateHasInvalidSettings();
        }

        public string CdnProviderName
        {
            get { return cdnProviderInfo.GetProviderName(); }
        }

        public bool IsStreamingKeyVisible
        {
            get { return isStreamingKeyVisible; }
            set
            {
                if (isStreamingKeyVisible != value)
                {
                    isStreamingKeyVisible = value;
                    SignalPropertyChanged(nameof(IsStreamingKeyVisible));
                }
            }
        }

        /// <summary>
        /// The default name follows the service, unless the user typed one.
        /// </summary>
        public override string GetDefaultFriendlyName()
        {
            if (friendlyNameModifiedByUser)
            {
                return FriendlyName;
            }

            return cdnProviderInfo != null ? cdnProviderInfo.GetProviderName() : base.GetDefaultFriendlyName();
        }

        /// <summary>
        /// Called when the name box loses focus: a name that differs from the default is kept from
        /// then on; an emptied name goes back to the default.
        /// </summary>
        public void FriendlyNameModifiedByUser()
        {
            if (string.IsNullOrWhiteSpace(FriendlyName))
            {
                friendlyNameModifiedByUser = false;
                FriendlyName = GetDefaultFriendlyName();
            }
            else
            {
                friendlyNameModifiedByUser = FriendlyName != cdnProviderInfo.GetProviderName();
            }
        }

        /// <summary>
        /// Stores the server and key with the service's local settings.
        /// </summary>
        public void SaveProvidersSettings()
        {
            cdnProviderInfo.SetHostServerUrl(PushLocation);
            cdnProviderInfo.SetKey(PathSuffix);
            cdnProviderInfo.Save();
        }

        protected override void UpdateHasInvalidSettings()
        {
            base.UpdateHasInvalidSettings();

            InvalidProperty invalidProperties = InvalidProperties;
            if (string.IsNullOrWhiteSpace(PushLocation))
            {
                invalidProperties |= InvalidProperty.CdnStreamingHostServerRequired;
            }

            if (string.IsNullOrWhiteSpace(PathSuffix))
            {
                invalidProperties |= InvalidProperty.CdnStreamingKeyRequired;
            }

            InvalidProperties = invalidProperties;
            HasLocalInvalidSettings = invalidProperties != InvalidProperty.None;
        }
    }
}

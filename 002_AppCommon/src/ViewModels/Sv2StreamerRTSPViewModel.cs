/*
 * Edits one RTSP output that the unit itself serves. Setters write into the module's Settings,
 * notify the view, and refresh dirtiness and validation. The port and path setters also notify
 * StreamURI, because that address is built from them. StreamURI combines GetStreamSourceAddress
 * with the port and path, and PropagateStreamingNetworkInterfaceChange announces it again after an
 * interface change. Validation drops the base port flags and adds the RTSP port rule and the path
 * character check.
 */
using System;
using System.Collections.Generic;
using QUALETRO.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// View model for one RTSP streamer output: clients fetch the stream from the unit at
    /// rtsp://address:port/path. The port is either the standard RTSP port or one in the allowed
    /// range.
    /// </summary>
    public class Sv2StreamerRTSPViewModel : Sv2StreamerBaseViewModel
    {
        /// <summary>
        /// Characters that make a non-empty path invalid; a colon is rejected here as well.
        /// </summary>
        private static readonly char[] InvalidPathChars = { ' ', '\\', '?', '#', '"', '<', '>', '|', '*', ':' };

        private readonly Streamer<RTSPSettings> streamerModule;

        public Sv2StreamerRTSPViewModel(Streamer<RTSPSettings> streamerModule,
                                        Streamer<RTSPSettings> referenceStreamerModule,
                                        Pipeline pipeline,
                                        string unitAddress,
                                        List<StreamingNetworkInterfaceViewModel> availableStreamingNetworkInterfaces,
                                        DateTime currentDeviceTime)
            : base(streamerModule, referenceStreamerModule, pipeline, streamerModule.Settings, unitAddress, availableStreamingNetworkInterfaces, currentDeviceTime)
        {
            this.streamerModule = streamerModule;
            UpdateHasInvalidSettings();
        }

        public override StreamingProtocol Protocol
        {
            get { return StreamingProtocol.RTSP; }
        }

        /// <summary>
        /// This port is always accepted, even though it lies below MinRTSPPort.
        /// </summary>
        public int StdRTSPPort
        {
            get { return 554; }
        }

        public int MinRTSPPort
        {
            get { return 1024; }
        }

        public int MaxRTSPPort
        {
            get { return 65535; }
        }

        public int RTSPPort
        {
            get { return streamerModule.Settings.RTSPPort; }
            set
            {
                if (streamerModule.Settings.RTSPPort != value)
                {
                    streamerModule.Settings.RTSPPort = value;
                    SignalPropertyChanged(nameof(RTSPPort));
                    // StreamURI has no backing field, so it must be announced whenever one of its
                    // parts changes.
                    SignalPropertyChanged(nameof(StreamURI));
                    UpdateAreSettingsDirty();
                    UpdateHasInvalidSettings();
                }
            }
        }

        public string PathSuffix
        {
            get { return streamerModule.Settings.PathSuffix; }
            set
            {
                if (streamerModule.Settings.PathSuffix != value)
                {
                    streamerModule.Settings.PathSuffix = value;
                    SignalPropertyChanged(nameof(PathSuffix));
                    SignalPropertyChanged(nameof(StreamURI));
                    UpdateAreSettingsDirty();
                    UpdateHasInvalidSettings();
                }
            }
        }

        /// <summary>
        /// The address clients open, with an IPv6 host in brackets.
        /// </summary>
        public string StreamURI
        {
            get
            {
                string address = GetStreamSourceAddress();
                if (address.Contains(":"))
                {
                    address = "[" + address + "]";
                }

                return string.Format("rtsp://{0}:{1}/{2}", address, RTSPPort, PathSuffix);
            }
        }

        public override void RefreshHasInvalidSettings()
        {
            UpdateHasInvalidSettings();
        }

        public override void PropagateStreamingNetworkInterfaceChange()
        {
            // StreamURI is announced again so the view reads it with the current result of
            // GetStreamSourceAddress.
            SignalPropertyChanged(nameof(StreamURI));
        }

        protected override void UpdateHasInvalidSettings()
        {
            // RTSP serves on its own port, so the base port checks do not apply.
            InvalidProperty result = GetBaseInvalidProperties()
                                     & ~(InvalidProperty.BasePort_OutOfRange | InvalidProperty.BasePort_BadGranularity);

            var settings = streamerModule.Settings;
            // Worked cases: 554 passes as the standard port, 80 fails because it is neither 554
            // nor at least 1024, 8554 passes, and 70000 fails.
            if (settings.RTSPPort != StdRTSPPort && (settings.RTSPPort < MinRTSPPort || settings.RTSPPort > MaxRTSPPort))
            {
                result |= InvalidProperty.RTSPPort;
            }

            // A null or empty path is allowed; "cam:1" fails because of the colon.
            if (!string.IsNullOrEmpty(settings.PathSuffix) && settings.PathSuffix.IndexOfAny(InvalidPathChars) != -1)
            {
                result |= InvalidProperty.PathSuffix_InvalidChar;
            }

            InvalidProperties = result;
            HasLocalInvalidSettings = result != InvalidProperty.None;
        }

        protected override void UpdateAreSettingsDirty()
        {
            // Without a reference module the settings always count as dirty; otherwise the !=
            // comparison of the two Settings objects decides.
            AreLocalSettingsDirty = ReferenceModule == null || streamerModule.Settings != ((Streamer<RTSPSettings>)ReferenceModule).Settings;
        }
    }
}

/*
 * Keeps the settings of one RTMP output in step with the editing view. Every property reads and
 * writes the Settings object of the streamer module directly. Each setter that sees a real change
 * raises its change notification, then recomputes dirtiness against the reference module and runs
 * validation again. Validation starts from the base checks, drops the port and stream-address
 * flags, and adds flags for the push location, the stream name characters and, when authentication
 * is on, the credentials. UpdateStreamName is a separate step the view can call to split a full
 * URL into push location and stream name.
 */
using System;
using System.Collections.Generic;
using QUALETRO.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// View model for one RTMP streamer output: the server to push to (push location), the stream
    /// name appended to it (path suffix) and the optional credentials. Edits are written straight
    /// into the streamer settings and compared with the reference module.
    /// </summary>
    public class Sv2StreamerRTMPViewModel : Sv2StreamerBaseViewModel
    {
        /// <summary>
        /// Characters that make a non-empty stream name invalid; a colon is allowed here, unlike in
        /// the RTSP path.
        /// </summary>
        private static readonly char[] InvalidPathSuffixChars = { ' ', '\\', '?', '#', '"', '<', '>', '|', '*' };

        /// <summary>
        /// Typed reference to the same module passed to the base, kept so Settings is read as
        /// RTMPSettings without a cast.
        /// </summary>
        private readonly Streamer<RTMPSettings> streamerModule;

        public Sv2StreamerRTMPViewModel(Streamer<RTMPSettings> streamerModule,
                                        Streamer<RTMPSettings> referenceStreamerModule,
                                        Pipeline pipeline,
                                        string unitAddress,
                                        List<StreamingNetworkInterfaceViewModel> availableStreamingNetworkInterfaces,
                                        DateTime currentDeviceTime)
            : base(streamerModule, referenceStreamerModule, pipeline, streamerModule.Settings, unitAddress, availableStreamingNetworkInterfaces, currentDeviceTime)
        {
            this.streamerModule = streamerModule;
            // Runs after the field is assigned, because validation reads streamerModule; the flags
            // are then correct before any edit.
            UpdateHasInvalidSettings();
        }

        public override StreamingProtocol Protocol
        {
            get { return StreamingProtocol.RTMP; }
        }

        /// <summary>
        /// The RTMP server URL, for example rtmp://host/application.
        /// </summary>
        public string PushLocation
        {
            get { return streamerModule.Settings.PushLocation; }
            set
            {
                // An unchanged value returns early, so setting the same text again triggers no
                // notification, dirty check or validation; the other setters follow the same
                // pattern.
                if (streamerModule.Settings.PushLocation != value)
                {
                    streamerModule.Settings.PushLocation = value;
                    SignalPropertyChanged(nameof(PushLocation));
                    UpdateAreSettingsDirty();
                    UpdateHasInvalidSettings();
                }
            }
        }

        /// <summary>
        /// The stream name (or key) appended to the push location.
        /// </summary>
        public string PathSuffix
        {
            get { return streamerModule.Settings.PathSuffix; }
            set
            {
                if (streamerModule.Settings.PathSuffix != value)
                {
                    streamerModule.Settings.PathSuffix = value;
                    SignalPropertyChanged(nameof(PathSuffix));
                    UpdateAreSettingsDirty();
                    UpdateHasInvalidSettings();
                }
            }
        }

        public bool UseAuthentication
        {
            get { return streamerModule.Settings.UseAuthentication; }
            set
            {
                if (streamerModule.Settings.UseAuthentication != value)
                {
                    // Toggling re-validates because the user name and password are only required
                    // while this is true.
                    streamerModule.Settings.UseAuthentication = value;
                    SignalPropertyChanged(nameof(UseAuthentication));
                    UpdateAreSettingsDirty();
                    UpdateHasInvalidSettings();
                }
            }
        }

        public string UserName
        {
            get { return streamerModule.Settings.UserName; }
            set
            {
                if (streamerModule.Settings.UserName != value)
                {
                    streamerModule.Settings.UserName = value;
                    SignalPropertyChanged(nameof(UserName));
                    UpdateAreSettingsDirty();
                    UpdateHasInvalidSettings();
                }
            }
        }

        public string Password
        {
            get { return streamerModule.Settings.Password; }
            set
            {
                if (streamerModule.Settings.Password != value)
                {
                    streamerModule.Settings.Password = value;
                    SignalPropertyChanged(nameof(Password));
                    UpdateAreSettingsDirty();
                    UpdateHasInvalidSettings();
                }
            }
        }

        /// <summary>
        /// When a whole URL with the stream name was pasted into the push location and no stream
        /// name is set yet, the last path segment is moved into the stream name: with
        /// rtmp://host/live/abc the push location becomes rtmp://host/live and the stream name abc.
        /// </summary>
        public void UpdateStreamName()
        {
            // Whitespace around a pasted URL is trimmed here, and the trimmed pieces are what get
            // written back.
            string pushLocation = PushLocation?.Trim();
            // Runs only when a push location exists and the stream name is empty or whitespace, so
            // a name already typed is never overwritten.
            if (string.IsNullOrEmpty(pushLocation) || !string.IsNullOrWhiteSpace(PathSuffix))
            {
                return;
            }

            Uri uri;
            // Text that is not an absolute URI is left as it is; validation flags it as
            // RtmpPushLocationInvalid.
            if (!Uri.TryCreate(pushLocation, UriKind.Absolute, out uri))
            {
                return;
            }

            string[] segments = uri.AbsolutePath.Trim('/').Split('/');
            if (segments.Length < 2)
            {
                return;
            }

            int cut = pushLocation.TrimEnd('/').LastIndexOf('/');
            // Both assignments go through the setters, so dirtiness and validation are refreshed
            // after each one.
            PathSuffix = pushLocation.TrimEnd('/').Substring(cut + 1);
            PushLocation = pushLocation.TrimEnd('/').Substring(0, cut);
        }

        /// <summary>
        /// Public entry point for running validation again after something outside these properties
        /// has changed.
        /// </summary>
        public override void RefreshHasInvalidSettings()
        {
            UpdateHasInvalidSettings();
        }

        protected override void UpdateHasInvalidSettings()
        {
            // The RTMP server is reached by URL, so the base port and the local source address do
            // not apply.
            InvalidProperty result = GetBaseInvalidProperties()
                                     & ~(InvalidProperty.BasePort_OutOfRange | InvalidProperty.BasePort_BadGranularity | InvalidProperty.StreamURI);

            var settings = streamerModule.Settings;

            // A blank push location only gets the required flag; the format check runs only on
            // non-blank text, so the two flags never appear together.
            if (string.IsNullOrWhiteSpace(settings.PushLocation))
            {
                result |= InvalidProperty.RtmpPushLocationRequired;
            }
            else
            {
                Uri uri;
                // Any absolute URI whose scheme starts with "rtmp" passes, rtmps included; a
                // relative path or a scheme such as http gets the invalid flag.
                if (!Uri.TryCreate(settings.PushLocation.Trim(), UriKind.Absolute, out uri)
                    || !uri.Scheme.StartsWith("rtmp", StringComparison.OrdinalIgnoreCase))
                {
                    result |= InvalidProperty.RtmpPushLocationInvalid;
                }
            }

            // A null or empty stream name is accepted; otherwise one forbidden character, such as
            // the space in "my stream", sets the flag.
            if (!string.IsNullOrEmpty(settings.PathSuffix) && settings.PathSuffix.IndexOfAny(InvalidPathSuffixChars) != -1)
            {
                result |= InvalidProperty.PathSuffix_InvalidChar;
            }

            if (settings.UseAuthentication)
            {
                // A user name made only of spaces counts as missing, while the password only has
                // to be non-empty, so a password of spaces passes.
                if (string.IsNullOrWhiteSpace(settings.UserName))
                {
                    result |= InvalidProperty.RtmpUserNameRequired;
                }

                if (string.IsNullOrEmpty(settings.Password))
                {
                    result |= InvalidProperty.RtmpPasswordRequired;
                }
            }

            // HasLocalInvalidSettings is true whenever any flag remains, whether it came from the
            // base checks or from the RTMP checks.
            InvalidProperties = result;
            HasLocalInvalidSettings = result != InvalidProperty.None;
        }

        protected override void UpdateAreSettingsDirty()
        {
            // Without a reference module the settings always count as dirty; otherwise the result
            // depends on how the two Settings objects compare under !=.
            AreLocalSettingsDirty = ReferenceModule == null || streamerModule.Settings != ((Streamer<RTMPSettings>)ReferenceModule).Settings;
        }
    }
}

/*
 * Backs a streaming settings page that pushes RTMP to a Wowza cloud live stream, creating and
 * deleting that stream through its REST API. Provider data lives in the
 * ContentDeliveryProviderTargetInfo passed in: host URL, access and API keys, and proxy details.
 * The live-stream request and the server's reply are held in dataIn and dataOut. Creating a stream
 * first deletes any stream whose id is in dataOut, then sends dataIn and copies the returned push
 * location, stream name and credentials into the inherited RTMP settings. Validation extends the
 * RTMP base flags. Before a stream exists it requires the host URL and both keys. Afterwards it
 * flags the name or credentials when they no longer match the server's copy.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using AppCommon.ExternalAPIs.Wowza;
using QUALETRO.Types;
using Utilities.Internal.Shared;
using Result = Extio3.Types.Result;
using ResultValue = Extio3.Types.ResultValue;
using KVMClient;

namespace AppCommon.ViewModels
{
    public class Sv2StreamerWowzaViewModel : Sv2StreamerRTMPViewModel
    {
        #region Fields

        /// <summary>
        /// Left at the default of 0, so the API key is slot 0 and the access key is slot 1 of the
        /// provider's keys.
        /// </summary>
        private readonly int apiKeyIndex;
        private readonly int accessKeyIndex = 1;
        /// <summary>
        /// Both keys must be exactly this many characters long; validation and the Create button
        /// test only the length.
        /// </summary>
        private readonly int apiKeyLenght = 64;

        /// <summary>
        ///     Indicates if the streamer module was configured with a Stream Name already
        ///     Used on GetDefaultFriendlyName method, to use LiveStreamName or FriendlyName
        /// </summary>
        private bool streamNameProvided;

        /// <summary>
        ///     Keeps the WowzaCreateLiveStreamRequest Data,
        ///     which represents the configurations to a Live Stream
        /// </summary>
        private WowzaCreateLiveStreamRequest dataIn;

        /// <summary>
        ///     Keeps the WowzaCreateLiveStreamResponse Data,
        ///     which represents the configurations that will be used to connect to a Live Stream
        /// </summary>
        private WowzaCreateLiveStreamResponse dataOut;


        /// <summary>
        ///     Keeps the ContentDeliveryProviderTargetInfo instance with info about the CDN's to configure
        /// </summary>
        private ContentDeliveryProviderTargetInfo cdnProviderInfo;
        /// <summary>
        /// Loaded from the Wowza cloud provider in the constructor and edited in place by the proxy
        /// properties; UpdateProxy writes it back.
        /// </summary>
        private Maevex2ProxyInfo proxyInfo;

        /// <summary>
        ///     Represent the Delete Live Stream button state
        /// </summary>
        private bool enableDeleteLSButton;

        /// <summary>
        ///     Represent the Create Live Stream button state
        /// </summary>
        private bool enableCreateLSButton;

        #endregion

        #region Constructor

        /// <summary>
        /// The default host URL is applied before dataIn and dataOut exist; the getters it reaches
        /// cope with that through null-conditional access. dataOut is then seeded from the
        /// inherited push location, path suffix and credentials, so a stream set up earlier starts
        /// with matching name and credentials. Validation runs last, once both data objects are in
        /// place.
        /// </summary>
        public Sv2StreamerWowzaViewModel(Streamer<RTMPSettings> streamerModule,
            Streamer<RTMPSettings> referenceStreamerModule,
            Pipeline pipeline,
            string unitAddress,
            System.Collections.Generic.List<StreamingNetworkInterfaceViewModel> availableStreamingNetworkInterfaces,
            DateTime currentDeviceTime,
            ContentDeliveryProviderTargetInfo providerTargetInfo)
            : base(streamerModule, referenceStreamerModule, pipeline, unitAddress, availableStreamingNetworkInterfaces,
                currentDeviceTime)
        {
            this.cdnProviderInfo = providerTargetInfo;

            this.UseAuthentication = false;

            // Fills in the provider's default host URL only when none is stored. Going through the
            // HostServerUrl setter also refreshes button and validation state.
            if ( string.IsNullOrWhiteSpace(cdnProviderInfo.GetHostServerUrl()))
            {
                LoadDefaultRestHostServerUrl();
            }

            this.UseAuthentication = false;
            this.UpdateProxySettingsFromPersistentInfo();

            /* Create instance of the dataIn object, that represents the configurations to a LiveStream */
            dataIn = new WowzaCreateLiveStreamRequest();
            /* Create instance of the dataOut object, that represents the configurations to conect to a LiveStream */
            dataOut = new WowzaCreateLiveStreamResponse();

            /* Set the default values */
            dataIn.live_stream.username = UserName;
            dataIn.live_stream.password = Password;
            dataOut.live_stream.source_connection_information.primary_server = PushLocation;
            dataOut.live_stream.source_connection_information.stream_name = PathSuffix;
            dataOut.live_stream.source_connection_information.password = Password;
            dataOut.live_stream.source_connection_information.username = UserName;

            // The setter stores the name in dataIn and re-evaluates the Create button. dataOut
            // then gets the same name so the name comparison in validation starts out matching.
            LiveStreamName = FriendlyName;
            dataOut.live_stream.name = LiveStreamName;

            UpdateHasInvalidSettings();
        }

        #endregion

        #region Public Properties

        public string CdnProviderName
        {
            get { return cdnProviderInfo.GetProviderName(); }
        }

        public string LiveStreamName
        {
            // Null-conditional because, during construction, the HostServerUrl setter reaches this
            // getter through EvaluateEnableLsButtonConditions before dataIn is created.
            get { return dataIn?.live_stream.name; }
            set
            {
                if (dataIn.live_stream.name != value)
                {
                    dataIn.live_stream.name = value;
                    // Allow the FriendlyName be the same as LiveStreamName
                    FriendlyName = value;
                    this.SignalPropertyChanged(nameof(LiveStreamName));

                    // Change the Create or Delete Live Stream buttons Enable states
                    this.EvaluateEnableLsButtonConditions();
                    this.UpdateAreSettingsDirty();
                    this.UpdateHasInvalidSettings();
                }
            }
        }

        public string InfoTitle
        {
            get
            {
                return string.Format(StringProvider.LoadString("FormatStreamingBoxInfoTitle"),
                    StringProvider.LoadString(Protocol), cdnProviderInfo.GetProviderName());
            }
        }

        /// <summary>
        /// Reads and writes the provider info directly, so an edit is held there until
        /// SaveProvidersSettings persists it.
        /// </summary>
        public string HostServerUrl
        {
            get { return cdnProviderInfo.GetHostServerUrl(); }
            set
            {
                if (cdnProviderInfo.GetHostServerUrl() != value)
                {
                    cdnProviderInfo.SetHostServerUrl(value);

                    // Change the Create or Delete Live Stream buttons Enable states
                    this.EvaluateEnableLsButtonConditions();

                    this.SignalPropertyChanged(nameof(HostServerUrl));
                    this.UpdateAreSettingsDirty();
                    this.UpdateHasInvalidSettings();
                }
            }
        }

        /// <summary>
        /// Kept only in the request; it marks the settings dirty but no validation rule reads it.
        /// </summary>
        public bool RecordOnServer
        {
            get { return dataIn.live_stream.recording; }
            set
            {
                if (dataIn.live_stream.recording != value)
                {
                    dataIn.live_stream.recording = value;
                    this.SignalPropertyChanged(nameof(RecordOnServer));
                    this.UpdateAreSettingsDirty();
                }
            }
        }

        public WowzaBroadcastLocations WowzaBroadcastLocation
        {
            get
            {
                /* Get the current location as enum */
                WowzaBroadcastLocations currentLocation;
                // A location string that does not parse leaves currentLocation at the enum's zero
                // value, and that is what is returned.
                Enum.TryParse(dataIn.live_stream.broadcast_location, out currentLocation);

                return currentLocation;
            }
            set
            {
                // The location is stored by enum name, so comparing the strings decides whether
                // anything changed.
                if (dataIn.live_stream.broadcast_location != value.ToString())
                {
                    dataIn.live_stream.broadcast_location = value.ToString();
                    this.SignalPropertyChanged(nameof(WowzaBroadcastLocation));
                    this.UpdateAreSettingsDirty();
                    this.UpdateHasInvalidSettings();
                }
            }
        }

        public string WscAccessKey
        {
            // Reads slot accessKeyIndex, slot 1, of the provider's keys.
            get { return cdnProviderInfo.GetKey(accessKeyIndex); }
            set
            {
                if (cdnProviderInfo.GetKey(accessKeyIndex) != value)
                {
                    cdnProviderInfo.SetKey(accessKeyIndex, value);

                    // Change the Create or Delete Live Stream buttons Enable states
                    this.EvaluateEnableLsButtonConditions();

                    this.SignalPropertyChanged(nameof(WscAccessKey));
                    this.UpdateAreSettingsDirty();
                    this.UpdateHasInvalidSettings();
                }
            }
        }

        public string WscApiKey
        {
            get { return cdnProviderInfo.GetKey(apiKeyIndex); }
            set
            {
                if (cdnProviderInfo.GetKey(apiKeyIndex) != value)
                {
                    cdnProviderInfo.SetKey(apiKeyIndex, value);

                    // Change the Create or Delete Live Stream buttons Enable states
                    this.EvaluateEnableLsButtonConditions();

                    this.SignalPropertyChanged(nameof(WscApiKey));
                    this.UpdateAreSettingsDirty();
                    this.UpdateHasInvalidSettings();
                }
            }
        }

        public string ProxyPassword
        {
            get { return proxyInfo.Password; }
            set
            {
                // Proxy fields only revalidate; dirty tracking ignores them, and UpdateProxy
                // persists them separately.
                if (proxyInfo.Password != value)
                {
                    proxyInfo.Password = value;
                    this.SignalPropertyChanged(nameof(ProxyPassword));
                    this.UpdateHasInvalidSettings();
                }
            }
        }


        public string ProxyUserName
        {
            get => proxyInfo.UserName;

            set
            {
                if (proxyInfo.UserName != value)
                {
                    proxyInfo.UserName = value;
                    this.SignalPropertyChanged(nameof(ProxyUserName));
                    this.UpdateHasInvalidSettings();
                }
            }
        }

        public string ProxyAddr
        {
            get { return this.proxyInfo.Address; }
            set
            {
                if (proxyInfo.Address != value)
                {
                    proxyInfo.Address = value;
                    this.SignalPropertyChanged(nameof(ProxyAddr));
                    this.UpdateHasInvalidSettings();
                }
            }
        }

        /// <summary>
        ///     Controls the Enable state of the Delete Live Stream button
        /// </summary>
        public bool EnableDeleteLSButton
        {
            get { return enableDeleteLSButton; }
            set
            {
                if (enableDeleteLSButton != value)
                {
                    enableDeleteLSButton = value;
                    this.SignalPropertyChanged(nameof(EnableDeleteLSButton));
                }
            }
        }

        /// <summary>
        ///     Controls the Enable state of the Create Live Stream button
        /// </summary>
        public bool EnableCreateLSButton
        {
            get { return enableCreateLSButton; }
            set
            {
                if (enableCreateLSButton != value)
                {
                    enableCreateLSButton = value;
                    // Raise a property changed event
                    this.SignalPropertyChanged(nameof(EnableCreateLSButton));
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Persists cdnProviderInfo, which the host URL and key properties above edit in place.
        /// </summary>
        public void SaveProvidersSettings()
        {
            cdnProviderInfo.Save();
        }

        /// <summary>
        /// Requires the provider passed to the constructor to be a
        /// ContentDeliveryWowzaCloudTargetInfo, the same type the proxy info was loaded from.
        /// </summary>
        public void UpdateProxy()
        {
            (cdnProviderInfo as ContentDeliveryWowzaCloudTargetInfo).SaveProxyInfo(proxyInfo);
        }

        public void LoadDefaultRestHostServerUrl()
        {
            HostServerUrl = cdnProviderInfo.GetDefaultHostServerUrl();
        }

        /// <summary>
        ///     Executes the DeleteLiveStreamAsync method
        /// </summary>
        /// <param name="cancellationTokenSource"></param>
        /// <returns> QUALETRO.Types.Result</returns>
        public async Task<Result> PostDeleteLiveStreamAsync(CancellationTokenSource cancellationTokenSource)
        {
            Result result = await this.DeleteLiveStreamAsync(cancellationTokenSource);
            return result;
        }


        /// <summary>
        ///     Executes the CreateLiveStreamAsync method. Only if DeleteLiveStreamAsync executed with success
        /// </summary>
        /// <param name="cancellationTokenSource"></param>
        /// <returns> QUALETRO.Types.Result</returns>
        public async Task<Result> PostCreateLiveStreamAsync(CancellationTokenSource cancellationTokenSource)
        {
            // Any existing stream is removed first. When dataOut has no id the delete step returns
            // Success without contacting the server, so a first create goes straight through. A
            // failed delete is returned unchanged and nothing is created.
            Result result = await DeleteLiveStreamAsync(cancellationTokenSource);
            if ((bool)result == false)
            {
                return result;
            }

            result = await CreateLiveStreamAsync(cancellationTokenSource).ConfigureAwait(false);
            return result;
        }

        #endregion

        #region Overrides

        /// <summary>
        ///     Sets the default FriendlyName value to LiveStreamName or FriendlyName,
        ///     depending on the streamNameProvided flag
        /// </summary>
        public override string GetDefaultFriendlyName()
        {
            // Returns FriendlyName only when streamNameProvided is set, and the Wowza live stream
            // name otherwise.
            return streamNameProvided ? FriendlyName : LiveStreamName;
        }

        protected override void UpdateHasInvalidSettings()
        {
            // Base RTMP flags are computed first and then extended, not replaced.
            base.UpdateHasInvalidSettings();

            InvalidProperty invalidProperties = InvalidProperties;
            // A non-blank PushLocation means a stream is set up. From then on, edits that diverge
            // from the server's copy in dataOut set CdnServerDataOutofSync.
            if (!string.IsNullOrWhiteSpace(this.PushLocation))
            {
                if (LiveStreamName != dataOut?.live_stream.name)
                {
                    invalidProperties |= InvalidProperty.CdnServerDataOutofSync;
                }

                // UseAuthentication must be the inverse of disable_authentication. If dataIn were
                // null the negation would be null and the comparison would set the flag.
                if (UseAuthentication != !dataIn?.live_stream.disable_authentication)
                {
                    invalidProperties |= InvalidProperty.CdnServerDataOutofSync;
                }

                if (UseAuthentication)
                {
                    // A credential mismatch between request and reply only matters when
                    // authentication is used.
                    if (dataIn?.live_stream.password != dataOut?.live_stream.source_connection_information.password ||
                        dataIn?.live_stream.username != dataOut?.live_stream.source_connection_information.username)
                    {
                        invalidProperties |= InvalidProperty.CdnServerDataOutofSync;
                    }
                }
            }


            // Stream name
            if (string.IsNullOrWhiteSpace(LiveStreamName))
            {
                invalidProperties |= InvalidProperty.LiveStreamNameRequired;
            }

            // With neither a created stream id nor a push location there is nothing to stream to.
            if (string.IsNullOrWhiteSpace(dataOut?.live_stream.id) && string.IsNullOrWhiteSpace(this.PushLocation))
            {
                invalidProperties |= InvalidProperty.LiveStreamNotCreated;
            }


            // Provider fields are required only while no push location exists. A 63-character
            // access key, for example, sets CdnStreamingKeyRequired, and a null key yields a null
            // length, which also fails the comparison.
            if (string.IsNullOrWhiteSpace(this.PushLocation))
            {
                if (string.IsNullOrWhiteSpace(cdnProviderInfo?.GetHostServerUrl()))
                {
                    invalidProperties |= InvalidProperty.CdnStreamingHostServerRequired;
                }

                if (cdnProviderInfo?.GetKey(accessKeyIndex)?.Length != apiKeyLenght)
                {
                    invalidProperties |= InvalidProperty.CdnStreamingKeyRequired;
                }
                if (cdnProviderInfo?.GetKey(apiKeyIndex)?.Length != apiKeyLenght)
                {
                    invalidProperties |= InvalidProperty.CdnApiKeyRequired;
                }
            }


            this.InvalidProperties = invalidProperties;
            this.HasLocalInvalidSettings = invalidProperties != InvalidProperty.None;
        }

        #endregion

        #region Private methods

        private void UpdateProxySettingsFromPersistentInfo()
        {
            var wowzaCloud = cdnProviderInfo as ContentDeliveryWowzaCloudTargetInfo;
            // Replaces proxyInfo with the stored values, then runs the proxy property setters with
            // them.
            this.proxyInfo = wowzaCloud.LoadProxyInfo();

            this.ProxyAddr = this.proxyInfo.Address;
            this.ProxyPassword = this.proxyInfo.Password;
            this.ProxyUserName = this.proxyInfo.UserName;
        }


        /// <summary>
        ///     Deletes the current Live Stream
        /// </summary>
        /// <param name="cancellationTokenSource"></param>
        /// <returns>QUALETRO.Types.Result</returns>
        private async Task<Result> DeleteLiveStreamAsync(CancellationTokenSource cancellationTokenSource)
        {
            try
            {
                /* If dataOut ID is not equal to null, instantiate the Http Wowza Rest service */
                if (!string.IsNullOrEmpty(dataOut.live_stream.id))
                {
                    Result result;
                    // isUsingSL is true when the system default proxy maps the host URL to an
                    // address other than the URL itself. In that case a proxy address must be set
                    // here, otherwise ERR_PROXY is returned before any request is sent.
                    bool isUsingSL = WebRequest.DefaultWebProxy.GetProxy(new Uri(cdnProviderInfo.GetHostServerUrl())).ToString() != cdnProviderInfo.GetHostServerUrl();
                    if (isUsingSL && string.IsNullOrWhiteSpace(this.ProxyAddr))
                    {
                        return new Result(ResultValue.ERR_PROXY);
                    }

                    // The service is disposed before the result is examined. Keys are passed API
                    // key first, access key second.
                    using (WowzaServices httpServices = new WowzaServices(isUsingSL, this.ProxyAddr, this.ProxyUserName, this.ProxyPassword, cdnProviderInfo.GetHostServerUrl()))
                    {
                        // Set Keys (Access and Api)
                        httpServices.SetKeys(cdnProviderInfo.GetKey(apiKeyIndex), cdnProviderInfo.GetKey(accessKeyIndex));
                        /* Execute Delete Live Stream */
                        result = await httpServices.DeleteLiveStreamAsync(dataOut.live_stream.id, cancellationTokenSource);
                    }
                    // On success the push location, path suffix and stream id are cleared in both
                    // the RTMP settings and dataOut, and the Delete button is disabled. The
                    // validation that follows runs either way, and after a success it sees no
                    // stream.
                    if (result.IsSuccess)
                    {
                        /* Set Push location (Primary URL) and Path Suffix as empty */
                        this.PushLocation = dataOut.live_stream.source_connection_information.primary_server = string.Empty;
                        this.PathSuffix = dataOut.live_stream.source_connection_information.stream_name = string.Empty;
                        /* Clean DataOut */
                        dataOut.live_stream.id = string.Empty;
                        /* Change Delete Button State to false */
                        this.EnableDeleteLSButton = false;
                    }
                    // Update the invalid state
                    this.UpdateHasInvalidSettings();
                    return result;
                }

                // No stored id means there is no stream to delete, which counts as success.
                return new Result(ResultValue.Success, nameof(DeleteLiveStreamAsync));
            }
            catch (Exception ex)
            {
                // Any exception, including a malformed host URL rejected by the Uri constructor,
                // becomes an Exception result carrying the exception text instead of propagating.
                return new Result(ResultValue.Exception, nameof(DeleteLiveStreamAsync), ex.ToString());
            }
        }

        /// <summary>
        ///     Creates a new Live Stream
        /// </summary>
        /// <param name="cancellationTokenSource"></param>
        /// <returns>QUALETRO.Types.Result</returns>
        private async Task<Result> CreateLiveStreamAsync(CancellationTokenSource cancellationTokenSource)
        {
            try
            {
                // Same proxy rule as for deletion: a detected system proxy with no proxy address
                // configured here ends the call with ERR_PROXY.
                bool isUsingSL = WebRequest.DefaultWebProxy.GetProxy(new Uri(cdnProviderInfo.GetHostServerUrl())).ToString() != cdnProviderInfo.GetHostServerUrl();
                if (isUsingSL && string.IsNullOrWhiteSpace(this.ProxyAddr))
                {
                    return new Result(ResultValue.ERR_PROXY);
                }

                using (WowzaServices httpServices = new WowzaServices(isUsingSL, this.ProxyAddr, this.ProxyUserName, this.ProxyPassword, cdnProviderInfo.GetHostServerUrl()))
                {
                    // Set Keys (Access and Api)
                    httpServices.SetKeys(
                        cdnProviderInfo.GetKey(apiKeyIndex),
                        cdnProviderInfo.GetKey(accessKeyIndex));

                    // Set alls the Properties values to the Wowza REST params
                    if (Module is Streamer<RTMPSettings> streamer)
                    {
                        // Aspect ratio comes from the encoder's frame size: a 1920x1080 frame
                        // sends width 1920 and height 1080. If the module's input is not an
                        // Encoder, the values already in dataIn are sent.
                        if (streamer.In is Encoder encoder)
                        {
                            dataIn.live_stream.aspect_ratio_height = encoder.Settings.Video.FrameSize.Height;
                            dataIn.live_stream.aspect_ratio_width = encoder.Settings.Video.FrameSize.Width;
                        }
                    }

                    // The authentication flag and credentials are taken from the current RTMP
                    // settings at the moment of the request.
                    dataIn.live_stream.disable_authentication = !this.UseAuthentication;
                    dataOut.live_stream.source_connection_information.username = dataIn.live_stream.username = this.UserName;
                    dataOut.live_stream.source_connection_information.password = dataIn.live_stream.password = this.Password;

                    // Execute Create Live Stream
                    dataOut = await httpServices.CreateLiveStreamAsync(dataIn, cancellationTokenSource);
                }
                // dataOut is replaced by the server reply whether or not the call succeeded. Only
                // a success copies its push location and stream name into the RTMP settings.
                if (dataOut.result.IsSuccess)
                {
                    this.PushLocation = dataOut.live_stream.source_connection_information.primary_server;
                    this.PathSuffix = dataOut.live_stream.source_connection_information.stream_name;
                    // Server credentials overwrite the local ones only when non-blank, so an empty
                    // reply keeps the values already set.
                    if (!string.IsNullOrWhiteSpace(dataOut.live_stream.source_connection_information.password))
                    {
                        this.Password = dataOut.live_stream.source_connection_information.password;
                    }
                    if (!string.IsNullOrWhiteSpace(dataOut.live_stream.source_connection_information.username))
                    {
                        this.UserName = dataOut.live_stream.source_connection_information.username;
                    }
                    // Evaluate if the Delete Button can be activated
                    this.EnableDeleteLSButton = !string.IsNullOrEmpty(dataOut.live_stream.id);
                }

                // The reply's own result is returned, success or failure.
                return dataOut.result;
            }
            catch (Exception ex)
            {
                return new Result(ResultValue.Exception, nameof(CreateLiveStreamAsync), ex.ToString());
            }
        }

        /// <summary>
        ///     Evaluate the conditions to change the Enable state of Create or Delete Live Stream buttons
        /// </summary>
        private void EvaluateEnableLsButtonConditions()
        {
            // Create is enabled only when the host URL is set, both keys have exactly apiKeyLenght
            // characters and the live stream name is non-blank. Any one missing disables it.
            bool isEveryFieldFilled = true;

            if (string.IsNullOrWhiteSpace(cdnProviderInfo?.GetHostServerUrl()))
            {
                isEveryFieldFilled = false;
            }

            if (!(cdnProviderInfo?.GetKey(accessKeyIndex)?.Length == apiKeyLenght
                && cdnProviderInfo?.GetKey(apiKeyIndex)?.Length == apiKeyLenght))
            {
                isEveryFieldFilled = false;
            }

            if (string.IsNullOrWhiteSpace(LiveStreamName))
            {
                isEveryFieldFilled = false;
            }

            this.EnableCreateLSButton = isEveryFieldFilled;
        }

        #endregion
    }
}

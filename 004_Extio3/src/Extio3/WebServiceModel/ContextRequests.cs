/*
 * Defines the ServiceStack request and response DTOs through which a client reads a device's state
 * over HTTP GET. Each request class binds a route to its response type through IReturn<T>, so a
 * typed client sends the request and gets the paired response back. The state is served whole
 * through RetrieveContext, and also in slices: settings, information and statistics, each split
 * into common, receiver and transmitter parts. Most responses pair their payload with a
 * ResponseStatus, where ServiceStack places error details when a request fails. Every class is a
 * DataContract, so only members tagged DataMember are serialized.
 */
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Extio3.Types;
using ServiceStack.Web;

namespace Extio3.WebServiceModel
{
    #region Retrieving device context
    #region Requests
    /// <summary>
    /// The route is a GET, so over plain HTTP ServiceStack binds these seven long properties from
    /// the query string. Example: a first call sends all seven marks as 0, and if the reply yields
    /// a boot mark of 5, the next call sends BootMark=5 alongside the other marks it got.
    /// </summary>
    [Serializable]
    [Route("/api/context", HttpMethods.Get, Summary = "Retrieves the context of the device.", Notes =
        "When performing this request for the first time on a device, fill all the mark counters with 0." +
        " On subsequent requests, populate the marks with those obtained in the previous response.")]
    [DataContract]
    public class RetrieveContext : IReturn<RetrieveContextResponse>
    {
        /// <summary>
        /// Sets every mark to 0, so a request built with new RetrieveContext() is already in the
        /// first-request state and a caller only overwrites the marks it has received.
        /// </summary>
        public RetrieveContext()
        {
            // These explicit zeroes equal the default value of long, so they spell out the
            // first-request value for each mark without changing it.
            BootMark = 0;
            CommonInfoMark = 0;
            InfoMark = 0;
            CommonSettingsMark = 0;
            SettingsMark = 0;
            StatisticsMark = 0;
            // EDIDsMark is the last of the seven marks; any mark added to the class belongs in
            // this list too, so the constructor keeps stating the full first-request state.
            EDIDsMark = 0;
        }

        /// <summary>
        /// Mark of the device boot last received, or 0.
        /// </summary>
        [ApiMember(Name = nameof(BootMark), Description = "Mark of the device boot last received, or 0.", IsRequired = true)]
        [DataMember]
        public long BootMark { get; set; }

        /// <summary>
        /// Mark of the common device information (Context.CommonInformation) last received, or 0.
        /// </summary>
        [ApiMember(Name = nameof(CommonInfoMark), Description = "Mark of the common device information (Context.CommonInformation) last received, or 0.", IsRequired = true)]
        [DataMember]
        public long CommonInfoMark { get; set; }

        /// <summary>
        /// Mark of the device information (Context.RxInformation or Context.TxInformation) last received, or 0.
        /// </summary>
        [ApiMember(Name = nameof(InfoMark), Description = "Mark of the device information (Context.RxInformation or Context.TxInformation) last received, or 0.", IsRequired = true)]
        [DataMember]
        public long InfoMark { get; set; }

        /// <summary>
        /// Mark of the common device settings (Context.CommonSettings) last received, or 0.
        /// </summary>
        [ApiMember(Name = nameof(CommonSettingsMark), Description = "Mark of the common device settings (Context.CommonSettings) last received, or 0.", IsRequired = true)]
        [DataMember]
        public long CommonSettingsMark { get; set; }

        /// <summary>
        /// Mark of the settings last received, or 0.
        /// </summary>
        [ApiMember(Name = nameof(SettingsMark), Description = "Mark of the settings last received, or 0.", IsRequired = true)]
        [DataMember]
        public long SettingsMark { get; set; }

        /// <summary>
        /// Mark of the statistics last received, or 0.
        /// </summary>
        [ApiMember(Name = nameof(StatisticsMark), Description = "Mark of the statistics last received, or 0.", IsRequired = true)]
        [DataMember]
        public long StatisticsMark { get; set; }

        /// <summary>
        /// Mark of the EDIDs last received, or 0.
        /// </summary>
        [ApiMember(Name = nameof(EDIDsMark), Description = "Mark of the EDIDs last received, or 0.", IsRequired = true)]
        [DataMember]
        public long EDIDsMark { get; set; }
    }

    /// <summary>
    /// Takes no parameters, so the GET route alone selects the operation. It returns only the
    /// CommonSettings part, which RetrieveSettings also bundles with receiver or transmitter
    /// settings.
    /// </summary>
    [Serializable]
    [Route("/api/context/settings/common", HttpMethods.Get, Summary = "Obtains the settings common to receivers and transmitters.")]
    [DataContract]
    public class RetrieveCommonSettings : IReturn<RetrieveCommonSettingsResponse>
    {
    }

    /// <summary>
    /// This is the /info counterpart of RetrieveCommonSettings. The CommonInformation it returns is
    /// the same type that RetrieveInfoResponse carries in its common slot.
    /// </summary>
    [Serializable]
    [Route("/api/context/info/common", HttpMethods.Get, Summary = "Obtains the information common to receivers and transmitters.")]
    [DataContract]
    public class RetrieveCommonInfo : IReturn<RetrieveCommonInfoResponse>
    {
    }

    /// <summary>
    /// Receiver-only slice under /settings/rx, whose reply holds just the RxSettings without the
    /// common part.
    /// </summary>
    [Serializable]
    [Route("/api/context/settings/rx", HttpMethods.Get, Summary = "Obtains the part of the settings specific to receivers.")]
    [DataContract]
    public class RetrieveReceiverSettings : IReturn<RetrieveReceiverSettingsResponse>
    {
    }

    /// <summary>
    /// Receiver-only slice of the information; the reply wraps an RxInformation, the same type the
    /// combined /api/context/info route carries.
    /// </summary>
    [Serializable]
    [Route("/api/context/info/rx", HttpMethods.Get, Summary = "Obtains the part of the information specific to receivers.")]
    [DataContract]
    public class RetrieveReceiverInfo : IReturn<RetrieveReceiverInfoResponse>
    {
    }

    /// <summary>
    /// Transmitter counterpart of RetrieveReceiverSettings; the reply wraps a single TxSettings.
    /// </summary>
    [Serializable]
    [Route("/api/context/settings/tx", HttpMethods.Get, Summary = "Obtain the part of the settings specific to transmitters.")]
    [DataContract]
    public class RetrieveTransmitterSettings : IReturn<RetrieveTransmitterSettingsResponse>
    {
    }

    /// <summary>
    /// Transmitter counterpart of RetrieveReceiverInfo; the reply wraps a single TxInformation.
    /// </summary>
    [Serializable]
    [Route("/api/context/info/tx", HttpMethods.Get, Summary = "Obtains the part of the information specific to transmitters.")]
    [DataContract]
    public class RetrieveTransmitterInfo : IReturn<RetrieveTransmitterInfoResponse>
    {
    }

    /// <summary>
    /// The split statistics routes each return one CommonStatistics, RxStatistics or TxStatistics
    /// object. This route instead returns an array of StatisticSample values.
    /// </summary>
    [Serializable]
    [Route("/api/context/statistics", HttpMethods.Get, Summary = "Retrieves the statistics from a receiver or a transmitter.")]
    [DataContract]
    public class RetrieveStatistics : IReturn<RetrieveStatisticsResponse>
    {
    }

    /// <summary>
    /// Combined settings route: one GET yields the common settings plus the receiver or transmitter
    /// part. That is the same data the three /settings/... routes return separately.
    /// </summary>
    [Serializable]
    [Route("/api/context/settings", HttpMethods.Get, Summary = "Retrieves the settings from a receiver or a transmitter.")]
    [DataContract]
    public class RetrieveSettings : IReturn<RetrieveSettingsResponse>
    {
    }

    /// <summary>
    /// Combined information route, mirroring RetrieveSettings with CommonInformation, RxInformation
    /// and TxInformation.
    /// </summary>
    [Serializable]
    [Route("/api/context/info", HttpMethods.Get, Summary = "Retrieves the information from a receiver or transmitter.")]
    [DataContract]
    public class RetrieveInfo : IReturn<RetrieveInfoResponse>
    {
    }

    /// <summary>
    /// Common slice of the statistics, returned as one CommonStatistics object rather than the
    /// sample array of RetrieveStatistics.
    /// </summary>
    [Serializable]
    [Route("/api/context/statistics/common", HttpMethods.Get, Summary = "Retrieves statistics common to both receivers and transmitters.")]
    [DataContract]
    public class RetrieveCommonStatistics : IReturn<RetrieveCommonStatisticsResponse>
    {
    }

    /// <summary>
    /// Receiver slice of the statistics; the reply wraps a single RxStatistics.
    /// </summary>
    [Serializable]
    [Route("/api/context/statistics/rx", HttpMethods.Get, Summary = "Retrieves the part of the statistics specific to the receiver.")]
    [DataContract]
    public class RetrieveReceiverStatistics : IReturn<RetrieveReceiverStatisticsResponse>
    {
    }

    /// <summary>
    /// Transmitter slice of the statistics; the reply wraps a single TxStatistics.
    /// </summary>
    [Serializable]
    [Route("/api/context/statistics/tx", HttpMethods.Get, Summary = "Retrieves the part of the statistics specific to the transmitter.")]
    [DataContract]
    public class RetrieveTransmitterStatistics : IReturn<RetrieveTransmitterStatisticsResponse>
    {
    }

    /// <summary>
    /// The reply is an array of ConnectionDetails, so one response covers any number of
    /// connections, zero included.
    /// </summary>
    [Serializable]
    [Route("/api/context/connections", HttpMethods.Get, Summary = "Retrieves detailed information about existing connections.")]
    [DataContract]
    public class RetrieveConnectionDetails : IReturn<RetrieveConnectionDetailsResponse>
    {
    }

    /// <summary>
    /// Sits under /api/rx rather than /api/context. Its response carries only a UserName, with no
    /// ResponseStatus or result object.
    /// </summary>
    [Serializable]
    [Route("/api/rx/autologin", HttpMethods.Get, Summary = "Retrieves the state of automatic login on the receiver.")]
    [DataContract]
    public class RetrieveAutomaticLoginUserRequest : IReturn<RetrieveAutomaticLoginUserResponse>
    {
    }

    /// <summary>
    /// Parameterless GET whose reply maps each display port index to its EdidSettings and adds an
    /// AggregateResult besides the ResponseStatus.
    /// </summary>
    [Serializable]
    [Route("/api/fixed_edid_settings", HttpMethods.Get, Summary = "Retrieves the fixed EDID settings of the transmitter.")]
    [DataContract]
    public class RetrieveFixedEdidSettingsRequest : IReturn<RetrieveFixedEdidSettingsResponse>
    {
    }
    #endregion

    #region Responses
    /// <summary>
    /// Wraps the whole Context in one object. Per the route notes on RetrieveContext, the marks a
    /// client sends on its next call come from this reply.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the RetrieveContext request.")]
    [DataContract]
    public class RetrieveContextResponse
    {
        /// <summary>
        /// Device context.
        /// </summary>
        [ApiMember(Name = nameof(Context), Description = "Device context.", IsRequired = true)]
        [DataMember]
        public Context Context { get; set; }

        /// <summary>
        /// Status of the response.
        /// </summary>
        [ApiMember(Name = nameof(ResponseStatus), Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Carries the same CommonSettings type that RetrieveSettingsResponse puts in its common slot,
    /// so code reading one can read the other.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the RetrieveCommonSettings request.")]
    [DataContract]
    public class RetrieveCommonSettingsResponse
    {
        /// <summary>
        /// Settings common to receivers and transmitters.
        /// </summary>
        [ApiMember(Name = nameof(CommonSettings), Description = "Settings common to receivers and transmitters.", IsRequired = true)]
        [DataMember]
        public CommonSettings CommonSettings { get; set; }

        /// <summary>
        /// Status of the response.
        /// </summary>
        [ApiMember(Name = nameof(ResponseStatus), Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Holds the same CommonInformation type as RetrieveInfoResponse. When ServiceStack reports a
    /// failure, ResponseStatus carries the error details instead.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the RetrieveCommonInfo request.")]
    [DataContract]
    public class RetrieveCommonInfoResponse
    {
        /// <summary>
        /// Information common to a receiver and transmitter.
        /// </summary>
        [ApiMember(Name = nameof(CommonInformation), Description = "Information common to a receiver and transmitter.", IsRequired = true)]
        [DataMember]
        public CommonInformation CommonInformation { get; set; }

        /// <summary>
        /// Status of the response.
        /// </summary>
        [ApiMember(Name = nameof(ResponseStatus), Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Holds RxSettings alone. A client wanting both common and receiver settings either calls this
    /// route and the common route, or uses RetrieveSettings.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the RetrieveReceiverSettings request.")]
    [DataContract]
    public class RetrieveReceiverSettingsResponse
    {
        /// <summary>
        /// Settings specific to the receiver.
        /// </summary>
        [ApiMember(Name = nameof(RxSettings), Description = "Settings specific to the receiver.", IsRequired = true)]
        [DataMember]
        public RxSettings RxSettings { get; set; }

        /// <summary>
        /// Status of the response.
        /// </summary>
        [ApiMember(Name = nameof(ResponseStatus), Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Holds RxInformation alone, the receiver part that RetrieveInfoResponse returns next to the
    /// common information.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the RetrieveReceiverInfo request.")]
    [DataContract]
    public class RetrieveReceiverInfoResponse
    {
        /// <summary>
        /// Information specific to the receiver.
        /// </summary>
        [ApiMember(Name = nameof(RxInformation), Description = "Information specific to the receiver.", IsRequired = true)]
        [DataMember]
        public RxInformation RxInformation { get; set; }

        /// <summary>
        /// Status of the response.
        /// </summary>
        [ApiMember(Name = nameof(ResponseStatus), Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Transmitter twin of RetrieveReceiverSettingsResponse, carrying a single TxSettings.
    /// </summary>
    [Serializable]
    [Api(Description = "Response of the RetrieveTransmitterSettings request.")]
    [DataContract]
    public class RetrieveTransmitterSettingsResponse
    {
        /// <summary>
        /// Settings specific to the transmitter.
        /// </summary>
        [ApiMember(Name = nameof(TxSettings), Description = "Settings specific to the transmitter.", IsRequired = true)]
        [DataMember]
        public TxSettings TxSettings { get; set; }

        /// <summary>
        /// Status of the response.
        /// </summary>
        [ApiMember(Name = nameof(ResponseStatus), Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Transmitter twin of RetrieveReceiverInfoResponse, carrying a single TxInformation.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the RetrieveTransmitterInfo request.")]
    [DataContract]
    public class RetrieveTransmitterInfoResponse
    {
        /// <summary>
        /// Information specific to transmitter.
        /// </summary>
        [ApiMember(Name = nameof(TxInformation), Description = "Information specific to transmitter.", IsRequired = true)]
        [DataMember]
        public TxInformation TxInformation { get; set; }

        /// <summary>
        /// Status of the response.
        /// </summary>
        [ApiMember(Name = nameof(ResponseStatus), Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Statistics is an array, and AllowMultiple in its ApiMember metadata marks it as a list in
    /// the generated API description. This class sets neither its length nor its order.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the RetrieveStatistics request.")]
    [DataContract]
    public class RetrieveStatisticsResponse
    {
        /// <summary>
        /// Latest statistics.
        /// </summary>
        [ApiMember(Name = nameof(Statistics), Description = "Latest statistics.", IsRequired = true, AllowMultiple = true)]
        [DataMember]
        public StatisticSample[] Statistics { get; set; }

        /// <summary>
        /// Status of the response.
        /// </summary>
        [ApiMember(Name = nameof(ResponseStatus), Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Per the property docs, a receiver fills RxSettings and a transmitter fills TxSettings, so a
    /// client can branch on which one is non-null.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the RetrieveSettings request.")]
    [DataContract]
    public class RetrieveSettingsResponse
    {
        /// <summary>
        /// Settings common to receivers and transmitters.
        /// </summary>
        [ApiMember(Name = nameof(CommonSettings), Description = "Settings common to receivers and transmitters.", IsRequired = true)]
        [DataMember]
        public CommonSettings CommonSettings { get; set; }

        /// <summary>
        /// Settings specific to the receiver. Null for transmitters.
        /// </summary>
        [ApiMember(Name = nameof(RxSettings), Description = "Settings specific to the receiver. Null for transmitters.", IsRequired = true)]
        [DataMember]
        public RxSettings RxSettings { get; set; }

        /// <summary>
        /// Settings specific to the transmitter. Null for receivers.
        /// </summary>
        [ApiMember(Name = nameof(TxSettings), Description = "Settings specific to the transmitter. Null for receivers.", IsRequired = true)]
        [DataMember]
        public TxSettings TxSettings { get; set; }

        /// <summary>
        /// Status of the response.
        /// </summary>
        [ApiMember(Name = nameof(ResponseStatus), Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Has the same shape as RetrieveSettingsResponse, for information. RxInformation and
    /// TxInformation need a null check before use, since per their docs one of them is null on any
    /// device.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the RetrieveInfo request.")]
    [DataContract]
    public class RetrieveInfoResponse
    {
        /// <summary>
        /// Information common to receivers and transmitters.
        /// </summary>
        [ApiMember(Name = nameof(CommonInformation), Description = "Information common to receivers and transmitters.", IsRequired = true)]
        [DataMember]
        public CommonInformation CommonInformation { get; set; }

        /// <summary>
        /// Information specific to the receiver. Null for a transmitter.
        /// </summary>
        [ApiMember(Name = nameof(RxInformation), Description = "Information specific to the receiver. Null for a transmitter.", IsRequired = false)]
        [DataMember]
        public RxInformation RxInformation { get; set; }

        /// <summary>
        /// Information of the transmitter. Null for a receiver.
        /// </summary>
        [ApiMember(Name = nameof(TxInformation), Description = "Information of the transmitter. Null for a receiver.", IsRequired = false)]
        [DataMember]
        public TxInformation TxInformation { get; set; }

        /// <summary>
        /// Status of the response.
        /// </summary>
        [ApiMember(Name = nameof(ResponseStatus), Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Holds one CommonStatistics object, unlike RetrieveStatisticsResponse, which returns an array
    /// of samples.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the RetrieveCommonStatistics request.")]
    [DataContract]
    public class RetrieveCommonStatisticsResponse
    {
        /// <summary>
        /// Settings common to both receivers and transmitters.
        /// </summary>
        [ApiMember(Name = nameof(CommonStatistics), Description = "Settings common to both receivers and transmitters.", IsRequired = true)]
        [DataMember]
        public CommonStatistics CommonStatistics { get; set; }

        /// <summary>
        /// Status of the response.
        /// </summary>
        [ApiMember(Name = nameof(ResponseStatus), Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Holds one RxStatistics object for the receiver slice of the statistics.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to RetrieveReceiverStatistics request.")]
    [DataContract]
    public class RetrieveReceiverStatisticsResponse
    {
        /// <summary>
        /// Part of the statistics specific to the receiver.
        /// </summary>
        [ApiMember(Name = nameof(RxStatistics), Description = "Part of the statistics specific to the receiver.", IsRequired = true)]
        [DataMember]
        public RxStatistics RxStatistics { get; set; }

        /// <summary>
        /// Status of the response.
        /// </summary>
        [ApiMember(Name = nameof(ResponseStatus), Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Holds one TxStatistics object for the transmitter slice of the statistics.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the RetrieveTransmitterStatistics request.")]
    [DataContract]
    public class RetrieveTransmitterStatisticsResponse
    {
        /// <summary>
        /// Statistics specific to the transmitter.
        /// </summary>
        [ApiMember(Name = nameof(TxStatistics), Description = "Statistics specific to the transmitter.", IsRequired = true)]
        [DataMember]
        public TxStatistics TxStatistics { get; set; }

        /// <summary>
        /// Status of the response.
        /// </summary>
        [ApiMember(Name = nameof(ResponseStatus), Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// ConnectionDetails is an array, so callers handle zero, one or several entries; the class
    /// itself sets no size.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the RetrieveConnectionDetails request.")]
    [DataContract]
    public class RetrieveConnectionDetailsResponse
    {
        /// <summary>
        /// Details about the current connection, if any.
        /// </summary>
        [ApiMember(Name = nameof(ConnectionDetails), Description = "Details about the current connection, if any.", IsRequired = true, AllowMultiple = true)]
        [DataMember]
        public ConnectionDetails[] ConnectionDetails { get; set; }

        /// <summary>
        /// Status of the response.
        /// </summary>
        [ApiMember(Name = nameof(ResponseStatus), Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// UserName is the only member. Because null stands for the disabled state, callers test for
    /// null before using the name rather than treating it as an error.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the RetrieveAutomaticLoginUserRequest request.")]
    [DataContract]
    public class RetrieveAutomaticLoginUserResponse
    {
        /// <summary>
        /// Name of the user who is logged in automatically. When 'null', automatic login is disabled.
        /// </summary>
        [ApiMember(Name = nameof(UserName), Description = "Name of the user who is logged in automatically. When 'null', automatic login is disabled.", IsRequired = true)]
        [DataMember]
        public string UserName { get; set; }
    }

    /// <summary>
    /// Readers of each EdidSettings entry must tell three cases apart: a null byte array, an array
    /// of 128 zeroes, and a real EDID. Result adds a detailed outcome of the operation, separate
    /// from the request-level ResponseStatus.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the RetrieveFixedEdidSettingsRequest request.")]
    [DataContract]
    public class RetrieveFixedEdidSettingsResponse
    {
        /// <summary>
        /// Collection of EDIDs indexed by display port index. For each entry, the EDID byte array is set to 'null' if the port is in dynamic EDID mode, and the byte array is filled with 128 zeroes if the port reports no monitor.
        /// </summary>
        [ApiMember(Name = nameof(EdidsByDisplayPortIndex), Description = "Collection of EDIDs indexed by display port index. For each entry, the EDID byte array is set to 'null' if the port is in dynamic EDID mode, and the byte array is filled with 128 zeroes if the port reports no monitor.", IsRequired = true, AllowMultiple = true)]
        [DataMember]
        public Dictionary<int, EdidSettings> EdidsByDisplayPortIndex { get; set; }

        /// <summary>
        /// Detailed results of the operation.
        /// </summary>
        [ApiMember(Name = nameof(Result), Description = "Detailed results of the operation.", IsRequired = true)]
        [DataMember]
        public AggregateResult Result { get; set; }

        /// <summary>
        /// Status of the response.
        /// </summary>
        [ApiMember(Name = nameof(ResponseStatus), Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
    #endregion
    #endregion
}

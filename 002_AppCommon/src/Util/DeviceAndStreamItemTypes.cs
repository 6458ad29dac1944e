namespace AppCommon.Util
{
    /// <summary>
    /// Values are explicit integers, so reordering or renumbering them changes anything stored or
    /// sent as a number.
    /// </summary>
    public enum DeviceType : int
    {
        Unknown = 0,
        MaevexUnknown = 1,
        MaevexDecoder = 2,
        MaevexEncoder = 3,
        Sv2Unknown = 4,
        Sv2Encoder = 5,
        Sv2Decoder = 6,
    }

    /// <summary>Options for Rs232 enable</summary>
    public enum RS232EnableMode
    {
        /// <summary>Rs232 service disabled</summary>
        Disabled,

        /// <summary>Conduit mode</summary>
        Conduit,

        /// <summary>TCP/IP server</summary>
        Tcp_Server,

        /// <summary>Rs232 passthrough into streams</summary>
        Local
    }
}

namespace AppCommon.ViewModels
{
    using AppCommon.Util;

    using QUALETRO.Types;
    using QUALETRO.Types.Decoder;

    /// <summary>
    /// Sets whether the credentials editor views, collects or manages credentials.
    /// </summary>
    public enum NetworkCredentialsEditorMode
    {
        /// <summary>Credentials are viewable but not editable</summary>
        ReadOnly,

        /// <summary>Collect new credentials to add to the store.  Credentials may not be empty/null</summary>
        Create,

        /// <summary>Manage existing credentials</summary>
        Manage
    }

    /// <summary>Represents a string stream item view</summary>
    public interface ISv2DecStreamItemViewModel : System.ComponentModel.INotifyPropertyChanged, IStreamIdentity
    {
        /// <summary>Gets the default comparer</summary>
        System.Collections.IEqualityComparer DefaultComparer { get; }

        /// <summary>Self reference</summary>
        object Self { get; }

        /// <summary>Gets the string stream type</summary>
        Sv2DecodingViewModel.AStreamType StreamType { get; }

        /// <summary>Gets a friendly version of the content of <see cref="StreamType" /></summary>
        string FriendlyStreamType { get; }

        /// <summary>Gets the stream's address in the form shown to the user</summary>
        System.Uri PrettyUri { get; }

        /// <summary>Gets the name of the source of an stream</summary>
        string SourceFriendlyName { get; }

        /// <summary>Gets a value indicating whether the stream was discovered by an explicit user action</summary>
        bool IsManuallyDiscovered { get; }

        /// <summary>Gets or sets a value indicating whether the stream is being used by a decoder</summary>
        bool IsStreamBeingUsed { get; set; }

        /// <summary>Gets or sets a value indicating whether this stream has protected content (HDCP).</summary> 
        bool HasProtectedContent { get; set; }

        /// <summary>Gets or sets a value indicating whether credentails are required from this stream</summary>
        bool AreCredentialsRequired { get; set; }

        /// <summary>Gets a values indicating whather this stream is locked or not.</summary>
        /// <value>True if stream is locked, false otherwise.</value>
        bool IsLocked { get; }
    }

}

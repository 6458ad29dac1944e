using System;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// What a stream carries: a stream module of a decoder pipeline, read from the network or
    /// from a file.
    /// </summary>
    public interface IStreamContent : IStreamIdentity
    {
        /// <summary>
        /// The name the stream is shown with.
        /// </summary>
        new string FriendlyName { get; set; }

        /// <summary>
        /// The address of the stream as shown to the user: <see cref="IStreamIdentity.Uri"/>
        /// without user information. Streams are told apart by it.
        /// </summary>
        Uri PrettyUri { get; }
    }
}

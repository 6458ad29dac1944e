using System;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Identifies a stream a decoder can decode.
    /// </summary>
    public interface IStreamIdentity
    {
        /// <summary>
        /// The name the stream is shown with.
        /// </summary>
        string FriendlyName { get; }

        /// <summary>
        /// Where the stream is read from.
        /// </summary>
        Uri Uri { get; }
    }
}

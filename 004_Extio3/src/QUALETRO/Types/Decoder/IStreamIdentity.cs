using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Identifies a stream a decoder can decode.
    /// </summary>
    public interface IStreamIdentity
    {
    }
}

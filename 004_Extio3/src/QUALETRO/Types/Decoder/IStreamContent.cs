using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// What a stream carries.
    /// </summary>
    public interface IStreamContent
    {
    }
}

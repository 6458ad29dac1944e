using System.Collections.Generic;
using QUALETRO.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Supplies the fixed set of streaming protocols a decoder can be set to; values of
    /// StreamingProtocol not in this list are never offered.
    /// </summary>
    public class Sv2StreamingProtocolEnumValueProvider
    {
        /// <summary>
        /// Returns the <see cref="StreamingProtocol" /> values offered for decoders.
        /// </summary>
        /// <returns>The <see cref="StreamingProtocol" /> values offered for decoders.</returns>
        public IEnumerable<StreamingProtocol> GetDecoderValues()
        {
            return new List<StreamingProtocol> {StreamingProtocol.ProtocolAuto, StreamingProtocol.ProtocolTs, StreamingProtocol.ProtocolRtpUdp };
        }
    }
}

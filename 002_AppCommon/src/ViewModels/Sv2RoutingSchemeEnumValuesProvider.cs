/*
 * Supplies RoutingScheme choice lists for an encoder and for RTSP, MP2TS and SRT decoders; each
 * method builds its sequence on its own, with no shared state.
 */
using QUALETRO.Types;
using System.Collections.Generic;
using System.Linq;

namespace AppCommon.ViewModels
{
    public class Sv2RoutingSchemeEnumValuesProvider
    {
        public IEnumerable<RoutingScheme> GetEncoderValues()
        {
            // Enum.GetValues returns a RoutingScheme[] at runtime, so this cast succeeds; the
            // filter then drops ElementaryStream.
            return ((System.Enum.GetValues(typeof(RoutingScheme))) as IEnumerable<RoutingScheme>)
                .Where(p => p != RoutingScheme.ElementaryStream);
        }

        public IEnumerable<RoutingScheme?> GetDecoderRTSPValues()
        {
            // A single null entry comes first, followed by every enum value, ElementaryStream
            // included.
            return new RoutingScheme?[] { null }.Concat(((System.Enum.GetValues(typeof(RoutingScheme))) as RoutingScheme[]).Select(p => new RoutingScheme?(p)));
        }

        public IEnumerable<RoutingScheme> GetDecoderMP2TSValues()
        {
            // Each call returns a new list holding only these two schemes.
            return new List<RoutingScheme> { RoutingScheme.TransportStream, RoutingScheme.InternalTransportStream };
        }

        public IEnumerable<RoutingScheme> GetDecoderSRTValues()
        {
            return new List<RoutingScheme> { RoutingScheme.InternalTransportStream };
        }
    }
}

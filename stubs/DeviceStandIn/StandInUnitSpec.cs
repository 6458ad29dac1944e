// Stands in for the real units (transmitters, receivers, SV2 and older-family encoders and
// decoders): what one stand-in unit is — its kind, friendly name, uuid and loopback address.
using System;
using System.Globalization;
using System.Net;

namespace DeviceStandIn
{
    /// <summary>The kinds of unit the stand-in can be.</summary>
    public enum StandInUnitKind
    {
        Transmitter,
        Receiver,
        Sv2Encoder,
        Sv2Decoder,
        MaevexEncoder,
        MaevexDecoder,
    }

    /// <summary>
    /// One unit to serve: kind, friendly name, uuid and its own 127.x address; optionally the
    /// URN it answers SSDP searches as (null takes the default of its kind).
    /// </summary>
    public sealed class StandInUnitSpec
    {
        public StandInUnitSpec(StandInUnitKind kind, string friendlyName, string uuid, string address, string urn = null)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                throw new ArgumentException("A unit needs a uuid.", nameof(uuid));
            }

            Kind = kind;
            FriendlyName = friendlyName ?? string.Empty;
            Uuid = uuid.Trim();
            Address = ParseLoopback(address);
            Urn = string.IsNullOrWhiteSpace(urn) ? null : urn.Trim();
        }

        public StandInUnitKind Kind { get; }

        public string FriendlyName { get; }

        public string Uuid { get; }

        /// <summary>The unit's own loopback address (always in 127.0.0.0/8).</summary>
        public IPAddress Address { get; }

        /// <summary>The URN the unit answers SSDP searches as; null for the default of its kind.</summary>
        public string Urn { get; }

        /// <summary>
        /// Reads "kind:name:uuid:address[:urn]", e.g. "rx:Desk1:uuid-1:127.0.0.2". Kinds: tx,
        /// rx, enc (SV2 encoder), dec (SV2 decoder), maevex-enc, maevex-dec (or their long names).
        /// The URN, which has colons itself, is everything after the address.
        /// </summary>
        public static StandInUnitSpec Parse(string text)
        {
            var parts = (text ?? string.Empty).Split(new[] { ':' }, 5);
            if (parts.Length < 4)
            {
                throw new FormatException($"'{text}' is not kind:name:uuid:address[:urn].");
            }

            return new StandInUnitSpec(ParseKind(parts[0]), parts[1], parts[2], parts[3], parts.Length > 4 ? parts[4] : null);
        }

        public static StandInUnitKind ParseKind(string text)
        {
            switch ((text ?? string.Empty).Trim().ToLowerInvariant().Replace("_", "-"))
            {
                case "tx":
                case "transmitter":
                    return StandInUnitKind.Transmitter;
                case "rx":
                case "receiver":
                    return StandInUnitKind.Receiver;
                case "enc":
                case "encoder":
                case "sv2-enc":
                case "sv2encoder":
                    return StandInUnitKind.Sv2Encoder;
                case "dec":
                case "decoder":
                case "sv2-dec":
                case "sv2decoder":
                    return StandInUnitKind.Sv2Decoder;
                case "maevex-enc":
                case "maevexenc":
                case "maevexencoder":
                    return StandInUnitKind.MaevexEncoder;
                case "maevex-dec":
                case "maevexdec":
                case "maevexdecoder":
                    return StandInUnitKind.MaevexDecoder;
                default:
                    throw new FormatException($"Unknown unit kind '{text}'.");
            }
        }

        /// <summary>Only 127.x addresses are served; anything else is refused.</summary>
        private static IPAddress ParseLoopback(string address)
        {
            if (!IPAddress.TryParse((address ?? string.Empty).Trim(), out var ip)
                || ip.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork
                || ip.GetAddressBytes()[0] != 127)
            {
                throw new ArgumentException($"'{address}' is not a 127.x address; the stand-in serves loopback addresses only.", nameof(address));
            }

            return ip;
        }

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "{0} '{1}' {2} at {3}", Kind, FriendlyName, Uuid, Address);
    }
}

using System;
using System.Collections.Generic;

namespace KVMClient
{
    /// <summary>
    /// The URNs (UPnP device types) with which the kinds of Units announce themselves and are
    /// searched for. The transmitter and receiver URNs can be overridden once at start-up (e.g. by
    /// an OEM resource), before monitoring starts.
    /// </summary>
    public static class UnitURN
    {
        #region Constants

        /// <summary>Default URN of an Extio3 transmitter.</summary>
        private const string DefaultExtio3Tx = "urn:schemas-upnp-org:device:Extio3Tx:1";

        /// <summary>Default URN of an Extio3 receiver.</summary>
        private const string DefaultExtio3Rx = "urn:schemas-upnp-org:device:Extio3Rx:1";

        #endregion Constants

        #region Private Fields

        private static string extio3Tx = DefaultExtio3Tx;
        private static string extio3Rx = DefaultExtio3Rx;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Gets the URN of an Extio3 transmitter.
        /// </summary>
        public static string Extio3Tx => extio3Tx;

        /// <summary>
        /// Gets the URN of an Extio3 receiver.
        /// </summary>
        public static string Extio3Rx => extio3Rx;

        /// <summary>
        /// Gets the URN of the encoder/decoder Units (SV2 encoders and decoders).
        /// </summary>
        public static string QUALETRO { get; } = "urn:schemas-upnp-org:device:QUALETRO:1";

        /// <summary>
        /// Gets the URN of an SV2 encoder.
        /// </summary>
        public static string Sv2Encoder { get; } = "urn:schemas-upnp-org:device:Sv2Encoder:1";

        /// <summary>
        /// Gets the URN of an SV2 decoder.
        /// </summary>
        public static string Sv2Decoder { get; } = "urn:schemas-upnp-org:device:Sv2Decoder:1";

        /// <summary>
        /// Gets the URN of a Maevex encoder.
        /// </summary>
        public static string MaevexEncoder { get; } = "urn:schemas-upnp-org:device:MaevexEncoder:1";

        /// <summary>
        /// Gets the URN of a Maevex decoder.
        /// </summary>
        public static string MaevexDecoder { get; } = "urn:schemas-upnp-org:device:MaevexDecoder:1";

        /// <summary>
        /// Gets the URNs of the Units that the monitor searches for and keeps: the Extio3
        /// transmitter and receiver, the SV2 and Maevex encoders and decoders.
        /// </summary>
        public static IEnumerable<string> MonitoredUrns => new[] { Extio3Tx, Extio3Rx, Sv2Encoder, Sv2Decoder, MaevexEncoder, MaevexDecoder };

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Replaces the transmitter and receiver URNs. A null or blank value keeps the current one.
        /// Must be called before monitoring starts; searches already running keep the URNs they
        /// were started with.
        /// </summary>
        /// <param name="extio3TxUrn">The URN of the transmitters.</param>
        /// <param name="extio3RxUrn">The URN of the receivers.</param>
        public static void Override(string extio3TxUrn, string extio3RxUrn)
        {
            if (!string.IsNullOrWhiteSpace(extio3TxUrn))
            {
                extio3Tx = extio3TxUrn.Trim();
            }

            if (!string.IsNullOrWhiteSpace(extio3RxUrn))
            {
                extio3Rx = extio3RxUrn.Trim();
            }
        }

        #endregion Public Methods

        #region Internal Methods

        /// <summary>
        /// Gets the class of Unit announced by <paramref name="urn"/> (case ignored), or
        /// <see cref="Extio3.Types.DeviceType.Unknown"/>.
        /// </summary>
        internal static Extio3.Types.DeviceType ToDeviceType(string urn)
        {
            if (string.Equals(urn, Extio3Tx, StringComparison.OrdinalIgnoreCase))
            {
                return Extio3.Types.DeviceType.Transmitter;
            }

            if (string.Equals(urn, Extio3Rx, StringComparison.OrdinalIgnoreCase))
            {
                return Extio3.Types.DeviceType.Receiver;
            }

            return Extio3.Types.DeviceType.Unknown;
        }

        /// <summary>
        /// Gets a value indicating whether <paramref name="urn"/> (case ignored) is the URN of a
        /// Maevex encoder or decoder.
        /// </summary>
        internal static bool IsMaevex(string urn)
        {
            return string.Equals(urn, MaevexEncoder, StringComparison.OrdinalIgnoreCase) || string.Equals(urn, MaevexDecoder, StringComparison.OrdinalIgnoreCase);
        }

        #endregion Internal Methods
    }
}

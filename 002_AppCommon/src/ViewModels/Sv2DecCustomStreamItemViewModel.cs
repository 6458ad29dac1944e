/*
 * Turns form-bound connection settings for a manually added network stream into a receiver stream
 * item. The StreamItem getter first picks a routing scheme, a local address and an encoder host
 * for the selected protocol. It then builds the stream Uri and the encoder Uri from those values
 * and copies the remaining settings across. A new item is created on every read.
 */
using QUALETRO.Types.Decoder.Extensions;
using System;
using QUALETRO.Types;

namespace AppCommon.ViewModels
{
	public class Sv2DecCustomStreamItemViewModel : ObservableObject
	{
		/// <summary>
		/// Latency used when Latency is null.
		/// </summary>
		readonly int defaultLatencyValue = 60;

		public Sv2DecNetReceiverStreamItemViewModel StreamItem
		{
			get
			{
				RoutingScheme? routingScheme;

				string address = Address;
				string encoderAddress = null;
				switch (StreamingProtocol)
				{
					case StreamingProtocol.RTSP:
						routingScheme = RoutingScheme;
						// RTSP takes its address from Uri, so the typed address is dropped and the
						// encoder host comes from Uri, which may be null.
						address = null;
						encoderAddress = Uri?.Host;
						break;
					// SRT is always unicast. Caller and Rendezvous modes clear the local address,
					// so the Uri falls back to localhost; other modes use EncoderAddress as the
					// address.
					case StreamingProtocol.SRT:
						routingScheme = QUALETRO.Types.RoutingScheme.Unicast;
						encoderAddress = EncoderAddress;
						if (SrtMode == SrtConnectionMode.Caller || SrtMode == SrtConnectionMode.Rendezvous)
							address = null;
						else
							address = EncoderAddress;
						break;
					case StreamingProtocol.Rtp:
						routingScheme = RoutingScheme ?? QUALETRO.Types.RoutingScheme.Multicast;
						encoderAddress = EncoderAddress;
						// This checks the raw property rather than the defaulted scheme, so a null
						// RoutingScheme becomes multicast and keeps the typed address.
						if (RoutingScheme == QUALETRO.Types.RoutingScheme.Unicast)
							address = null;
						break;
					default:
						routingScheme = RoutingScheme ?? QUALETRO.Types.RoutingScheme.Multicast;
						break;
				}

				// Built only when an encoder host is non-blank, using the protocol's scheme and no
				// port.
				Uri encoderUri = null;
				if (!string.IsNullOrWhiteSpace(encoderAddress))
					encoderUri = new UriBuilder
					{
						Scheme = StreamingProtocol.ToScheme(),
						Host = encoderAddress
					}.Uri;

				Uri uri;
				if (StreamingProtocol == StreamingProtocol.RTSP)
					uri = Uri;
				else if (string.IsNullOrEmpty(address))
					uri = new UriBuilder(StreamingProtocol.ToScheme(), "localhost", BasePort).Uri;
				else
					uri = new UriBuilder(StreamingProtocol.ToScheme(), address, BasePort).Uri;

				// Credentials are passed only when UseAuthentication is set, and
				// AreCredentialsRequired mirrors that flag.
				Sv2DecNetReceiverStreamItemViewModel item =
					new Sv2DecNetReceiverStreamItemViewModel
					{
						IsManuallyDiscovered = true,
						FriendlyName = FriendlyName,
						SourceFriendlyName = string.Empty,
						StreamingProtocol = StreamingProtocol,
						RoutingScheme = routingScheme,
						Uri = uri,
						Address = address,
						BasePort = BasePort,
						Username = UseAuthentication ? Username : null,
						Password = UseAuthentication ? Password : null,
						SrtMode = SrtMode,
						Latency = Latency ?? defaultLatencyValue,
						Passphrase = Passphrase,
						EncryptionKeyLength = EncryptionKeyLength,
						EncoderUri = encoderUri,
						AreCredentialsRequired = UseAuthentication
					};

				return item;
			}
		}

		[ObservableProperty]
		public string FriendlyName { get; set; }
		[ObservableProperty]
		public StreamingProtocol StreamingProtocol { get; set; }
		[ObservableProperty]
		public RoutingScheme? RoutingScheme { get; set; }
		[ObservableProperty]
		public Uri Uri { get; set; }
		[ObservableProperty]
		public string Address { get; set; }
		[ObservableProperty]
		public ushort BasePort { get; set; }
		[ObservableProperty]
		public string EncoderAddress { get; set; }
		[ObservableProperty]
		public bool UseAuthentication { get; set; }
		[ObservableProperty]
		public string Username { get; set; }
		[ObservableProperty]
		public string Password { get; set; }

		// SRT
		[ObservableProperty]
		public SrtConnectionMode SrtMode { get; set; }
		/// <summary>
		/// A null value is replaced by defaultLatencyValue when StreamItem is built.
		/// </summary>
		[ObservableProperty]
		public int? Latency { get; set; }
		[ObservableProperty]
		public uint EncryptionKeyLength { get; set; }
		[ObservableProperty]
		public string Passphrase { get; set; }
	}
}

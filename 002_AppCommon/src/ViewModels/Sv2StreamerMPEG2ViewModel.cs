/*
 * Presents an MPEG2 transport stream streamer's settings for editing and keeps its validation and
 * control-enable state current. Each public setter writes straight into the Settings object of the
 * streamer module passed in and raises a change notification. Most setters then recompute the
 * dirty flag against the reference module and recompute the invalid-property flags. Turning SRT on
 * forces the routing scheme to Unicast and disables the routing control, and choosing no
 * encryption disables the passphrase controls. Validation starts from the base class's flags and
 * adds checks on time-to-live, on the multicast or unicast address for the current IP family, and
 * on the SRT passphrase and latency.
 */
using System.Collections.Generic;
using QUALETRO.Types;
using SharedResources.Utilities.Public.Shared;
using Utilities.Internal.Shared;

namespace AppCommon.ViewModels
{
	public class Sv2StreamerMPEG2ViewModel : Sv2StreamerBaseViewModel
	{
		#region Fields

		/// <summary>
		/// SRT Streaming WAS enabled when the page was loaded
		/// </summary>
		private bool srtEnabledAtInit;
		/// <summary>
		/// Same object the base constructor receives, kept with its concrete type so every property
		/// here reads and writes MPEG2TSSettings fields directly, editing them in place.
		/// </summary>
		private Streamer<MPEG2TSSettings> streamerModule;

		/// <summary>
		/// Starts true, but UpdatePassphraseControls recomputes it in the constructor, so this
		/// value only holds until then.
		/// </summary>
		private bool enableEncryptionControls = true;

		#endregion

		#region MPEG2 specific settings

		/// <summary>
		/// srtEnabledAtInit is captured before any control update can touch EnableSRT.
		/// UpdateRoutingSchemeControls may force Unicast through the RoutingScheme setter, which
		/// revalidates. The final UpdateHasInvalidSettings still makes sure the flags are computed
		/// when no setter fired.
		/// </summary>
		public Sv2StreamerMPEG2ViewModel( Streamer<MPEG2TSSettings> streamerModule,
											Streamer<MPEG2TSSettings> referenceStreamerModule,
											Pipeline pipeline,
											string unitAddress,
											List<StreamingNetworkInterfaceViewModel> availableStreamingNetworkInterfaces,
											System.DateTime currentDeviceTime ) : base(streamerModule, referenceStreamerModule, pipeline, streamerModule.Settings, unitAddress, availableStreamingNetworkInterfaces,
												currentDeviceTime)
		{
			this.streamerModule = streamerModule;
			srtEnabledAtInit = this.streamerModule.Settings.EnableSRT;
			UpdateRoutingSchemeControls();
			UpdatePassphraseControls();
			UpdateHasInvalidSettings();
		}

		/// <summary>
		/// RoutingScheme for Unicast or Multicast streaming.
		/// </summary>
		public RoutingScheme RoutingScheme
		{
			get
			{
				return streamerModule.Settings.RoutingScheme;
			}
			set
			{
				// Writing only on a real change means forcing Unicast when it is already selected
				// raises no notification and does no revalidation.
				if (streamerModule.Settings.RoutingScheme != value)
				{
					streamerModule.Settings.RoutingScheme = value;
					SignalPropertyChanged(nameof(RoutingScheme));
					UpdateAreSettingsDirty();
					UpdateHasInvalidSettings();
				}
			}
		}

		/// <summary>
		/// The valid IPv4 MULTICAST address 239.0.0.0 - 239.255.255.255.  This is used when the destinations are IPv4.
		/// </summary>
		public string MulticastAddress
		{
			get
			{
				return streamerModule.Settings.MulticastAddress;
			}
			set
			{
				if (streamerModule.Settings.MulticastAddress != value)
				{
					streamerModule.Settings.MulticastAddress = value;
					SignalPropertyChanged(nameof(MulticastAddress));
					UpdateAreSettingsDirty();
					UpdateHasInvalidSettings();
				}
			}
		}

		/// <summary>
		/// The valid IPv6 MULTICAST address.
		/// </summary>
		public string IPv6MulticastAddress
		{
			get
			{
				return streamerModule.Settings.IPv6MulticastAddress;
			}
			set
			{
				if (streamerModule.Settings.IPv6MulticastAddress != value)
				{
					streamerModule.Settings.IPv6MulticastAddress = value;
					SignalPropertyChanged(nameof(IPv6MulticastAddress));
					UpdateAreSettingsDirty();
					UpdateHasInvalidSettings();
				}
			}
		}

		public bool HasUnicastAddress
		{
			get { return true; }
		}

		/// <summary>
		/// The valid IPv4 UNICAST address for manually adding a destination unicast.
		/// </summary>
		public string UnicastAddress
		{
			get
			{
				return streamerModule.Settings.UnicastAddress;
			}
			set
			{
				if (streamerModule.Settings.UnicastAddress != value)
				{
					streamerModule.Settings.UnicastAddress = value;
					SignalPropertyChanged(nameof(UnicastAddress));
					UpdateAreSettingsDirty();
					UpdateHasInvalidSettings();
				}
			}
		}

		/// <summary>
		/// The valid IPv6 UNICAST address for manually adding a destination unicast.
		/// </summary>
		public string IPv6UnicastAddress
		{
			get
			{
				return streamerModule.Settings.IPv6UnicastAddress;
			}
			set
			{
				if (streamerModule.Settings.IPv6UnicastAddress != value)
				{
					streamerModule.Settings.IPv6UnicastAddress = value;
					SignalPropertyChanged(nameof(IPv6UnicastAddress));
					UpdateAreSettingsDirty();
					UpdateHasInvalidSettings();
				}
			}
		}

		// this doesn't need to be in a base class.
		// Meaning it's not shared with anyone else.
		public int TimeToLive
		{
			get
			{
				return streamerModule.Settings.TimeToLive;
			}
			set
			{
				if (streamerModule.Settings.TimeToLive != value)
				{
					streamerModule.Settings.TimeToLive = value;
					SignalPropertyChanged(nameof(TimeToLive));
					UpdateAreSettingsDirty();
					UpdateHasInvalidSettings();
				}
			}
		}

		/// <summary>
		/// SRTEnabled was enabled when the page was loaded.  Therefore disallow the user to disable it.
		/// </summary>
		public bool SRTEnabledAtInit
		{
			get
			{
				return srtEnabledAtInit;
			}
		}

		public bool EnableSRT
		{
			get
			{
				return streamerModule.Settings.EnableSRT;
			}
			set
			{
				// Every validation rule that depends on SRT reads this flag, so the setter
				// revalidates after storing it.
				if (streamerModule.Settings.EnableSRT != value)
				{
					streamerModule.Settings.EnableSRT = value;
					SignalPropertyChanged(nameof(EnableSRT));
					UpdateAreSettingsDirty();
					UpdateHasInvalidSettings();
					// Runs last: turning SRT on while Multicast is selected switches RoutingScheme
					// to Unicast through its setter. Turning SRT off re-enables the routing
					// control but leaves the scheme at Unicast.
					UpdateRoutingSchemeControls();
				}
			}
		}

		public AES Encryption
		{
			get
			{
				return streamerModule.Settings.Encryption;
			}
			set
			{
				if (streamerModule.Settings.Encryption != value)
				{
					streamerModule.Settings.Encryption = value;
					SignalPropertyChanged(nameof(Encryption));
					// Runs before revalidation so the passphrase controls follow the new choice.
					// With AES.None it also clears PassphraseRequired, and the validation below
					// does not set that flag again because it skips the passphrase check.
					UpdatePassphraseControls();
					UpdateAreSettingsDirty();
					UpdateHasInvalidSettings();
				}
			}
		}

		public int Latency
		{
			get
			{
				return streamerModule.Settings.Latency;
			}
			set
			{
				if (streamerModule.Settings.Latency != value)
				{
					streamerModule.Settings.Latency = value;
					SignalPropertyChanged(nameof(Latency));
					UpdateAreSettingsDirty();
					UpdateHasInvalidSettings();
				}
			}
		}

		public string Passphrase
		{
			get
			{
				return streamerModule.Settings.Passphrase;
			}
			set
			{
				if (streamerModule.Settings.Passphrase != value)
				{
					streamerModule.Settings.Passphrase = value;
					SignalPropertyChanged(nameof(Passphrase));
					UpdateAreSettingsDirty();
					UpdateHasInvalidSettings();
				}
			}
		}

		public bool EnableEncryptionControls
		{
			get
			{
				return enableEncryptionControls;
			}
			set
			{
				if (enableEncryptionControls != value)
				{
					enableEncryptionControls = value;
					SignalPropertyChanged(nameof(EnableEncryptionControls));
				}
			}
		}

		public bool IsNetworkInterfaceIPv6
		{
			get
			{
				return streamerModule.Settings.IsNetworkInterfaceIPv6;
			}
			set
			{
				if (streamerModule.Settings.IsNetworkInterfaceIPv6 != value)
				{
					// Only notifies: this setter neither marks the settings dirty nor revalidates,
					// although the address checks branch on this value.
					streamerModule.Settings.IsNetworkInterfaceIPv6 = value;
					SignalPropertyChanged(nameof(IsNetworkInterfaceIPv6));
				}
			}
		}

		public byte IpTos
		{
			get
			{
				return streamerModule.Settings.IpTos;
			}
			set
			{
				if (streamerModule.Settings.IpTos != value)
				{
					streamerModule.Settings.IpTos = value;
					SignalPropertyChanged(nameof(IpTos));
					// This class's validation does not read IpTos, so only the dirty state is
					// refreshed.
					UpdateAreSettingsDirty();
				}
			}
		}

		public override void RefreshHasInvalidSettings()
		{
			UpdateHasInvalidSettings();
		}

		public override void PropagateStreamingNetworkInterfaceChange()
		{
			var settings = streamerModule.Settings;
			// IPv6 is chosen when the stream source is an IPv6 unicast address or the automatic
			// IPv6 option. Any other source, an IPv4 address for example, selects the IPv4 address
			// checks.
			IsNetworkInterfaceIPv6 = settings.StreamSourceAddress.IsIPv6UnicastAddress() || settings.StreamSourceAddress == StreamSourceAddressAutomatic.Ipv6;
		}

		protected override void UpdateHasInvalidSettings()
		{
			InvalidProperty result;

			// Starts from the base flags with UsingIncompatibleMetadata removed, so that base
			// check never makes this streamer invalid.
			result = GetBaseInvalidProperties() & (~InvalidProperty.UsingIncompatibleMetadata);

			var settings = streamerModule.Settings;

			// setting TimeToLive
			if (settings.TimeToLive < MinTimeToLive || settings.TimeToLive > MaxTimeToLive)
			{
				result |= InvalidProperty.TimeToLive;
			}

			// Need for Destination Multicast/Unicast lists
			if (settings.RoutingScheme == RoutingScheme.Multicast)
			{
				// IsNetworkInterfaceIPv6 picks which of the two multicast fields is validated. The
				// other field is not checked and may hold anything.
				if (!IsNetworkInterfaceIPv6)
				{
					if (!settings.MulticastAddress.IsIPv4MulticastAddress())
					{
						result |= InvalidProperty.MulticastAddress;
					}
				}
				else
				{
					if (!settings.IPv6MulticastAddress.IsIPv6MulticastAddress())
					{
						result |= InvalidProperty.IPv6MulticastAddress;
					}
				}
			}
			else // Unicast Mode
			{
				if (!IsNetworkInterfaceIPv6)
				{
					// A unicast destination passes as either a literal IPv4 address or a valid
					// host name. Null is turned into an empty string before the host-name check.
					if (!settings.UnicastAddress.IsIPv4UnicastAddress())
					{
						if (!(settings.UnicastAddress ?? string.Empty).IsHostValid())
						{
							result |= InvalidProperty.UnicastAddress;
						}
					}
				}
				else
				{
					// Same rule for IPv6: a literal IPv6 unicast address or a valid host name is
					// accepted.
					if (!settings.IPv6UnicastAddress.IsIPv6UnicastAddress())
					{
						if (!(settings.IPv6UnicastAddress ?? string.Empty).IsHostValid())
						{
							result |= InvalidProperty.IPv6UnicastAddress;
						}
					}
				}
			}

			// SRT streaming
			if (EnableSRT)
			{
				// Setting Encryption & Passphrase
				if (Encryption != AES.None)
				{
					// With encryption on, the passphrase must be 10 to 79 characters; a null
					// passphrase counts as length zero and sets the flag.
					if ((Passphrase?.Length ?? 0) < 10 || (Passphrase?.Length ?? 0) >= 80)
					{
						result |= InvalidProperty.PassphraseRequired;
					}
				}

				// Setting Latency
				if (Latency < 20)
				{
					// Checked only while SRT is on: a latency of 19 sets LowLatency, while 20
					// passes.
					result |= InvalidProperty.LowLatency;
				}
			}
			
			InvalidProperties = result;
			// True whenever any flag remains, including flags carried over from the base.
			HasLocalInvalidSettings = result != InvalidProperty.None;
		}

		protected override void UpdateAreSettingsDirty()
		{
			// Dirty when there is no reference module to compare against, or when the edited
			// Settings and the reference's Settings differ under the settings type's != operator.
			AreLocalSettingsDirty = ReferenceModule == null || streamerModule.Settings != ((Streamer<MPEG2TSSettings>)ReferenceModule).Settings;
		}

		/// <summary>
		/// SRT is allowed only with Unicast here, so the routing control stays disabled while SRT
		/// is on.
		/// </summary>
		private void UpdateRoutingSchemeControls()
		{
			if (EnableSRT)
			{
				// Explicitly set RoutingScheme to Unicast if SRT is enabled
				RoutingScheme = RoutingScheme.Unicast;
			}
			EnableRoutingSchemeControl = !EnableSRT;
		}
		
		private void UpdatePassphraseControls()
		{
			bool enabled = true;

			if (Encryption == AES.None)
			{
				enabled = false;
				// Clears the passphrase flag at once, before the next full validation runs.
				InvalidProperties &= ~InvalidProperty.PassphraseRequired;
			}

			EnableEncryptionControls = enabled;
		}

		#endregion
	}
}

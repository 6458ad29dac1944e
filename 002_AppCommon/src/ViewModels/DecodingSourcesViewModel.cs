/*
 * Keeps the list of decodable streams current while active. The constructor adds the manual entry
 * once. ActivateViewModel refreshes at once and then every two seconds through a dispatcher timer,
 * until DeactivateViewModel stops it. Each Refresh adds an entry for each new encoder unit,
 * updates the name and address of known ones in place, and removes encoder entries whose unit is
 * no longer listed; the manual entry is never touched.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using AppCommon.Util;
using KVMClient;
using Maevex.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// The streams a decoder can be set to decode: one manual entry for a typed address, then the
    /// RTSP stream of every encoder known to the units monitor (typed
    /// Maevex2Stream). While active, the list is kept
    /// current; entries are updated in place so a selection stays valid.
    /// </summary>
    public class DecodingSourcesViewModel : ObservableObject
    {
        private static readonly TimeSpan RefreshInterval = TimeSpan.FromSeconds(2);

        private DispatcherTimer refreshTimer;

        public DecodingSourcesViewModel()
        {
            Sources.Add(new DecodingSourceViewModel(DecodingSourceType.Manual, null, StringProvider.LoadString(DecodingSourceType.Manual), string.Empty));
        }

        public ObservableCollection<DecodingSourceViewModel> Sources { get; } = new ObservableCollection<DecodingSourceViewModel>();

        public void ActivateViewModel()
        {
            Refresh();

            if (refreshTimer == null)
            {
                // The timer is created once and reused by later activations. It fires on the
                // dispatcher of the thread that first activated, at Background priority, so
                // Refresh changes the collection from that thread.
                refreshTimer = new DispatcherTimer(RefreshInterval, DispatcherPriority.Background, (s, e) => Refresh(), Dispatcher.CurrentDispatcher);
            }

            refreshTimer.Start();
        }

        public void DeactivateViewModel()
        {
            // Only stops the timer; the timer is kept for the next activation, and the list keeps
            // its last content.
            refreshTimer?.Stop();
        }

        private void Refresh()
        {
            var encoders = UnitDistributionCenter.Instance.Units
                .Where(u => u?.Uri != null && (u.Context as ContextData)?.Settings is EncoderSettingsData)
                .ToList();

            foreach (UnitSnapshot encoder in encoders)
            {
                var settings = (EncoderSettingsData)((ContextData)encoder.Context).Settings;
                // When the encoder reports no RTSP settings, the port and path are empty parts of
                // the address rather than an error.
                string address = string.Format("rtsp://{0}:{1}/{2}", encoder.Uri.Host, settings.RTSP?.Port, settings.RTSP?.Path);

                // Entries are found by type and uuid and changed in place, so a list selection
                // bound to an entry keeps the same instance.
                DecodingSourceViewModel source = Sources.FirstOrDefault(s => s.SourceType == DecodingSourceType.Maevex2Stream && s.Uuid == encoder.Uuid);
                if (source == null)
                {
                    Sources.Add(new DecodingSourceViewModel(DecodingSourceType.Maevex2Stream, encoder.Uuid, encoder.LastKnownFriendlyName, address));
                }
                else
                {
                    source.FriendlyName = encoder.LastKnownFriendlyName;
                    source.StreamAddress = address;
                }
            }

            // The entries to remove are copied with ToList first, since the collection cannot
            // change while it is being enumerated.
            foreach (DecodingSourceViewModel gone in Sources.Where(s => s.SourceType == DecodingSourceType.Maevex2Stream && encoders.All(e => e.Uuid != s.Uuid)).ToList())
            {
                Sources.Remove(gone);
            }
        }
    }

    /// <summary>
    /// One stream a decoder can decode.
    /// </summary>
    public class DecodingSourceViewModel : ObservableObject
    {
        private string friendlyName;
        private string streamAddress;

        public DecodingSourceViewModel(DecodingSourceType sourceType, string uuid, string friendlyName, string streamAddress)
        {
            SourceType = sourceType;
            Uuid = uuid;
            this.friendlyName = friendlyName;
            this.streamAddress = streamAddress;
        }

        public DecodingSourceType SourceType { get; private set; }

        /// <summary>
        /// The encoder's UUID; null for the manual entry.
        /// </summary>
        public string Uuid { get; private set; }

        public string FriendlyName
        {
            get { return friendlyName; }
            set
            {
                if (friendlyName != value)
                {
                    friendlyName = value;
                    SignalPropertyChanged(nameof(FriendlyName));
                }
            }
        }

        public string StreamAddress
        {
            get { return streamAddress; }
            set
            {
                if (streamAddress != value)
                {
                    streamAddress = value;
                    SignalPropertyChanged(nameof(StreamAddress));
                }
            }
        }

        public override string ToString()
        {
            // Shows the name, or the address when no name is known.
            return friendlyName ?? streamAddress;
        }
    }
}

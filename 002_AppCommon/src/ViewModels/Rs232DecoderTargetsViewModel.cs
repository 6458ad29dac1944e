using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using KVMClient;
using Maevex.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// The decoders an encoder's RS-232 port can be tunnelled to (conduit mode): every decoder
    /// known to the units monitor, with whether its own port is in conduit mode. The list is kept
    /// current while monitoring runs; entries are updated in place so a selection stays valid.
    /// </summary>
    public class Rs232DecoderTargetsViewModel : ObservableObject
    {
        private static readonly TimeSpan RefreshInterval = TimeSpan.FromSeconds(2);

        private DispatcherTimer refreshTimer;

        public ObservableCollection<Rs232DecoderTargetViewModel> Targets { get; } = new ObservableCollection<Rs232DecoderTargetViewModel>();

        /// <summary>
        /// Fills the list at once and then refreshes it periodically on the calling thread's
        /// dispatcher.
        /// </summary>
        public void StartMonitoring()
        {
            Refresh();

            if (refreshTimer == null)
            {
                refreshTimer = new DispatcherTimer(RefreshInterval, DispatcherPriority.Background, (s, e) => Refresh(), Dispatcher.CurrentDispatcher);
            }

            refreshTimer.Start();
        }

        public void StopMonitoring()
        {
            refreshTimer?.Stop();
        }

        private void Refresh()
        {
            var decoders = UnitDistributionCenter.Instance.Units
                .Where(u => u?.Uri != null && (u.Context as ContextData)?.Settings is DecoderSettingsData)
                .ToList();

            foreach (UnitSnapshot decoder in decoders)
            {
                var settings = (DecoderSettingsData)((ContextData)decoder.Context).Settings;
                string address = decoder.Uri.Host;
                bool conduit = settings.RS232Settings?.EnableMode == Rs232Mode.Conduit;

                Rs232DecoderTargetViewModel target = Targets.FirstOrDefault(t => t.Uuid == decoder.Uuid);
                if (target == null)
                {
                    Targets.Add(new Rs232DecoderTargetViewModel(decoder.Uuid, decoder.LastKnownFriendlyName, address, conduit));
                }
                else
                {
                    target.FriendlyName = decoder.LastKnownFriendlyName;
                    target.Address = address;
                    target.IsRs232InConduitMode = conduit;
                }
            }

            foreach (Rs232DecoderTargetViewModel gone in Targets.Where(t => decoders.All(d => d.Uuid != t.Uuid)).ToList())
            {
                Targets.Remove(gone);
            }
        }
    }

    /// <summary>
    /// One decoder an encoder's RS-232 data can be sent to.
    /// </summary>
    public class Rs232DecoderTargetViewModel : ObservableObject
    {
        private string friendlyName;
        private string address;
        private bool isRs232InConduitMode;

        public Rs232DecoderTargetViewModel(string uuid, string friendlyName, string address, bool isRs232InConduitMode)
        {
            Uuid = uuid;
            this.friendlyName = friendlyName;
            this.address = address;
            this.isRs232InConduitMode = isRs232InConduitMode;
        }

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

        /// <summary>
        /// The decoder's IP address, which the encoder sends the data to.
        /// </summary>
        public string Address
        {
            get { return address; }
            set
            {
                if (address != value)
                {
                    address = value;
                    SignalPropertyChanged(nameof(Address));
                }
            }
        }

        /// <summary>
        /// Only a decoder whose own port is in conduit mode can receive the data.
        /// </summary>
        public bool IsRs232InConduitMode
        {
            get { return isRs232InConduitMode; }
            set
            {
                if (isRs232InConduitMode != value)
                {
                    isRs232InConduitMode = value;
                    SignalPropertyChanged(nameof(IsRs232InConduitMode));
                }
            }
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(friendlyName) ? address : friendlyName + " (" + address + ")";
        }
    }
}

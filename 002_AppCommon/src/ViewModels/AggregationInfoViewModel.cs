/*
 * Builds the transmitter list of one aggregation for display. ActivateViewModel fixes which
 * aggregation is shown by its connection id and then calls Update, which ignores any aggregation
 * with another id. Update groups the valid streams of every output layout by transmitter uuid and
 * names each group from the unit registry. The picked entry is kept by uuid across rebuilds, and
 * DefaultItemToSelect is signaled again whenever the list or the pick changes. DeactivateViewModel
 * empties everything.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Extio3.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Details of the aggregation selected in the list: the transmitters it shows, each with the
    /// inputs used.
    /// </summary>
    public class AggregationInfoViewModel : ObservableObject
    {
        private string aggregationId;

        private string name;

        private AggregationTransmitterComponent selectedComponent;

        /// <summary>
        /// One entry per transmitter of the aggregation.
        /// </summary>
        public ObservableCollection<AggregationTransmitterComponent> Items { get; } = new ObservableCollection<AggregationTransmitterComponent>();

        /// <summary>
        /// Id of the aggregation shown; null when none.
        /// </summary>
        public string AggregationId
        {
            get { return aggregationId; }
            private set
            {
                if (value != aggregationId)
                {
                    aggregationId = value;
                    SignalPropertyChanged(nameof(AggregationId));
                }
            }
        }

        public string Name
        {
            get { return name; }
            private set
            {
                if (value != name)
                {
                    name = value;
                    SignalPropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// Transmitter picked in the list.
        /// </summary>
        public AggregationTransmitterComponent SelectedComponent
        {
            get { return selectedComponent; }
            private set
            {
                if (value != selectedComponent)
                {
                    selectedComponent = value;
                    SignalPropertyChanged(nameof(SelectedComponent));
                }
            }
        }

        /// <summary>
        /// Entry to select when the list is shown: the picked one if still there, else the first.
        /// </summary>
        public AggregationTransmitterComponent DefaultItemToSelect
        {
            // Matching is by Uuid, not by reference, because Update creates new entries. If
            // transmitter A was picked and the list is rebuilt, the new A entry is returned; if A
            // is gone, the first entry is returned, or null for an empty list.
            get { return Items.FirstOrDefault(i => i.Uuid == SelectedComponent?.Uuid) ?? Items.FirstOrDefault(); }
        }

        public void ActivateViewModel(RxAggregationSourceViewModel aggregation)
        {
            if (aggregation == null)
            {
                return;
            }

            // The id must be set before Update, whose guard compares against it.
            AggregationId = aggregation.ConnectionId;
            Update(aggregation);
        }

        public void DeactivateViewModel()
        {
            AggregationId = null;
            Name = null;
            SelectedComponent = null;
            Items.Clear();
        }

        /// <summary>
        /// Rebuilds the transmitter list from the aggregation's mapping.
        /// </summary>
        public void Update(RxAggregationSourceViewModel aggregation)
        {
            // Updates for any other aggregation are ignored, and after DeactivateViewModel the
            // stored id is null.
            if (aggregation == null || aggregation.ConnectionId != AggregationId)
            {
                return;
            }

            Name = aggregation.Name;
            Items.Clear();

            var streams = aggregation.ConnectionMapping?.DisplayOutputLayoutById?.Values
                .Where(l => l?.Streams != null)
                .SelectMany(l => l.Streams)
                .Where(s => s != null && s.IsValid())
                .ToList();

            if (streams != null)
            {
                // One entry per transmitter, holding the ports of all its streams. Streams (A,0),
                // (B,1), (A,2) give A with ports 0 and 2, then B with port 1, in order of first
                // appearance.
                foreach (var group in streams.GroupBy(s => s.Uuid))
                {
                    var snapshot = UnitDistributionCenter.Instance.GetUnit(group.Key);
                    string txName = snapshot?.Context?.CommonSettings?.FriendlyName;
                    if (string.IsNullOrWhiteSpace(txName))
                    {
                        // Falls back to the last known name when the current settings give none;
                        // the name may still be null when the unit is unknown.
                        txName = snapshot?.LastKnownFriendlyName;
                    }

                    Items.Add(new AggregationTransmitterComponent(group.Key, txName, group.Select(s => s.PortIndex)));
                }
            }

            SignalPropertyChanged(nameof(DefaultItemToSelect));
        }

        public void UpdateTransmitterComponent(AggregationTransmitterComponent component)
        {
            SelectedComponent = component;
            SignalPropertyChanged(nameof(DefaultItemToSelect));
        }
    }
}

/*
 * Holds a device configuration backup that DataContractSerializer can write: common settings plus
 * either receiver settings and aggregations, or transmitter settings with EDID settings keyed by
 * display port index. The setters store deep copies, so later edits to the source objects do not
 * reach the backup. The stored common settings also lose their friendly name and IP addressing.
 */
using Extio3.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace AppCommon.Util
{
    [DataContract]
    public class ExportedConfiguration
    {
        private CommonSettings commonSettings;
        private RxSettings rxSettings;
        private TxSettings txSettings;
        private Dictionary<int, EdidSettings> txEdidSettingsByDisplayPortIndex;
        private List<AggregationConfigDetails> aggregationsList;

        /// <summary>
        /// Receiver backup: sets the .RX.backup extension and the Receiver type, and leaves the
        /// transmitter fields null.
        /// </summary>
        public ExportedConfiguration(CommonSettings commonSettings, RxSettings rxSettings, List<AggregationConfigDetails> aggregationsList)
        {
            this.SavedCommonSettings = commonSettings;
            this.SavedRxSettings = rxSettings;
            this.AggregationsList = aggregationsList;
            this.ConfigurationExtension = ".RX.backup";
            this.Type = Extio3.Types.DeviceType.Receiver;
        }

        /// <summary>
        /// Transmitter backup: the EDID map is copied entry by entry through SavedTxEdidSettings,
        /// and the receiver fields and AggregationsList stay null.
        /// </summary>
        public ExportedConfiguration(CommonSettings commonSettings, TxSettings txSettings, Dictionary<int, EdidSettings> txEdidSettingsByDisplayPortIndex)
        {
            this.SavedCommonSettings = commonSettings;
            this.SavedTxSettings = txSettings;
            this.SavedTxEdidSettings = txEdidSettingsByDisplayPortIndex;
            this.ConfigurationExtension = ".TX.backup";
            this.Type = Extio3.Types.DeviceType.Transmitter;
        }

        /// <summary>
        /// Leaves every member unset; the copy-and-strip setters run only for values assigned
        /// later, for example by the serializer.
        /// </summary>
        public ExportedConfiguration() { }

        #region Properties
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Extio3.Types.DeviceType Type { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public CommonSettings SavedCommonSettings
        {
            get { return this.commonSettings; }
            // The serializer also assigns through this setter, so loaded settings are cloned and
            // stripped again. A null value is ignored and keeps the previous field, and the IPv6
            // prefix length is reset to 0 rather than to null.
            private set
            {
                if (value != null)
                {
                    this.commonSettings = value.DeepClone() as CommonSettings;
                    this.commonSettings.FriendlyName = null;
                    if (commonSettings.EthernetInterface != null)
                    {
                        this.commonSettings.EthernetInterface.Ipv4Address = null;
                        this.commonSettings.EthernetInterface.Ipv4Gateway = null;
                        this.commonSettings.EthernetInterface.Ipv4NetMask = null;
                        this.commonSettings.EthernetInterface.Ipv6Address = null;
                        this.commonSettings.EthernetInterface.Ipv6Gateway = null;
                        this.commonSettings.EthernetInterface.Ipv6PrefixLength = 0;
                    }
                }
            }
        }

        [DataMember]
        public RxSettings SavedRxSettings
        {
            get { return this.rxSettings; }
            private set
            {
                // Null is ignored rather than clearing the stored copy.
                if (value != null)
                    this.rxSettings = value.DeepClone() as RxSettings;
            }
        }

        [DataMember]
        public TxSettings SavedTxSettings
        {
            get { return this.txSettings; }
            private set
            {
                if (value != null)
                    this.txSettings = value.DeepClone() as TxSettings;
            }
        }

        /// <summary>
        /// Optional in the stream, so a backup without EDID data still loads, with this property
        /// left null.
        /// </summary>
        [DataMember(IsRequired = false)]
        public Dictionary<int, EdidSettings> SavedTxEdidSettings
        {
            get { return this.txEdidSettingsByDisplayPortIndex; }
            set
            {
                // Builds a new dictionary with the same integer keys and a deep copy of each
                // value; e.g. entries for ports 0 and 1 yield two fresh clones.
                if (value != null)
                    this.txEdidSettingsByDisplayPortIndex = value.ToDictionary(keyPair => keyPair.Key, keyPair => keyPair.Value.DeepClone() as EdidSettings);
            }
        }

        [DataMember(IsRequired = false)]
        public List<AggregationConfigDetails> AggregationsList
        {
            get { return this.aggregationsList; }
            private set
            {
                // ToList copies only the list itself: the AggregationConfigDetails objects are
                // still shared with the caller.
                if (value != null)
                    this.aggregationsList = value.ToList();
            }
        }

        /// <summary>
        /// Settings of an encoder (SV2) unit; null in other configurations.
        /// </summary>
        [DataMember(IsRequired = false)]
        public QUALETRO.Types.Settings SavedSettings { get; set; }

        /// <summary>
        /// Settings of a decoder (SV2) unit; null in other configurations. Set through
        /// <see cref="SetDecoderSettings"/>, which stores a copy.
        /// </summary>
        [DataMember(IsRequired = false)]
        public QUALETRO.Types.Settings DecoderSavedSettings { get; private set; }

        /// <summary>
        /// FileName, ConfigurationExtension and TimeStamp carry no DataMember, so they are not
        /// saved; after loading, ConfigurationExtension is null because no constructor runs.
        /// </summary>
        public string FileName { get; set; }

        public string ConfigurationExtension { get; private set; }

        public DateTime TimeStamp { get; set; }
        #endregion

        /// <summary>
        /// Stores a copy of the decoder <paramref name="settings"/>, so later edits to them do not
        /// change the configuration; null clears them.
        /// </summary>
        public void SetDecoderSettings(QUALETRO.Types.Settings settings)
        {
            this.DecoderSavedSettings = settings?.DeepClone() as QUALETRO.Types.Settings;
        }
    }
}

using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// Progress of the scan a receiver runs over the addresses and networks it was given, to find
    /// transmitters outside the multicast discovery (read only).
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Progress of the scan of addresses and networks for transmitters.")]
    public class IPScanInfo : IDeepCloneable
    {
        /// <summary>
        /// Indicates whether a scan is running.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(InProgress), Description = "Indicates whether a scan is running.", IsRequired = true)]
        public bool InProgress { get; set; }

        /// <summary>
        /// Indicates whether the last scan was canceled before its end.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsCanceled), Description = "Indicates whether the last scan was canceled before its end.", IsRequired = true)]
        public bool IsCanceled { get; set; }

        /// <summary>
        /// Number of addresses the scan covers.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(TotalCount), Description = "Number of addresses the scan covers.", IsRequired = true)]
        public int TotalCount { get; set; }

        /// <summary>
        /// Number of addresses already scanned.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(CompletedCount), Description = "Number of addresses already scanned.", IsRequired = true)]
        public int CompletedCount { get; set; }

        /// <summary>
        /// Time of the last progress of the scan, in UTC; null before the first scan.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(UtcTime), Description = "Time of the last progress of the scan, in UTC; null before the first scan.", IsRequired = false)]
        public DateTimeOffset? UtcTime { get; set; }

        /// <summary>
        /// Offset of the unit's local time from UTC.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(UtcOffset), Description = "Offset of the unit's local time from UTC.", IsRequired = false)]
        public TimeSpan? UtcOffset { get; set; }

        /// <summary>
        /// Returns a new instance with the same values.
        /// </summary>
        /// <returns>A new IPScanInfo instance</returns>
        public virtual object DeepClone()
        {
            return DeepClone(new IPScanInfo());
        }

        /// <summary>
        /// Copies the values of this instance into the given one and returns it.
        /// </summary>
        /// <param name="obj">The target, an IPScanInfo; another object is returned unchanged.</param>
        /// <returns>The target.</returns>
        protected virtual object DeepClone(object obj)
        {
            if (obj is IPScanInfo target)
            {
                target.InProgress = InProgress;
                target.IsCanceled = IsCanceled;
                target.TotalCount = TotalCount;
                target.CompletedCount = CompletedCount;
                target.UtcTime = UtcTime;
                target.UtcOffset = UtcOffset;
            }
            return obj;
        }
    }
}

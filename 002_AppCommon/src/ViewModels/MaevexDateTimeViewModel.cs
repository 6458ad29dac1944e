using System;
using System.Threading.Tasks;
using AppCommon.Util;
using KVMClient;
using Maevex.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Date and time page of the older units: what to do with the unit clock at the next apply
    /// (keep it, set it to this PC's time, or to a chosen time). The time is sent after the
    /// settings, and the choice goes back to keeping the clock once it was sent.
    /// </summary>
    public class MaevexDateTimeViewModel : ObservableObject
    {
        private static readonly DateTime MinimumDateTime = new DateTime(2000, 1, 1);
        private static readonly DateTime MaximumDateTime = new DateTime(2099, 12, 31, 23, 59, 59);

        private TimeAdjustOperation dateTimeOperation = TimeAdjustOperation.KeepCurrent;
        private DateTime specificDateTime = DateTime.Now;
        private UnitSnapshot latestSnapshot;

        public TimeAdjustOperation DateTimeOperation
        {
            get { return dateTimeOperation; }
            set
            {
                if (dateTimeOperation != value)
                {
                    dateTimeOperation = value;
                    SignalPropertyChanged(nameof(DateTimeOperation));
                    SignalPropertyChanged(nameof(IsDirty));
                    SignalPropertyChanged(nameof(HasInvalidSettings));
                }
            }
        }

        /// <summary>
        /// The time sent when DateTimeOperation is UserDefined.
        /// </summary>
        public DateTime SpecificDateTime
        {
            get { return specificDateTime; }
            set
            {
                if (specificDateTime != value)
                {
                    specificDateTime = value;
                    SignalPropertyChanged(nameof(SpecificDateTime));
                    SignalPropertyChanged(nameof(HasInvalidSettings));
                }
            }
        }

        /// <summary>
        /// The present time, offered as the starting value of time fields.
        /// </summary>
        public DateTimeOffset CurrentDateTime
        {
            get { return DateTimeOffset.Now; }
        }

        /// <summary>
        /// Something is to be sent at the next apply.
        /// </summary>
        public bool IsDirty
        {
            get { return dateTimeOperation == TimeAdjustOperation.System || dateTimeOperation == TimeAdjustOperation.UserDefined; }
        }

        /// <summary>
        /// A chosen time must lie in the years the unit clock supports.
        /// </summary>
        public bool HasInvalidSettings
        {
            get
            {
                return dateTimeOperation == TimeAdjustOperation.UserDefined
                       && (specificDateTime < MinimumDateTime || specificDateTime > MaximumDateTime);
            }
        }

        public void UpdateSnapshot(UnitSnapshot snapshot)
        {
            latestSnapshot = snapshot;
        }

        /// <summary>
        /// Sends the time chosen for the unit, when any, and adds the outcome to result.
        /// </summary>
        public async Task ProcessTimeAdjustAsync(MaevexController controller, ResultCollection result)
        {
            DateTime? timeToSend = null;
            switch (dateTimeOperation)
            {
                case TimeAdjustOperation.System:
                    timeToSend = DateTime.Now;
                    break;
                case TimeAdjustOperation.UserDefined:
                    timeToSend = specificDateTime;
                    break;
            }

            if (timeToSend == null || latestSnapshot == null || controller == null)
            {
                return;
            }

            Result timeResult = await controller.SetTimeAsync(latestSnapshot.Uuid, latestSnapshot.UnitUri, new SystemTime(timeToSend.Value)).ConfigureAwait(true);
            result?.Add(timeResult);

            if (timeResult.IsSuccess)
            {
                DateTimeOperation = TimeAdjustOperation.KeepCurrent;
            }
        }

        public void Reset()
        {
            DateTimeOperation = TimeAdjustOperation.KeepCurrent;
            SpecificDateTime = DateTime.Now;
            latestSnapshot = null;
        }
    }
}

/*
 * Lets a view edit a duration as separate hour, minute and second fields, keeps them in step with
 * one TimeSpan, and flags whether that value lies between an adjustable minimum and maximum.
 * Editing any field rebuilds the TimeSpan, whose setter then rewrites all three fields inside an
 * internal-update scope so the field setters do not rebuild it again, and finally raises
 * TimeSpanChanged.
 */
using System;
using AppAndDevice;

namespace AppCommon.ViewModels
{
    public class TimeSpanViewModel : ViewModelBase
    {
        private int hours;
        private int minutes;
        private int seconds;
        private bool isInRange;
        private TimeSpan timespan;
        /// <summary>
        /// Defaults span the whole TimeSpan range, so IsInRange starts true until a bound is set.
        /// </summary>
        private TimeSpan minValue = TimeSpan.MinValue;
        private TimeSpan maxValue = TimeSpan.MaxValue;

        public TimeSpanViewModel(TimeSpan timespan)
        {
            this.timespan = timespan;

            using (InitiateInternalUpdate())
            {
                // Hours holds total hours, truncated, so days fold in: 1 day 2 h 30 min gives
                // Hours 26 and Minutes 30. TimeSpanChanged is not raised from the constructor.
                Hours = (int)timespan.TotalHours;
                Minutes = timespan.Minutes;
                Seconds = timespan.Seconds;
                UpdateIsInRange();
            }
        }

        public event EventHandler<EventArgs<TimeSpan>> TimeSpanChanged;

        public int Hours
        {

            get { return hours; }

            set
            {
                hours = value;
                if (!IsInternalUpdateInProgress)
                {
                    // Rebuilding from whole hours, minutes and seconds drops any fractional
                    // seconds; the TimeSpan constructor throws ArgumentOutOfRangeException if the
                    // total exceeds TimeSpan's range.
                    TimeSpan = new TimeSpan(value, Minutes, Seconds);
                }
                SignalPropertyChanged("Hours");
            }
        }

        public int Minutes
        {
            get { return minutes; }

            set
            {
                minutes = value;
                if (!IsInternalUpdateInProgress)
                {
                    TimeSpan = new TimeSpan(Hours, value, Seconds);
                }
                SignalPropertyChanged("Minutes");
            }
        }

        public int Seconds
        {
            get { return seconds; }

            set
            {
                seconds = value;
                if (!IsInternalUpdateInProgress)
                {
                    TimeSpan = new TimeSpan(Hours, Minutes, value);
                }
                SignalPropertyChanged("Seconds");
            }
        }

        public bool IsInRange
        {

            get => isInRange;

            set
            {
                isInRange = value;
                SignalPropertyChanged("IsInRange");
            }
        }

        public TimeSpan TimeSpan
        {
            get => timespan;

            set
            {
                using (InitiateInternalUpdate())
                {
                    timespan = value;
                    Hours = (int)value.TotalHours;
                    Minutes = value.Minutes;
                    Seconds = value.Seconds;
                    UpdateIsInRange();
                }
                // Raised after the internal-update scope is left, on every assignment even when
                // the value is unchanged.
                SignalTimeSpanChangedEvent();
            }
        }

        public TimeSpan MinimumValue
        {
            get => minValue;

            set
            {
                minValue = value;
                UpdateIsInRange();
            }
        }

        public TimeSpan MaximumValue
        {
            get => maxValue;

            set
            {
                maxValue = value;
                UpdateIsInRange();
            }
        }

        private void UpdateIsInRange()
        {
            IsInRange = timespan >= minValue && timespan <= maxValue;
        }

        private void SignalTimeSpanChangedEvent()
        {
            TimeSpanChanged?.Invoke(this, new EventArgs<TimeSpan>(timespan));
        }

    }
}

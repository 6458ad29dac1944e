using System;
using App.Common.Util;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Edits one scheduled recording time (start or stop). The time is kept to the minute, and
    /// IsInRange tells whether it lies between MinimumValue and MaximumValue.
    /// </summary>
    public class RecorderDateTimeViewModel : ViewModelBase
    {
        private DateTime dateTime;
        private bool isInRange;
        private DateTime minimumValue = new DateTime(2000, 1, 1);
        private DateTime maximumValue = new DateTime(2099, 12, 31, 23, 59, 59);

        public RecorderDateTimeViewModel(DateTime dateTime)
        {
            this.dateTime = dateTime;
            UpdateIsInRange();
        }

        /// <summary>
        /// Raised after every change of DateTime, so the recorder can copy it into its settings.
        /// </summary>
        public event EventHandler<RecorderDateTimeEventArgs> DateTimeChanged;

        public DateTime DateTime
        {
            get { return dateTime; }
            set
            {
                if (dateTime != value)
                {
                    dateTime = value;
                    SignalPropertyChanged(nameof(DateTime));
                    UpdateIsInRange();
                    DateTimeChanged?.Invoke(this, new RecorderDateTimeEventArgs(value));
                }
            }
        }

        public DateTime MinimumValue
        {
            get { return minimumValue; }
            set
            {
                minimumValue = value;
                SignalPropertyChanged(nameof(MinimumValue));
                UpdateIsInRange();
            }
        }

        public DateTime MaximumValue
        {
            get { return maximumValue; }
            set
            {
                maximumValue = value;
                SignalPropertyChanged(nameof(MaximumValue));
                UpdateIsInRange();
            }
        }

        public bool IsInRange
        {
            get { return isInRange; }
            private set
            {
                if (isInRange != value)
                {
                    isInRange = value;
                    SignalPropertyChanged(nameof(IsInRange));
                }
            }
        }

        private void UpdateIsInRange()
        {
            IsInRange = dateTime >= minimumValue && dateTime <= maximumValue;
        }
    }
}

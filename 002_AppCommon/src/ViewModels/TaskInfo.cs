/*
 * Tracks the state of one named task for display: a name fixed at construction, whether it is
 * still running, whether it succeeded, and free-text details. Each setter raises a change
 * notification only when its value actually changes. A new instance starts in progress, not
 * successful, with empty details.
 */
namespace AppCommon.ViewModels
{
    public class TaskInfo : ObservableObject
    {
        private string taskName;
        private bool isSuccess = false;
        private bool isInProgress = true;
        private string details = string.Empty;

        public TaskInfo(string taskName)
        {
            this.taskName = taskName;
        }

        public string TaskName
        {
            get 
            {
                return taskName; 
            }
            // Private, so the name can only change inside this class; the constructor writes the
            // field directly and raises no notification.
            private set 
            {
                if (value != taskName)
                {
                    taskName = value;

                    SignalPropertyChanged(nameof(TaskName));
                }
            }
        }

        public bool IsInProgress
        {
            get { return isInProgress; }
            set
            {
                if (value != isInProgress)
                {
                    isInProgress = value;

                    SignalPropertyChanged(nameof(IsInProgress));
                }
            }
        }

        public bool IsSuccess
        {
            get { return isSuccess; }
            set
            {
                if (value != isSuccess)
                {
                    isSuccess = value;

                    SignalPropertyChanged(nameof(IsSuccess));
                }
            }
        }

        public string Details
        {
            get { return details; }
            set
            {
                if (value != details)
                {
                    details = value;

                    SignalPropertyChanged(nameof(Details));
                }
            }
        }
    }
}

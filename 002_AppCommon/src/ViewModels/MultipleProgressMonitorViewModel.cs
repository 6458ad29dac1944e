using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Follows a set of tasks, one per unit (or per element), and shows the result of each as it
    /// completes: success and details in its <see cref="TaskInfo"/>.
    /// </summary>
    public class MultipleProgressMonitorViewModel : ObservableObject
    {
        #region Members

        private readonly Dictionary<Task<TaskCompletionInfo>, TaskInfo> tasks;
        private readonly string taskColumnName;
        private readonly bool canStop;
        private readonly bool showOnlySuccesses;
        private bool isFinished;
        private bool mustCloseNow;
        private int completedCount;
        private bool started;

        #endregion Members

        #region Events

        /// <summary>
        /// Raised each time a task completes with success, so a view that shows only successes
        /// can refresh its filter.
        /// </summary>
        public event EventHandler UnitListSuccessResultDetected;

        #endregion Events

        #region Constructors

        /// <summary>
        /// Initializes the monitor.
        /// </summary>
        /// <param name="tasks">The tasks to follow, each with the information shown for it.</param>
        /// <param name="taskColumnName">Header of the column naming each task.</param>
        /// <param name="canStop">true if the window may be closed before every task completed.</param>
        /// <param name="showOnlySuccesses">true to list only the tasks that succeeded.</param>
        public MultipleProgressMonitorViewModel(Dictionary<Task<TaskCompletionInfo>, TaskInfo> tasks,
                                                string taskColumnName,
                                                bool canStop = false,
                                                bool showOnlySuccesses = false)
        {
            this.tasks = tasks ?? new Dictionary<Task<TaskCompletionInfo>, TaskInfo>();
            this.taskColumnName = string.IsNullOrWhiteSpace(taskColumnName) ? StringProvider.LoadString("ProgressListHeader_AffectedDevices") : taskColumnName;
            this.canStop = canStop;
            this.showOnlySuccesses = showOnlySuccesses;

            UnitList = new ObservableCollection<TaskInfo>(this.tasks.Values);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the tasks shown, one line each.
        /// </summary>
        public ObservableCollection<TaskInfo> UnitList { get; private set; }

        /// <summary>
        /// Gets the header of the column naming each task.
        /// </summary>
        public string TaskColumnName
        {
            get { return taskColumnName; }
        }

        /// <summary>
        /// Gets whether the window may be closed before every task completed.
        /// </summary>
        public bool CanStop
        {
            get { return canStop; }
        }

        /// <summary>
        /// Gets whether only the tasks that succeeded are listed.
        /// </summary>
        public bool ShowOnlySuccesses
        {
            get { return showOnlySuccesses; }
        }

        /// <summary>
        /// Gets how many tasks have completed.
        /// </summary>
        public int CompletedCount
        {
            get { return completedCount; }
            private set
            {
                if (value != completedCount)
                {
                    completedCount = value;
                    SignalPropertyChanged(nameof(CompletedCount));
                }
            }
        }

        /// <summary>
        /// Gets the number of tasks followed.
        /// </summary>
        public int TotalCount
        {
            get { return tasks.Count; }
        }

        /// <summary>
        /// Gets whether every task has completed.
        /// </summary>
        public bool IsFinished
        {
            get { return isFinished; }
            private set
            {
                if (value != isFinished)
                {
                    isFinished = value;
                    SignalPropertyChanged(nameof(IsFinished));
                    SignalPropertyChanged(nameof(CanClose));
                }
            }
        }

        /// <summary>
        /// Gets whether the window may be closed now.
        /// </summary>
        public bool CanClose
        {
            get { return isFinished || canStop; }
        }

        /// <summary>
        /// Gets or sets whether the window must close. The close button sets it; it is refused
        /// while tasks still run unless the monitor can be stopped.
        /// </summary>
        public bool MustCloseNow
        {
            get { return mustCloseNow; }
            set
            {
                if (value && !CanClose)
                {
                    return;
                }

                if (value != mustCloseNow)
                {
                    mustCloseNow = value;
                    SignalPropertyChanged(nameof(MustCloseNow));
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Waits for each task and reports its result in its line. A task that fails or is
        /// canceled is reported as a failure with the exception message. Called once, from the UI
        /// thread, so the lines are updated there.
        /// </summary>
        public async Task StartMultipleProgressAsync()
        {
            if (started)
            {
                return;
            }
            started = true;

            var pending = tasks.Keys.ToList();

            while (pending.Count > 0)
            {
                var completed = await Task.WhenAny(pending);
                pending.Remove(completed);

                TaskInfo info = tasks[completed];
                TaskCompletionInfo completionInfo;
                try
                {
                    completionInfo = await completed;
                }
                catch (OperationCanceledException)
                {
                    completionInfo = new TaskCompletionInfo { IsSuccess = false, Details = StringProvider.LoadString("Cancel") };
                }
                catch (Exception ex)
                {
                    completionInfo = new TaskCompletionInfo { IsSuccess = false, Details = ex.Message };
                }

                info.IsSuccess = completionInfo?.IsSuccess ?? false;
                info.Details = completionInfo?.Details ?? string.Empty;
                info.IsInProgress = false;

                CompletedCount++;

                if (info.IsSuccess)
                {
                    UnitListSuccessResultDetected?.Invoke(this, EventArgs.Empty);
                }
            }

            IsFinished = true;
        }

        /// <summary>
        /// Sorts the lines by result: failures first when ascending.
        /// </summary>
        public void SortListBySuccess(bool ascending)
        {
            var sorted = ascending
                ? UnitList.OrderBy(t => t.IsSuccess).ThenBy(t => t.TaskName, StringComparer.CurrentCultureIgnoreCase).ToList()
                : UnitList.OrderByDescending(t => t.IsSuccess).ThenBy(t => t.TaskName, StringComparer.CurrentCultureIgnoreCase).ToList();
            ReplaceList(sorted);
        }

        /// <summary>
        /// Sorts the lines by task name.
        /// </summary>
        public void SortListByTaskName(bool ascending)
        {
            var sorted = ascending
                ? UnitList.OrderBy(t => t.TaskName, StringComparer.CurrentCultureIgnoreCase).ToList()
                : UnitList.OrderByDescending(t => t.TaskName, StringComparer.CurrentCultureIgnoreCase).ToList();
            ReplaceList(sorted);
        }

        /// <summary>
        /// Moves the items in place, so the view keeps the same collection (and its filter).
        /// </summary>
        private void ReplaceList(List<TaskInfo> sorted)
        {
            for (int i = 0; i < sorted.Count; i++)
            {
                int oldIndex = UnitList.IndexOf(sorted[i]);
                if (oldIndex != i)
                {
                    UnitList.Move(oldIndex, i);
                }
            }
        }

        #endregion Methods
    }
}

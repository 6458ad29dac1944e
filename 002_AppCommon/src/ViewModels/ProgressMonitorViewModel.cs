/*
 * Collects one named result per element and watches a task, so a progress view can bind to the
 * list, its count, step counts and a finished flag. Blank display names get defaults in the
 * constructor. AddElement appends a TaskInfo, updates the count and raises ResultAddedToList.
 * StartTaskMonitoring waits for the task off the calling thread and sets IsFinished through the
 * caller's dispatcher. Callers set the step counts and MustCloseNow.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace AppCommon.ViewModels
{
    public class ProgressMonitorViewModel : ObservableObject
    {
        #region Members

        /// <summary>
        /// Exposed as is by ElementInfoList; a List raises no change notices, so its size is
        /// mirrored in elementInfoListCount.
        /// </summary>
        private readonly List<TaskInfo> elementInfoList = new List<TaskInfo>();
        private int elementInfoListCount;
        private int totalStepCount;
        private int completedStepCount;
        private bool isFinished;
        private bool mustCloseNow;
        private string elementColumnName;
        private string elementNameSingularForm;
        private string elementNamePluralForm;

        #endregion Members

        #region Events

        /// <summary>
        /// Raised after each AddElement, once the count is updated, so handlers see the new element
        /// and count.
        /// </summary>
        public event EventHandler ResultAddedToList;

        #endregion Events

        #region Constructors
        /// <summary>
        /// Null, empty or whitespace-only arguments fall back to defaults, so passing "  " as the
        /// plural form gives "elements". The fields are set directly, so no change notice is
        /// raised.
        /// </summary>
        public ProgressMonitorViewModel(string taskColumnName, string elementSingularForm, string elementPluralForm)
        {
            this.elementColumnName = string.IsNullOrWhiteSpace(taskColumnName) ? "Element Name" : taskColumnName;
            this.elementNameSingularForm = string.IsNullOrWhiteSpace(elementSingularForm) ? "element" : elementSingularForm;
            this.elementNamePluralForm = string.IsNullOrWhiteSpace(elementPluralForm) ? "elements" : elementPluralForm;
        }

        #endregion Constructors


        #region Properties

        /// <summary>
        /// Returns the live list, not a copy; adding to it directly neither updates
        /// ElementInfoListCount nor raises ResultAddedToList.
        /// </summary>
        public List<TaskInfo> ElementInfoList
        {
            get
            {
                return this.elementInfoList;
            }
        }

        public int ElementInfoListCount
        {
            get
            {
                return this.elementInfoListCount;
            }
            private set
            {
                if (value != this.elementInfoListCount)
                {
                    this.elementInfoListCount = value;
                    this.SignalPropertyChanged("ElementInfoListCount");
                }
            }
        }

        /// <summary>
        /// Stored and announced only; the class never compares it with CompletedStepCount, so
        /// keeping completed within total is up to callers.
        /// </summary>
        public int TotalStepCount
        {
            get
            {
                return this.totalStepCount;
            }
            set
            {
                if (value != totalStepCount)
                {
                    this.totalStepCount = value;
                    this.SignalPropertyChanged("TotalStepCount");
                }
            }
        }

        public int CompletedStepCount
        {
            get
            {
                return this.completedStepCount;
            }
            set
            {
                if (value != this.completedStepCount)
                {
                    this.completedStepCount = value;
                    this.SignalPropertyChanged("CompletedStepCount");
                }
            }
        }

        /// <summary>
        /// Only StartTaskMonitoring sets it, and only to true; nothing here resets it for a second
        /// task.
        /// </summary>
        public bool IsFinished
        {
            get
            {
                return this.isFinished;
            }
            private set
            {
                if (value != this.isFinished)
                {
                    this.isFinished = value;
                    this.SignalPropertyChanged("IsFinished");
                }
            }
        }

        public bool MustCloseNow
        {
            get
            {
                return this.mustCloseNow;
            }
            set
            {
                if (value != this.mustCloseNow)
                {
                    this.mustCloseNow = value;
                    this.SignalPropertyChanged("MustCloseNow");
                }
            }
        }
        public string ElementColumnName
        {
            get
            {
                return this.elementColumnName;
            }
            private set
            {
                if (value != this.elementColumnName)
                {
                    this.elementColumnName = value;
                    this.SignalPropertyChanged("ElementColumnName");
                }
            }
        }
        public string ElementNameSingularForm
        {
            get
            {
                return this.elementNameSingularForm;
            }
            private set
            {
                if (value != this.elementNameSingularForm)
                {
                    this.elementNameSingularForm = value;
                    this.SignalPropertyChanged("ElementNameSingularForm");
                }
            }
        }
        public string ElementNamePluralForm
        {
            get
            {
                return this.elementNamePluralForm;
            }
            private set
            {
                if (value != this.elementNamePluralForm)
                {
                    this.elementNamePluralForm = value;
                    this.SignalPropertyChanged("ElementNamePluralForm");
                }
            }
        }
        #endregion Properties

        #region Public methods
        /// <summary>
        /// Must be called on the thread whose dispatcher owns the bindings, since
        /// Dispatcher.CurrentDispatcher is read here. Returns at once, and the wait runs in a
        /// thread-pool task that is not returned.
        /// </summary>
        public void StartTaskMonitoring(Task task)
        {
            var dispatcher = Dispatcher.CurrentDispatcher;
            Task.Run(
                async () =>
                {
                    // A faulted or cancelled task still counts as finished; its exception is
                    // caught here so that IsFinished is always set.
                    try
                    {
                        // ConfigureAwait(false) lets the continuation run on any thread; the
                        // dispatcher captured above brings the update back.
                        await task.ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                    }
                    //since we are not on the calling thread, we need to delegate it to its dispatcher
                    dispatcher.Invoke(
                        () =>
                        {
                            IsFinished = true;
                            return true;
                        });
                });
        }

        public void AddElement(string name, string detail)
        {
            // The name goes to the TaskInfo constructor and the detail to Details; duplicate names
            // become separate entries.
            ElementInfoList.Add(new TaskInfo(name) { Details = detail });
            ElementInfoListCount = ElementInfoList.Count;
            ResultAddedToList?.Invoke(this, EventArgs.Empty);
        }

        public void SortListByElementName(bool ascending)
        {
            // Sorts in place with string.CompareTo, swapping the arguments for descending order:
            // names "b", "a", "c" give a, b, c ascending and c, b, a descending. No change notice
            // is raised for the new order.
            ElementInfoList.Sort((x, y) => ascending ? x.TaskName.CompareTo(y.TaskName) : y.TaskName.CompareTo(x.TaskName));
        }
        #endregion Public methods

    }
}

/*
 * Exposes a recorder module's settings for editing and binding, writing each edit straight into
 * the module's Settings object. Each setter and each handler for the child view models runs the
 * same steps: store the value, raise a change notification, recompute the dirty state against the
 * reference module, then rebuild the warning and invalid flags. The selected recording destination
 * is matched to Settings.RecordingPath by Id, and its Id is written back whenever the selection
 * changes. UpdateInformation pulls live recording state from device information and reconciles the
 * schedule with it. RemoveSelf unsubscribes every handler the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using App.Common.Util;
using AppCommon.ViewModels;
using ServiceStack.Text;
using QUALETRO.Types;
using Utilities.Internal.Shared;

namespace AppCommon.ViewModels
{
    public class Sv2RecorderViewModel : Sv2ModuleViewModelBase
    {
        #region Types

        /// <summary>
        /// Each member is a distinct power of two, so several validation failures can be held in
        /// one value, e.g. an empty path plus a too-long prefix gives 1 | 512 = 513.
        /// </summary>
        [Flags]
        public enum InvalidProperty
        {
            None = 0,
            RecordingPath_Empty = 1,
            RecordingPath_InvalidChar = 2,
            RecordingPath_InvalidPath = 4,
            FileNamePrefix_InvalidChar = 8,
            MaxFileDuration_InvalidDuration = 16,
            StartRecordingTime_InvalidDateTime = 32,
            StopRecordingTime_InvalidDateTime = 64,
            RecordingTime_StopTimeBeforeStartTime = 128,
            RecordingFileLocation_NotUnique = 256,
            FileNamePrefix_TooLong = 512,
            RecordingTime_StopTimePassed = 1024,
            RecordingPath_CredentialsNotSet = 2048,
            Fmp4_IFrameInterval_TooHigh = 4096,
            RecordingPath_IncompatibleIpVersion = 8192
        }

        /// <summary>
        /// Warnings are reported separately from invalid flags and do not set
        /// HasLocalInvalidSettings.
        /// </summary>
        [Flags]
        public enum WarningProperty
        {
            None = 0,
            RecordingTime_StartTimePassed = 1
        }
        #endregion

        /// <summary>
        /// One list, built in the static constructor, is shared by every instance and returned as
        /// is by AvailableActionButtons.
        /// </summary>
        private static readonly List<ActionButtonID> StaticAvailableActionButtons;
        private bool isRecording;
        private bool isScheduled;
        private bool isFileClosing;
        private Recorder recorderModule;
        private InvalidProperty invalidProperties;
        private WarningProperty warningProperties;
        private Sv2RecorderDestinationsViewModel recordingDestinationsViewModel;
        private Sv2RecorderDestinationViewModel currentRecordingDestination;
        /// <summary>
        /// Mirrors whether the file format is FMP4; the constructor and RecordedFileFormat keep it
        /// in step with the settings.
        /// </summary>
        private bool showFMP4Option = true;

        public Sv2RecorderViewModel(Recorder recorderModule,
                                    Recorder referenceRecorderModule,
                                    Pipeline pipeline,
                                    Sv2RecorderDestinationsViewModel recordingDestinationsViewModel,
                                    DateTime currentDeviceTime) : base(recorderModule, referenceRecorderModule, pipeline, currentDeviceTime)
        {
            this.recorderModule = recorderModule;
            this.recordingDestinationsViewModel = recordingDestinationsViewModel;
            // The three child view models start from the stored settings, and their change events
            // copy edits back into Settings through the handlers below.
            MaxFileDuration = new TimeSpanViewModel(this.recorderModule.Settings.MaxFileDuration);
            MaxFileDuration.TimeSpanChanged += DurationViewModel_TimeSpanChangedHandler;
            StartRecordingTime = new RecorderDateTimeViewModel(this.recorderModule.Settings.StartRecordingTime);
            StartRecordingTime.DateTimeChanged += StartRecording_DateTimeChangedHandler;
            StopRecordingTime = new RecorderDateTimeViewModel(this.recorderModule.Settings.StopRecordingTime);
            StopRecordingTime.DateTimeChanged += StopRecording_DateTimeChangedHandler;

            // Forcing the limit on means the duration range check in UpdateHasInvalidSettings
            // applies to this module.
            this.recorderModule.Settings.LimitFileDuration = true;
            // Allowed range is 1 second to 8 hours; UpdateHasInvalidSettings compares the stored
            // duration against these two bounds.
            MaxFileDuration.MinimumValue = TimeSpan.FromSeconds(1);
            MaxFileDuration.MaximumValue = TimeSpan.FromHours(8);

            // Picks the destination whose Id equals the stored path; assigning it through the
            // property also writes the same Id back to RecordingPath.
            foreach (var dest in recordingDestinationsViewModel.Destinations)
            {
                if (this.recorderModule.Settings.RecordingPath == dest.Id)
                {
                    CurrentRecordingDestination = dest;
                    break;
                }
            }

            this.recordingDestinationsViewModel.PropertyChanged += RecordingDestination_PropertyChangedHandler;
            this.recordingDestinationsViewModel.Destinations.CollectionChanged += RecordingDestination_CollectionChangedHandler;
            // A stored path that matches no known destination is registered as a new destination
            // so it can still be shown and selected; a blank path leaves the selection null.
            if (CurrentRecordingDestination == null && !string.IsNullOrWhiteSpace(this.recorderModule.Settings.RecordingPath))
            {
                var dest = recordingDestinationsViewModel.AddRecordingDestination(this.recorderModule.Settings.RecordingPath,
           false);
                CurrentRecordingDestination = dest;
            }

            // Set on the field directly so no change notification fires during construction.
            showFMP4Option = (RecordedFileFormat == RecordingFileFormat.FMP4 ? true : false);

            // Flags are computed once here so the view shows any problems before the first edit.
            RefreshHasInvalidAndWarningSettings();
        }

        public ObservableCollection<Sv2RecorderDestinationViewModel> AvailableRecordingDestinations
        {
            get
            {
                // A new filtered collection is built on every read, leaving out destinations
                // marked WillBeDeleted; the two destination handlers raise a change for this
                // property so bindings read it again.
                return new ObservableCollection<Sv2RecorderDestinationViewModel>(recordingDestinationsViewModel.Destinations.Where(m => m.WillBeDeleted == false));
            }
        }

        public Sv2RecorderDestinationViewModel CurrentRecordingDestination
        {
            get { return currentRecordingDestination; }

            set
            {
                if (currentRecordingDestination != value)
                {
                    this.currentRecordingDestination = value;
                    // A null selection clears RecordingPath, which UpdateHasInvalidSettings then
                    // reports as RecordingPath_Empty.
                    this.recorderModule.Settings.RecordingPath = currentRecordingDestination?.Id;
                    SignalPropertyChanged();
                    UpdateAreSettingsDirty();
                    RefreshHasInvalidAndWarningSettings();
                }
            }
        }

        public string FileNamePrefix
        {
            get
            {
                return this.recorderModule.Settings.FileNamePrefix;
            }

            set
            {
                if (recorderModule.Settings.FileNamePrefix != value)
                {
                    recorderModule.Settings.FileNamePrefix = value;
                    SignalPropertyChanged();
                    UpdateAreSettingsDirty();
                    RefreshHasInvalidAndWarningSettings();
                }
            }
        }

        public TimeSpanViewModel MaxFileDuration
        {
            get;
            private set;
        }

        /// <summary>
        /// Written only by UpdateHasInvalidSettings; a setter that runs only on change keeps
        /// bindings from refreshing needlessly.
        /// </summary>
        public InvalidProperty InvalidProperties
        {
            get { return invalidProperties; }

            set
            {
                if (invalidProperties != value)
                {
                    invalidProperties = value;
                    SignalPropertyChanged();
                }
            }
        }

        public WarningProperty WarningProperties
        {
            get { return warningProperties; }

            set
            {
                if (warningProperties != value)
                {
                    warningProperties = value;
                    SignalPropertyChanged();
                }
            }
        }

        public UserAction UserAction
        {
            get
            {
                return recorderModule.Settings.UserAction;
            }

            set
            {
                if (recorderModule.Settings.UserAction != value)
                {
                    recorderModule.Settings.UserAction = value;
                    SignalPropertyChanged();
                    UpdateAreSettingsDirty();
                    RefreshHasInvalidAndWarningSettings();
                }
            }
        }

        public ActionButtonID ActionButton
        {
            get
            {
                return recorderModule.Settings.ActionButtonID;
            }

            set
            {
                if (recorderModule.Settings.ActionButtonID != value)
                {
                    recorderModule.Settings.ActionButtonID = value;
                    SignalPropertyChanged();
                    UpdateAreSettingsDirty();
                    RefreshHasInvalidAndWarningSettings();
                }
            }
        }

        public RecordingFileFormat RecordedFileFormat
        {
            get
            {
                return recorderModule.Settings.FileFormat;
            }

            set
            {
                if (recorderModule.Settings.FileFormat != value)
                {
                    recorderModule.Settings.FileFormat = value;
                    // Switching away from FMP4 hides the FMP4 option and clears Fmp4Requested, so
                    // a hidden request cannot stay stored.
                    ShowFMP4Option = (recorderModule.Settings.FileFormat == RecordingFileFormat.FMP4 ? true : false);

                    if (value != RecordingFileFormat.FMP4)
                    {
                        Fmp4Requested = false;
                    }

                    SignalPropertyChanged();
                    UpdateAreSettingsDirty();
                    RefreshHasInvalidAndWarningSettings();
                }
            }
        }

        public bool ShowFMP4Option
        {
            get
            {
                return showFMP4Option;
            }

            set
            {
                if (value != showFMP4Option)
                {
                    showFMP4Option = value;
                    SignalPropertyChanged();
                }
            }
        }

        public bool Fmp4Requested
        {
            get
            {
                return recorderModule.Settings.Fmp4Requested;
            }

            set
            {
                if (recorderModule.Settings.Fmp4Requested != value)
                {
                    recorderModule.Settings.Fmp4Requested = value;
                    // Only the dirty state is updated here; flags are not rebuilt, so a
                    // carried-over Fmp4_IFrameInterval_TooHigh flag is kept or dropped at the next
                    // refresh.
                    SignalPropertyChanged("Fmp4Requested");
                    UpdateAreSettingsDirty();
                }
            }
        }

        public bool IsRecordingScheduled
        {
            get 
            {
                return recorderModule.Settings.IsRecordingScheduled;
            }

            set
            {
                if (recorderModule.Settings.IsRecordingScheduled != value)
                {
                    // Changing the schedule in either direction first resets the pending user
                    // action to None.
                    UserAction = UserAction.None;
                    recorderModule.Settings.IsRecordingScheduled = value;
                    SignalPropertyChanged();
                    UpdateAreSettingsDirty();
                    RefreshHasInvalidAndWarningSettings();
                }
            }
        }

        public RecorderDateTimeViewModel StartRecordingTime
        {
            get;
            private set;
        }

        public RecorderDateTimeViewModel StopRecordingTime
        {
            get;
            private set;
        }


        /// <summary>
        /// Live state from the device; the private setters are called only from UpdateInformation.
        /// </summary>
        public bool IsRecording
        {
            get
            {
                return isRecording;
            }

            private set
            {
                if (value != isRecording)
                {
                    isRecording = value;
                    SignalPropertyChanged();
                }
            }
        }

        public bool IsScheduled
        {
            get
            {
                return isScheduled;
            }

            private set
            {
                if (value != isScheduled)
                {
                    isScheduled = value;
                    SignalPropertyChanged();
                }
            }
        }

        public bool IsFileClosing
        {
            get
            {
                return isFileClosing;
            }

            private set
            {
                if (value != IsFileClosing)
                {
                    isFileClosing = value;
                    SignalPropertyChanged();
                }
            }
        }

        public List<ActionButtonID> AvailableActionButtons
        {
            get
            {
                return StaticAvailableActionButtons;
            }
        }

        /// <summary>
        /// Every handler attached in the constructor is detached here, so the shared destinations
        /// view model no longer holds a reference to this instance.
        /// </summary>
        public override void RemoveSelf()
        {
            Pipeline.DisconnectAndRemove(Module);

            MaxFileDuration.TimeSpanChanged -= DurationViewModel_TimeSpanChangedHandler;
            StartRecordingTime.DateTimeChanged -= StartRecording_DateTimeChangedHandler;
            StopRecordingTime.DateTimeChanged -= StopRecording_DateTimeChangedHandler;
            recordingDestinationsViewModel.Destinations.CollectionChanged -= RecordingDestination_CollectionChangedHandler;
            recordingDestinationsViewModel.PropertyChanged -= RecordingDestination_PropertyChangedHandler;
            IsSelected = false;

            SignalRemovedSelf();
        }

        public override void UpdateInformation(QUALETRO.Types.IPipelineInformation info,
                                               DateTime currentDeviceTime)
        {
            var lInfo = info as QUALETRO.Types.Information;
            base.UpdateInformation(info, currentDeviceTime);

            // Captured before the new information is applied, so the old and new "recording on
            // schedule" states can be compared.
            var oldScheduled = IsScheduled && IsRecording;

            RecorderInformation recorderInfo;
            if (lInfo.RecordersInformation.TryGetValue(recorderModule.ModuleID, out recorderInfo))
            {
                IsRecording = recorderInfo.IsRecording;
                IsScheduled = recorderInfo.IsScheduled;
                IsFileClosing = recorderInfo.IsFileClosing;

                var newScheduled = IsRecording && IsScheduled;

                // When a scheduled recording ends, the schedule is switched off first, which
                // resets UserAction to None; the next line then sets Rec if recording continues
                // unscheduled.
                if (oldScheduled && !newScheduled)
                {
                    // the schedule has either been stopped on expiration or recording was stopped manually from the recorder itself (not an option through the GUI)
                    IsRecordingScheduled = false;
                    UserAction = IsRecording ? UserAction.Rec : UserAction.None;
                }
                else if (!oldScheduled && newScheduled)
                {
                    // an external start of the schedule happened (through the action-button for example)
                    UserAction = UserAction.Rec;
                }

            }

            // Runs even when no entry exists for this module, because CurrentDeviceTime may have
            // moved and the time-based checks depend on it.
            RefreshHasInvalidAndWarningSettings();
        }


        /// <summary>
        /// Warnings are rebuilt before invalid flags; both read CurrentDeviceTime and the current
        /// settings.
        /// </summary>
        public void RefreshHasInvalidAndWarningSettings()
        {
            UpdateHasWarningSettings();
            UpdateHasInvalidSettings();
        }

        protected void UpdateHasWarningSettings()
        {
            var settings = recorderModule.Settings;
            var warningFlags = WarningProperty.None;

            // Only a scheduled recording can warn; a start time equal to the device time already
            // counts as passed.
            if (settings.IsRecordingScheduled && StartRecordingTime.DateTime <= CurrentDeviceTime)
            {
                warningFlags |= WarningProperty.RecordingTime_StartTimePassed;
            }

            WarningProperties = warningFlags;
        }

        protected override void UpdateHasInvalidSettings()
        {
            var settings = recorderModule.Settings;
            // These two flags are not computed in this method; they are carried over from the
            // current value so a refresh keeps them until whatever set them clears them.
            var invalidFlags = InvalidProperties & (InvalidProperty.RecordingPath_CredentialsNotSet | InvalidProperty.RecordingFileLocation_NotUnique);

            // The I-frame interval flag is likewise carried over, but only while FMP4 is
            // requested; otherwise a refresh drops it.
            if (Fmp4Requested)
            {
                invalidFlags |= ((InvalidProperties) & InvalidProperty.Fmp4_IFrameInterval_TooHigh);
            }

            // Trailing characters from NetworkCredentialsInfo.TrimmableChars are removed first, so
            // a path made only of them counts as empty.
            var recPath = settings.RecordingPath?.TrimEnd(NetworkCredentialsInfo.TrimmableChars);
            if (string.IsNullOrWhiteSpace(recPath))
            {
                invalidFlags |= InvalidProperty.RecordingPath_Empty;
            }
            else if(CurrentRecordingDestination.Type == StorageType.Network)
            {
                // Backslashes become forward slashes and brackets are dropped so IPv6 literals can
                // be parsed, e.g. "\\[fe80::1]\share" becomes "//fe80::1/share", giving host
                // "fe80::1" and path "share".
                recPath = recPath.Replace("\\", "/").Replace("[", string.Empty).Replace("]", string.Empty);
                // The lazy first group takes everything up to the first slash after the leading
                // "//" as the host name; the second group takes the rest.
                Match m = Regex.Match(recPath, @"^//(.*?)/(.*)");
                if (!m.Success || m.Groups.Count != 3)
                {
                  invalidFlags |= InvalidProperty.RecordingPath_InvalidPath;
                }
                else
                {
                    var hostname = m.Groups[1].Value.ToLower();
                    var path = m.Groups[2].Value.ToLower();

                    // An IPv6 host is rejected when neither Ethernet interface has IPv6
                    // configured; a missing interface counts as not configured because the
                    // comparison is with true.
                    if (IPAddressStringHelper.IsIPv6UnicastAddress(hostname) && 
                        (recordingDestinationsViewModel.EthernetInterface1?.IpConfig.HasFlag(IpConfig.IPv6) != true && recordingDestinationsViewModel.EthernetInterface2?.IpConfig.HasFlag(IpConfig.IPv6) != true))
                    {
                        invalidFlags |= InvalidProperty.RecordingPath_IncompatibleIpVersion;
                    }
                    else if(IPAddressStringHelper.IsIPv4UnicastAddress(hostname) &&
                            (recordingDestinationsViewModel.EthernetInterface1?.IpConfig.HasFlag(IpConfig.IPv4) != true && recordingDestinationsViewModel.EthernetInterface2?.IpConfig.HasFlag(IpConfig.IPv4) != true))
                    {
                        invalidFlags |= InvalidProperty.RecordingPath_IncompatibleIpVersion;
                    }

                }
            }

            // Only the prefix check result is added; a null prefix adds nothing.
            invalidFlags |= ValidateFileNamePrefix(settings.FileNamePrefix);

            // Verify duration.
            // We need a minimum and a maximum recording time. The user can enter a value
            // for days, hours, minutes, and seconds.
            if (settings.LimitFileDuration)
            {
                // A negative TimeSpan has negative components, so the component checks also catch
                // negative durations; e.g. 8 h 30 m exceeds the 8-hour maximum and 0.5 s is below
                // the 1-second minimum.
                if (settings.MaxFileDuration.Days < 0 ||
                    settings.MaxFileDuration.Hours < 0 ||
                    settings.MaxFileDuration.Minutes < 0 ||
                    settings.MaxFileDuration.Seconds < 0 ||
                    settings.MaxFileDuration.Milliseconds < 0 ||
                    settings.MaxFileDuration < MaxFileDuration.MinimumValue ||
                    settings.MaxFileDuration > MaxFileDuration.MaximumValue)
                {
                    invalidFlags |= InvalidProperty.MaxFileDuration_InvalidDuration;
                }
            }

            if (settings.IsRecordingScheduled)
            {
                if (!StartRecordingTime.IsInRange)
                {
                    invalidFlags |= InvalidProperty.StartRecordingTime_InvalidDateTime;
                }

                if (!StopRecordingTime.IsInRange)
                {
                    invalidFlags |= InvalidProperty.StopRecordingTime_InvalidDateTime;
                }

                // Verify difference between times.
                if (settings.StartRecordingTime.AddMilliseconds(500) >= settings.StopRecordingTime)
                {
                    invalidFlags |= InvalidProperty.RecordingTime_StopTimeBeforeStartTime;
                }

                // Unlike the start-time warning, a stop time equal to the device time is not
                // treated as passed.
                if (StopRecordingTime.DateTime < CurrentDeviceTime)
                {
                    invalidFlags |= InvalidProperty.RecordingTime_StopTimePassed;
                }
            }

            InvalidProperties = invalidFlags;

            //Check for changes in InvalidProperties that would now require the VM to be invalid
            HasLocalInvalidSettings = invalidFlags != InvalidProperty.None;
        }

        protected override void UpdateAreSettingsDirty()
        {
            // With no reference module the settings always count as dirty; otherwise the
            // comparison uses the Settings type's != operator.
            AreLocalSettingsDirty = ReferenceModule == null || recorderModule.Settings != ((Recorder)ReferenceModule).Settings;
        }

        /// <summary>
        /// Handles edits from the MaxFileDuration child view model; an unchanged value is ignored
        /// so no refresh runs.
        /// </summary>
        private void DurationViewModel_TimeSpanChangedHandler(object sender, AppAndDevice.EventArgs<TimeSpan> e)
        {
            if (recorderModule.Settings.MaxFileDuration != e.Value)
            {
                recorderModule.Settings.MaxFileDuration = e.Value;
                SignalPropertyChanged("MaxFileDuration");
                UpdateAreSettingsDirty();
                RefreshHasInvalidAndWarningSettings();
            }
        }

        /// <summary>
        /// Copies the start time from the child view model into settings and rebuilds flags, since
        /// the order and passed-time checks depend on it.
        /// </summary>
        private void StartRecording_DateTimeChangedHandler(object sender, RecorderDateTimeEventArgs e)
        {
            if (recorderModule.Settings.StartRecordingTime != e.DateTime)
            {
                recorderModule.Settings.StartRecordingTime = e.DateTime;
                SignalPropertyChanged("StartRecordingTime");
                UpdateAreSettingsDirty();
                RefreshHasInvalidAndWarningSettings();
            }
        }

        /// <summary>
        /// Same flow as the start handler, for the stop time.
        /// </summary>
        private void StopRecording_DateTimeChangedHandler(object sender, RecorderDateTimeEventArgs e)
        {
            if (recorderModule.Settings.StopRecordingTime != e.DateTime)
            {
                recorderModule.Settings.StopRecordingTime = e.DateTime;
                SignalPropertyChanged("StopRecordingTime");
                UpdateAreSettingsDirty();
                RefreshHasInvalidAndWarningSettings();
            }
        }

        private InvalidProperty ValidateRecordingPath(string path)
        {
            var validationResult = InvalidProperty.None;

            var trimmedPath = path?.TrimEnd(NetworkCredentialsInfo.TrimmableChars);

            if (string.IsNullOrWhiteSpace(trimmedPath))
            {
                validationResult = InvalidProperty.RecordingPath_Empty;
            }
            else if (trimmedPath.IndexOfAny(NetworkCredentialsInfo.InvalidNetPathChars) != -1)
            {
                validationResult = InvalidProperty.RecordingPath_InvalidChar;
            }
            else if ((!trimmedPath.StartsWith("//") && !trimmedPath.StartsWith("\\\\")))
            {
                validationResult = InvalidProperty.RecordingPath_InvalidPath;
            }
            else
            {

                if (trimmedPath.StartsWith("//"))
                {
                    // '//' path must come right at the start and be forward slashes '//'.
                    if (trimmedPath.Split(NetworkCredentialsInfo.InvalidStringInPath, StringSplitOptions.None).Length > 2 ||
                        trimmedPath.StartsWith("///") ||
                        trimmedPath.Contains("\\") ||
                        trimmedPath.EndsWith("."))
                    {
                        validationResult = InvalidProperty.RecordingPath_InvalidPath;
                    }
                }
                if (trimmedPath.StartsWith("\\\\"))
                {
                    // '\\' path must come right at the start and be backslashes '\'.
                    if (trimmedPath.Split(NetworkCredentialsInfo.InvalidStringInPath, StringSplitOptions.None).Length > 2 ||
                        trimmedPath.StartsWith("\\\\\\") ||
                        trimmedPath.Contains("/") ||
                        trimmedPath.EndsWith("."))
                    {
                        validationResult = InvalidProperty.RecordingPath_InvalidPath;
                    }
                }
            }

            return validationResult;
        }

        /// <summary>
        /// Checks are ordered so only one flag is returned: invalid characters take priority over
        /// length, so a 25-character prefix containing '*' reports only FileNamePrefix_InvalidChar.
        /// </summary>
        private InvalidProperty ValidateFileNamePrefix(string prefix)
        {
            if (prefix != null)
            {
                if (prefix.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) != -1)
                {
                    return InvalidProperty.FileNamePrefix_InvalidChar;
                }
                else if (prefix.Length > 19)
                {
                    return InvalidProperty.FileNamePrefix_TooLong;
                }
            }

            return InvalidProperty.None;
        }

        /// <summary>
        /// Any property change on the destinations view model may change which destinations are
        /// shown, so the filtered list is announced as changed.
        /// </summary>
        private void RecordingDestination_PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            SignalPropertyChanged("AvailableRecordingDestinations");
        }

        /// <summary>
        /// Adding or removing destinations also changes the filtered list built by
        /// AvailableRecordingDestinations.
        /// </summary>
        private void RecordingDestination_CollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            SignalPropertyChanged("AvailableRecordingDestinations");
        }

        /// <summary>
        /// Builds the shared list of nine selectable action buttons once per application domain,
        /// before first use of the type.
        /// </summary>
        static Sv2RecorderViewModel()
        {
            StaticAvailableActionButtons = new List<ActionButtonID>
            {
                ActionButtonID.Action1,
                ActionButtonID.Action2,
                ActionButtonID.Action3,
                ActionButtonID.Action4,
                ActionButtonID.Action5,
                ActionButtonID.Action6,
                ActionButtonID.Action7,
                ActionButtonID.Action8,
                ActionButtonID.Action9
            };
        }
    }
}

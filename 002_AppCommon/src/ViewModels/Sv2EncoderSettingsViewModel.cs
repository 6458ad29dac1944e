/*
 * Drives the settings page of one encoder unit. ActivateViewModel stores the first snapshot and
 * registers UnitSnapshotUpdateHandler with UnitDistributionCenter, and DeactivateViewModel removes
 * it again. Synchronize or SelectConfiguration build the pipeline editor through LoadPipeline,
 * which also feeds the recorder-destination, credential, time and RS-232 editors. Every edit ends
 * in UpdateIsDirty, which measures the editors against the settings of latestSnapshot and enables
 * Apply through MainWindowControl. ExecuteApplyOnUIThread first makes sure controller credentials
 * exist, then ApplyAsync sends the settings and resynchronizes; snapshots arriving meanwhile
 * either replace latestSnapshot or wait in pendingNewSnapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppCommon.Util;
using Autofac;
using KVMClient;
using QUALETRO.Types;
using Result = Extio3.Types.Result;
using ResultValue = Extio3.Types.ResultValue;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Settings page of one SV2 encoder: its pipeline (inputs, processors, encoders, streamers,
    /// recorders), recording destinations and network-folder credentials, date and time, logs and
    /// name. The pipeline is edited on a copy of the unit's settings, compared with them to tell
    /// whether anything is dirty, and sent at apply. Settings changed on the unit from elsewhere are
    /// taken over at once when nothing is edited, otherwise the user is asked.
    /// </summary>
    public class Sv2EncoderSettingsViewModel : UnitSettingsViewModelBase, IUnitInfo
    {
        /// <summary>
        /// LoadPipeline adds each recorder's path here without clearing first; Reset clears the
        /// list and ApplyAsync removes deleted entries after a successful send.
        /// </summary>
        private readonly Sv2RecorderDestinationsViewModel recorderDestinationsViewModel = new Sv2RecorderDestinationsViewModel();
        /// <summary>
        /// Synchronized with each new pipeline editor; its AreCredentialsEdited flag counts towards
        /// IsDirty and its dictionary travels with the settings at apply.
        /// </summary>
        private readonly NetworkCredentialsListEditorViewModel networkCredentialsListEditorViewModel = new NetworkCredentialsListEditorViewModel();
        /// <summary>
        /// Both download view models get Uuid and CurrentUri only at activation; later Uri changes
        /// from snapshots are not passed on to them.
        /// </summary>
        private readonly LogFileDownloadViewModel logsFileDownloadViewModel = new LogFileDownloadViewModel(LogFileType.Log);
        private readonly LogFileDownloadViewModel auditsFileDownloadViewModel = new LogFileDownloadViewModel(LogFileType.VerificationFile);
        /// <summary>
        /// Its SettingsChanged event, hooked in the constructor, recomputes IsDirty; at apply its
        /// IsDirty decides whether time settings are written.
        /// </summary>
        private readonly DateTimeViewModel dateTimeViewModel = new DateTimeViewModel();
        /// <summary>
        /// Synchronized from settings.Rs232 in each LoadPipeline and copied back into the outgoing
        /// settings in ApplyAsync.
        /// </summary>
        private readonly Sv2DecRs232SettingsViewModel rs232SettingsViewModel = new Sv2DecRs232SettingsViewModel();
        /// <summary>
        /// The snapshot the page treats as the unit's state: CurrentContext reads it, dirtiness is
        /// measured against it and ApplyAsync starts from its settings.
        /// </summary>
        private UnitSnapshot latestSnapshot;
        /// <summary>
        /// A snapshot with changed settings that arrived while edits were dirty; kept until
        /// UpdateExternalChanges adopts it, and dropped by Synchronize and Reset.
        /// </summary>
        private UnitSnapshot pendingNewSnapshot;
        private Sv2PipelineViewModel pipeline;
        private string uuid;
        private UnitUri uri;
        private string friendlyName = string.Empty;
        private Accessibility accessibility = Accessibility.Unknown;
        private bool isDirty;
        private bool hasInvalidSettings;
        /// <summary>
        /// Keeps the snapshot handler from being registered twice and lets DeactivateViewModel
        /// unregister only what was registered.
        /// </summary>
        private bool isActivated;

        public Sv2EncoderSettingsViewModel()
        {
            // Child editors report edits here so Apply is re-evaluated; these handlers stay
            // attached for the object's whole lifetime.
            dateTimeViewModel.SettingsChanged += (s, e) => UpdateIsDirty();
            rs232SettingsViewModel.PropertyChanged += (s, e) => UpdateIsDirty();
        }

        #region Events

        /// <summary>
        /// The handler receives a CredentialsViewModel whose TaskCompletion must be completed, or
        /// the awaiting apply never resumes.
        /// </summary>
        public event EventHandler<CredentialsRequestedEventArgs> CredentialsRequested;

        /// <summary>
        /// Raised only once credentials are present; ApplyEnds then follows once, carrying either
        /// the Result or the thrown exception.
        /// </summary>
        public event EventHandler<EventArgs> ApplyBegins;

        public event EventHandler<UnitOperationResultEventArgs> ApplyEnds;

        /// <summary>
        /// Raised after settings changed elsewhere were taken over because nothing was edited.
        /// </summary>
        public event EventHandler<EventArgs> NotifyExternalSettingsChanged;

        /// <summary>
        /// Raised when changed settings arrived during dirty edits; the answer comes back through
        /// UpdateExternalChanges.
        /// </summary>
        public event EventHandler<EventArgs> PromptExternalSettingsChanged;

        #endregion

        #region Properties

        public string Uuid
        {
            get { return uuid; }
            set
            {
                if (uuid != value)
                {
                    uuid = value;
                    SignalPropertyChanged(nameof(Uuid));
                }
            }
        }

        public UnitUri Uri
        {
            get { return uri; }
            set
            {
                if (uri != value)
                {
                    uri = value;
                    SignalPropertyChanged(nameof(Uri));
                }
            }
        }

        public string FriendlyName
        {
            get { return friendlyName; }
            set
            {
                if (friendlyName != value)
                {
                    // Null becomes empty, matching the null-to-empty comparison in UpdateIsDirty.
                    friendlyName = value ?? string.Empty;
                    SignalPropertyChanged(nameof(FriendlyName));
                    // A name edit counts as dirty, and a blank name marks the settings invalid.
                    UpdateIsDirty();
                }
            }
        }

        public Accessibility Accessibility
        {
            get { return accessibility; }
            // Set only by UpdateAccessibility.
            private set
            {
                if (accessibility != value)
                {
                    accessibility = value;
                    SignalPropertyChanged(nameof(Accessibility));
                }
            }
        }

        /// <summary>
        /// The pipeline being edited; null until the page was synchronized.
        /// </summary>
        public Sv2PipelineViewModel Pipeline
        {
            get { return pipeline; }
            private set
            {
                if (pipeline != value)
                {
                    pipeline = value;
                    SignalPropertyChanged(nameof(Pipeline));
                }
            }
        }

        public Sv2RecorderDestinationsViewModel RecorderDestinationsViewModel => recorderDestinationsViewModel;

        public NetworkCredentialsListEditorViewModel NetworkCredentialsListEditorViewModel => networkCredentialsListEditorViewModel;

        public DateTimeViewModel DateTimeViewModel => dateTimeViewModel;

        /// <summary>
        /// The RS-232 port of an appliance (the same port settings as a decoder's).
        /// </summary>
        public Sv2DecRs232SettingsViewModel Rs232SettingsViewModel => rs232SettingsViewModel;

        public LogFileDownloadViewModel LogsFileDownloadViewModel => logsFileDownloadViewModel;

        public LogFileDownloadViewModel AuditsFileDownloadViewModel => auditsFileDownloadViewModel;

        /// <summary>
        /// An appliance has an RS-232 port; boards do not.
        /// </summary>
        public bool IsAppliance
        {
            // Without context info the flags are 0, so the unit counts as a board.
            get { return (CurrentContext?.Info?.Components ?? 0).HasFlag(UnitComponents.RS232); }
        }

        /// <summary>
        /// HDCP content may be captured; streaming services cannot receive it then.
        /// </summary>
        public bool EnableHDCP
        {
            // False until an encoder context with settings has arrived.
            get { return CurrentContext?.Settings?.EnableHDCP ?? false; }
        }

        public bool IsDirty
        {
            get { return isDirty; }
            private set
            {
                if (isDirty != value)
                {
                    isDirty = value;
                    SignalPropertyChanged(nameof(IsDirty));
                }
            }
        }

        public bool HasInvalidSettings
        {
            get { return hasInvalidSettings; }
            private set
            {
                if (hasInvalidSettings != value)
                {
                    hasInvalidSettings = value;
                    SignalPropertyChanged(nameof(HasInvalidSettings));
                }
            }
        }

        public IMainWindowControl MainWindowControl { get; set; }

        /// <summary>
        /// Null before any snapshot or when its context is not an EncoderContext; every method
        /// reading settings checks for that.
        /// </summary>
        private EncoderContext CurrentContext => latestSnapshot?.Context as EncoderContext;

        #endregion

        #region Activation

        public override void ActivateViewModel(UnitSnapshot initialSnapshot, IMainWindowControl windowControl, bool updateActionStates = true)
        {
            // Taken even when activation is skipped, so a repeated call still rebinds the window's
            // Apply and Cancel.
            MainWindowControl = windowControl;
            if (isActivated || initialSnapshot == null)
            {
                return;
            }

            latestSnapshot = initialSnapshot;
            Uuid = initialSnapshot.Uuid;
            Uri = initialSnapshot.UnitUri;
            logsFileDownloadViewModel.Uuid = auditsFileDownloadViewModel.Uuid = initialSnapshot.Uuid;
            logsFileDownloadViewModel.CurrentUri = auditsFileDownloadViewModel.CurrentUri = initialSnapshot.UnitUri;

            // From here on, updates for this Uuid arrive in UnitSnapshotUpdateHandler.
            UnitDistributionCenter.Instance.RegisterUpdate(initialSnapshot.Uuid, UnitSnapshotUpdateHandler);
            // Checked at once, so an unreachable unit cancels the page immediately;
            // MainWindowControl is set above for that reason.
            UpdateAccessibility(initialSnapshot.IsPresent, initialSnapshot.Responsiveness);
            isActivated = true;

            if (updateActionStates)
            {
                MainWindowControl?.EnableCancel(true);
            }
        }

        public override void DeactivateViewModel()
        {
            if (isActivated)
            {
                // Uses the Uuid set from the same snapshot at activation.
                UnitDistributionCenter.Instance.UnregisterUpdate(Uuid, UnitSnapshotUpdateHandler);
                isActivated = false;
            }

            // Cleared even when not activated, so later EnableApply and InvokeCancel calls do
            // nothing.
            MainWindowControl = null;
        }

        #endregion

        #region Synchronization

        /// <summary>
        /// Rebuilds the page from a copy of the latest settings of the unit.
        /// </summary>
        public void Synchronize()
        {
            // A snapshot waiting for the user's answer is dropped, since the page now shows
            // latestSnapshot.
            pendingNewSnapshot = null;
            EncoderContext context = CurrentContext;
            // Without settings the current editors stay as they are.
            if (context?.Settings == null)
            {
                return;
            }

            FriendlyName = context.Settings.FriendlyName;
            // Both the edited pipeline and the reference passed in LoadPipeline come from the same
            // settings.
            LoadPipeline(context, context.Settings.Pipeline.DeepCloneInferred());
        }

        /// <summary>
        /// Loads the pipeline of a saved configuration into the editor; it is applied with the
        /// other edits. The unit's other settings and its name stay as they are.
        /// </summary>
        public void SelectConfiguration(ExportedConfiguration configuration)
        {
            EncoderContext context = CurrentContext;
            if (context?.Settings == null || configuration?.SavedSettings?.Pipeline == null)
            {
                return;
            }

            // The configuration's name is not used, so FriendlyName keeps its value; UpdateIsDirty
            // at the end of LoadPipeline compares the loaded pipeline with the unit's.
            LoadPipeline(context, configuration.SavedSettings.Pipeline.DeepCloneInferred());
        }

        /// <summary>
        /// Shows <paramref name="editedPipeline"/> as the edited pipeline, compared with the
        /// unit's current one in <paramref name="context"/>.
        /// </summary>
        private void LoadPipeline(EncoderContext context, Pipeline editedPipeline)
        {
            // The previous editor is deactivated before being replaced; its PropertyChanged lambda
            // is not removed.
            Pipeline?.Deactivate();

            Settings settings = context.Settings;
            // The editor gets this DeepClone result and the unit's original ConnectorIdentifiers
            // as separate arguments.
            ConnectorIdentifiers connectorIdentifiers = settings.ConnectorIdentifiers?.DeepClone() as ConnectorIdentifiers;

            recorderDestinationsViewModel.EthernetInterface1 = settings.EthernetInterface1;
            recorderDestinationsViewModel.EthernetInterface2 = settings.EthernetInterface2;
            // Each non-blank recorder path of the loaded pipeline is offered as a destination.
            foreach (Recorder recorder in editedPipeline.Modules.OfType<Recorder>())
            {
                if (!string.IsNullOrWhiteSpace(recorder.Settings.RecordingPath))
                {
                    recorderDestinationsViewModel.AddRecordingDestination(recorder.Settings.RecordingPath, false);
                }
            }

            var unitInfo = this;
            // Pairs the edited pipeline with settings.Pipeline as reference and this page as
            // IUnitInfo; the streaming interface list starts empty.
            Pipeline = new Sv2PipelineLocalViewModel(editedPipeline,
                                                     settings.Pipeline,
                                                     unitInfo,
                                                     Uri?.Primary?.Host,
                                                     context.DynamicSettings,
                                                     connectorIdentifiers,
                                                     settings.ConnectorIdentifiers,
                                                     new List<StreamingNetworkInterfaceViewModel>(),
                                                     recorderDestinationsViewModel,
                                                     IoCContainer.Container.Resolve<IUserPersistedInfoController>(),
                                                     DateTime.Now,
                                                     context.Info?.IsAudioDisabled ?? false,
                                                     (context.Info?.Components ?? 0).HasFlag(UnitComponents.Capture4K60_422));
            // Device info is pushed once now; later snapshots refresh it through
            // UnitSnapshotUpdateHandler.
            Pipeline.UpdateInformation(context.Info, DateTime.Now);
            Pipeline.PropertyChanged += (s, e) => UpdateIsDirty();

            // Run after Pipeline is set, so the credentials editor sees the new editor.
            networkCredentialsListEditorViewModel.Synchronize(Pipeline);
            dateTimeViewModel.Synchronize(settings.TimeSettings);
            rs232SettingsViewModel.Synchronize(settings.Rs232);

            // Computed last, once every editor holds the new values.
            UpdateIsDirty();
        }

        /// <summary>
        /// Empties the page when it is hidden.
        /// </summary>
        public void Reset()
        {
            // Unlike LoadPipeline this clears destinations and resets credentials and time, but
            // latestSnapshot remains, so a later Synchronize rebuilds from it.
            Pipeline?.Deactivate();
            Pipeline = null;
            pendingNewSnapshot = null;
            networkCredentialsListEditorViewModel.Reset();
            recorderDestinationsViewModel.Destinations.Clear();
            dateTimeViewModel.Reset();
            // Set directly rather than through UpdateIsDirty, so Apply's enabled state is not
            // touched here.
            IsDirty = false;
            HasInvalidSettings = false;
        }

        /// <summary>
        /// Takes over settings changed from elsewhere (synchronize true), or keeps the edits and
        /// compares them with those settings from now on.
        /// </summary>
        public void UpdateExternalChanges(bool synchronize)
        {
            // Nothing waits unless a changed snapshot arrived during dirty edits and was not yet
            // taken.
            if (pendingNewSnapshot == null)
            {
                return;
            }

            // Both branches adopt the new snapshot; with false the edits stay but are now measured
            // against it, so an edit equal to the new settings stops counting as dirty.
            latestSnapshot = pendingNewSnapshot;
            pendingNewSnapshot = null;
            if (synchronize)
            {
                Synchronize();
            }
            else
            {
                UpdateIsDirty();
            }
        }

        public void UpdateIsDirty()
        {
            // Example: only the time editor edited gives IsDirty true; with no settings IsDirty is
            // false whatever was edited.
            Settings settings = CurrentContext?.Settings;
            IsDirty = settings != null
                      && (FriendlyName != (settings.FriendlyName ?? string.Empty)
                          || (Pipeline?.AreSettingsDirty ?? false)
                          || dateTimeViewModel.IsDirty
                          || rs232SettingsViewModel.IsDirty(settings)
                          || networkCredentialsListEditorViewModel.AreCredentialsEdited);

            // Validity is checked even without settings, so a blank name alone keeps Apply off.
            HasInvalidSettings = string.IsNullOrWhiteSpace(FriendlyName)
                                 || (Pipeline?.HasInvalidSettings ?? false)
                                 || dateTimeViewModel.HasInvalidSettings
                                 || rs232SettingsViewModel.HasInvalidSettings;

            UpdateApplyEnabled();
        }

        /// <summary>
        /// Apply is offered when something is edited and nothing is invalid.
        /// </summary>
        protected virtual void UpdateApplyEnabled()
        {
            // Overridable so a subclass can offer Apply under other rules.
            MainWindowControl?.EnableApply(IsDirty && !HasInvalidSettings);
        }

        #endregion

        #region Apply

        /// <summary>
        /// An exception inside ApplyAsync is reported through ApplyEnds; without credentials the
        /// method returns before ApplyBegins.
        /// </summary>
        public override async void ExecuteApplyOnUIThread()
        {
            if (!await EnsureCredentialsPresentAsync())
            {
                return;
            }

            ApplyBegins?.Invoke(this, EventArgs.Empty);

            try
            {
                Result result = await ApplyAsync();
                ApplyEnds?.Invoke(this, new UnitOperationResultEventArgs(result));
            }
            catch (Exception ex)
            {
                ApplyEnds?.Invoke(this, new UnitOperationResultEventArgs(ex));
            }
        }

        /// <summary>
        /// Sends the edited settings, then the network-folder credentials and the time.
        /// </summary>
        public async Task<Result> ApplyAsync()
        {
            // Read once, so a snapshot arriving during the awaits does not change what is sent.
            EncoderContext context = CurrentContext;
            if (context?.Settings == null || Pipeline == null)
            {
                // Before synchronization or without settings nothing is sent and INVALIDSTATE
                // names this method.
                return new Result(ResultValue.INVALIDSTATE, nameof(ApplyAsync));
            }

            // Settings not edited on this page travel from latestSnapshot as they are; only name,
            // pipeline, time and RS-232 are written over.
            Settings settings = context.Settings.DeepClone() as Settings;
            settings.FriendlyName = FriendlyName;
            settings.Pipeline = Pipeline.PipelineModel.DeepCloneInferred();
            // Prune is called on the DeepCloneInferred result, not on Pipeline.PipelineModel.
            settings.Pipeline.Prune();
            WriteTimeSettings(settings);
            rs232SettingsViewModel.CopyToRs232Settings(settings);

            SV2Controller controller = UnitAccess.Instance.SV2Controller;
            // The credentials dictionary goes in the same call as the settings;
            // CancellationToken.None means it cannot be cancelled.
            Result result = await controller.SetEncoderSettingsAsync(Uuid, Uri, settings, networkCredentialsListEditorViewModel.GenerateNetworkCredentialsDictionary(), CancellationToken.None);

            if (result.IsSuccess)
            {
                // Destinations are tidied and time adjusted only after the settings were accepted.
                recorderDestinationsViewModel.RemoveDeletedDestinations();
                Result timeResult = await dateTimeViewModel.ProcessTimeAdjustAsync(Uuid, Uri, CancellationToken.None, controller);
                if (!timeResult.IsSuccess)
                {
                    // A time failure becomes the returned result, yet the settings stay applied
                    // and the page still resynchronizes below.
                    result = timeResult;
                }

                // What was applied is the new reference of the page.
                UnitSnapshot applied = UnitAccess.Instance.Monitor.Units.FirstOrDefault(u => u.Uuid == Uuid);
                // Without a matching encoder snapshot in the monitor, latestSnapshot and the
                // editors stay as they were.
                if (applied?.Context is EncoderContext)
                {
                    latestSnapshot = applied;
                    Synchronize();
                }
            }

            return result;
        }

        /// <summary>
        /// Puts the edited NTP server and time zone into the encoder's own time settings.
        /// </summary>
        protected void WriteTimeSettings(Settings settings)
        {
            // An untouched time editor leaves the unit's time settings as they came.
            if (dateTimeViewModel.IsDirty)
            {
                // Created when the unit had none, so edited time settings are still written.
                settings.TimeSettings = settings.TimeSettings ?? new TimeSettings();
                dateTimeViewModel.SetTimeSettingsWithViewModel(settings.TimeSettings);
            }
        }

        /// <summary>
        /// True when credentials are known, asking for them first when they are not.
        /// </summary>
        public async Task<bool> EnsureCredentialsPresentAsync()
        {
            SV2Controller controller = UnitAccess.Instance.SV2Controller;
            if (!controller.AreCredentialsSet)
            {
                var credentialsViewModel = new CredentialsViewModel(UnitURN.QUALETRO, false, false, true) { IsFirstTime = true, ShowUsername = true };
                var credentialsRequested = CredentialsRequested;
                // Without a subscriber nothing is asked and the result is just the current
                // AreCredentialsSet.
                if (credentialsRequested != null)
                {
                    credentialsRequested(this, new CredentialsRequestedEventArgs(credentialsViewModel));
                    // ConfigureAwait(true) resumes on the captured context, so the apply continues
                    // on the UI thread.
                    await credentialsViewModel.TaskCompletion.Task.ConfigureAwait(true);
                }
            }

            // Read again after the dialog, which may have been cancelled; false stops the apply.
            return controller.AreCredentialsSet;
        }

        public async Task ConfigureDebugOptions(string options)
        {
            // Sent straight to the unit, outside the apply flow and without touching IsDirty.
            await UnitAccess.Instance.SV2Controller.ConfigureDebugOptionsAsync(Uuid, Uri, options);
        }

        /// <summary>
        /// Encoders have no operational mode to change.
        /// </summary>
        public override void ExecuteChangeOperationalModeOnUIThread()
        {
        }

        protected override async void ExecuteChangeOnUIThread(object asyncFunc)
        {
            // Anything other than a Func<Task> is ignored.
            if (asyncFunc is Func<Task> change)
            {
                await change();
            }
        }

        #endregion

        #region Configurations

        /// <summary>
        /// The edited settings (or the unit's defaults) as a configuration to save; null without
        /// an encoder context.
        /// </summary>
        public ExportedConfiguration CreateConfigurationToExport(bool defaultConfiguration)
        {
            // A non-null context implies latestSnapshot is set, which the default branch relies
            // on.
            EncoderContext context = CurrentContext;
            if (context == null)
            {
                return null;
            }

            Settings settings;
            if (defaultConfiguration)
            {
                // DefaultSettings of another type yields a configuration with null SavedSettings.
                settings = latestSnapshot.DefaultSettings as Settings;
            }
            else
            {
                // Only the name and pipeline come from the editors, without Prune, time or RS-232;
                // before synchronization the unit's pipeline is kept.
                settings = context.Settings.DeepClone() as Settings;
                settings.FriendlyName = FriendlyName;
                if (Pipeline != null)
                {
                    settings.Pipeline = Pipeline.PipelineModel.DeepCloneInferred();
                }
            }

            return new ExportedConfiguration { SavedSettings = settings, TimeStamp = DateTime.Now };
        }

        /// <summary>
        /// The settings of a saved configuration that this unit cannot take.
        /// </summary>
        public Sv2ExportedConfigurationInvalidSettings ValidateConfiguration(ExportedConfiguration configuration)
        {
            Settings settings = configuration?.SavedSettings;
            // A configuration without a pipeline cannot be loaded, so only Settings_Invalid is
            // reported.
            if (settings?.Pipeline == null)
            {
                return Sv2ExportedConfigurationInvalidSettings.Settings_Invalid;
            }

            // Flags combine: RS-232 settings for a board plus HDCP on a unit without HDCP gives
            // both RS232_NotSupported and HDCP_NotSupported.
            var invalidSettings = Sv2ExportedConfigurationInvalidSettings.None;
            // IsAppliance is false without context info, so RS-232 settings are then reported as
            // unsupported.
            if (!IsAppliance && settings.Rs232 != null)
            {
                invalidSettings |= Sv2ExportedConfigurationInvalidSettings.RS232_NotSupported;
            }

            if (settings.EnableHDCP && !(CurrentContext?.Info?.Components ?? 0).HasFlag(UnitComponents.HDCP))
            {
                invalidSettings |= Sv2ExportedConfigurationInvalidSettings.HDCP_NotSupported;
            }

            return invalidSettings;
        }

        #endregion

        #region Snapshot updates

        /// <summary>
        /// Called by UnitDistributionCenter for this Uuid; Uri and accessibility are refreshed on
        /// every call.
        /// </summary>
        private void UnitSnapshotUpdateHandler(UnitSnapshot snapshot, UnitSnapshotProgressType progressType)
        {
            if (snapshot == null)
            {
                return;
            }

            Uri = snapshot.UnitUri;
            EncoderContext newContext = snapshot.Context as EncoderContext;
            // Read before latestSnapshot changes, so old settings are compared with new.
            Settings latestSettings = CurrentContext?.Settings;

            // Only a Changed update with differing settings on both sides counts as external;
            // everything else, including first settings when none were known, is adopted silently.
            if (newContext?.Settings != null && latestSettings != null && !newContext.Settings.Equals(latestSettings) && progressType == UnitSnapshotProgressType.Changed)
            {
                if (!IsDirty)
                {
                    // With nothing edited the page simply rebuilds from the new snapshot.
                    latestSnapshot = snapshot;
                    Synchronize();
                    NotifyExternalSettingsChanged?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    // latestSnapshot stays old so IsDirty keeps its reference until
                    // UpdateExternalChanges; a later change replaces an earlier pending one.
                    pendingNewSnapshot = snapshot;
                    PromptExternalSettingsChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            else
            {
                latestSnapshot = snapshot;
                // Only device information reaches the editor here; edits are untouched.
                Pipeline?.UpdateInformation(newContext?.Info, DateTime.Now);
            }

            // Done last, so any cancel happens after the snapshot was processed.
            UpdateAccessibility(snapshot.IsPresent, snapshot.Responsiveness);
        }

        /// <summary>
        /// Only a responding or slow unit keeps the page open; any other state cancels it.
        /// </summary>
        private void UpdateAccessibility(bool isPresent, UnitResponsiveness responsiveness)
        {
            Accessibility newAccessibility = CommonDeviceProperties.GetAccessibility(isPresent, responsiveness);

            if (newAccessibility != Accessibility.Accessible && newAccessibility != Accessibility.PresentSlowToRespond)
            {
                // Cancel is requested on every such update, before the property changes, and does
                // nothing once MainWindowControl was cleared.
                MainWindowControl?.InvokeCancel();
            }

            Accessibility = newAccessibility;
        }

        #endregion
    }
}

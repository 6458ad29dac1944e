/*
 * Presents one analog audio output of a unit's pipeline, the headphone port: its volume, mute
 * state, volume range and which enabled capture feeds it. Volume edits go through a
 * ThrottledSettingsDispatcher whose callback, RequestHandler, sends the volume to the unit, while
 * mute changes are sent straight away. Both are held back while internalUpdate is true, which
 * covers the whole constructor. Choosing an audio source rewires the Pipeline by disconnecting the
 * current input and connecting the chosen capture module. The source list is rebuilt whenever a
 * watched capture reports a UserAction change, and UpdateInformation refreshes the range and
 * derived dB values from unit reports.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QUALETRO;
using QUALETRO.Types;
using Result = Extio3.Types.Result;
using ResultValue = Extio3.Types.ResultValue;

namespace AppCommon.ViewModels
{
    public class Sv2HeadphoneViewModel : Sv2ModuleViewModelBase, IIOPortInfo, IUnitInfo
    {
        private string uuid;
        private KVMClient.UnitUri uri;
        private readonly AnalogAudioOutput analogAudioOuputModule;
        private double volume;
        private double currentVolumeInDb;
        private bool mute;
        private int minVolume;
        private int maxVolume;
        private double minVolumeInDb;
        private double maxVolumeInDb;
        private double volumeStep;
        private double tickFrequency;
        private bool isAdjustable;
        private bool firstInfoUpdateDone;
        /// <summary>
        /// Volume requests are keyed by the unit Uuid; the dispatcher's callback is RequestHandler.
        /// </summary>
        private readonly ThrottledSettingsDispatcher volumeSettingThrottler;
        private IIOPortInfo audioSource;
        private readonly ObservableCollection<IIOPortInfo> audioSources = new ObservableCollection<IIOPortInfo>();
        private readonly Sv2PipelineViewModel pipelineViewModel;
        /// <summary>
        /// Starts true so that values loaded in the constructor don't produce device requests; it
        /// is cleared as the constructor's last step.
        /// </summary>
        private bool internalUpdate = true;

        public Sv2HeadphoneViewModel(AnalogAudioOutput analogAudioOutputModule, AnalogAudioOutput referenceAnalogAudioOutputModule, Pipeline pipeline, DynamicSettings dynamicSettings, Sv2PipelineViewModel pipelineViewModel, DateTime currentDeviceTime)
            : base(analogAudioOutputModule, referenceAnalogAudioOutputModule, pipeline, currentDeviceTime)
        {
            this.analogAudioOuputModule = analogAudioOutputModule;
            this.pipelineViewModel = pipelineViewModel;

            // Created before Volume is first assigned below, because the Volume setter hands its
            // requests to it.
            this.volumeSettingThrottler = new ThrottledSettingsDispatcher(this.RequestHandler);
            // PortIndex is one-based while the module's is zero-based; e.g. module port 0 shows as
            // 1. Source matching later subtracts 1 for the same reason.
            this.PortIndex = analogAudioOuputModule.PortIndex + 1;

            this.UpdateHasInvalidSettings();
            this.Uuid = pipelineViewModel.Uuid;
            this.Uri = pipelineViewModel.Uri;

            // Initial Mute and Volume come from this port's dynamic settings entry, or false and 0
            // when any part is missing. With internalUpdate still true, these assignments only
            // update the view model. The dB range and step are still 0 before the first
            // UpdateInformation, so CurrentVolumeInDb computes as 0 here.
            var settings = dynamicSettings?.OutputsSettings?.FirstOrDefault(o => o.PortIndex == analogAudioOuputModule.PortIndex);
            this.Mute = settings?.Mute ?? false;
            this.Volume = settings?.Volume ?? 0;
            this.AddEnabledAudioSource();

            // Each capture present at construction is watched, so that a UserAction change on it
            // rebuilds the source list.
            foreach (var capture in this.pipelineViewModel.AnalogAudioCaptures)
            {
                capture.PropertyChanged += this.AudioEnable_PropertyChanged;
            }

            foreach (var capture in this.pipelineViewModel.Captures)
            {
                capture.PropertyChanged += this.AudioEnable_PropertyChanged;
            }

            if (this.pipelineViewModel.MicrophoneAudioCapture != null)
            {
                this.pipelineViewModel.MicrophoneAudioCapture.PropertyChanged += this.AudioEnable_PropertyChanged;
            }

            // The field is set directly rather than through AudioSource, so construction doesn't
            // rewire the pipeline or recompute dirty state; the value is null when the connected
            // capture isn't among the enabled sources.
            this.audioSource = this.GetAudioSelection();
            this.internalUpdate = false;
        }

        public string Uuid
        {
            get { return this.uuid; }

            set
            {
                if (value != this.uuid)
                {
                    this.uuid = value;
                    SignalPropertyChanged("Uuid");
                }
            }
        }

        public KVMClient.UnitUri Uri
        {
            get { return this.uri; }

            set
            {
                if (value != this.uri)
                {
                    this.uri = value;
                    SignalPropertyChanged("Uri");
                }
            }
        }

        public ObservableCollection<IIOPortInfo> AudioSources
        {
            get { return this.audioSources; }
        }

        public IIOPortInfo AudioSource
        {
            get { return this.audioSource; }

            set
            {
                if (this.audioSource != value)
                {
                    // The field must be updated before SetAudioSelection, because that method
                    // reads this.audioSource rather than its argument.
                    this.audioSource = value;
                    this.SetAudioSelection(value);
                    this.SignalPropertyChanged("AudioSource");
                    this.UpdateAreSettingsDirty();
                    this.UpdateHasInvalidSettings();
                }
            }
        }

        public string PortName
        {
            // Always the localized headphone label; assigned values are ignored.
            get { return StringProvider.LoadString("HeadphoneIdentifier"); }
            set { }
        }

        public double Volume
        {
            get { return this.volume; }

            set
            {
                if (this.volume != value)
                {
                    this.volume = value;
                    // The dB readout follows the new value through the current range; see
                    // ComputeVolumeInDb.
                    this.CurrentVolumeInDb = this.ComputeVolumeInDb(value);
                    this.SignalPropertyChanged("Volume");

                    if (!this.internalUpdate)
                    {
                        // Only user changes reach the unit. The value is truncated to int, so 42.7
                        // is sent as 42.
                        this.volumeSettingThrottler?.Set(this.Uuid, new AnalogAudioOutputVolumeRequest(this.Uri, this.Uuid, this.analogAudioOuputModule.PortIndex, (int)value));
                    }
                }
            }
        }

        public double CurrentVolumeInDb
        {
            get { return this.currentVolumeInDb; }
            set
            {
                if (value != this.currentVolumeInDb)
                {
                    this.currentVolumeInDb = value;
                    this.SignalPropertyChanged("CurrentVolumeInDb");
                }
            }
        }

        public double MinVolumeInDb
        {
            get { return this.minVolumeInDb; }
            set
            {
                if (value != this.minVolumeInDb)
                {
                    this.minVolumeInDb = value;
                    this.SignalPropertyChanged("MinVolumeInDb");
                }
            }
        }

        public double MaxVolumeInDb
        {
            get { return this.maxVolumeInDb; }
            set
            {
                if (value != this.maxVolumeInDb)
                {
                    this.maxVolumeInDb = value;
                    this.SignalPropertyChanged("MaxVolumeInDb");
                }
            }
        }

        public double VolumeStep
        {
            get { return this.volumeStep; }
            set
            {
                if (value != this.volumeStep)
                {
                    this.volumeStep = value;
                    this.SignalPropertyChanged("VolumeStep");
                }
            }
        }

        public double TickFrequency
        {
            get { return this.tickFrequency; }
            set
            {
                if (value != this.tickFrequency)
                {
                    this.tickFrequency = value;
                    this.SignalPropertyChanged("TickFrequency");
                }
            }
        }

        public bool Mute
        {
            get { return this.mute; }

            set
            {
                if (this.mute != value)
                {
                    this.mute = value;
                    this.SignalPropertyChanged("Mute");

                    var unitAccess = KVMClient.UnitAccess.Instance.SV2Controller;
                    if (!this.internalUpdate)
                    {
                        // The returned task isn't awaited, so the setter returns before the unit
                        // answers, and its result isn't checked here.
                        unitAccess.SetAudioOutputMute(this.Uuid, this.Uri, this.analogAudioOuputModule.PortIndex, value, CancellationToken.None).ConfigureAwait(false);
                    }
                }
            }
        }

        public int MinVolume
        {
            get { return this.minVolume; }
            set
            {
                if (value != this.minVolume)
                {
                    this.minVolume = value;
                    this.SignalPropertyChanged("MinVolume");
                }
            }
        }

        public int MaxVolume
        {
            get { return this.maxVolume; }
            set
            {
                if (value != this.maxVolume)
                {
                    this.maxVolume = value;
                    this.SignalPropertyChanged("MaxVolume");
                }
            }
        }

        public bool IsAdjustable
        {
            get { return this.isAdjustable; }
            set
            {
                if (this.isAdjustable != value)
                {
                    this.isAdjustable = value;
                    this.SignalPropertyChanged("IsAdjustable");
                }
            }
        }

        public bool IsSignalPresent
        {
            get { return true; }
            set
            {
            }
        }

        public bool IsAudioFrequencyFullyCompatible
        {
            get { return true; }
        }

        public bool IsEnabled
        {
            get { return true; }
        }

        public int PortIndex { get; private set; }

        public override void RemoveSelf()
        {
            throw new InvalidOperationException("Analog audio output modules can't be user-deleted");
        }

        public override void UpdateInformation(IPipelineInformation info, DateTime currentDeviceTime)
        {
            // Base information is always processed first; without output information, the previous
            // range values stay as they were.
            base.UpdateInformation(info, currentDeviceTime);
            if (info?.OutputsInformation == null)
            {
                return;
            }

            // A report without this port falls back to a 0 to 100 range with 0 dB at both ends,
            // and marks the volume as not adjustable.
            var infos = info.OutputsInformation.FirstOrDefault(i => i.PortIndex == this.analogAudioOuputModule.PortIndex);
            this.IsAdjustable = infos?.IsVolumeAdjustable ?? false;
            this.MinVolume = infos?.MinVolume ?? 0;
            this.MaxVolume = infos?.MaxVolume ?? 100;
            this.MinVolumeInDb = infos?.MinVolumeInDb ?? 0;
            this.MaxVolumeInDb = infos?.MaxVolumeInDb ?? 0;

            // The unit's current dB level is taken only from the first report; after that,
            // CurrentVolumeInDb follows the Volume setter.
            if (!this.firstInfoUpdateDone)
            {
                this.firstInfoUpdateDone = true;
                this.CurrentVolumeInDb = infos?.CurrentVolumeInDb ?? 0;
            }

            // Gives the dB per volume unit and a slider tick every tenth of the dB span; e.g.
            // 0..100 mapped to -60..0 dB gives a step of 0.6 and a tick every 6 dB. If MaxVolume
            // equals MinVolume, the integer denominator is 0 and the double division yields
            // infinity or NaN instead of throwing.
            this.VolumeStep = (this.MaxVolumeInDb - this.MinVolumeInDb) / (this.MaxVolume - this.MinVolume);
            this.TickFrequency = (this.MaxVolumeInDb - this.MinVolumeInDb) / 10.0;
        }

        protected override void UpdateHasInvalidSettings()
        {
            // This port has no settings of its own that can be invalid.
            this.HasLocalInvalidSettings = false;
        }

        protected override void UpdateAreSettingsDirty()
        {
            // Dirty when there is no reference module, or when this module's Settings differ from
            // the reference's according to !=.
            this.AreLocalSettingsDirty = this.ReferenceModule == null
                                         || this.analogAudioOuputModule.Settings != ((AnalogAudioOutput)this.ReferenceModule).Settings;
        }

        private async Task<Result> RequestHandler(ISettingsRequestBase baseSettingsRequest)
        {
            // Requests made while internalUpdate is true are answered as failed without contacting
            // the unit.
            if (this.internalUpdate)
            {
                return new Result(ResultValue.Failed);
            }

            Result result = new Result(ResultValue.Failed, "RequestHandler");

            // Only volume requests are handled; any other request type returns the Failed result
            // created above.
            if (baseSettingsRequest is AnalogAudioOutputVolumeRequest)
            {
                var request = baseSettingsRequest as AnalogAudioOutputVolumeRequest;
                // The controller returns a tuple whose first item is the Result handed back to the
                // dispatcher.
                result = (await KVMClient.UnitAccess.Instance.SV2Controller
                                                      .SetAudioOuputVolume(
                                                          request.Uuid,
                                                          request.Uri,
                                                          request.PortIndex,
                                                          request.Volume,
                                                          CancellationToken.None)
                                                      .ConfigureAwait(false)).Item1;
            }

            return result;
        }

        private double ComputeVolumeInDb(double volume)
        {
            // Maps volume units to dB linearly; e.g. with MinVolume 0, MinVolumeInDb -60 and a
            // step of 0.6, volume 50 gives -60 + 50 × 0.6 = -30 dB.
            return this.MinVolumeInDb + ((volume - this.MinVolume) * this.VolumeStep);
        }

        private IIOPortInfo GetAudioSelection()
        {
            // With no connected input, the no-audio placeholder is selected. Otherwise the source
            // whose one-based PortIndex matches the zero-based capture port index is chosen, or
            // null if that capture isn't in the list.
            if (this.analogAudioOuputModule.In == null)
            {
                return this.audioSources.FirstOrDefault(m => m is Sv2NoAudioInputPortViewModel);
            }

            int portIndex = QUALETRO.Types.Pipeline.GetCapturePortIndex(this.analogAudioOuputModule.In);
            return this.audioSources.FirstOrDefault(m => m.PortIndex - 1 == portIndex);
        }

        private void SetAudioSelection(IIOPortInfo selection)
        {
            // Any existing input is disconnected first, so the output has at most one source
            // afterwards; choosing null or the placeholder leaves it disconnected.
            if (this.analogAudioOuputModule.In != null)
            {
                this.Pipeline.Disconnect(this.analogAudioOuputModule.In, this.analogAudioOuputModule);
            }

            if (this.audioSource != null && this.audioSource != Sv2NoAudioInputPortViewModel.Instance)
            {
                // The chosen source needs a matching audio capture module in the pipeline, because
                // First throws when no module has that port index.
                var audioCapture = this.Pipeline.Modules.First(m => QUALETRO.Types.Pipeline.IsAnAudioCaptureModule(m) && QUALETRO.Types.Pipeline.GetCapturePortIndex(m) == this.audioSource.PortIndex - 1);
                if (audioCapture != null)
                {
                    this.Pipeline.Connect(audioCapture, this.analogAudioOuputModule);
                }
            }
        }

        private void AudioEnable_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only UserAction changes alter which sources are enabled, so other property changes
            // are ignored.
            if (e.PropertyName == "UserAction")
            {
                var currentSelection = this.audioSource;
                this.AddEnabledAudioSource();
                // The previous choice is kept while it is still enabled, which makes the
                // assignment a no-op. Otherwise it falls back to index 0, the no-audio
                // placeholder, which disconnects the output through SetAudioSelection.
                if (this.audioSources.IndexOf(currentSelection) != -1)
                {
                    this.AudioSource = currentSelection;
                }
                else
                {
                    this.AudioSource = this.audioSources[0];
                }
            }
        }

        private void AddEnabledAudioSource()
        {
            // The list is rebuilt from scratch with the placeholder always first, then Captures
            // that are on, then analog audio captures that are on, then the microphone when it
            // exists and is on.
            this.audioSources.Clear();
            this.audioSources.Add(Sv2NoAudioInputPortViewModel.Instance);

            var captures = this.pipelineViewModel.Captures.Where(m => m.UserAction == UserAction.On);
            foreach (var capture in captures)
            {
                this.audioSources.Add(capture);
            }

            var analogAudioCaptures = this.pipelineViewModel.AnalogAudioCaptures.Where(m => m.UserAction == UserAction.On);
            foreach (var analogAudioCapture in analogAudioCaptures)
            {
                this.audioSources.Add(analogAudioCapture);
            }

            if (this.pipelineViewModel.MicrophoneAudioCapture != null && this.pipelineViewModel.MicrophoneAudioCapture.UserAction == UserAction.On)
            {
                this.audioSources.Add(this.pipelineViewModel.MicrophoneAudioCapture);
            }
        }
    }
}

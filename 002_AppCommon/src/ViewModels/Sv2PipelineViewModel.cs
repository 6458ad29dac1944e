/*
 * Builds and tracks the view models for one editable pipeline. The constructor wraps each module
 * of the pipeline in a view model, pairs it with the reference module that has the same ModuleID,
 * and then computes the overall state once. After that, the pipeline listens to the shared
 * ObservablePropertyChanged notification for its own modules. A change of IsSelected moves the
 * single selection, while a change of AreSettingsDirty or HasInvalidSettings, or a processor added
 * or removed, recomputes both aggregate flags. New processors come through AddProcessor and
 * removals through each processor's RemovedSelf event; Deactivate detaches the handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using KVMClient;
using QUALETRO.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// View model of the encoder pipeline being edited. It builds one view model per module (the
    /// fixed inputs and outputs of the unit, and the processors with their sources, encoders,
    /// streamers and recorders), keeps exactly one module selected, and tells whether any module
    /// is dirty or invalid.
    /// </summary>
    public class Sv2PipelineViewModel : ObservableObject, IUnitInfo
    {
        private readonly ObservableCollection<Sv2CaptureViewModel> captures = new ObservableCollection<Sv2CaptureViewModel>();
        private readonly ObservableCollection<Sv2AnalogAudioCaptureViewModel> analogAudioCaptures = new ObservableCollection<Sv2AnalogAudioCaptureViewModel>();
        private readonly ObservableCollection<Sv2HeadphoneViewModel> headphones = new ObservableCollection<Sv2HeadphoneViewModel>();
        private readonly ObservableCollection<Sv2ProcessorViewModel> processors = new ObservableCollection<Sv2ProcessorViewModel>();
        /// <summary>
        /// Kept so that processors added later by AddProcessor receive the same address, interface
        /// list and destinations as those built in the constructor.
        /// </summary>
        private readonly string unitAddress;
        private readonly List<StreamingNetworkInterfaceViewModel> availableStreamingNetworkInterfaces;
        private readonly Sv2RecorderDestinationsViewModel recorderDestinationsViewModel;
        private Sv2ModuleViewModelBase selectedModule;
        private string uuid;
        private UnitUri uri;
        /// <summary>
        /// UpdateInformation refreshes this value, so a processor added afterwards starts with the
        /// latest device time rather than the one given at construction.
        /// </summary>
        private DateTime currentDeviceTime;
        private bool areSettingsDirty;
        private bool hasInvalidSettings;

        /// <summary>
        /// The pipeline is edited in place; referencePipeline is the one last read from the unit and
        /// may be null, in which case every module counts as new.
        /// </summary>
        public Sv2PipelineViewModel(Pipeline pipeline,
                                    Pipeline referencePipeline,
                                    IUnitInfo unitInfo,
                                    string unitAddress,
                                    DynamicSettings dynamicSettings,
                                    ConnectorIdentifiers connectorIdentifiers,
                                    ConnectorIdentifiers referenceConnectorIdentifiers,
                                    List<StreamingNetworkInterfaceViewModel> availableStreamingNetworkInterfaces,
                                    Sv2RecorderDestinationsViewModel recorderDestinationsViewModel,
                                    IUserPersistedInfoController userPersistedInfoController,
                                    DateTime currentDeviceTime,
                                    bool audioCurrentlyDisabledOnDevice,
                                    bool is4K60_422Supported)
        {
            PipelineModel = pipeline;
            // Must be set before the loops below, because FindReference reads ReferencePipeline to
            // pair each module.
            ReferencePipeline = referencePipeline;
            uuid = unitInfo?.Uuid;
            uri = unitInfo?.Uri;
            this.unitAddress = unitAddress;
            // A null list is replaced by an empty one, and this same list object is handed to
            // every processor view model, including later ones.
            this.availableStreamingNetworkInterfaces = availableStreamingNetworkInterfaces ?? new List<StreamingNetworkInterfaceViewModel>();
            this.recorderDestinationsViewModel = recorderDestinationsViewModel;
            UserPersistedInfoController = userPersistedInfoController;
            this.currentDeviceTime = currentDeviceTime;

            if (recorderDestinationsViewModel != null)
            {
                // The destinations view model is linked to this pipeline before any processor view
                // model receives it.
                recorderDestinationsViewModel.Pipeline = this;
            }

            // Inputs first: processors, sources and headphones look them up.
            foreach (VideoCapture videoCapture in pipeline.Modules.OfType<VideoCapture>().OrderBy(m => m.PortIndex).ToList())
            {
                // Captures are taken in PortIndex order, so captures[0] has the lowest port. The
                // audio capture paired with a video capture is the one on the same port, or null
                // when there is none.
                var referenceVideoCapture = FindReference(videoCapture) as VideoCapture;
                var audioCapture = pipeline.Modules.OfType<AudioCapture>().FirstOrDefault(m => m.PortIndex == videoCapture.PortIndex);
                var referenceAudioCapture = audioCapture != null ? FindReference(audioCapture) as AudioCapture : null;
                captures.Add(new Sv2CaptureViewModel(videoCapture, referenceVideoCapture, pipeline, connectorIdentifiers, referenceConnectorIdentifiers,
                                                     audioCapture, referenceAudioCapture, currentDeviceTime, audioCurrentlyDisabledOnDevice, is4K60_422Supported));
            }

            foreach (AnalogAudioCapture analogAudioCapture in pipeline.Modules.OfType<AnalogAudioCapture>().OrderBy(m => m.PortIndex).ToList())
            {
                analogAudioCaptures.Add(new Sv2AnalogAudioCaptureViewModel(analogAudioCapture, FindReference(analogAudioCapture) as AnalogAudioCapture,
                                                                           pipeline, dynamicSettings, connectorIdentifiers, referenceConnectorIdentifiers, this, currentDeviceTime));
            }

            // Only the first microphone module is wrapped. Without one, MicrophoneAudioCapture
            // stays null and GetModuleViewModels skips it.
            MicrophoneCapture microphoneCapture = pipeline.Modules.OfType<MicrophoneCapture>().FirstOrDefault();
            if (microphoneCapture != null)
            {
                MicrophoneAudioCapture = new Sv2MicrophoneCaptureViewModel(microphoneCapture, FindReference(microphoneCapture) as MicrophoneCapture,
                                                                           pipeline, dynamicSettings, this, currentDeviceTime);
            }

            foreach (AnalogAudioOutput analogAudioOutput in pipeline.Modules.OfType<AnalogAudioOutput>().OrderBy(m => m.PortIndex).ToList())
            {
                headphones.Add(new Sv2HeadphoneViewModel(analogAudioOutput, FindReference(analogAudioOutput) as AnalogAudioOutput, pipeline, dynamicSettings, this, currentDeviceTime));
            }

            foreach (AVProcessor processor in pipeline.Modules.OfType<AVProcessor>().ToList())
            {
                AddProcessorViewModel(new Sv2ProcessorViewModel(processor, FindReference(processor) as AVProcessor, this, unitAddress,
                                                                this.availableStreamingNetworkInterfaces, recorderDestinationsViewModel, currentDeviceTime));
            }

            // Subscribed after the initial processors are added, so building them does not
            // recompute the state once per processor; the single call below covers construction.
            processors.CollectionChanged += (s, e) => UpdateState();
            // Until Deactivate detaches it, this handler runs for every object that raises the
            // shared notification.
            ObservablePropertyChanged += ObservablePropertyChangedHandler;

            UpdateState();
        }

        public Pipeline PipelineModel { get; private set; }

        public Pipeline ReferencePipeline { get; private set; }

        public IUserPersistedInfoController UserPersistedInfoController { get; private set; }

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

        public ObservableCollection<Sv2CaptureViewModel> Captures
        {
            get { return captures; }
        }

        public ObservableCollection<Sv2AnalogAudioCaptureViewModel> AnalogAudioCaptures
        {
            get { return analogAudioCaptures; }
        }

        public Sv2MicrophoneCaptureViewModel MicrophoneAudioCapture { get; private set; }

        public ObservableCollection<Sv2HeadphoneViewModel> Headphones
        {
            get { return headphones; }
        }

        public ObservableCollection<Sv2ProcessorViewModel> Processors
        {
            get { return processors; }
        }

        /// <summary>
        /// The module whose settings are shown; setting IsSelected on a module makes it this one.
        /// </summary>
        public Sv2ModuleViewModelBase SelectedModule
        {
            get { return selectedModule; }
            private set
            {
                if (selectedModule != value)
                {
                    selectedModule = value;
                    SignalPropertyChanged(nameof(SelectedModule));
                }
            }
        }

        public bool AreSettingsDirty
        {
            get { return areSettingsDirty; }
            private set
            {
                if (areSettingsDirty != value)
                {
                    areSettingsDirty = value;
                    SignalPropertyChanged(nameof(AreSettingsDirty));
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

        /// <summary>
        /// Adds a processor fed by the first capture and selects nothing; the caller selects it.
        /// </summary>
        public Sv2ProcessorViewModel AddProcessor()
        {
            var processor = new AVProcessor();
            PipelineModel.Modules.Add(processor);

            var processorViewModel = new Sv2ProcessorViewModel(processor, null, this, unitAddress, availableStreamingNetworkInterfaces,
                                                               recorderDestinationsViewModel, currentDeviceTime);
            // A processor that comes up with no video source gets the first capture's module port.
            // For example, a capture shown as port 1 adds source 0. With no captures, the
            // processor is left without a source.
            if (processorViewModel.VideoSources.Count == 0 && captures.Count > 0)
            {
                // Capture view models are numbered one above the module's port index.
                processorViewModel.AddVideoSource(captures[0].PortIndex - 1);
            }

            AddProcessorViewModel(processorViewModel);
            return processorViewModel;
        }

        /// <summary>
        /// Passes the unit's live information to every module view model.
        /// </summary>
        public void UpdateInformation(IPipelineInformation info, DateTime currentDeviceTime)
        {
            // Stored first, so the new time is in place for processors added after this update.
            this.currentDeviceTime = currentDeviceTime;

            // Every view model that GetModuleViewModels yields receives the same information and
            // time.
            foreach (Sv2ModuleViewModelBase module in GetModuleViewModels())
            {
                module.UpdateInformation(info, currentDeviceTime);
            }
        }

        /// <summary>
        /// Detaches from the shared notification and from every module, so a discarded pipeline view
        /// model no longer reacts.
        /// </summary>
        public void Deactivate()
        {
            ObservablePropertyChanged -= ObservablePropertyChangedHandler;
            foreach (Sv2ProcessorViewModel processor in processors)
            {
                // Processors still in the collection keep their view models. If one removes itself
                // afterwards, the removal no longer reaches ProcessorViewModel_RemovedSelfHandler.
                processor.RemovedSelf -= ProcessorViewModel_RemovedSelfHandler;
            }
        }

        /// <summary>
        /// Yields in a fixed order: video captures, analog audio captures, the microphone,
        /// headphones, then processors. Each enumeration starts afresh, so it reflects processors
        /// added or removed since the last one.
        /// </summary>
        private IEnumerable<Sv2ModuleViewModelBase> GetModuleViewModels()
        {
            foreach (Sv2CaptureViewModel capture in captures)
            {
                yield return capture;
            }

            foreach (Sv2AnalogAudioCaptureViewModel capture in analogAudioCaptures)
            {
                yield return capture;
            }

            if (MicrophoneAudioCapture != null)
            {
                yield return MicrophoneAudioCapture;
            }

            foreach (Sv2HeadphoneViewModel headphone in headphones)
            {
                yield return headphone;
            }

            foreach (Sv2ProcessorViewModel processor in processors)
            {
                yield return processor;
            }
        }

        private IModule FindReference(IModule module)
        {
            // Pairs by ModuleID. It returns null when there is no reference pipeline or the module
            // is absent from it, as for a processor just added.
            return ReferencePipeline?.Modules?.FirstOrDefault(m => m.ModuleID == module.ModuleID);
        }

        private void AddProcessorViewModel(Sv2ProcessorViewModel processorViewModel)
        {
            // Subscribed before the add, and every processor's sibling flag is refreshed with the
            // new count afterwards. After construction, the add also triggers UpdateState through
            // CollectionChanged.
            processorViewModel.RemovedSelf += ProcessorViewModel_RemovedSelfHandler;
            processors.Add(processorViewModel);
            Sv2ModuleViewModelBase.UpdateModuleHasSiblings(processors, processors.Count);
        }

        private void ProcessorViewModel_RemovedSelfHandler(object sender, ModuleViewEventArgs e)
        {
            // Unsubscribed first, so a later RemovedSelf from the same view model is not handled
            // again. The removal then fires CollectionChanged, which recomputes the state, and the
            // sibling flags are refreshed with the smaller count.
            e.ModuleViewModel.RemovedSelf -= ProcessorViewModel_RemovedSelfHandler;
            processors.Remove(e.ModuleViewModel as Sv2ProcessorViewModel);
            Sv2ModuleViewModelBase.UpdateModuleHasSiblings(processors, processors.Count);
        }

        /// <summary>
        /// The notification is shared by every observable object, so only the modules of this
        /// pipeline are acted on.
        /// </summary>
        private void ObservablePropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            var module = sender as Sv2ModuleViewModelBase;
            // Modules belong to this pipeline only if their Pipeline reference is this
            // PipelineModel, so view models editing a different Pipeline object are ignored.
            if (module == null || module.Pipeline != PipelineModel)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case nameof(Sv2ModuleViewModelBase.IsSelected):
                    if (module.IsSelected)
                    {
                        // SelectedModule changes before the previous module is cleared. Clearing
                        // it raises this handler again with IsSelected false, and because
                        // selectedModule is already the new module, the else branch leaves the
                        // selection alone.
                        Sv2ModuleViewModelBase previous = selectedModule;
                        SelectedModule = module;
                        if (previous != null && previous != module)
                        {
                            previous.IsSelected = false;
                        }
                    }
                    else if (selectedModule == module)
                    {
                        // Deselecting the current module leaves nothing selected; deselecting any
                        // other module does not touch the selection.
                        SelectedModule = null;
                    }

                    // A module just added is selected: its state now counts.
                    UpdateState();
                    break;

                case nameof(Sv2ModuleViewModelBase.AreSettingsDirty):
                case nameof(Sv2ModuleViewModelBase.HasInvalidSettings):
                    UpdateState();
                    break;
            }
        }

        /// <summary>
        /// The pipeline is dirty when a module (streamers and recorders included) changed or when
        /// modules were added or removed; it is invalid when any module still in it is invalid.
        /// </summary>
        private void UpdateState()
        {
            // Both flags are rebuilt from scratch on every call, and dirty or invalid anywhere
            // makes the whole pipeline so.
            bool dirty = false;
            bool invalid = false;

            foreach (Sv2ModuleViewModelBase module in GetModuleViewModels())
            {
                dirty |= module.AreSettingsDirty;
                invalid |= module.HasInvalidSettings;
            }

            // Sources, encoders, streamers and recorders are walked here because
            // GetModuleViewModels yields only the processors themselves.
            foreach (Sv2ProcessorViewModel processor in processors)
            {
                foreach (Sv2ProcessorSourceViewModel source in processor.VideoSources)
                {
                    dirty |= source.AreSettingsDirty;
                    invalid |= source.HasInvalidSettings;
                }

                foreach (Sv2EncoderViewModel encoder in processor.Encoders)
                {
                    dirty |= encoder.AreSettingsDirty;
                    invalid |= encoder.HasInvalidSettings;

                    // Streamers are cast to the base type so they can be joined with the recorders
                    // into one sequence.
                    foreach (Sv2ModuleViewModelBase output in encoder.Streamers.Cast<Sv2ModuleViewModelBase>().Concat(encoder.Recorders))
                    {
                        dirty |= output.AreSettingsDirty;
                        invalid |= output.HasInvalidSettings;
                    }
                }
            }

            // Catches added or removed modules even when every view model is clean. For example,
            // AddProcessor puts a new ModuleID into PipelineModel.Modules that referenceIds lacks,
            // so the sets differ and the pipeline is dirty. Without a reference pipeline, only the
            // view models' own flags count.
            if (!dirty && ReferencePipeline != null)
            {
                var ids = new HashSet<Guid>(PipelineModel.Modules.Select(m => m.ModuleID));
                var referenceIds = new HashSet<Guid>(ReferencePipeline.Modules.Select(m => m.ModuleID));
                dirty = !ids.SetEquals(referenceIds);
            }

            AreSettingsDirty = dirty;
            HasInvalidSettings = invalid;
        }
    }
}

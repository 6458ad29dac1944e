/*
 * Wraps the unit's microphone input for the pipeline editor. The constructor reads the stored mute
 * and gain for the microphone's port from the dynamic settings while internalUpdate is still true,
 * so loading them sends nothing. After construction, changing Mute starts a request to the unit,
 * and changing Gain queues one with the throttler, which hands it to RequestHandler. UserAction is
 * the only staged setting: it edits the module's Settings and recomputes dirtiness against the
 * reference module. UpdateInformation refreshes signal presence and the gain range from live
 * pipeline information.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using KVMClient;
using QUALETRO.Types;
using Result = Extio3.Types.Result;
using ResultValue = Extio3.Types.ResultValue;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// View model for the unit's microphone input. Whether it is used is staged in the module
    /// settings like the other inputs; mute and gain are live controls sent to the unit at once, not
    /// through Apply.
    /// </summary>
    public class Sv2MicrophoneCaptureViewModel : Sv2ModuleViewModelBase, IIOPortInfo, IUnitInfo
    {
        private readonly MicrophoneCapture microphoneCaptureModule;
        /// <summary>
        /// Set is called with Uuid as its key, and every request the throttler dispatches is handed
        /// to RequestHandler.
        /// </summary>
        private readonly ThrottledSettingsDispatcher gainSettingThrottler;
        private string uuid;
        private UnitUri uri;
        private string portName;
        private double gain;
        private bool mute;
        private int minGain;
        private int maxGain;
        private bool isSignalPresent;
        /// <summary>
        /// Set while values are loaded from the unit, so loading them sends nothing back.
        /// </summary>
        private bool internalUpdate = true;

        public Sv2MicrophoneCaptureViewModel(MicrophoneCapture microphoneCaptureModule, MicrophoneCapture referenceMicrophoneCaptureModule,
            Pipeline pipeline, DynamicSettings dynamicSettings, IUnitInfo unitInfo, DateTime currentDeviceTime)
            : base(microphoneCaptureModule, referenceMicrophoneCaptureModule, pipeline, currentDeviceTime)
        {
            this.microphoneCaptureModule = microphoneCaptureModule;
            gainSettingThrottler = new ThrottledSettingsDispatcher(RequestHandler);

            // Shown one-based; requests use the module's zero-based index.
            PortIndex = microphoneCaptureModule.PortIndex + 1;
            PortName = StringProvider.LoadString("MicrophoneIdentifier");

            // Without unitInfo both stay null and are passed as they are to every mute and gain
            // request.
            Uuid = unitInfo?.Uuid;
            Uri = unitInfo?.Uri;

            // Matched on the module's zero-based index. When no entry exists, Mute stays false and
            // Gain stays 0.
            var settingsForUs = dynamicSettings?.InputsSettings?.FirstOrDefault(o => o.PortIndex == microphoneCaptureModule.PortIndex);
            if (settingsForUs != null)
            {
                Mute = settingsForUs.Mute;
                Gain = settingsForUs.Gain;
            }

            UpdateHasInvalidSettings();
            // Cleared only after loading and the validity update. From here on, setter calls count
            // as user edits and reach the unit.
            internalUpdate = false;
        }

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

        public string PortName
        {
            get { return portName; }
            set
            {
                if (portName != value)
                {
                    portName = value;
                    SignalPropertyChanged(nameof(PortName));
                }
            }
        }

        public int PortIndex { get; private set; }

        public bool IsSignalPresent
        {
            get { return isSignalPresent; }
            set
            {
                if (isSignalPresent != value)
                {
                    isSignalPresent = value;
                    SignalPropertyChanged(nameof(IsSignalPresent));
                }
            }
        }

        /// <summary>
        /// Lives in the module settings, so a change counts against the reference module.
        /// </summary>
        public UserAction UserAction
        {
            get { return microphoneCaptureModule.Settings.UserAction; }
            set
            {
                if (microphoneCaptureModule.Settings.UserAction != value)
                {
                    microphoneCaptureModule.Settings.UserAction = value;
                    SignalPropertyChanged(nameof(UserAction));
                    // IsEnabled is derived from this value, so it is signalled with it. The dirty
                    // and invalid flags are refreshed because the value lives in the staged
                    // settings.
                    SignalPropertyChanged(nameof(IsEnabled));
                    UpdateAreSettingsDirty();
                    UpdateHasInvalidSettings();
                }
            }
        }

        public bool IsEnabled => UserAction == UserAction.Execute;

        public bool IsAudioFrequencyFullyCompatible => true;

        /// <summary>
        /// Sent to the unit at once (off the calling thread) unless it is being loaded.
        /// </summary>
        public bool Mute
        {
            get { return mute; }
            set
            {
                if (mute != value)
                {
                    mute = value;
                    SignalPropertyChanged(nameof(Mute));

                    if (!internalUpdate)
                    {
                        // The task is started and not awaited, so the setter returns at once; the
                        // lambda captures the value just set.
                        Task.Run(async () =>
                        {
                            await UnitAccess.Instance.SV2Controller.SetAudioInputMute(Uuid, Uri, microphoneCaptureModule.PortIndex, value).ConfigureAwait(false);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Sent through the throttler, so dragging the slider does not flood the unit.
        /// </summary>
        public double Gain
        {
            get { return gain; }
            set
            {
                if (gain != value)
                {
                    gain = value;
                    SignalPropertyChanged(nameof(Gain));

                    if (!internalUpdate)
                    {
                        // The cast truncates toward zero, so a slider value of 12.7 is sent as 12
                        // and -3.6 as -3.
                        gainSettingThrottler.Set(Uuid, new AnalogAudioGainRequest(Uri, Uuid, microphoneCaptureModule.PortIndex, (int)value));
                    }
                }
            }
        }

        public int MinGain
        {
            get { return minGain; }
            set
            {
                if (minGain != value)
                {
                    minGain = value;
                    SignalPropertyChanged(nameof(MinGain));
                }
            }
        }

        public int MaxGain
        {
            get { return maxGain; }
            set
            {
                if (maxGain != value)
                {
                    maxGain = value;
                    SignalPropertyChanged(nameof(MaxGain));
                }
            }
        }

        /// <summary>
        /// The microphone is a fixed input of the unit and cannot be removed.
        /// </summary>
        public override void RemoveSelf()
        {
            throw new InvalidOperationException("Microphone capture modules can't be user-deleted");
        }

        public override void UpdateInformation(IPipelineInformation info, DateTime currentDeviceTime)
        {
            base.UpdateInformation(info, currentDeviceTime);

            if (info?.InputsInformation == null)
            {
                return;
            }

            var inputInformation = info.InputsInformation.FirstOrDefault(i => i.PortIndex == microphoneCaptureModule.PortIndex);
            // When the list has no entry for this port, the signal reads false and both limits 0.
            // A missing InputsInformation list returns above and leaves the previous values.
            IsSignalPresent = inputInformation?.IsAudioSignalPresent ?? false;
            MinGain = inputInformation?.MinGain ?? 0;
            MaxGain = inputInformation?.MaxGain ?? 0;
        }

        protected override void UpdateHasInvalidSettings()
        {
            // The microphone has no setting that can be invalid, so the local flag is always
            // false.
            HasLocalInvalidSettings = false;
        }

        protected override void UpdateAreSettingsDirty()
        {
            // A module with no reference is new and counts as dirty; otherwise the two Settings
            // are compared with the != operator of their type.
            AreLocalSettingsDirty = ReferenceModule == null || microphoneCaptureModule.Settings != ((MicrophoneCapture)ReferenceModule).Settings;
        }

        private async Task<Result> RequestHandler(ISettingsRequestBase baseSettingsRequest)
        {
            // Only gain requests are expected here; any other request yields an Error result named
            // after this method.
            var gainRequest = baseSettingsRequest as AnalogAudioGainRequest;
            if (gainRequest == null)
            {
                return new Result(ResultValue.Error, nameof(RequestHandler));
            }

            // Uuid and port come from the request and Uri from this view model. Only the first
            // item of the returned pair goes back to the throttler.
            var result = await UnitAccess.Instance.SV2Controller.SetAudioInputGain(gainRequest.Uuid, Uri, gainRequest.PortIndex, gainRequest.Gain).ConfigureAwait(false);
            return result.Item1;
        }
    }
}

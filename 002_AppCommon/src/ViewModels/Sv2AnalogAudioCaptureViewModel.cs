/*
 * View model for one analog audio input of a unit, binding its gain, mute, signal state and
 * connector name to the UI and sending changes to the controller. The constructor raises an
 * internal-update flag while it seeds mute and gain from the stored dynamic settings, so those
 * initial values are not sent back to the unit. UpdateInformation then fills the gain range in raw
 * units and in dB, and derives the step used to turn a raw gain into dB. User gain changes go
 * through a throttled dispatcher whose handler calls the controller, while mute changes call the
 * controller directly on a background task. Connector-name edits are compared with a reference
 * copy to drive the dirty flag.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using QUALETRO;
using QUALETRO.Types;
using KVMClient;
using Result = Extio3.Types.Result;
using ResultValue = Extio3.Types.ResultValue;

namespace AppCommon.ViewModels
{
    public class Sv2AnalogAudioCaptureViewModel : Sv2ModuleViewModelBase, IIOPortInfo, IUnitInfo
    {
        private string uuid;
        private UnitUri uri;
        /// <summary>
        /// Module this view model edits; its PortIndex selects the controller port, the dynamic
        /// settings entry and the connector-name slot.
        /// </summary>
        private AnalogAudioCapture analogAudioCaptureModule;
        /// <summary>
        /// Working copy of the connector names, edited through AnalogAudioInputName and compared
        /// with referenceConnectorIdentifiers to decide dirtiness.
        /// </summary>
        private ConnectorIdentifiers connectorIdentifiers;
        private ConnectorIdentifiers referenceConnectorIdentifiers;
        private string portName;
        private string fixedName;
        private double gain;
        private double currentGainInDb;
        private bool mute;
        private int minGain;
        private int maxGain;
        private double minGainInDb;
        private double maxGainInDb;
        private double gainStep;
        private double tickFrequency;
        private bool isSignalPresent;
        /// <summary>
        /// Set by the first UpdateInformation call, so the device's CurrentGainInDb is read once
        /// and later values come from ComputeGainInDb.
        /// </summary>
        private bool firstInfoUpdateDone;
        private ThrottledSettingsDispatcher gainSettingThrottler;
        /// <summary>
        /// True only while the constructor runs; it keeps the Gain and Mute setters and
        /// RequestHandler from sending the seeded values to the controller.
        /// </summary>
        private bool internalUpdate;
        /// <summary>
        /// Count of VideoCapture modules in the pipeline, subtracted from the port index to number
        /// the audio inputs from zero.
        /// </summary>
        private int numberOfVideoCapture;

        #region IIOPortInfo
        public string Uuid
        {
            get { return uuid; }
            set
            {
                if (value == uuid)
                    return;
                uuid = value;
                SignalPropertyChanged(nameof(Uuid));
            }
        }
        public UnitUri Uri
        {
            get { return uri; }
            set
            {
                if (value == uri)
                    return;
                uri = value;
                SignalPropertyChanged(nameof(Uri));
            }
        }
        public string PortName
        {
            get { return portName; }
            set
            {
                if (portName == value)
                    return;
                portName = value;
                SignalPropertyChanged(nameof(PortName));
            }
        }
        public string FixedName
        {
            get { return fixedName; }
            set
            {
                if (fixedName == value)
                    return;
                fixedName = value;
                SignalPropertyChanged(nameof(FixedName));
            }
        }
        #endregion

        #region Public Properties
        public double Gain
        {
            get => gain;
            set
            {
                if (gain != value)
                {
                    gain = value;

                    // current gain in Db is not calculated with exactness at this moment
                    // users can set the gain in steps of 0.5 dB to values different than what the controller expects
                    // approximate this here temporarily until the controller returns us the real values
                    CurrentGainInDb = ComputeGainInDb(value);

                    SignalPropertyChanged(nameof(Gain));

                    // The request is keyed by Uuid in the throttler, and the gain is cast to int,
                    // so 12.7 is sent as 12.
                    if (!internalUpdate)
                        gainSettingThrottler?.Set(Uuid, new AnalogAudioGainRequest(Uri, Uuid, analogAudioCaptureModule.PortIndex, (int)value));
                }
            }
        }
        public double CurrentGainInDb
        {
            get => currentGainInDb;
            set
            {
                if (value != currentGainInDb)
                {
                    currentGainInDb = value;
                    SignalPropertyChanged(nameof(CurrentGainInDb));
                }
            }
        }
        public bool Mute
        {
            get => mute;
            set
            {
                if (mute != value)
                {
                    mute = value;
                            
                    SignalPropertyChanged(nameof(Mute));

                    // Runs on a thread-pool task so the setter returns without waiting for the
                    // controller; the flag is read when the task runs.
                    Task.Run(async () =>
                    {
                        var controller = UnitAccess.Instance.SV2Controller;
                        if (!internalUpdate)
                            await controller.SetAudioInputMute(Uuid, Uri, analogAudioCaptureModule.PortIndex, value).ConfigureAwait(false);
                    });
                }
            }
        }
        public int MinGain
        {
            get => minGain;
            set
            {
                if (value == minGain)
                    return;
                minGain = value;
                SignalPropertyChanged(nameof(MinGain));
            }
        }
        public int MaxGain
        {
            get => maxGain;
            set
            {
                if (value == maxGain)
                    return;
                maxGain = value;
                SignalPropertyChanged(nameof(MaxGain));
            }
        }
        public double MinGainInDb
        {
            get => minGainInDb;
            set
            {
                if (value == minGainInDb)
                    return;
                minGainInDb = value;
                SignalPropertyChanged(nameof(MinGainInDb));
            }
        }
        public double MaxGainInDb
        {
            get => maxGainInDb;
            set
            {
                if (value == maxGainInDb)
                    return;
                maxGainInDb = value;
                SignalPropertyChanged(nameof(MaxGainInDb));
            }
        }
        public double GainStep
        {
            get => gainStep;
            set
            {
                if (value == gainStep)
                    return;
                gainStep = value;
                SignalPropertyChanged(nameof(GainStep));
            }
        }
        public double TickFrequency
        {
            get => tickFrequency;
            set
            {
                if (value == tickFrequency)
                    return;
                tickFrequency = value;
                SignalPropertyChanged(nameof(TickFrequency));
            }
        }
        public bool IsSignalPresent
        {
            get => isSignalPresent;
            set
            {
                if (isSignalPresent == value)
                    return;
                isSignalPresent = value;
                SignalPropertyChanged(nameof(IsSignalPresent));
            }
        }
        /// <summary>
        /// One-based port number for display, set once in the constructor from the module's
        /// zero-based PortIndex.
        /// </summary>
        public int PortIndex { get; private set; }
        #endregion

        public string AnalogAudioInputName
        {
            get
            {
                // Ports 2 and 4 share the first name slot and 3 and 5 share the second; 6 uses the
                // third, and every other index falls to the fourth.
                switch (analogAudioCaptureModule.PortIndex)
                {
                    case 2:
                    case 4:
                        return connectorIdentifiers.AnalogAudioInput1;
                    case 3:
                    case 5:
                        return connectorIdentifiers.AnalogAudioInput2;
                    case 6:
                        return connectorIdentifiers.AnalogAudioInput3;
                    default:
                        return connectorIdentifiers.AnalogAudioInput4;
                }
            }
            set
            {
                bool hasChanged = false;
                switch (analogAudioCaptureModule.PortIndex)
                {
                    case 2:
                    case 4:
                        if (connectorIdentifiers.AnalogAudioInput1 != value)
                        {
                            connectorIdentifiers.AnalogAudioInput1 = value;
                            hasChanged = true;
                        }
                        break;
                    case 3:
                    case 5:
                        if (connectorIdentifiers.AnalogAudioInput2 != value)
                        {
                            connectorIdentifiers.AnalogAudioInput2 = value;
                            hasChanged = true;
                        }
                        break;
                    case 6:
                        if (connectorIdentifiers.AnalogAudioInput3 != value)
                        {
                            connectorIdentifiers.AnalogAudioInput3 = value;
                            hasChanged = true;
                        }
                        break;
                    default:
                        if (connectorIdentifiers.AnalogAudioInput4 != value)
                        {
                            connectorIdentifiers.AnalogAudioInput4 = value;
                            hasChanged = true;
                        }
                        break;
                }
                // Skips notifications and the dirty, validity and effective-name updates when the
                // slot already held this value.
                if (!hasChanged)
                    return;
                SignalPropertyChanged(nameof(AnalogAudioInputName));

                UpdateAreSettingsDirty();
                UpdateHasInvalidSettings();
                // Keeps PortName in step, falling back to the default format when the new name is
                // blank.
                UpdateEffectiveAnalogInputName();
            }
        }

        public UserAction UserAction
        {
            get { return analogAudioCaptureModule.Settings.UserAction; }
            set
            {
                if (value == analogAudioCaptureModule.Settings.UserAction)
                    return;
                analogAudioCaptureModule.Settings.UserAction = value;

                SignalPropertyChanged(nameof(UserAction));
                SignalPropertyChanged(nameof(IsEnabled));

                UpdateAreSettingsDirty();
                UpdateHasInvalidSettings();
            }
        }
        /// <summary>
        /// Reads through UserAction, which is why the UserAction setter also raises a change for
        /// IsEnabled.
        /// </summary>
        public bool IsEnabled => UserAction == UserAction.Execute;//enabled in case of execute state and disabled in case of standby

        public bool IsAudioFrequencyFullyCompatible => true;

        public Sv2AnalogAudioCaptureViewModel(AnalogAudioCapture analogAudioCaptureModule, AnalogAudioCapture referenceAnalogAudioCaptureModule, 
            Pipeline pipeline, DynamicSettings dynamicSettings, ConnectorIdentifiers connectorIdentifiers, 
            ConnectorIdentifiers referenceConnectorIdentifiers, IUnitInfo unitInfo, DateTime currentDeviceTime)
            : base(analogAudioCaptureModule, referenceAnalogAudioCaptureModule, pipeline, currentDeviceTime)
        {
            internalUpdate = true;

            this.analogAudioCaptureModule = analogAudioCaptureModule;
            this.connectorIdentifiers = connectorIdentifiers;
            this.referenceConnectorIdentifiers = referenceConnectorIdentifiers;
            gainSettingThrottler = new ThrottledSettingsDispatcher(RequestHandler);

            PortIndex = analogAudioCaptureModule.PortIndex + 1;//used for display and starts at 1

            // Video capture modules come before the audio inputs in the port numbering, so this
            // count turns a port index into an audio input number.
            numberOfVideoCapture = pipeline.Modules.Count(m => m is VideoCapture);

            UpdateHasInvalidSettings();
            UpdateEffectiveAnalogInputName();

            var fixedNameFormat = StringProvider.LoadString("AnalogAudioInputIdentifierDefaultFormat");
            // For example, a module at PortIndex 2 in a pipeline with two video captures has
            // display PortIndex 3, so the format gets 3 - 2 = 1.
            FixedName = String.Format(fixedNameFormat, PortIndex - numberOfVideoCapture);

            Uuid = unitInfo.Uuid;
            Uri = unitInfo.Uri;

            // Either the settings or their inputs list may be absent; then mute and gain keep
            // their defaults of false and 0.
            var settingsForUs = dynamicSettings?.InputsSettings?.FirstOrDefault(o => o.PortIndex == analogAudioCaptureModule.PortIndex);
            if (settingsForUs != null)
            {
                Mute = settingsForUs.Mute;
                // Setting Gain here also computes CurrentGainInDb, which gives 0 since the dB
                // range is not known yet.
                Gain = settingsForUs.Gain;
            }

            internalUpdate = false;
        }
        public override void RemoveSelf()
        {
            // Analog inputs are fixed to the hardware, so removal always throws rather than doing
            // nothing.
            throw new InvalidOperationException("Analog audio capture modules can't be user-deleted");
        }

        public override void UpdateInformation(IPipelineInformation info, DateTime currentDeviceTime)
        {
            base.UpdateInformation(info, currentDeviceTime);

            // With no inputs information the current values stay as they were; if the list exists
            // but has no entry for this port, they are reset to false and 0 below.
            if (info?.InputsInformation == null)
                return;

            var iInfo = info?.InputsInformation.FirstOrDefault(i => i.PortIndex == analogAudioCaptureModule.PortIndex);

            IsSignalPresent = iInfo?.IsAudioSignalPresent ?? false;

            MinGain = iInfo?.MinGain ?? 0;
            MaxGain = iInfo?.MaxGain ?? 0;

            MinGainInDb = iInfo?.MinGainInDb ?? 0;
            MaxGainInDb = iInfo?.MaxGainInDb ?? 0;
            // Later updates leave CurrentGainInDb alone so the locally computed value from the
            // Gain setter is not overwritten.
            if (!firstInfoUpdateDone)
            {
                firstInfoUpdateDone = true;
                CurrentGainInDb = iInfo?.CurrentGainInDb ?? 0;
            }

            // dB per raw gain unit; for example, raw 0 to 100 over -20 to 30 dB gives 50 / 100 =
            // 0.5. When MaxGain equals MinGain the divisor is zero and the double result is not
            // finite.
            GainStep = (MaxGainInDb - MinGainInDb) / (MaxGain - MinGain);
            // The raw range divided by 10 is integer division, so 100 gives 10 and a tick of 50 /
            // 10 = 5 dB, while 95 truncates to 9.
            TickFrequency = (MaxGainInDb - MinGainInDb) / ((MaxGain - MinGain) / 10);
        }
        /// <summary>
        /// Replaces only the reference copy, for example after the names have been saved, so the
        /// working names stay and dirtiness is recomputed against the new baseline.
        /// </summary>
        public void UpdateConnectorIdentifiers(ConnectorIdentifiers connectorIdentifiers)
        {
            referenceConnectorIdentifiers = connectorIdentifiers;
            
            UpdateAreSettingsDirty();
            UpdateHasInvalidSettings();
        }

        protected override void UpdateHasInvalidSettings()
        {
            // This module has no settings that can be invalid, so the local flag is always
            // cleared.
            HasLocalInvalidSettings = false;
        }
        protected override void UpdateAreSettingsDirty()
        {
            bool connectorIdentifiersDirty = false;
            if (referenceConnectorIdentifiers != null)
                switch (analogAudioCaptureModule.PortIndex - numberOfVideoCapture)
                {
                    case 0:
                        connectorIdentifiersDirty = connectorIdentifiers.AnalogAudioInput1 != referenceConnectorIdentifiers.AnalogAudioInput1;
                        break;
                    case 1:
                        connectorIdentifiersDirty = connectorIdentifiers.AnalogAudioInput2 != referenceConnectorIdentifiers.AnalogAudioInput2;
                        break;
                    case 2:
                        connectorIdentifiersDirty = connectorIdentifiers.AnalogAudioInput3 != referenceConnectorIdentifiers.AnalogAudioInput3;
                        break;
                    case 3:
                        connectorIdentifiersDirty = connectorIdentifiers.AnalogAudioInput4 != referenceConnectorIdentifiers.AnalogAudioInput4;
                        break;
                }

            // Also dirty when there is no reference module, or when the module's Settings differ
            // from the reference's under the Settings type's != operator.
            AreLocalSettingsDirty = connectorIdentifiersDirty || ReferenceModule == null || analogAudioCaptureModule.Settings != ((AnalogAudioCapture)ReferenceModule).Settings;
        }

        private void UpdateEffectiveAnalogInputName()
        {
            var name = AnalogAudioInputName;
            if (String.IsNullOrWhiteSpace(name))
            {
                var nameFormat = StringProvider.LoadString("AnalogAudioInputIdentifierDefaultFormat");
                // Uses the same format and number as FixedName, so a blank name shows the default.
                PortName = String.Format(nameFormat, PortIndex - numberOfVideoCapture);
            }
            else
                PortName = name;
        }
        /// <summary>
        /// Handler given to the gain throttler; it returns an error result, rather than throwing,
        /// during the constructor and for request types other than AnalogAudioGainRequest.
        /// </summary>
        private async Task<Result> RequestHandler(ISettingsRequestBase baseSettingsRequest)
        {
            if (internalUpdate)
                return new Result(ResultValue.Error);

            var returnValue = new Result(ResultValue.Error, "RequestHandler");

            var analogAudioGainRequest = baseSettingsRequest as AnalogAudioGainRequest;
            if (analogAudioGainRequest != null)
            {
                var result = await UnitAccess.Instance.SV2Controller.SetAudioInputGain(
                    analogAudioGainRequest.Uuid,
                    analogAudioGainRequest.Uri,
                    analogAudioGainRequest.PortIndex,
                    analogAudioGainRequest.Gain).ConfigureAwait(false);
                // Only the result part of the controller's tuple is passed back to the dispatcher.
                returnValue = result.Item1;
            }

            return returnValue;
        }

        /// <summary>
        /// Linear map from raw gain to dB. For example, with MinGain 0, MinGainInDb -20 and
        /// GainStep 0.5, a gain of 40 gives -20 + 40 * 0.5 = 0 dB.
        /// </summary>
        private double ComputeGainInDb(double gain)
        {
            return MinGainInDb + (gain - MinGain) * GainStep;
        }
    }
}

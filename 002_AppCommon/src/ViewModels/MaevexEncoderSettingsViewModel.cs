/*
 * Backs an encoder settings page: it copies an encoder unit's settings snapshot into
 * change-notifying properties, validates them, tracks which differ from the unit, and sends them
 * back. Synchronize loads the latest snapshot with InternalUpdate raised, so the setters skip
 * their dirtiness checks, and then recomputes once at the end. Each user edit goes through a
 * setter that raises the change and reruns UpdateDirtiness, which compares every property with
 * LatestSnapshot through AreSettingsDirty; validated fields also rebuild the InvalidProperty and
 * WarningProperty masks. ApplyAsync writes the properties into a deep copy of the snapshot
 * settings, sends it through the Maevex controller and resynchronizes. UnitSnapshotUpdateHandler
 * adopts pushed snapshots, or defers them when unapplied edits exist. ActivateViewModel must run
 * first so that LatestSnapshot is set and pushes are registered.
 */
using System;
using System.Linq;
using System.Net;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using Maevex.Types;
using KVMClient;
using UserPrivileges = Extio3.Types.UserPrivileges;
using AppCommon.Util;
using System.Windows;
using App.Common;
using App.Common.Util;

namespace AppCommon.ViewModels
{
    public class MaevexEncoderSettingsViewModel:MaevexDeviceSettingsViewModel
    {
        #region Static and constants
        /// <summary>
        /// One bit per validation failure. UpdateHasInvalidSettings ORs every failing check into
        /// one mask, so several failures are reported together, and HasInvalidSettings is true
        /// whenever the mask is not None. Bits 0 to 23 are in use, so the mask fits the default int
        /// underlying type.
        /// </summary>
        [Flags]
        public enum InvalidProperty
        {
            None                                     = 0,
            FriendlyName_Empty                       = 1 << 0,
            FriendlyName_InvalidChar                 = 1 << 1,
            /// <summary>
            /// The four network bits are tested only when the first Ethernet interface uses a
            /// static address. AddressNotInSubnet is tested only when the address, gateway and mask
            /// all parsed.
            /// </summary>
            Network_InvalidStaticIpv4Address         = 1 << 2,
            Network_InvalidStaticIpv4Gateway         = 1 << 3,
            Network_InvalidStaticIpv4NetMask         = 1 << 4,
            Network_AddressNotInSubnet               = 1 << 5,
            DateTime_HasInvalidSettings              = 1 << 6,
            EncodingSizeWidth_Invalid                = 1 << 7,
            EncodingSizeHeight_Invalid               = 1 << 8,
            TargetBitRate_Invalid                    = 1 << 9,
            IFrameInterval_Invalid                   = 1 << 10,
            PFrameInterval_Invalid                   = 1 << 11,
            /// <summary>
            /// The RTSP path bits exclude each other: length is checked first, and characters are
            /// checked only when the length is acceptable.
            /// </summary>
            RtspStreamAddressPath_TooLong            = 1 << 12,
            RtspStreamAddressPath_InvalidChar        = 1 << 13,
            /// <summary>
            /// The multicast bits apply only while recording is disabled, because the stream
            /// address is checked and sent only then. InvalidFormat and InvalidRange exclude each
            /// other.
            /// </summary>
            MulticastAddress_InvalidFormat           = 1 << 14,
            MulticastAddress_InvalidRange            = 1 << 15,
            /// <summary>
            /// The recording path bits come from ValidateRecordingPath, which returns at most one
            /// of the three. They are checked only while recording is enabled.
            /// </summary>
            RecordingPath_Empty                      = 1 << 16,
            RecordingPath_InvalidChar                = 1 << 17,
            RecordingPath_InvalidPath                = 1 << 18,
            /// <summary>
            /// The file name prefix bits come from ValidateFileNamePrefix; an empty or whitespace
            /// prefix sets neither.
            /// </summary>
            FileNamePrefix_InvalidChar               = 1 << 19,
            FileNamePrefix_TooLong                   = 1 << 20,
            MaxFileDuration_InvalidDuration          = 1 << 21,
            DelayedDuration_InvalidDuration          = 1 << 22,
            /// <summary>
            /// Set in Conduit RS232 mode when no target is chosen, when the target has no address,
            /// or when the target does not itself report conduit mode.
            /// </summary>
            RS232_TargetInvalid                      = 1 << 23
        }

        /// <summary>
        /// Warnings block nothing in this class. UpdateHasWarningSettings rebuilds the mask and
        /// sets HasWarningSettings whenever any bit is present.
        /// </summary>
        [Flags]
        public enum WarningProperty
        {
            None                                     = 0,
            /// <summary>
            /// Raised whenever the base class reports the network settings as dirty.
            /// </summary>
            Network_ChangeRequireReboot              = 1 << 0,
            /// <summary>
            /// Raised through DelayedRecordingIntervalIsOver, which the periodic timer handler sets
            /// once the delayed recording window has ended.
            /// </summary>
            DelayedRecording_IntervalIsOver          = 1 << 1
        }

        /// <summary>
        /// The limits are in the same unit as EncodingTargetBitRate, which is the unit's
        /// TargetBitrate divided by 1000. Validation rounds the distance from each limit to one
        /// decimal, so 25.04 still passes while 25.1 fails.
        /// </summary>
        public const double MaximumEncoderBitRate    = 25.0; //25Mbps
        public const double MinimumEncoderBitRate    = 0.1;  //100Kbps


        /// <summary>
        /// Absolute frame size bounds. MinFrameWidth and the other three bound properties are
        /// clamped into them. A forced width must also be a multiple of FrameWidthIncrement, and a
        /// height a multiple of FrameHeightIncrement. For example, a width of 1000 fails (1000 % 16
        /// = 8) while 1008 passes.
        /// </summary>
        public const Int32 LimitMinFrameWidth        = 128;
        public const Int32 LimitMaxFrameWidth        = 1920;
        public const Int32 LimitMinFrameHeight       = 96;
        public const Int32 LimitMaxFrameHeight       = 1200;
        public const Int32 FrameWidthIncrement       = 16;
        public const Int32 FrameHeightIncrement      = 2;

        /// <summary>
        /// Bounds for the I-frame interval. For variable bit rate, the lower bound is raised to
        /// EncodingMinimumIFrameInterval when that is larger.
        /// </summary>
        public const Int32 MinimumGopLength          = 2;
        public const Int32 MaximumGopLength          = 600;

        /// <summary>
        /// Lower bound for the P-frame interval. It is also the floor of the interval's upper bound
        /// and the base of the +5 cap in UpdateGopLimitValues.
        /// </summary>
        public const Int32 MinimumPFrameInterval     = 1;

        private static readonly char[] InvalidPathCharacters     = new char[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };
        /// <summary>
        /// Whitelist for the RTSP stream path: ASCII digits and letters only. Any other character,
        /// including '/', '-' or '_', marks the path invalid.
        /// </summary>
        private static readonly char[] AllowedPathSuffixChars    = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();

        /// <summary>
        /// Static lists shared by all instances, each filled with every value the enum defines.
        /// </summary>
        private static ObservableCollection<CaptureFpsDivider>    availableCaptureFpsDividers = new ObservableCollection<CaptureFpsDivider>(Enum.GetValues(typeof(CaptureFpsDivider)) as CaptureFpsDivider[]);
        private static ObservableCollection<EncodingPreset>        availableEncodingPresets = new ObservableCollection<EncodingPreset>(Enum.GetValues(typeof(EncodingPreset)) as EncodingPreset[]);

        #endregion

        #region private fields
        /// <summary>
        /// Drives DelayedRecordingTimer_Elapsed. Synchronize starts it and attaches the handler;
        /// Reset stops it and detaches the handler.
        /// </summary>
        private PortableTimer delayedRecordingTimer = new PortableTimer(1000);

        private EncoderState                        state;

        private bool                                enableEncoding;

        private AudioInPort                         captureAudioInPort;
        private AudioBitrate                        captureAudioBitRate;
        private AudioSamplingRate                   captureAudioSamplingRate;
        private CaptureFpsDivider                   captureHdmiFpsDivisor;
        private bool                                captureStopOnSignalLoss;
        private int                                 captureStopOnSignalLossDelay;

        private bool                                videoOutUsePassThrough; //pass through current video in
        /// <summary>
        /// Kept as the opposite of videoOutUsePassThrough by the two coupled setters.
        /// </summary>
        private bool                                videoOutUseCustomSettings;

        /// <summary>
        /// Kept as text so an invalid entry can stay in the field; it is parsed only during
        /// validation.
        /// </summary>
        private string                              multicastIpAddress;
        private int                                 multiCastTimeToLive;

        /// <summary>
        /// When false, the unit encodes at the capture size, and the width and height below are
        /// neither validated, compared nor sent.
        /// </summary>
        private bool                                encodingForceFrameSize;
        private int                                 encodingFrameSizeWidth;
        private int                                 encodingFrameSizeHeight;
        /// <summary>
        /// In units of the unit's TargetBitrate divided by 1000. Synchronize divides by 1000, and
        /// ApplyAsync multiplies back and truncates to an integer, so 4.5 becomes 4500.
        /// </summary>
        private double                              encodingTargetBitRate;
        private EncodingPreset                      encodingStrategy;
        private BitRateEncodingType                 encodingBitRateType;
        /// <summary>
        /// encodingUseCBR and encodingUseVBR are two boolean views of encodingBitRateType, kept
        /// opposite to each other by the coupled setters.
        /// </summary>
        private bool                                encodingUseCBR;
        private bool                                encodingUseVBR;
        private bool                                encodingAllowFillBits;

        private int                                 encodingGopIFrameInterval;
        private int                                 encodingGopPFrameInterval;
        private int                                 encodingRateCtrlQpMinI;
        private int                                 encodingRateCtrlQpMaxI;
        private int                                 encodingRateCtrlQpMinP;
        private int                                 encodingRateCtrlQpMaxP;
        private int                                 encodingRateQpMinB;
        private int                                 encodingRateCtrlQpMaxB;
        private int                                 encodingBFrameGridLength;
        private int                                 encodingSecondBFrameGridLength;
        private int                                 encodingSecondPFrameGridLength;
        private int                                 encodingMaximumPFrameInterval;
        private int                                 encodingMinimumIFrameInterval;

        private DisplayOutputPort                   displayOutputPortInUse;
        private VideoParameters                     outputVideoParameters;

        private bool                                recordingEnable;
        /// <summary>
        /// Backs RecordingScheduled, which is recomputed from the unit state on every snapshot
        /// update that carries settings.
        /// </summary>
        private bool                                recordingHasBeenScheduled;
        private string                              recordingFilePrefix;
        private string                              recordingNetworkPath;
        private bool                                recordingIsDelayed;
        /// <summary>
        /// Synchronize fills this from the unit. When the unit has no start time, it uses the
        /// current local time truncated to the minute.
        /// </summary>
        private DateTime                            recordingDelayedStartTime;
        private bool                                delayedRecordingIntervalIsOver; 
        /// <summary>
        /// Credentials for the recording network share. They are never read from the unit and are
        /// sent only as extra data on apply. They are cleared after a fully successful apply and on
        /// Reset after a synchronization.
        /// </summary>
        private string                              networkRecordingUserName;
        private string                              networkRecordingPassword;

        private string                              rtspStreamAddressPath;
        private int                                 rtspStreamAddressPort;
        /// <summary>
        /// Derived display value, rebuilt by UpdateFullStreamAddress whenever the path or port
        /// changes.
        /// </summary>
        private string                              fullRtspStreamAddress;
        private StreamAction                        action;

        private Rs232DecoderTargetViewModel         rs232TargetDecoder;

        /// <summary>
        /// Choices offered by the pickers. These lists are per instance; the fps divider, preset
        /// and video parameter lists are static.
        /// </summary>
        private ObservableCollection<DisplayOutputPort>         availableOutputPorts    = new ObservableCollection<DisplayOutputPort>() { DisplayOutputPort.None, DisplayOutputPort.Hdmi, DisplayOutputPort.Vga, DisplayOutputPort.Both };
        private ObservableCollection<AudioInPort>               availableAudioInPorts   = new ObservableCollection<AudioInPort>() { AudioInPort.Hdmi, AudioInPort.Analog, AudioInPort.None };
        private ObservableCollection<AudioSamplingRate>         availableAudioSamplingRates = new ObservableCollection<AudioSamplingRate>() { AudioSamplingRate.SR_44_1KHZ, AudioSamplingRate.SR_48KHZ, AudioSamplingRate.SR_32KHZ };
        private ObservableCollection<AudioBitrate>              availableAudioEncodingBitRates = new ObservableCollection<AudioBitrate>() { AudioBitrate.Bitrate_16_Bits, AudioBitrate.Bitrate_24_Bits, AudioBitrate.Bitrate_20_Bits, AudioBitrate.Bitrate_12_Bits };
        /// <summary>
        /// Static, yet every constructor replaces it. All instances therefore expose the list given
        /// to the most recently constructed instance.
        /// </summary>
        private static ObservableCollection<VideoParameters>    availableVideoParameters;
        /// <summary>
        /// Hours run 0 to 23, and minutes and seconds 0 to 59, built with Enumerable.Range(start,
        /// count).
        /// </summary>
        private ObservableCollection<Int32>                     hoursRange              = new ObservableCollection<int>(Enumerable.Range(0, 24));
        private ObservableCollection<Int32>                     minutesRange            = new ObservableCollection<int>(Enumerable.Range(0, 60));
        private ObservableCollection<Int32>                     secondsRange            = new ObservableCollection<int>(Enumerable.Range(0, 60));

        /// <summary>
        /// Live input information refreshed from EncoderInfoData. Their setters do not mark the
        /// page dirty, because these values are never sent.
        /// </summary>
        private VideoMode                                       hdmiInVideoMode;
        private bool                                            hdmiInVideoPresent;

        private Rs232DecoderTargetsViewModel                    rs232DecoderTargetsViewModel;

        /// <summary>
        /// Current frame size bounds, starting at the absolute limits. UpdateFrameSizeValues
        /// narrows the maximums to the input signal.
        /// </summary>
        private int minFrameWidth = LimitMinFrameWidth;
        private int maxFrameWidth = LimitMaxFrameWidth;
        private int minFrameHeight = LimitMinFrameHeight;
        private int maxFrameHeight = LimitMaxFrameHeight;

        /// <summary>
        /// isEncodingDirty covers only encoding-related differences plus the encoder start/stop
        /// switch. hasProcessingInvalidProperties is true when a failure touches capture size, bit
        /// rate, GOP, streaming address or recording duration values. It stays false for naming,
        /// network, date, recording path, prefix or RS232 failures.
        /// </summary>
        private bool isEncodingDirty                = false;
        private bool hasProcessingInvalidProperties = false;

        private InvalidProperty invalidProperties   = InvalidProperty.None;
        private WarningProperty warningProperties   = WarningProperty.None;
        #endregion

        /// <summary>
        /// ApplyAsync raises this with true when it starts and with false on every exit path.
        /// </summary>
        public event EventHandler<WaitIndicatorRequestedEventArgs> WaitIndicatorRequested;
        #region public properties

        #region Encoder Settings
        /// <summary>
        /// Reported encoder state. Besides notifying, the setter recomputes CanStart (true only for
        /// Ready) and CanStop (true for Paused, Recording or Monitoring).
        /// </summary>
        public EncoderState State
        {
            get { return state; }
            set
            {
                if (value != state)
                {
                    state = value;
                    CanStart = value == EncoderState.Ready;
                    CanStop = value == EncoderState.Paused || value == EncoderState.Recording || value == EncoderState.Monitoring;
                    SignalPropertyChanged("State");
                    UpdateDirtiness();
                }
            }
        }

        /// <summary>
        /// True when the unit's stream action is Start. ApplyAsync maps it back to Start or Stop,
        /// but a pending delayed recording overrides it with Stop.
        /// </summary>
        public bool EnableEncoding
        {
            get { return enableEncoding; }
            set
            {
                if (value != enableEncoding)
                {
                    enableEncoding = value;
                    SignalPropertyChanged("EnableEncoding");
                    UpdateDirtiness();
                }
            }
        }

        #region Capture Settings

        /// <summary>
        /// The port is always sent and compared; which audio attributes follow depends on the port
        /// chosen.
        /// </summary>
        public AudioInPort  CaptureAudioInPort
        {
            get { return captureAudioInPort; }
            set
            {
                if (value != captureAudioInPort)
                {
                    captureAudioInPort = value;
                    SignalPropertyChanged("CaptureAudioInPort");
                    UpdateDirtiness();
                }
            }
        }

        /// <summary>
        /// Sent and compared only when the audio port is not None.
        /// </summary>
        public AudioBitrate CaptureAudioBitRate
        {
            get { return captureAudioBitRate; }
            set
            {
                if (value != captureAudioBitRate)
                {
                    captureAudioBitRate = value;
                    SignalPropertyChanged("CaptureAudioBitRate");
                    UpdateDirtiness();
                }
            }
        }

        /// <summary>
        /// Sent and compared only for the Analog port.
        /// </summary>
        public AudioSamplingRate    CaptureAudioSamplingRate
        {
            get { return captureAudioSamplingRate; }
            set
            {
                if (value != captureAudioSamplingRate)
                {
                    captureAudioSamplingRate = value;
                    SignalPropertyChanged("CaptureAudioSamplingRate");
                    UpdateDirtiness();
                }
            }
        }

        public CaptureFpsDivider    CaptureHdmiFpsDivisor
        {
            get { return captureHdmiFpsDivisor; }
            set
            {
                if (value != captureHdmiFpsDivisor)
                {
                    captureHdmiFpsDivisor = value;
                    SignalPropertyChanged("CaptureHdmiFpsDivisor");
                    UpdateDirtiness();
                }
            }
        }

        public bool                 CaptureStopOnSignalLoss
        {
            get { return captureStopOnSignalLoss; }
            set
            {
                if (value != captureStopOnSignalLoss)
                {
                    captureStopOnSignalLoss = value;
                    SignalPropertyChanged("CaptureStopOnSignalLoss");
                    UpdateDirtiness();
                }
            }
        }

        /// <summary>
        /// Sent and compared only while CaptureStopOnSignalLoss is true; otherwise the unit keeps
        /// its own value.
        /// </summary>
        public int                  CaptureStopOnSignalLossDelay
        {
            get { return captureStopOnSignalLossDelay; }
            set
            {
                if (value != captureStopOnSignalLossDelay)
                {
                    captureStopOnSignalLossDelay = value;
                    SignalPropertyChanged("CaptureStopOnSignalLossDelay");
                    UpdateDirtiness();
                }
            }
        }

        #endregion

        #region Video Output Settings

        /// <summary>
        /// Setting this also sets VideoOutUseCustomSettings to the opposite value. That setter
        /// assigns this property back, which the equality check stops, so the pair always holds
        /// opposite values.
        /// </summary>
        public bool VideoOutUsePassThrough
        {
            get { return videoOutUsePassThrough; }
            set
            {
                if (value != videoOutUsePassThrough)
                {
                    videoOutUsePassThrough = value;
                    VideoOutUseCustomSettings = !value;
                    SignalPropertyChanged("VideoOutUsePassThrough");
                    UpdateDirtiness();
                }
            }
        }

        /// <summary>
        /// The counterpart of VideoOutUsePassThrough. When true, the captured signal drives the
        /// output, and the display port choice and video parameters apply.
        /// </summary>
        public bool VideoOutUseCustomSettings
        {
            get { return videoOutUseCustomSettings; }
            set
            {
                if (value != videoOutUseCustomSettings)
                {
                    videoOutUseCustomSettings = value;
                    VideoOutUsePassThrough = !value;
                    SignalPropertyChanged("VideoOutUseCustomSettings");
                    UpdateDirtiness();
                }
            }
        }

        /// <summary>
        /// Compared and sent only while recording is disabled. Validation parses it and requires it
        /// to lie within the multicast range.
        /// </summary>
        public string MulticastIpAddress
        {
            get { return multicastIpAddress; }
            set
            {
                if (value != multicastIpAddress)
                {
                    multicastIpAddress = value;
                    SignalPropertyChanged("MulticastIpAddress");
                    UpdateDirtiness();
                    UpdateHasInvalidSettings();
                    UpdateHasWarningSettings();
                }
            }
        }

        /// <summary>
        /// Compared and sent only while recording is disabled; it is not validated.
        /// </summary>
        public Int32 MultiCastTimeToLive
        {
            get { return multiCastTimeToLive; }
            set
            {
                if (value != multiCastTimeToLive)
                {
                    multiCastTimeToLive = value;
                    SignalPropertyChanged("MultiCastTimeToLive");
                    UpdateDirtiness();
                }
            }
        }

        /// <summary>
        /// Toggling it reruns validation, because width and height are checked only while it is
        /// true.
        /// </summary>
        public bool EncodingForceFrameSize
        {
            get { return encodingForceFrameSize; }
            set
            {
                if (value != encodingForceFrameSize)
                {
                    encodingForceFrameSize = value;
                    SignalPropertyChanged("EncodingForceFrameSize");
                    UpdateDirtiness();
                    UpdateHasInvalidSettings();
                    UpdateHasWarningSettings();
                }
            }
        }

        /// <summary>
        /// Must lie between MinFrameWidth and MaxFrameWidth and be a multiple of 16.
        /// </summary>
        public Int32 EncodingFrameSizeWidth
        {
            get { return encodingFrameSizeWidth; }
            set
            {
                if (value != encodingFrameSizeWidth)
                {
                    encodingFrameSizeWidth = value;
                    SignalPropertyChanged("EncodingFrameSizeWidth");
                    UpdateDirtiness();
                    UpdateHasInvalidSettings();
                    UpdateHasWarningSettings();
                }
            }
        }

        /// <summary>
        /// Must lie between MinFrameHeight and MaxFrameHeight and be even.
        /// </summary>
        public Int32 EncodingFrameSizeHeight
        {
            get { return encodingFrameSizeHeight; }
            set
            {
                if (value != encodingFrameSizeHeight)
                {
                    encodingFrameSizeHeight = value;
                    SignalPropertyChanged("EncodingFrameSizeHeight");
                    UpdateDirtiness();
                    UpdateHasInvalidSettings();
                    UpdateHasWarningSettings();
                }
            }
        }

        /// <summary>
        /// Revalidated against MinimumEncoderBitRate and MaximumEncoderBitRate on every change.
        /// </summary>
        public double EncodingTargetBitRate
        {
            get { return encodingTargetBitRate; }
            set
            {
                if (value != encodingTargetBitRate)
                {
                    encodingTargetBitRate = value;
                    SignalPropertyChanged("EncodingTargetBitRate");
                    UpdateDirtiness();
                    UpdateHasInvalidSettings();
                    UpdateHasWarningSettings();
                }
            }
        }

        public EncodingPreset EncodingStrategy
        {
            get { return encodingStrategy; }
            set
            {
                if (value != encodingStrategy)
                {
                    encodingStrategy = value;
                    SignalPropertyChanged("EncodingStrategy");
                    UpdateDirtiness();
                }
            }
        }

        //there are currently two bitrate settings
        //but they have conflicting values:
        //cbr/allowframeskipping yes, and vbr/allowframeskipping no
        public BitRateEncodingType EncodingBitRateType
        {
            get { return encodingBitRateType; }
            set
            {
                if (value != encodingBitRateType)
                {
                    encodingBitRateType = value;
                    // Updates both boolean views. Each of their setters assigns this property back
                    // with the same value, and the equality check above ends that, so the three
                    // stay consistent without looping.
                    EncodingUseCBR = value == BitRateEncodingType.ConstantBitRate;
                    EncodingUseVBR = value == BitRateEncodingType.VariableBitRate;
                    SignalPropertyChanged("EncodingBitRateType");
                    UpdateDirtiness();
                    UpdateHasInvalidSettings();
                    UpdateHasWarningSettings();
                }
            }
        }

        /// <summary>
        /// True selects constant bit rate and false selects variable; EncodingUseVBR does the
        /// reverse. Either one can therefore drive the choice.
        /// </summary>
        public bool EncodingUseCBR
        {
            get { return encodingUseCBR; }
            set
            {
                if (value != encodingUseCBR)
                {
                    encodingUseCBR = value;
                    EncodingBitRateType = value ? BitRateEncodingType.ConstantBitRate : BitRateEncodingType.VariableBitRate;
                    SignalPropertyChanged("EncodingUseCBR");
                    UpdateDirtiness();
                }
            }
        }

        public bool EncodingUseVBR
        {
            get { return encodingUseVBR; }
            set
            {
                if (value != encodingUseVBR)
                {
                    encodingUseVBR = value;
                    EncodingBitRateType = value ? BitRateEncodingType.VariableBitRate : BitRateEncodingType.ConstantBitRate;
                    SignalPropertyChanged("EncodingUseVBR");
                    UpdateDirtiness();
                }
            }
        }

        /// <summary>
        /// Matters only for constant bit rate: it is compared only in that mode and sent as false
        /// for variable bit rate.
        /// </summary>
        public bool EncodingAllowFillBits
        {
            get { return encodingAllowFillBits; }
            set
            {
                if (value != encodingAllowFillBits)
                {
                    encodingAllowFillBits = value;
                    SignalPropertyChanged("EncodingAllowFillBits");
                    UpdateDirtiness();
                    UpdateHasInvalidSettings();
                    UpdateHasWarningSettings();
                }
            }
        }

        /// <summary>
        /// Changing either GOP interval recomputes the derived limits before validating, because
        /// each interval's valid range depends on the other.
        /// </summary>
        public Int32 EncodingGopIFrameInterval
        {
            get { return encodingGopIFrameInterval; }
            set
            {
                if (value != encodingGopIFrameInterval)
                {
                    encodingGopIFrameInterval = value;
                    SignalPropertyChanged("EncodingGopIFrameInterval");
                    UpdateDirtiness();
                    UpdateGopLimitValues();
                    UpdateHasInvalidSettings();
                    UpdateHasWarningSettings();
                }
            }
        }

        /// <summary>
        /// Used only for variable bit rate; ApplyAsync sends 1 for constant bit rate whatever this
        /// holds.
        /// </summary>
        public Int32 EncodingGopPFrameInterval
        {
            get { return encodingGopPFrameInterval; }
            set
            {
                if (value != encodingGopPFrameInterval)
                {
                    encodingGopPFrameInterval = value;
                    SignalPropertyChanged("EncodingGopPFrameInterval");
                    UpdateDirtiness();
                    UpdateGopLimitValues();
                    UpdateHasInvalidSettings();
                    UpdateHasWarningSettings();
                }
            }
        }

        public Int32 EncodingRateCtrlQpMinI
        {
            get { return encodingRateCtrlQpMinI; }
            set
            {
                if (value != encodingRateCtrlQpMinI)
                {
                    encodingRateCtrlQpMinI = value;
                    SignalPropertyChanged("EncodingRateCtrlQpMinI");
                    UpdateDirtiness();
                }
            }
        }

        public Int32 EncodingRateCtrlQpMaxI
        {
            get { return encodingRateCtrlQpMaxI; }
            set
            {
                if (value != encodingRateCtrlQpMaxI)
                {
                    encodingRateCtrlQpMaxI = value;
                    SignalPropertyChanged("EncodingRateCtrlQpMaxI");
                    UpdateDirtiness();
                }
            }
        }

        public Int32 EncodingRateCtrlQpMinP
        {
            get { return encodingRateCtrlQpMinP; }
            set
            {
                if (value != encodingRateCtrlQpMinP)
                {
                    encodingRateCtrlQpMinP = value;
                    SignalPropertyChanged("EncodingRateCtrlQpMinP");
                    UpdateDirtiness();
                }
            }
        }

        public Int32 EncodingRateCtrlQpMaxP
        {
            get { return encodingRateCtrlQpMaxP; }
            set
            {
                if (value != encodingRateCtrlQpMaxP)
                {
                    encodingRateCtrlQpMaxP = value;
                    SignalPropertyChanged("EncodingRateCtrlQpMaxP");
                    UpdateDirtiness();
                }
            }
        }

        /// <summary>
        /// B-frame QP bounds are compared and sent only for variable bit rate with a P-frame
        /// interval above 1.
        /// </summary>
        public Int32 EncodingRateCtrlQpMinB
        {
            get { return encodingRateQpMinB; }
            set
            {
                if (value != encodingRateQpMinB)
                {
                    encodingRateQpMinB = value;
                    SignalPropertyChanged("EncodingRateCtrlQpMinB");
                    UpdateDirtiness();
                }
            }
        }

        public Int32 EncodingRateCtrlQpMaxB
        {
            get { return encodingRateCtrlQpMaxB; }
            set
            {
                if (value != encodingRateCtrlQpMaxB)
                {
                    encodingRateCtrlQpMaxB = value;
                    SignalPropertyChanged("EncodingRateCtrlQpMaxB");
                    UpdateDirtiness();
                }
            }
        }

        public Int32 EncodingBFrameGridLength
        {
            get { return encodingBFrameGridLength; }
            set
            {
                if (value != encodingBFrameGridLength)
                {
                    encodingBFrameGridLength = value;
                    SignalPropertyChanged("EncodingBFrameGridLength");
                    UpdateDirtiness();
                }
            }
        }

        public Int32 EncodingSecondBFrameGridLength
        {
            get { return encodingSecondBFrameGridLength; }
            set
            {
                if (value != encodingSecondBFrameGridLength)
                {
                    encodingSecondBFrameGridLength = value;
                    SignalPropertyChanged("EncodingSecondBFrameGridLength");
                    UpdateDirtiness();
                }
            }
        }

        public Int32 EncodingSecondPFrameGridLength
        {
            get { return encodingSecondPFrameGridLength; }
            set
            {
                if (value != encodingSecondPFrameGridLength)
                {
                    encodingSecondPFrameGridLength = value;
                    SignalPropertyChanged("EncodingSecondPFrameGridLength");
                    UpdateDirtiness();
                }
            }
        }

        /// <summary>
        /// Derived limit set by UpdateGopLimitValues. Its setter also revalidates, so one change to
        /// a GOP interval runs validation several times.
        /// </summary>
        public Int32 EncodingMaximumPFrameInterval
        {
            get { return encodingMaximumPFrameInterval; }
            set
            {
                if (value != encodingMaximumPFrameInterval)
                {
                    encodingMaximumPFrameInterval = value;
                    SignalPropertyChanged("EncodingMaximumPFrameInterval");
                    UpdateDirtiness();
                    UpdateHasInvalidSettings();
                    UpdateHasWarningSettings();
                }
            }
        }

        public Int32 EncodingMinimumIFrameInterval
        {
            get { return encodingMinimumIFrameInterval; }
            set
            {
                if (value != encodingMinimumIFrameInterval)
                {
                    encodingMinimumIFrameInterval = value;
                    SignalPropertyChanged("EncodingMinimumIFrameInterval");
                    UpdateDirtiness();
                    UpdateHasInvalidSettings();
                    UpdateHasWarningSettings();
                }
            }
        }
        #endregion

        #region Local Output Settings

        /// <summary>
        /// Maps to two unit flags. Hdmi and Both enable the HDMI display; Vga and Both enable the
        /// VGA output; None clears both. The flags are sent only when pass-through is off.
        /// </summary>
        public DisplayOutputPort DisplayOutputPortInUse
        {
            get { return displayOutputPortInUse; }
            set
            {
                if (value != displayOutputPortInUse)
                {
                    displayOutputPortInUse = value;
                    SignalPropertyChanged("DisplayOutputPortInUse");
                    UpdateDirtiness();
                }
            }
        }

        /// <summary>
        /// The video mode of the HDMI output when the local output uses a specific mode.
        /// </summary>
        public VideoParameters OutputVideoParameters
        {
            get { return outputVideoParameters; }
            set
            {
                if (value != outputVideoParameters)
                {
                    outputVideoParameters = value;
                    SignalPropertyChanged("OutputVideoParameters");
                    UpdateDirtiness();
                }
            }
        }

        /// <summary>
        /// Fixed choice lists exposed as properties. Only the video parameter list can change, and
        /// only through the constructor.
        /// </summary>
        public ObservableCollection<DisplayOutputPort> AvailableOutputPorts
        {
            get { return availableOutputPorts; }
        }

        public ObservableCollection<AudioInPort> AvailableAudioInPorts
        {
            get { return availableAudioInPorts; }
        }

        public ObservableCollection<AudioSamplingRate> AvailableAudioSamplingRates
        {
            get { return availableAudioSamplingRates; }
        }

        public ObservableCollection<AudioBitrate> AvailableAudioEncodingBitRates
        {
            get { return availableAudioEncodingBitRates; }
        }

        public ObservableCollection<CaptureFpsDivider> AvailableCaptureFpsDividers
        {
            get { return availableCaptureFpsDividers; }
        }

        public ObservableCollection<EncodingPreset> AvailableEncodingPresets
        {
            get { return availableEncodingPresets; }
        }

        public ObservableCollection<VideoParameters> AvailableVideoParameters 
        {
            get { return availableVideoParameters; }
        }

        public ObservableCollection<Int32> HoursRange
        {
            get { return hoursRange; }
        }

        public ObservableCollection<Int32> MinutesRange
        {
            get { return minutesRange; }
        }

        public ObservableCollection<Int32> SecondsRange
        {
            get { return secondsRange; }
        }

        #endregion

        #region Recording Settings
        /// <summary>
        /// Selects what is validated, compared and sent. When true, these are the recording path,
        /// prefix and durations. When false, they are the RTSP path and port and the multicast
        /// settings.
        /// </summary>
        public bool RecordingEnable
        {
            get { return recordingEnable; }
            set
            {
                if (value != recordingEnable)
                {
                    recordingEnable = value;
                    SignalPropertyChanged("RecordingEnable");
                    UpdateDirtiness();
                    UpdateHasInvalidSettings();
                    UpdateHasWarningSettings();
                }
            }
        }

        /// <summary>
        /// Never sent. Set true while the unit is Ready or Monitoring with a delayed, enabled
        /// recording configured.
        /// </summary>
        public bool RecordingScheduled
        {
            get { return recordingHasBeenScheduled; }
            set
            {
                if (value != recordingHasBeenScheduled)
                {
                    recordingHasBeenScheduled = value;
                    SignalPropertyChanged("RecordingScheduled");
                    UpdateDirtiness();
                    UpdateHasInvalidSettings();
                    UpdateHasWarningSettings();
                }
            }
        }
        /// <summary>
        /// Optional; an empty prefix passes validation.
        /// </summary>
        public string RecordingFilePrefix
        {
            get { return recordingFilePrefix; }
            set
            {
                if (value != recordingFilePrefix)
                {
                    recordingFilePrefix = value;
                    SignalPropertyChanged("RecordingFilePrefix");
                    UpdateDirtiness();
                    UpdateHasInvalidSettings();
                    UpdateHasWarningSettings();
                }
            }
        }

        /// <summary>
        /// Bounded from 10 s to 23:59:59 by the constructor and sent as whole seconds. Its changes
        /// reach Recording_TimeSpanChanged.
        /// </summary>
        public TimeSpanViewModel    RecordingMaxFileDuration { get; private set; }

        /// <summary>
        /// Must be a network share path in one of the two slash forms ValidateRecordingPath
        /// accepts.
        /// </summary>
        public string RecordingNetworkPath
        {
            get { return recordingNetworkPath; }
            set
            {
                if (recordingNetworkPath != value)
                {
                    recordingNetworkPath = value;
                    SignalPropertyChanged("RecordingNetworkPath");
                    UpdateDirtiness();
                    UpdateHasInvalidSettings();
                    UpdateHasWarningSettings();
                }
            }
        }

        /// <summary>
        /// When true with recording enabled, ApplyAsync sends the delayed start time and duration,
        /// and sends Stop until the delayed window is over.
        /// </summary>
        public bool RecordingIsDelayed
        {
            get { return recordingIsDelayed; }
            set
            {
                if (recordingIsDelayed != value)
                {
                    recordingIsDelayed = value;
                    SignalPropertyChanged("RecordingIsDelayed");
                    UpdateDirtiness();
                    UpdateHasInvalidSettings();
                    UpdateHasWarningSettings();
                }
            }
        }

        /// <summary>
        /// DelayedRecordingTimer_Elapsed adds RecordingDelayedDuration to this to find the end of
        /// the delayed window.
        /// </summary>
        public DateTime RecordingDelayedStartTime   
        {
            get { return recordingDelayedStartTime; }
            set
            {
                if (recordingDelayedStartTime != value)
                {
                    recordingDelayedStartTime = value;
                    SignalPropertyChanged("RecordingDelayedStartTime");
                    UpdateDirtiness();
                }
            }
        }

        /// <summary>
        /// Written by the timer handler. Each change revalidates and raises or clears the
        /// DelayedRecording_IntervalIsOver warning.
        /// </summary>
        public bool DelayedRecordingIntervalIsOver
        {
            get { return delayedRecordingIntervalIsOver; }
            set
            {
                if (delayedRecordingIntervalIsOver != value)
                {
                    delayedRecordingIntervalIsOver = value;
                    SignalPropertyChanged("DelayedRecordingIntervalIsOver");
                    UpdateDirtiness();
                    UpdateHasInvalidSettings();
                    UpdateHasWarningSettings();
                }
            }
        }

        /// <summary>
        /// The last DelayedRecordingInProgress flag seen from the unit. UnitSnapshotUpdateHandler
        /// compares each new flag with it to detect a delayed recording starting or ending.
        /// </summary>
        public bool                 ScheduledRecordingInProgress {get; private set;}
        

        public string NetworkRecordingUserName
        {
            get { return networkRecordingUserName; }
            set
            {
                if (networkRecordingUserName != value)
                {
                    networkRecordingUserName = value;
                    SignalPropertyChanged("NetworkRecordingUserName");
                    UpdateDirtiness();
                }
            }
        }

        /// <summary>
        /// While recording is enabled, any non-empty value counts as a pending change, since the
        /// unit never reports credentials back.
        /// </summary>
        public string NetworkRecordingPassword
        {
            get { return networkRecordingPassword; }
            set
            {
                if (networkRecordingPassword != value)
                {
                    networkRecordingPassword = value;
                    SignalPropertyChanged("NetworkRecordingPassword");
                    UpdateDirtiness();
                }
            }
        }

        /// <summary>
        /// Length of the delayed recording window, with the same bounds and units as
        /// RecordingMaxFileDuration. It is validated only while RecordingIsDelayed is true.
        /// </summary>
        public TimeSpanViewModel    RecordingDelayedDuration { get; private set; }

        #endregion

        /// <summary>
        /// The full address is rebuilt before the notifications, so listeners already read the
        /// matching value.
        /// </summary>
        public string   RtspStreamAddressPath
        {
            get { return rtspStreamAddressPath; }
            set
            {
                if (value != rtspStreamAddressPath)
                {
                    rtspStreamAddressPath = value;
                    UpdateFullStreamAddress();
                    SignalPropertyChanged("RtspStreamAddressPath");
                    UpdateDirtiness();
                    UpdateHasInvalidSettings();
                    UpdateHasWarningSettings();
                }
            }
        }
        
        /// <summary>
        /// Not validated; compared and sent only while recording is disabled.
        /// </summary>
        public Int32    RtspStreamAddressPort
        {
            get { return rtspStreamAddressPort; }
            set
            {
                if (value != rtspStreamAddressPort)
                {
                    rtspStreamAddressPort = value;
                    UpdateFullStreamAddress();
                    SignalPropertyChanged("RtspStreamAddressPort");
                    UpdateDirtiness();
                }
            }
        }

        /// <summary>
        /// Derived by UpdateFullStreamAddress; it is neither compared nor sent.
        /// </summary>
        public string   FullRtspStreamAddress
        {
            get { return fullRtspStreamAddress; }
            set
            {
                if (value != fullRtspStreamAddress)
                {
                    fullRtspStreamAddress = value;
                    SignalPropertyChanged("FullRtspStreamAddress");
                    UpdateDirtiness();
                }
            }
        }

        /// <summary>
        /// The last stream action known from the unit, refreshed after each apply from the returned
        /// snapshot.
        /// </summary>
        public StreamAction Action
        {
            get { return action; }
            set
            {
                if (value != action)
                {
                    action = value;
                    SignalPropertyChanged("Action");
                    UpdateDirtiness();
                }
            }
        }
             
        /// <summary>
        /// Compared and sent only in Conduit RS232 mode. Synchronize selects the target whose
        /// address matches the unit's configured one.
        /// </summary>
        public Rs232DecoderTargetViewModel Rs232TargetDecoder
        {
            get { return rs232TargetDecoder; }
            set
            {
                if (value != rs232TargetDecoder)
                {
                    rs232TargetDecoder = value;
                    SignalPropertyChanged("Rs232TargetDecoder");
                    UpdateDirtiness();
                    UpdateHasInvalidSettings();
                    UpdateHasWarningSettings();
                }
            }
        }


        public VideoMode HdmiInVideoMode
        {
            get { return hdmiInVideoMode; }
            set
            {
                if (value != hdmiInVideoMode)
                {
                    hdmiInVideoMode = value;
                    SignalPropertyChanged("HdmiInVideoMode");
                }
            }
        }

        public bool HdmiInVideoPresent
        {
            get { return hdmiInVideoPresent; }
            set
            {
                if (value != hdmiInVideoPresent)
                {
                    hdmiInVideoPresent = value;
                    SignalPropertyChanged("HdmiInVideoPresent");
                }
            }
        }

        public Rs232DecoderTargetsViewModel Rs232DecoderTargetsViewModel
        {
            get
            {
                return rs232DecoderTargetsViewModel;
            }
        }
        public bool IsEncodingDirty
        {
            get { return isEncodingDirty; }
            set
            {
                if (value != isEncodingDirty)
                {
                    isEncodingDirty = value;
                    SignalPropertyChanged("IsEncodingDirty");
                }
            }
        }

        public bool HasProcessingInvalidSettings
        {
            get { return hasProcessingInvalidProperties; }
            set
            {
                if (value != hasProcessingInvalidProperties)
                {
                    hasProcessingInvalidProperties = value;
                    SignalPropertyChanged("HasProcessingInvalidSettings");
                }
            }
        }

        /// <summary>
        /// Private setter: only UpdateHasInvalidSettings assigns it, always with the full
        /// recomputed mask.
        /// </summary>
        public InvalidProperty InvalidProperties
        {
            get { return invalidProperties; }
            private set
            {
                if (invalidProperties != value)
                {
                    invalidProperties = value;
                    SignalPropertyChanged("InvalidProperties");
                }
            }
        }

        public WarningProperty WarningProperties
        {
            get { return warningProperties; }
            private set
            {
                if (warningProperties != value)
                {
                    warningProperties = value;
                    SignalPropertyChanged("WarningProperties");
                }
            }
        }

        /// <summary>
        /// The setter clamps into the absolute limits, so a bound never leaves 128..1920. For
        /// example, a requested 3840 is stored as 1920.
        /// </summary>
        public Int32 MinFrameWidth
        {
            get
            {
                return minFrameWidth;
            }

            private set
            {
                if (minFrameWidth != value)
                {
                    minFrameWidth = (value < LimitMinFrameWidth ? LimitMinFrameWidth : (value > LimitMaxFrameWidth ? LimitMaxFrameWidth : value));
                    SignalPropertyChanged("MinFrameWidth");
                    UpdateDirtiness();
                    UpdateHasInvalidSettings();
                    UpdateHasWarningSettings();
                }
            }
        }

        public Int32 MaxFrameWidth
        {
            get
            {
                return maxFrameWidth;
            }

            private set
            {
                if (maxFrameWidth != value)
                {
                    maxFrameWidth = (value < LimitMinFrameWidth ? LimitMinFrameWidth : (value > LimitMaxFrameWidth ? LimitMaxFrameWidth : value));
                    SignalPropertyChanged("MaxFrameWidth");
                    UpdateDirtiness();
                    UpdateHasInvalidSettings();
                    UpdateHasWarningSettings();
                }
            }
        }

        public Int32 MinFrameHeight
        {
            get
            {
                return minFrameHeight;
            }

            private set
            {
                if (minFrameHeight != value)
                {
                    minFrameHeight = (value < LimitMinFrameHeight ? LimitMinFrameHeight : (value > LimitMaxFrameHeight ? LimitMaxFrameHeight : value));
                    SignalPropertyChanged("MinFrameHeight");
                    UpdateDirtiness();
                    UpdateHasInvalidSettings();
                    UpdateHasWarningSettings();
                }
            }
        }

        public Int32 MaxFrameHeight
        {
            get
            {
                return maxFrameHeight;
            }

            private set
            {
                if (maxFrameHeight != value)
                {
                    maxFrameHeight = (value < LimitMinFrameHeight ? LimitMinFrameHeight : (value > LimitMaxFrameHeight ? LimitMaxFrameHeight : value));
                    SignalPropertyChanged("MaxFrameHeight");
                    UpdateDirtiness();
                    UpdateHasInvalidSettings();
                    UpdateHasWarningSettings();
                }
            }
        }

        /// <summary>
        /// Instance wrappers around the constants, so they can be read through the view model like
        /// any property.
        /// </summary>
        public int FrameWidthIncrementValue
        {
            get
            {
                return FrameWidthIncrement;
            }
        }

        public int FrameHeightIncrementValue
        {
            get
            {
                return FrameHeightIncrement;
            }
        }

        public double MaximumEncoderBitRateValue
        {
            get
            {
                return MaximumEncoderBitRate;
            }
        }

        public double MinimumEncoderBitRateValue
        {
            get
            {
                return MinimumEncoderBitRate;
            }
        }

        public int MaximumGopLengthValue
        {
            get
            {
                return MaximumGopLength;
            }
        }

        #endregion

        #endregion

        #region multiSettings
        /// <summary>
        /// Multi-unit settings. The Modify* switches rerun UpdateDirtiness when toggled. The
        /// per-group dirty flags and HasMultiInvalidSettings have protected setters, so only this
        /// class and its subclasses assign them.
        /// </summary>
        private string masterFriendlyName;

        private bool modifyEncoding;
        private bool modifyLocalOutput;
        private bool modifyNetwork;
        private bool modifyRS232;
        private bool modifyDateTime;

        private bool enableDHCP;

        private bool isMultiDirty;
        private bool isMultiEncodingDirty;
        private bool isMultiLocalOutputDirty;
        private bool isMultiNetworkDirty;
        private bool isMultiRS232Dirty;
        private bool isMultiDateTimeDirty;

        private bool hasMultiInvalidSettings;

        /// <summary>
        /// Notifies only; changing it does not affect dirtiness.
        /// </summary>
        public string MasterFriendlyName
        {
            get
            {
                return masterFriendlyName;
            }

            set
            {
                if (value != masterFriendlyName)
                {
                    masterFriendlyName = value;
                    SignalPropertyChanged("MasterFriendlyName");
                }
            }
        }

        public bool ModifyEncoding
        {
            get
            {
                return modifyEncoding;
            }

            set
            {
                if (value != modifyEncoding)
                {
                    modifyEncoding = value;
                    SignalPropertyChanged("ModifyEncoding");
                    UpdateDirtiness();
                }
            }
        }

        public bool ModifyNetwork
        {
            get
            {
                return modifyNetwork;
            }

            set
            {
                if (value != modifyNetwork)
                {
                    modifyNetwork = value;
                    SignalPropertyChanged("ModifyNetwork");
                    UpdateDirtiness();
                }
            }
        }

        public bool ModifyLocalOutput
        {
            get
            {
                return modifyLocalOutput;
            }

            set
            {
                if (value != modifyLocalOutput)
                {
                    modifyLocalOutput = value;
                    SignalPropertyChanged("ModifyLocalOutput");
                    UpdateDirtiness();
                }
            }
        }

        public bool ModifyRS232
        {
            get
            {
                return modifyRS232;
            }

            set
            {
                if (value != modifyRS232)
                {
                    modifyRS232 = value;
                    SignalPropertyChanged("ModifyRS232");
                    UpdateDirtiness();
                }
            }
        }

        public bool ModifyDateTime
        {
            get
            {
                return modifyDateTime;
            }

            set
            {
                if (value != modifyDateTime)
                {
                    modifyDateTime = value;
                    SignalPropertyChanged("ModifyDateTime");
                    UpdateDirtiness();
                }
            }
        }

        public bool EnableDhcp
        {
            get
            {
                return enableDHCP;
            }

            set
            {
                if (value != enableDHCP)
                {
                    enableDHCP = value;
                    SignalPropertyChanged("EnableDhcp");
                    UpdateDirtiness();
                }
            }
        }

        /// <summary>
        /// Unlike the per-group flags, changing this refreshes the main window action states, as
        /// HasMultiInvalidSettings does.
        /// </summary>
        public bool IsMultiDirty
        {
            get
            {
                return isMultiDirty;
            }

            set
            {
                if (value != isMultiDirty)
                {
                    isMultiDirty = value;
                    SignalPropertyChanged("IsMultiDirty");
                    UpdateMainWindowActionStates();
                }
            }
        }

        public bool IsMultiEncodingDirty
        {
            get
            {
                return isMultiEncodingDirty;
            }

            protected set
            {
                if (isMultiEncodingDirty != value)
                {
                    isMultiEncodingDirty = value;
                    SignalPropertyChanged("IsMultiEncodingDirty");
                }
            }
        }

        public bool IsMultiLocalOutputDirty
        {
            get
            {
                return isMultiLocalOutputDirty;
            }

            protected set
            {
                if (isMultiLocalOutputDirty != value)
                {
                    isMultiLocalOutputDirty = value;
                    SignalPropertyChanged("IsMultiLocalOutputDirty");
                }
            }
        }

        public bool IsMultiNetworkDirty
        {
            get
            {
                return isMultiNetworkDirty;
            }

            protected set
            {
                if (isMultiNetworkDirty != value)
                {
                    isMultiNetworkDirty = value;
                    SignalPropertyChanged("IsMultiNetworkDirty");
                }
            }
        }

        public bool IsMultiRS232Dirty
        {
            get
            {
                return isMultiRS232Dirty;
            }

            protected set
            {
                if (isMultiRS232Dirty != value)
                {
                    isMultiRS232Dirty = value;
                    SignalPropertyChanged("IsMultiRS232Dirty");
                }
            }
        }

        public bool IsMultiDateTimeDirty
        {
            get
            {
                return isMultiDateTimeDirty;
            }

            protected set
            {
                if (isMultiDateTimeDirty != value)
                {
                    isMultiDateTimeDirty = value;
                    SignalPropertyChanged("IsMultiDateTimeDirty");
                }
            }
        }

        public bool HasMultiInvalidSettings
        {
            get
            {
                return hasMultiInvalidSettings;
            }

            protected set
            {
                if (hasMultiInvalidSettings != value)
                {
                    hasMultiInvalidSettings = value;
                    SignalPropertyChanged("HasMultiInvalidSettings");
                    UpdateMainWindowActionStates();
                }
            }
        }

        #endregion

        /// <summary>
        /// When no list is supplied, the video parameters come from UnitAccess.Instance. Both
        /// duration editors start inside their 10 s to 23:59:59 bounds (at 60 s and 10 s) and share
        /// one change handler.
        /// </summary>
        public MaevexEncoderSettingsViewModel(ObservableCollection<VideoParameters> videoParameters = null)
        {
            if (videoParameters == null)
            {
                availableVideoParameters = new ObservableCollection<VideoParameters>(UnitAccess.Instance.MaevexVideoParameters);
            }
            else
            {
                availableVideoParameters = videoParameters;
            }

            RecordingMaxFileDuration = new TimeSpanViewModel(TimeSpan.FromSeconds(60));
            RecordingMaxFileDuration.MinimumValue = new TimeSpan(0, 0, 10);
            RecordingMaxFileDuration.MaximumValue = new TimeSpan(23, 59, 59);
            RecordingMaxFileDuration.TimeSpanChanged += Recording_TimeSpanChanged;
            RecordingDelayedDuration = new TimeSpanViewModel(TimeSpan.FromSeconds(10));
            RecordingDelayedDuration.MinimumValue = new TimeSpan(0, 0, 10);
            RecordingDelayedDuration.MaximumValue = new TimeSpan(23, 59, 59);
            RecordingDelayedDuration.TimeSpanChanged += Recording_TimeSpanChanged;
            rs232DecoderTargetsViewModel = new Rs232DecoderTargetsViewModel();
        }

        #region public methods
        /// <summary>
        /// The base activation runs first. LatestSnapshot is then set before registering for
        /// updates keyed by its Uuid, so the first pushed snapshot has a baseline to compare with.
        /// MonitoringStarted lets DeactivateViewModel undo the registration once.
        /// </summary>
        public override void ActivateViewModel(UnitSnapshot initialSnapshot, IMainWindowControl mainWindowControl, bool updateActionStates=true)
        {
            base.ActivateViewModel(initialSnapshot, mainWindowControl, updateActionStates);
            LatestSnapshot = initialSnapshot;
            UnitDistributionCenter.Instance.RegisterUpdate(LatestSnapshot.Uuid, UnitSnapshotUpdateHandler);
            rs232DecoderTargetsViewModel.StartMonitoring();
            MonitoringStarted = true;

            UpdateMainWindowActionStates();
        }

        /// <summary>
        /// Unregisters with the same Uuid and handler used at activation. A second call does
        /// nothing, because MonitoringStarted has been cleared.
        /// </summary>
        public override void DeactivateViewModel()
        {
            base.DeactivateViewModel();

            if (MonitoringStarted)
            {
                UnitDistributionCenter.Instance.UnregisterUpdate(LatestSnapshot.Uuid, UnitSnapshotUpdateHandler);
                rs232DecoderTargetsViewModel.StopMonitoring();
                MonitoringStarted = false;
            }
        }

        /// <summary>
        /// Starts the delayed recording timer on a thread pool task without awaiting it, then
        /// attaches its handler.
        /// </summary>
        public override void Synchronize()
        {
            Task.Run(async () => { await delayedRecordingTimer.Start(); });
            delayedRecordingTimer.Elapsed += DelayedRecordingTimer_Elapsed;
            base.Synchronize();

            ContextData context = (LatestSnapshot?.Context as ContextData);

            // While InternalUpdate is set, UpdateDirtiness and AreSettingsDirty return at once.
            // The many setter calls below therefore never compare half-loaded values with the
            // snapshot.
            InternalUpdate = true;

            if (context != null)
            {
                EncoderSettingsData settings = context.Settings as EncoderSettingsData;
                EncoderInfoData info = context.Info as EncoderInfoData;

                if (info != null)
                {
                    HdmiInVideoMode = info.HdmiInVideoMode;
                    HdmiInVideoPresent = info.HdmiInVideoPresent;
                }

                if (settings != null)
                {
                    EnableEncoding = settings.Action == StreamAction.Start;
                    CaptureAudioInPort = settings.CaptureData.AudioIn.Port;
                    CaptureAudioBitRate = settings.CaptureData.AudioIn.Bitrate;
                    CaptureAudioSamplingRate = settings.CaptureData.AudioIn.SamplingRate;
                    CaptureHdmiFpsDivisor = settings.CaptureData.HdmiVideoInFpsDivider;
                    CaptureStopOnSignalLoss = settings.CaptureData.StopCaptureOnInputSignalLoss;
                    CaptureStopOnSignalLossDelay = settings.CaptureData.NoSignalDelay;

                    // Both video-out flags are assigned from the signal path; the coupled setters
                    // keep them opposite.
                    VideoOutUsePassThrough = settings.EncoderVideoOut.HdmiSignalPath == HdmiSignalPath.PassThrough;
                    VideoOutUseCustomSettings = settings.EncoderVideoOut.HdmiSignalPath == HdmiSignalPath.Capture;
                    MulticastIpAddress = settings.Multicast.MulticastIPAddress;
                    MultiCastTimeToLive = settings.Multicast.MulticastTimeToLive;

                    EncodingForceFrameSize = settings.EncodingData.FrameSizeOrigin == FrameSizeOrigin.Custom;
                    EncodingFrameSizeWidth = settings.EncodingData.FrameSize.Width;
                    EncodingFrameSizeHeight = settings.EncodingData.FrameSize.Height;
                    // For example, a unit TargetBitrate of 8000 becomes 8.0 here.
                    EncodingTargetBitRate = (Convert.ToDouble(settings.EncodingData.TargetBitrate) / 1000.0);
                    EncodingStrategy = settings.EncodingData.Preset;
                    // Frame skipping on the unit stands for constant bit rate, and off for
                    // variable bit rate; the two boolean views are then set explicitly as well.
                    EncodingBitRateType = (settings.EncodingData.RateControl.AllowFrameSkipping) ? BitRateEncodingType.ConstantBitRate : BitRateEncodingType.VariableBitRate;
                    EncodingUseCBR = EncodingBitRateType == BitRateEncodingType.ConstantBitRate;
                    EncodingUseVBR = EncodingBitRateType == BitRateEncodingType.VariableBitRate;
                    EncodingAllowFillBits = settings.EncodingData.RateControl.AllowFillingBits;
                    EncodingGopIFrameInterval = settings.EncodingData.Gop.IFrameInterval;
                    EncodingGopPFrameInterval = settings.EncodingData.Gop.PFrameInterval;
                    
                    EncodingRateCtrlQpMinI = settings.EncodingData.RateControl.QPMinI;
                    EncodingRateCtrlQpMaxI = settings.EncodingData.RateControl.QPMaxI;
                    EncodingRateCtrlQpMinP = settings.EncodingData.RateControl.QPMinP;
                    EncodingRateCtrlQpMaxP = settings.EncodingData.RateControl.QPMaxP;
                    EncodingRateCtrlQpMinB = settings.EncodingData.RateControl.QPMinB;
                    EncodingRateCtrlQpMaxB = settings.EncodingData.RateControl.QPMaxB;


                    RecordingEnable = settings.Recording.Enable;
                    RecordingFilePrefix = settings.Recording.BaseName;
                    RecordingNetworkPath = settings.Recording.Path;
                    RecordingIsDelayed = settings.Recording.IsDelayed;
                    // Recording durations arrive from the unit as whole seconds.
                    RecordingMaxFileDuration.TimeSpan = TimeSpan.FromSeconds(settings.Recording.MaxFileDuration);
                    RecordingDelayedDuration.TimeSpan = TimeSpan.FromSeconds(settings.Recording.DelayedDuration);

                    SystemTime t = settings.Recording.DelayedStartTime;
                    DateTime n = DateTime.Now;
                    // Without a start time on the unit, the current local time with its seconds
                    // dropped is used; for example, 14:07:42 becomes 14:07:00.
                    RecordingDelayedStartTime = (t != null ? t.DateTime : new DateTime(n.Year, n.Month, n.Day, n.Hour, n.Minute, 0));

                    // The VGA output enable and the HDMI display enable together pick one of the
                    // four port choices. Both on gives Both, one on gives that port, and neither
                    // gives None.
                    if (settings.EncoderVideoOut.EnableVgaOut && settings.HdmiDisplay.Enable)
                    {
                        DisplayOutputPortInUse = DisplayOutputPort.Both;
                    }
                    else if(!settings.EncoderVideoOut.EnableVgaOut && settings.HdmiDisplay.Enable)
                    {
                        DisplayOutputPortInUse = DisplayOutputPort.Hdmi;
                    }
                    else if(settings.EncoderVideoOut.EnableVgaOut && !settings.HdmiDisplay.Enable)
                    {
                        DisplayOutputPortInUse = DisplayOutputPort.Vga;
                    }
                    else
                    {
                        DisplayOutputPortInUse = DisplayOutputPort.None;
                    }

                    OutputVideoParameters = settings.HdmiDisplay.VideoParameters;
                    RtspStreamAddressPath = settings.RTSP.Path;
                    RtspStreamAddressPort = settings.RTSP.Port;

                    Action = settings.Action;
                    // Takes the first target whose address equals the configured one. When none
                    // matches, Rs232TargetDecoder keeps its previous value.
                    foreach (Rs232DecoderTargetViewModel i in Rs232DecoderTargetsViewModel.Targets)
                    {
                        if (i.Address == settings.RS232Settings.TargetDeviceAddress)
                        {
                            Rs232TargetDecoder = i;
                            break;
                        }
                    }
                }
            }

            // Rebuilt once more after every field is loaded, since the path and port setters only
            // rebuild it when their values actually changed.
            UpdateFullStreamAddress();
            // Passing LatestSnapshot itself makes the handler take its unchanged-settings branch.
            // It refreshes state, HDMI input and scheduled recording flags without calling
            // Synchronize again.
            UnitSnapshotUpdateHandler(LatestSnapshot, UnitSnapshotProgressType.Changed);
            InternalUpdate = false;
            SynchronizationDone = true;

            // Runs after InternalUpdate is cleared, giving one full comparison of the loaded
            // values with the snapshot.
            UpdateDirtiness();
        }

        /// <summary>
        /// Stops the delayed recording timer and detaches its handler before the base reset.
        /// Credentials and the apply flag are reset only when a synchronization has happened.
        /// </summary>
        public override void Reset()
        {
            delayedRecordingTimer.Stop();
            delayedRecordingTimer.Elapsed -= DelayedRecordingTimer_Elapsed;
            base.Reset();
            if (SynchronizationDone)
            {
                NetworkRecordingPassword = string.Empty;
                NetworkRecordingUserName = string.Empty;
                ApplyInProgress = false; //allow direct changes
                SynchronizationDone = false;
            }
        }

        /// <summary>
        /// Returns a ResultCollection rather than throwing. A missing context gives NotReady,
        /// missing or insufficient privileges give AuthenticationNeeded, and send failures are
        /// mapped in the catch blocks. Every exit turns the wait indicator off and clears
        /// ApplyInProgress.
        /// </summary>
        public override async Task<ResultCollection> ApplyAsync()
        {
            ApplyInProgress = true;

            MaevexController mx = UnitAccess.Instance.MaevexController;
            UserPrivileges users = LatestSnapshot.UserPrivileges;

            WaitIndicatorRequested?.Invoke(this, new WaitIndicatorRequestedEventArgs(true));

            Tuple<ResultCollection, UnitSnapshot> response = null;
            ResultCollection result;

            ContextData context = LatestSnapshot.Context as ContextData;
            if (context == null)
            {
                WaitIndicatorRequested?.Invoke(this, new WaitIndicatorRequestedEventArgs(false));
                ApplyInProgress = false;
                return new ResultCollection(new Result(ResultValue.NotReady, ResultSource.Maevex));
            }

            // Requires basic edit rights; a snapshot without privileges is treated the same as one
            // lacking them.
            if (users == null || (users != null && !users.CanDoBasicEdit))
            {
                WaitIndicatorRequested?.Invoke(this, new WaitIndicatorRequestedEventArgs(false));
                ApplyInProgress = false;
                return new ResultCollection(new Result(ResultValue.AuthenticationNeeded, ResultSource.Maevex, LatestSnapshot.Uuid));
            }

            // Works on a deep copy, so the snapshot settings stay unchanged as the baseline for
            // dirtiness checks. Fields skipped below keep the unit's current values in the copy.
            EncoderSettingsData       settings = context.Settings.DeepClone() as EncoderSettingsData;

            // The base class fills the shared device settings. It is told whether any display
            // output is on, whether HDMI is among them, and whether pass-through is active.
            SetSettingsWithViewModel(
                settings, 
                DisplayOutputPortInUse != DisplayOutputPort.None, 
                (DisplayOutputPortInUse == DisplayOutputPort.Hdmi || DisplayOutputPortInUse == DisplayOutputPort.Both), 
                (VideoOutUsePassThrough && !VideoOutUseCustomSettings));

            settings.Action = (EnableEncoding ? StreamAction.Start : StreamAction.Stop);

            settings.CaptureData.StopCaptureOnInputSignalLoss = CaptureStopOnSignalLoss;
            if (CaptureStopOnSignalLoss)
            {
                settings.CaptureData.NoSignalDelay = CaptureStopOnSignalLossDelay;
            }
            settings.CaptureData.HdmiVideoInFpsDivider = CaptureHdmiFpsDivisor;

            settings.CaptureData.AudioIn.Port = CaptureAudioInPort;
            // Bit depth is sent for any active audio port, and sampling rate only for Analog. With
            // port None, only the port itself changes.
            if (CaptureAudioInPort != AudioInPort.None)
            {
                if (CaptureAudioInPort == AudioInPort.Analog)
                {
                    settings.CaptureData.AudioIn.SamplingRate = CaptureAudioSamplingRate; //Only analog has this attribute adjustable
                }
                settings.CaptureData.AudioIn.Bitrate = CaptureAudioBitRate;
            }

            settings.EncodingData.FrameSizeOrigin = (EncodingForceFrameSize ? FrameSizeOrigin.Custom : FrameSizeOrigin.Capture);
            if (EncodingForceFrameSize)
            {
                settings.EncodingData.FrameSize.Width = EncodingFrameSizeWidth;
                settings.EncodingData.FrameSize.Height = EncodingFrameSizeHeight;
            }

            settings.EncodingData.TargetBitrate = (Int32)((double)EncodingTargetBitRate * 1000.0);
            settings.EncodingData.Preset = EncodingStrategy;

            // Constant bit rate sends frame skipping on, a P-frame interval of 1 and the user's
            // fill-bits choice. Variable bit rate sends frame skipping off, fill bits off and the
            // user's P-frame interval.
            bool cbrEncoding = EncodingBitRateType == BitRateEncodingType.ConstantBitRate;
            Int32 pFrameInterval;
            bool alow;
            if (cbrEncoding)
            {
                pFrameInterval = 1;
                alow = EncodingAllowFillBits;
            }
            else
            {
                pFrameInterval = EncodingGopPFrameInterval;
                alow = false;
            }

            settings.EncodingData.RateControl.AllowFrameSkipping = cbrEncoding;
            settings.EncodingData.RateControl.AllowFillingBits = alow;

            settings.EncodingData.Gop.PFrameInterval = pFrameInterval;
            settings.EncodingData.Gop.IFrameInterval = EncodingGopIFrameInterval;
            settings.EncodingData.RateControl.QPMinI = EncodingRateCtrlQpMinI;
            settings.EncodingData.RateControl.QPMaxI = EncodingRateCtrlQpMaxI;
            settings.EncodingData.RateControl.QPMinP = EncodingRateCtrlQpMinP;
            settings.EncodingData.RateControl.QPMaxP = EncodingRateCtrlQpMaxP;
            // B-frame QP limits are sent only when the P-frame interval exceeds 1, which can
            // happen only for variable bit rate.
            if (pFrameInterval > 1)
            {
                settings.EncodingData.RateControl.QPMinB = EncodingRateCtrlQpMinB;
                settings.EncodingData.RateControl.QPMaxB = EncodingRateCtrlQpMaxB;
            }

            settings.Recording.Enable = RecordingEnable;
            // What is sent depends on the recording switch: RTSP and multicast settings only
            // without recording, recording details only with it.
            if (!RecordingEnable)
            {
                settings.RTSP.Path = RtspStreamAddressPath;
                settings.RTSP.Port = RtspStreamAddressPort;
                settings.Multicast.MulticastIPAddress = MulticastIpAddress;
                settings.Multicast.MulticastTimeToLive = MultiCastTimeToLive;
            }
            else
            {
                settings.Recording.BaseName = RecordingFilePrefix;
                settings.Recording.Path = RecordingNetworkPath;
                // Durations go out as whole seconds; for example, 1 h 30 min becomes 5400.
                settings.Recording.MaxFileDuration = (Int32)RecordingMaxFileDuration.TimeSpan.TotalSeconds;
                settings.Recording.IsDelayed = RecordingIsDelayed;
                if (RecordingIsDelayed)
                {
                    // Until the delayed window is over, Stop is sent even if EnableEncoding is
                    // true. UnitSnapshotUpdateHandler sets EnableEncoding once the unit reports
                    // that the delayed recording has begun.
                    if (!DelayedRecordingIntervalIsOver)
                    {
                        settings.Action = StreamAction.Stop;
                    }

                    settings.Recording.DelayedDuration = (Int32)RecordingDelayedDuration.TimeSpan.TotalSeconds;
                    settings.Recording.DelayedStartTime = new SystemTime(RecordingDelayedStartTime);

                }
            }

            // The target address is sent only in Conduit mode; with no target chosen, null is
            // sent.
            if (Rs232ModeInUse == RS232EnableMode.Conduit)
            {
                settings.RS232Settings.TargetDeviceAddress = Rs232TargetDecoder?.Address;
            }
            // In pass-through mode the display enables are not touched, so the unit's values stay
            // in the copy.
            settings.EncoderVideoOut.HdmiSignalPath = (VideoOutUsePassThrough ? HdmiSignalPath.PassThrough : HdmiSignalPath.Capture);
            if (!VideoOutUsePassThrough)
            {
                DisplayOutputPort      outPort = DisplayOutputPortInUse;

                settings.HdmiDisplay.Enable = (outPort == DisplayOutputPort.Hdmi || outPort == DisplayOutputPort.Both);
                settings.EncoderVideoOut.EnableVgaOut = (outPort == DisplayOutputPort.Vga || outPort == DisplayOutputPort.Both);
                // As on the decoder, the mode is sent only for a specific mode on the HDMI output.
                if (UseSpecificMode && settings.HdmiDisplay.Enable)
                {
                    settings.HdmiDisplay.VideoParameters = OutputVideoParameters;
                }
            }

            DeviceSettingsExtraData  extraData = new DeviceSettingsExtraData();
            // Credentials are attached when either field has text or when recording is enabled, so
            // an apply with recording on always carries them, possibly empty.
            if (!string.IsNullOrEmpty(NetworkRecordingUserName) || !string.IsNullOrEmpty(NetworkRecordingPassword) || RecordingEnable)
            {
                extraData.NetworkShareCredentials = new Credentials() { UserName = NetworkRecordingUserName, Password = NetworkRecordingPassword };
            }

            try
            {
                // Sends to the unit's current URI with no cancellation. The response pairs the
                // results with the unit's resulting snapshot.
                response = await mx.SetSettingsAsync(Uuid, CurrentUri, settings, System.Threading.CancellationToken.None, extraData);
                result = response.Item1;
            }
            catch (WebException e)
            {
                // HTTP 401 and 403 map to AuthenticationNeeded and 408 to Timeout. Any other
                // status, or a failure without an HTTP response, maps to Error_Other. The
                // exception text travels in the result.
                HttpWebResponse resp = e.Response as HttpWebResponse;
                if (resp != null)
                {
                    if (resp.StatusCode == HttpStatusCode.Unauthorized || resp.StatusCode == HttpStatusCode.Forbidden)
                    {
                        result = new ResultCollection(new Result(ResultValue.AuthenticationNeeded, ResultSource.Maevex, e.ToString()));
                    }
                    else if (resp.StatusCode == HttpStatusCode.RequestTimeout)
                    {
                        result = new ResultCollection(new Result(ResultValue.Timeout, ResultSource.Maevex, e.ToString()));
                    }
                    else
                    {
                        result = new ResultCollection(new Result(ResultValue.Error_Other, ResultSource.Maevex, e.ToString()));
                    }
                }
                else
                {
                    result = new ResultCollection(new Result(ResultValue.Error_Other, ResultSource.Maevex, e.ToString()));
                }
            }
            catch (Exception e)
            {
                // Any other exception becomes an Undefined result instead of propagating.
                result = new ResultCollection(new Result(ResultValue.Undefined, ResultSource.Maevex, e.ToString()));
            }

            // Only the action is taken from the returned snapshot here; everything else reloads in
            // Synchronize below.
            if (response?.Item2 != null)
            {
                Action = ((response.Item2.Context as ContextData).Settings as EncoderSettingsData).Action;
            }

            // Credentials are cleared only when both the Maevex and stream server results are full
            // successes, so a failed apply keeps them for another attempt.
            if (result.Filter(ResultSource.Maevex, ResultSource.StreamServer).IsCompleteSuccess())
            {
                NetworkRecordingUserName = string.Empty;
                NetworkRecordingPassword = string.Empty;
            }

            await DateTimeViewModel.ProcessTimeAdjustAsync(mx, result);

            // Reloads from LatestSnapshot, so the page shows what the unit holds. Credentials
            // cleared just above then count as unchanged.
            Synchronize();

            WaitIndicatorRequested?.Invoke(this, new WaitIndicatorRequestedEventArgs(false));
            ApplyInProgress = false;
            return result;
        }



        /// <summary>
        /// Narrows the maximums to the live input when a signal and mode are present, capped at the
        /// absolute limits. A 1280x720 input gives 1280 and 720; a 3840x2160 input gives 1920 and
        /// 1200. Without a signal or mode, the absolute limits return.
        /// </summary>
        public void     UpdateFrameSizeValues()
        {
            if (HdmiInVideoMode != null && HdmiInVideoPresent)
            {
                MaxFrameWidth = (HdmiInVideoMode.FrameSize.Width <= LimitMaxFrameWidth ? HdmiInVideoMode.FrameSize.Width : LimitMaxFrameWidth);
                MaxFrameHeight = (HdmiInVideoMode.FrameSize.Height <= LimitMaxFrameHeight ? HdmiInVideoMode.FrameSize.Height : LimitMaxFrameHeight);
            }
            else
            {
                MaxFrameWidth = LimitMaxFrameWidth;
                MaxFrameHeight = LimitMaxFrameHeight;
            }
        }
        #endregion

        /// <summary>
        /// Adopts the snapshot that UnitSnapshotUpdateHandler deferred, optionally reloading the
        /// page from it. With no pending snapshot, nothing happens.
        /// </summary>
        public void UpdateExternalChanges(bool synchronize)
        {
            if (PendingNewSnapshot != null)
            {
                LatestSnapshot = PendingNewSnapshot;

                if (synchronize)
                {
                    Synchronize();
                }
            }
        }

        #region protected methods

        /// <summary>
        /// The ResultCollection from ApplyAsync is discarded here.
        /// </summary>
        protected override async Task  ExecuteApply()
        {
            await ApplyAsync();
        }

        protected override async Task ExecuteReboot()
        {
            await Task.Delay(0);
        }

        /// <summary>
        /// Handles snapshots pushed for this unit and the self call from Synchronize. Unchanged
        /// settings or a lost unit just replace LatestSnapshot. Changed settings are adopted and
        /// reloaded unless the page has unapplied edits; then they are parked in PendingNewSnapshot
        /// and the user is prompted. Afterwards it refreshes encoder state and input info and
        /// reacts to a delayed recording starting or ending.
        /// </summary>
        protected override void     UnitSnapshotUpdateHandler(UnitSnapshot snapshot, UnitSnapshotProgressType progressType)
        {
            if (snapshot == null)
            {
                return;
            }

            EncoderSettingsData latestSettings = (LatestSnapshot?.Context as ContextData)?.Settings as EncoderSettingsData;
            EncoderSettingsData newSettings = ((snapshot?.Context as ContextData)?.Settings as EncoderSettingsData);
            // Compares the page with the current LatestSnapshot, not the new one, without touching
            // the dirty flags. True therefore means the user has edits that a reload would
            // overwrite.
            bool foreignChanges = AreSettingsDirty(snapshot, false);

            // The == comparison of the two settings objects decides whether the settings count as
            // changed.
            if (newSettings == latestSettings || progressType == UnitSnapshotProgressType.Lost)
            {
                LatestSnapshot = snapshot;
                base.UnitSnapshotUpdateHandler(snapshot, progressType);
            }
            else if (progressType == UnitSnapshotProgressType.Changed)    //Local settings different from new anounced settings
            {
                // Adopts when there are no local edits, or when the page is not flagged dirty.
                if (foreignChanges == false || (IsDirty == false && newSettings != latestSettings))
                {
                    LatestSnapshot = snapshot;
                    base.UnitSnapshotUpdateHandler(snapshot, progressType);
                    DateTimeViewModel?.UpdateSnapshot(snapshot);
                    Synchronize();
                    NotifyUserSettingsChanged();
                }
                else
                {
                    PendingNewSnapshot = snapshot;
                    PromptUserSettingsChanged();
                }
            }

            // The URI comes from LatestSnapshot, which stays the old one when the new settings
            // were deferred.
            CurrentUri = LatestSnapshot.UnitUri;
            ContextData context = snapshot.Context as ContextData;
            bool timeToStopRecording = false, timeToStartEncoder = false;
            if (context != null)
            {
                EncoderInfoData info = context.Info as EncoderInfoData;
                if (info != null)
                {
                    // State and input info are taken from the new snapshot even when its settings
                    // were deferred.
                    State = info.State;
                    HdmiInVideoPresent = info.HdmiInVideoPresent;
                    HdmiInVideoMode = info.HdmiInVideoMode;

                    // Edge detection on the unit's delayed recording flag: true to false means the
                    // window ended, and false to true means it began. The stored flag is updated
                    // afterwards for the next call.
                    if (ScheduledRecordingInProgress && !info.DelayedRecordingInProgress)
                    {
                        timeToStopRecording = true;
                    }
                    else if (!ScheduledRecordingInProgress && info.DelayedRecordingInProgress)
                    {
                        timeToStartEncoder = true;
                    }
                    ScheduledRecordingInProgress = info.DelayedRecordingInProgress;
                }

                EncoderSettingsData settings = context.Settings as EncoderSettingsData;
                if (settings != null)
                {
                    // The end is handled only when the unit's recording settings still match the
                    // page's. In that case, if the unit no longer marks the recording as delayed,
                    // the page clears its delayed flag and switches encoding off.
                    if (timeToStopRecording && settings.Recording.Enable == RecordingEnable &&
                        settings.Recording.Path           == RecordingNetworkPath &&
                        (TimeSpan.FromSeconds(settings.Recording.MaxFileDuration) == RecordingMaxFileDuration.TimeSpan) &&
                        settings.Recording.DelayedStartTime?.DateTime == RecordingDelayedStartTime &&
                        (TimeSpan.FromSeconds(settings.Recording.DelayedDuration) == RecordingDelayedDuration.TimeSpan))
                    {
                        if (!settings.Recording.IsDelayed)
                        {
                            RecordingIsDelayed = settings.Recording.IsDelayed;
                            EnableEncoding = false;
                        }
                    }
                    else if (timeToStartEncoder)
                    {
                        EnableEncoding = true;
                    }

                    // Recomputed on every update that carries settings; it is true only in the
                    // Ready or Monitoring state.
                    RecordingScheduled = ((State == EncoderState.Ready || State == EncoderState.Monitoring) && settings.Recording.IsDelayed && settings.Recording.Enable);
                }
            }

            // Uses LatestSnapshot, which stays the old one when the new settings were deferred.
            DateTimeViewModel.UpdateSnapshot(LatestSnapshot);
            UpdateDirtiness();
            UpdateAccessibility(LatestSnapshot.IsPresent, LatestSnapshot.Responsiveness);
        }


        /// <summary>
        /// Compares the page values with the settings in LatestSnapshot; the snapshot argument goes
        /// only to the base comparison. Conditional fields are compared under the same conditions
        /// ApplyAsync uses to send them, so a field that would not be sent cannot make the page
        /// dirty. With updateDirtyFlags false it only reports; with true it also sets the group
        /// flags and IsDirty. It returns false during InternalUpdate or without a snapshot context.
        /// </summary>
        protected bool AreSettingsDirty(UnitSnapshot snapshot, bool updateDirtyFlags)
        {
            if (InternalUpdate ||
                LatestSnapshot == null ||
                (LatestSnapshot?.Context == null))
            {
                return false;
            }

            ContextData context1 = LatestSnapshot.Context as ContextData;

            bool baseSettingsAreDirty = AreBaseSettingsDirty(snapshot, updateDirtyFlags, DisplayOutputPortInUse != DisplayOutputPort.None, (DisplayOutputPortInUse == DisplayOutputPort.Hdmi || DisplayOutputPortInUse == DisplayOutputPort.Both));

            EncoderSettingsData settings = context1.Settings as EncoderSettingsData;

            // Tracked apart from encodingChanges, so the start/stop switch counts toward
            // IsEncodingDirty and IsDirty.
            bool    enableEncodingChanged = EnableEncoding != (settings.Action == StreamAction.Start);

            bool    encodingChanges = false;
            if (!encodingChanges) 
            {
                // Each later group runs only while nothing has differed yet, so evaluation stops
                // at the first difference found.
                encodingChanges = CaptureStopOnSignalLoss != settings.CaptureData.StopCaptureOnInputSignalLoss ||
                                  CaptureHdmiFpsDivisor != settings.CaptureData.HdmiVideoInFpsDivider ||
                                  CaptureAudioInPort != settings.CaptureData.AudioIn.Port;
                if (CaptureStopOnSignalLoss && !encodingChanges) 
                {
                    encodingChanges = CaptureStopOnSignalLossDelay != settings.CaptureData.NoSignalDelay;
                }
                if (CaptureAudioInPort != AudioInPort.None && !encodingChanges)
                {
                    encodingChanges = (CaptureAudioBitRate != settings.CaptureData.AudioIn.Bitrate);
                    if (CaptureAudioInPort == AudioInPort.Analog && !encodingChanges)
                    {
                        encodingChanges = (CaptureAudioSamplingRate != settings.CaptureData.AudioIn.SamplingRate);
                    }
                }
            }

            if (!encodingChanges)
            {
                // The target bit rate is compared after the same divide by 1000 that Synchronize
                // uses, so a freshly loaded value compares equal.
                encodingChanges = EncodingForceFrameSize != (settings.EncodingData.FrameSizeOrigin == FrameSizeOrigin.Custom) ||
                                  EncodingTargetBitRate != (Convert.ToDouble(settings.EncodingData.TargetBitrate) / 1000.0) ||
                                  EncodingStrategy != settings.EncodingData.Preset ||
                                  EncodingGopIFrameInterval != settings.EncodingData.Gop.IFrameInterval ||
                                  EncodingBitRateType != (settings.EncodingData.RateControl.AllowFrameSkipping ? BitRateEncodingType.ConstantBitRate : BitRateEncodingType.VariableBitRate) ||
                                  EncodingRateCtrlQpMinI != settings.EncodingData.RateControl.QPMinI ||
                                  EncodingRateCtrlQpMaxI != settings.EncodingData.RateControl.QPMaxI ||
                                  EncodingRateCtrlQpMinP != settings.EncodingData.RateControl.QPMinP ||
                                  EncodingRateCtrlQpMaxP != settings.EncodingData.RateControl.QPMaxP;

                if (EncodingForceFrameSize && !encodingChanges)
                {
                    encodingChanges = EncodingFrameSizeWidth != settings.EncodingData.FrameSize.Width ||
                                      EncodingFrameSizeHeight != settings.EncodingData.FrameSize.Height;
                }

                // The mode-specific fields follow ApplyAsync: fill bits for constant bit rate, and
                // for variable bit rate the P-frame interval plus, above 1, the B-frame QP limits.
                if (EncodingBitRateType == BitRateEncodingType.ConstantBitRate && !encodingChanges)
                {
                    encodingChanges = EncodingAllowFillBits != settings.EncodingData.RateControl.AllowFillingBits;
                }
                else if (EncodingBitRateType == BitRateEncodingType.VariableBitRate && !encodingChanges)
                {
                    encodingChanges = EncodingGopPFrameInterval != settings.EncodingData.Gop.PFrameInterval;
                    if (EncodingGopPFrameInterval > 1 && !encodingChanges)
                    {
                        encodingChanges = EncodingRateCtrlQpMinB != settings.EncodingData.RateControl.QPMinB ||
                                          EncodingRateCtrlQpMaxB != settings.EncodingData.RateControl.QPMaxB;
                    }
                }
            }

            if (!encodingChanges)
            {
                encodingChanges = RecordingEnable != settings.Recording.Enable;
                if (!RecordingEnable && !encodingChanges)
                {
                    encodingChanges = RtspStreamAddressPath != settings.RTSP.Path ||
                                      RtspStreamAddressPort != settings.RTSP.Port ||
                                      MulticastIpAddress != settings.Multicast.MulticastIPAddress ||
                                      MultiCastTimeToLive != settings.Multicast.MulticastTimeToLive;
                }
                else if (RecordingEnable && !encodingChanges)
                {
                    // Non-empty credentials count as a change because the unit never reports them
                    // back. A delayed start time is not compared when the unit has none.
                    encodingChanges = RecordingNetworkPath != settings.Recording.Path ||
                                      !(string.IsNullOrEmpty(NetworkRecordingUserName)) ||
                                      !(string.IsNullOrEmpty(NetworkRecordingPassword)) ||
                                      RecordingFilePrefix != settings.Recording.BaseName ||
                                      RecordingMaxFileDuration.TimeSpan != TimeSpan.FromSeconds(settings.Recording.MaxFileDuration) ||
                                      RecordingIsDelayed != settings.Recording.IsDelayed;
                    if (RecordingIsDelayed && !encodingChanges)
                    {
                        if (settings.Recording.DelayedStartTime != null)
                        {
                            encodingChanges = RecordingDelayedStartTime != settings.Recording.DelayedStartTime.DateTime;
                        }
                        if (!encodingChanges)
                        {
                            encodingChanges = RecordingDelayedDuration.TimeSpan != TimeSpan.FromSeconds(settings.Recording.DelayedDuration);
                        }
                    }
                }
            }

            // A pass-through mismatch alone marks local output as changed. Port and video
            // parameters are compared only in custom mode.
            bool localOutputChanges = (VideoOutUsePassThrough != (settings.EncoderVideoOut.HdmiSignalPath == HdmiSignalPath.PassThrough)) ||
                                      VideoOutUseCustomSettings != (settings.EncoderVideoOut.HdmiSignalPath == HdmiSignalPath.Capture);

            if (!localOutputChanges && VideoOutUseCustomSettings && !VideoOutUsePassThrough)
            {
                if(settings.EncoderVideoOut.EnableVgaOut && settings.HdmiDisplay.Enable)
                {
                    localOutputChanges = DisplayOutputPortInUse != DisplayOutputPort.Both;
                }
                else if(!settings.EncoderVideoOut.EnableVgaOut && settings.HdmiDisplay.Enable)
                {
                    localOutputChanges = DisplayOutputPortInUse != DisplayOutputPort.Hdmi;
                }
                else if(settings.EncoderVideoOut.EnableVgaOut && !settings.HdmiDisplay.Enable)
                {
                    localOutputChanges = DisplayOutputPortInUse != DisplayOutputPort.Vga;
                }
                else
                {
                    localOutputChanges = DisplayOutputPortInUse != DisplayOutputPort.None;
                }

                localOutputChanges |= OutputVideoParameters != settings.HdmiDisplay.VideoParameters;
            }

            bool rs232Changes = false;
            // Compared only in Conduit mode with a target chosen; otherwise no RS232 change is
            // reported here.
            if (Rs232TargetDecoder != null && Rs232ModeInUse == RS232EnableMode.Conduit)
            {
                rs232Changes = Rs232TargetDecoder.Address != settings.RS232Settings.TargetDeviceAddress;
            }
            if (updateDirtyFlags)
            {
                // In pass-through mode, the local output flag is set to this result; otherwise it
                // is OR-ed with what the base comparison already set. IsRs232Dirty is OR-ed
                // likewise, so base results are not cleared.
                if(VideoOutUsePassThrough && !VideoOutUseCustomSettings)
                {
                    IsLocalOutputDirty = localOutputChanges;
                }
                else
                {
                    IsLocalOutputDirty |= localOutputChanges;
                }
                IsRs232Dirty |= rs232Changes;
                IsEncodingDirty = (encodingChanges || enableEncodingChanged);
                IsDirty = (baseSettingsAreDirty || enableEncodingChanged || encodingChanges || rs232Changes || localOutputChanges);
            }

            // The same expression as IsDirty, so the return value does not depend on
            // updateDirtyFlags.
            return (baseSettingsAreDirty || enableEncodingChanged || encodingChanges || rs232Changes || localOutputChanges);
        }

        /// <summary>
        /// Called by most setters. It returns early during InternalUpdate or before a snapshot
        /// exists; otherwise it sets the flags through AreSettingsDirty.
        /// </summary>
        protected override void     UpdateDirtiness()
        {
            if (InternalUpdate || LatestSnapshot == null)
            {
                return;
            }

            if ((LatestSnapshot.Context as ContextData) != null)
            {
                IsDirty = AreSettingsDirty(LatestSnapshot, true);
            }
        }

        /// <summary>
        /// Rebuilds the whole mask from scratch on every call, so a corrected field clears its bit.
        /// Unlike dirtiness, it also runs during InternalUpdate.
        /// </summary>
        protected override void UpdateHasInvalidSettings()
        {
            InvalidProperty invalidProperties = InvalidProperty.None;
            bool hasProcessingInvalidSettings = false;
            bool hasInvalidNetworkConfig = false;

            // A name that is blank, or that contains a character not allowed in file names, is
            // rejected.
            if (string.IsNullOrWhiteSpace(FriendlyName))
            {
                invalidProperties |= InvalidProperty.FriendlyName_Empty;
            }
            else if (FriendlyName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
            {
                invalidProperties |= InvalidProperty.FriendlyName_InvalidChar;
            }

            if (EthernetInterface1.IPv4UseStaticIp)
            {
                IPV4Address ip;
                if (!IPV4Address.TryParse(EthernetInterface1.Ipv4Address, out ip))
                {
                    invalidProperties |= InvalidProperty.Network_InvalidStaticIpv4Address;
                    hasInvalidNetworkConfig = true;
                }

                IPV4Address gw;
                if (!IPV4Address.TryParse(EthernetInterface1.Ipv4Gateway, out gw))
                {
                    invalidProperties |= InvalidProperty.Network_InvalidStaticIpv4Gateway;
                    hasInvalidNetworkConfig = true;
                }

                IPV4Address nm;
                if (!IPV4Address.TryParse(EthernetInterface1.Ipv4NetMask, out nm))
                {
                    invalidProperties |= InvalidProperty.Network_InvalidStaticIpv4NetMask;
                    hasInvalidNetworkConfig = true;
                }

                // Checked only when all three parsed: the address and gateway must share the
                // subnet given by the mask.
                if (!hasInvalidNetworkConfig && !ip.IsInSameSubnet(gw, nm))
                {
                    invalidProperties |= InvalidProperty.Network_AddressNotInSubnet;
                    hasInvalidNetworkConfig = true;
                }
            }

            if(DateTimeViewModel.HasInvalidSettings)
            {
                invalidProperties |= InvalidProperty.DateTime_HasInvalidSettings;
            }

            if (EncodingForceFrameSize)
            {
                if (EncodingFrameSizeWidth < MinFrameWidth || EncodingFrameSizeWidth > MaxFrameWidth || EncodingFrameSizeWidth % FrameWidthIncrement != 0)
                {
                    invalidProperties |= InvalidProperty.EncodingSizeWidth_Invalid;
                    hasProcessingInvalidSettings = true;
                }

                if (EncodingFrameSizeHeight < MinFrameHeight || EncodingFrameSizeHeight > MaxFrameHeight || EncodingFrameSizeHeight % FrameHeightIncrement != 0)
                {
                    invalidProperties |= InvalidProperty.EncodingSizeHeight_Invalid;
                    hasProcessingInvalidSettings = true;
                }
            }

            // Rounds the distance to each limit to one decimal. A value of 0.06 gives -0.04, which
            // rounds to zero and passes; 0.04 gives -0.06, which rounds to -0.1 and fails.
            if (Math.Round(EncodingTargetBitRate - MinimumEncoderBitRate, 1) < 0 || Math.Round(EncodingTargetBitRate - MaximumEncoderBitRate, 1) > 0)
            {
                invalidProperties |= InvalidProperty.TargetBitRate_Invalid;
                hasProcessingInvalidSettings = true;
            }

            if (EncodingGopIFrameInterval > MaximumGopLength || EncodingGopIFrameInterval < (EncodingBitRateType == BitRateEncodingType.ConstantBitRate ? MinimumGopLength : Math.Max(MinimumGopLength, EncodingMinimumIFrameInterval)))
            {
                invalidProperties |= InvalidProperty.IFrameInterval_Invalid;
                hasProcessingInvalidSettings = true;
            }

            if (EncodingBitRateType == BitRateEncodingType.VariableBitRate)
            {
                // Variable bit rate only. The P-frame interval must be at least 1 and at most the
                // larger of 1 and the derived maximum; I = 30 allows P from 1 to 6, and I = 3
                // allows 1 to 2.
                if (EncodingGopPFrameInterval > Math.Max(EncodingMaximumPFrameInterval, MinimumPFrameInterval) || EncodingGopPFrameInterval < MinimumPFrameInterval)
                {
                    invalidProperties |= InvalidProperty.PFrameInterval_Invalid;
                    hasProcessingInvalidSettings = true;
                }
            }

            if (!RecordingEnable)
            {
                // An empty path is accepted. Otherwise more than 98 characters is too long, and a
                // shorter path fails on any character outside ASCII letters and digits.
                if (!string.IsNullOrEmpty(RtspStreamAddressPath))
                {
                    if (RtspStreamAddressPath.Length > 98)
                    {
                        invalidProperties |= InvalidProperty.RtspStreamAddressPath_TooLong;
                        hasProcessingInvalidSettings = true;
                    }
                    else if (RtspStreamAddressPath.ToCharArray().FirstOrDefault(c => !AllowedPathSuffixChars.Contains(c)) != '\0')
                    {
                        invalidProperties |= InvalidProperty.RtspStreamAddressPath_InvalidChar;
                        hasProcessingInvalidSettings = true;
                    }
                }

                IPV4Address mip;

                // The parsed address must fall between the common multicast minimum and maximum by
                // integer value.
                if (!IPV4Address.TryParse(MulticastIpAddress, out mip))
                {
                    invalidProperties |= InvalidProperty.MulticastAddress_InvalidFormat;
                    hasProcessingInvalidSettings = true;
                }
                else if (mip.IntegerValue < IPV4CommonAddresses.MulticastMinimum.IntegerValue || mip.IntegerValue > IPV4CommonAddresses.MulticastMaximum.IntegerValue)
                {
                    invalidProperties |= InvalidProperty.MulticastAddress_InvalidRange;
                    hasProcessingInvalidSettings = true;
                }
            }
            else
            {
                // Path and prefix failures mark the settings invalid but do not set the processing
                // flag.
                invalidProperties |= ValidateRecordingPath(RecordingNetworkPath) | ValidateFileNamePrefix(RecordingFilePrefix);

                if (!RecordingMaxFileDuration.IsInRange)
                {
                    invalidProperties |= InvalidProperty.MaxFileDuration_InvalidDuration;
                    hasProcessingInvalidSettings = true;
                }

                // The delayed duration is checked only when delayed recording is on.
                if (RecordingIsDelayed && !RecordingDelayedDuration.IsInRange)
                {
                    invalidProperties |= InvalidProperty.DelayedDuration_InvalidDuration;
                    hasProcessingInvalidSettings = true;
                }
            }

            if (Rs232ModeInUse == RS232EnableMode.Conduit)
            {
                // Conduit mode needs a target that has an address and itself reports conduit mode;
                // a null target fails both tests.
                if (string.IsNullOrEmpty(Rs232TargetDecoder?.Address) || !(Rs232TargetDecoder?.IsRs232InConduitMode ?? false))
                {
                    invalidProperties |= InvalidProperty.RS232_TargetInvalid;
                }
            }

            // Assigned at the end, so listeners see only the final mask.
            InvalidProperties = invalidProperties;
            HasProcessingInvalidSettings = hasProcessingInvalidSettings;
            HasInvalidSettings = InvalidProperties != InvalidProperty.None;
        }

        /// <summary>
        /// Like validation, the mask is rebuilt from scratch each time.
        /// </summary>
        protected override void UpdateHasWarningSettings()
        {
            WarningProperty warningProperties = WarningProperty.None;

            if (IsNetworkSettingsDirty)
            {
                warningProperties |= WarningProperty.Network_ChangeRequireReboot;
            }

            if (DelayedRecordingIntervalIsOver)
            {
                warningProperties |= WarningProperty.DelayedRecording_IntervalIsOver;
            }

            WarningProperties = warningProperties;
            HasWarningSettings = WarningProperties != WarningProperty.None;
        }

        /// <summary>
        /// Returns the first failure found, or None. Trailing characters in TrimmableChars are
        /// removed first. The path must then be non-blank, free of the listed invalid characters,
        /// and start with two forward or two back slashes. For example, //server/share passes,
        /// while a path ending in '.' fails.
        /// </summary>
        InvalidProperty ValidateRecordingPath(string path)
        {
            InvalidProperty p = InvalidProperty.None;
            string trimmedPath = path?.TrimEnd(NetworkCredentialsInfo.TrimmableChars);

            if (string.IsNullOrWhiteSpace(trimmedPath))
            {
                p = InvalidProperty.RecordingPath_Empty;
            }
            else if (trimmedPath.IndexOfAny(NetworkCredentialsInfo.InvalidNetPathChars) != -1)
            {
                p = InvalidProperty.RecordingPath_InvalidChar;
            }
            else if (!trimmedPath.StartsWith("//") && !trimmedPath.StartsWith("\\\\"))
            {
                p = InvalidProperty.RecordingPath_InvalidPath;
            }
            else
            {
                // In either form the path fails if it starts with three slashes, uses the other
                // slash kind anywhere, or ends with '.'. It also fails if it contains
                // InvalidStringInPath more than once, which shows as more than two parts after the
                // split.
                if (trimmedPath.StartsWith("//") && (trimmedPath.Split(NetworkCredentialsInfo.InvalidStringInPath, StringSplitOptions.None).Length > 2 ||
                                                   trimmedPath.StartsWith("///") ||
                                                   trimmedPath.Contains("\\") ||
                                                   trimmedPath.EndsWith(".")))
                {
                    p = InvalidProperty.RecordingPath_InvalidPath;
                }
                else if (trimmedPath.StartsWith("\\\\") && (trimmedPath.Split(NetworkCredentialsInfo.InvalidStringInPath, StringSplitOptions.None).Length > 2 ||
                                                   trimmedPath.StartsWith("\\\\\\") ||
                                                   trimmedPath.Contains("/") ||
                                                   trimmedPath.EndsWith(".")))
                {
                    p = InvalidProperty.RecordingPath_InvalidPath;
                }
            }

            return p;
        }

        /// <summary>
        /// A blank prefix is allowed. Otherwise characters invalid in file names are reported
        /// before length, and more than 19 characters is too long, so a 20-character prefix fails.
        /// </summary>
        InvalidProperty     ValidateFileNamePrefix(string prefix)
        {
            if (!string.IsNullOrWhiteSpace(prefix))
            {
                if (prefix.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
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
        #endregion
        #region private methods

        private void    UpdateFullStreamAddress()
        {
            FullRtspStreamAddress = string.Format("rtsp://{0}:{1}/{2}", EthernetInterface1.Ipv4Address, RtspStreamAddressPort, RtspStreamAddressPath);
        }

        #endregion

        #region ventHandlers

        /// <summary>
        /// Shared by both duration editors. Changes made while loading are ignored. A user change
        /// reruns dirtiness, a notification under a pseudo-property name, validation and warnings.
        /// </summary>
        private void    Recording_TimeSpanChanged(object sender, AppAndDevice.EventArgs<TimeSpan> e)
        {
            if (!InternalUpdate)
            {
                UpdateDirtiness();
                SignalPropertyChanged("Recording_TimeSpanChanged");
                UpdateHasInvalidSettings();
                UpdateHasWarningSettings();
            }
        }

        #endregion

        /// <summary>
        /// The P-frame maximum is the smaller of 6 and one less than the I-frame interval; the
        /// I-frame minimum is one more than the P-frame interval. For example, I = 30 and P = 3
        /// give 6 and 4.
        /// </summary>
        private void    UpdateGopLimitValues()
        {
            EncodingMaximumPFrameInterval   = Math.Min(MinimumPFrameInterval + 5, EncodingGopIFrameInterval - 1);
            EncodingMinimumIFrameInterval   = EncodingGopPFrameInterval + 1;
        }

        /// <summary>
        /// Periodic check of whether the delayed recording window has ended.
        /// </summary>
        private void DelayedRecordingTimer_Elapsed(object sender, EventArgs e)
        {
            DateTime delayedRecordingEndTime = RecordingDelayedStartTime + RecordingDelayedDuration.TimeSpan;

            // Drops the seconds so the end falls on a whole minute. A start of 10:00:00 plus
            // 00:30:45 ends at 10:30:45, which is checked as 10:30:00.
            delayedRecordingEndTime -= TimeSpan.FromSeconds(delayedRecordingEndTime.Second); 
            // Compared with the unit's current time from DateTimeViewModel, not with the local
            // clock. The result is false whenever recording or the delay is off.
            DelayedRecordingIntervalIsOver = RecordingEnable && RecordingIsDelayed && delayedRecordingEndTime < DateTimeViewModel.CurrentDateTime.DateTime;
        }
    }
}

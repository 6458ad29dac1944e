using System.Windows;
using KVMClient;
using QUALETRO.Types;
using QUALETRO.Types.Decoder;
using QUALETRO.Types.Decoder.Extensions;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// The emergency notification page of an SV2 decoder: a message the unit shows over every
    /// layout while it is enabled. It lives in the global settings of the decoding pipeline.
    /// </summary>
    public class Sv2DecENSViewModel : ObservableObject
    {
        /// <summary>
        /// Where the message is shown, as a fraction of the screen: a band across the bottom tenth
        /// of the picture. Its height sizes the message characters.
        /// </summary>
        public static readonly Rect NormalizedEnsPlacement = new Rect(0.0, 0.85, 1.0, 0.1);

        private const int MaximumMessageLength = 256;

        private readonly ISv2DecoderSettingsViewModel parentSettingsViewModel;
        private bool enable;
        private string message = string.Empty;
        private bool hasInvalidSettings;

        public Sv2DecENSViewModel(ISv2DecoderSettingsViewModel parentSettingsViewModel)
        {
            this.parentSettingsViewModel = parentSettingsViewModel;
        }

        public ISv2DecoderSettingsViewModel ParentSettingsViewModel => parentSettingsViewModel;

        public bool Enable
        {
            get { return enable; }
            set
            {
                if (enable != value)
                {
                    enable = value;
                    SignalPropertyChanged(nameof(Enable));
                    UpdateHasInvalidSettings();
                    UpdateENSInPipeline();
                }
            }
        }

        public string Message
        {
            get { return message; }
            set
            {
                if (message != value)
                {
                    message = value ?? string.Empty;
                    SignalPropertyChanged(nameof(Message));
                    UpdateHasInvalidSettings();
                    UpdateENSInPipeline();
                }
            }
        }

        /// <summary>
        /// An enabled notification needs a message that fits.
        /// </summary>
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

        public void Synchronize(UnitSnapshot snapshot)
        {
            var ens = ((snapshot?.Context as Context)?.Settings?.Pipeline)?.Settings()?.Settings?.EmergencyNotification;
            if (ens == null)
            {
                return;
            }

            enable = ens.Enable;
            message = ens.Message ?? string.Empty;
            SignalPropertyChanged(nameof(Enable));
            SignalPropertyChanged(nameof(Message));
            UpdateHasInvalidSettings();
        }

        /// <summary>
        /// Dirty when the unit shows another notification state or message.
        /// </summary>
        public bool IsDirty(Settings settings)
        {
            var ens = settings?.Pipeline?.Settings()?.Settings?.EmergencyNotification;
            if (ens == null)
            {
                return false;
            }

            return ens.Enable != Enable || (ens.Message ?? string.Empty) != Message;
        }

        /// <summary>
        /// Writes the notification into the global settings of the pipeline to send.
        /// </summary>
        public void CopyENSSettings(Pipeline pipeline)
        {
            var globalSettings = pipeline?.Settings()?.Settings;
            if (globalSettings == null)
            {
                return;
            }

            if (globalSettings.EmergencyNotification == null)
            {
                globalSettings.EmergencyNotification = new EmergencyNotificationSettings();
            }

            globalSettings.EmergencyNotification.Enable = Enable;
            globalSettings.EmergencyNotification.Message = Message;
        }

        /// <summary>
        /// Keeps the pipeline being edited in step after layouts or outputs changed.
        /// </summary>
        public void UpdateENSInPipeline()
        {
            if (parentSettingsViewModel is Sv2DecoderSettingsViewModel decoderSettings && decoderSettings.Sv2DecodingViewModel != null)
            {
                CopyENSSettings(decoderSettings.Sv2DecodingViewModel.Pipeline);
            }
        }

        /// <summary>
        /// Tells the view that the unit's notification was changed from elsewhere.
        /// </summary>
        public void SignalExternalChange()
        {
            SignalPropertyChanged(nameof(Enable));
            SignalPropertyChanged(nameof(Message));
        }

        private void UpdateHasInvalidSettings()
        {
            HasInvalidSettings = enable && (string.IsNullOrWhiteSpace(message) || message.Length > MaximumMessageLength);
        }
    }
}

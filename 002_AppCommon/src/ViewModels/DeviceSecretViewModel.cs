/*
 * Tracks a secret string typed for a device and keeps its validity in step with it. Each change to
 * Secret raises its own notification and then recomputes SecretValidity, using the secret type
 * fixed at construction. Validity raises a notification only when the computed result actually
 * differs.
 */
using Extio3.Types;
using KVMClient;

namespace AppCommon.ViewModels
{
    public class DeviceSecretViewModel : ObservableObject
    {
        private readonly DeviceSecretType deviceSecretType;
        private string secret;
        private DeviceSecretValididy secretValidity;

        public DeviceSecretViewModel(DeviceSecretType deviceSecretType)
        {
            // Fixed for the life of the instance, so every validation of this secret uses the same
            // rules.
            this.deviceSecretType = deviceSecretType;
        }

        public string Secret
        {
            get => secret;
            set
            {
                if (value != secret)
                {
                    secret = value;
                    SignalPropertyChanged(nameof(Secret));
                    // Validation runs after the Secret notification, so listeners to the validity
                    // change already see the new secret.
                    SecretValidity = DeviceSecretValidation.Validate(secret, deviceSecretType);
                }
            }
        }

        public DeviceSecretValididy SecretValidity
        {
            get => secretValidity;
            set
            {
                if (secretValidity != value)
                {
                    secretValidity = value;
                    SignalPropertyChanged(nameof(SecretValidity));
                }
            }
        }
    }
}

namespace Extio3.Types
{
    /// <summary>
    /// Checks a device secret before it is sent with the ModifyDeviceSecretRequest request.
    /// </summary>
    public static class DeviceSecretValidation
    {
        /// <summary>
        /// Smallest number of characters of the primary secret.
        /// </summary>
        public const int PrimaryMinLength = 8;

        /// <summary>
        /// Largest number of characters of the primary secret.
        /// </summary>
        public const int PrimaryMaxLength = 63;

        /// <summary>
        /// Checks a secret: it must not be empty, must hold no white space, only printable ASCII
        /// characters, and between <see cref="PrimaryMinLength"/> and <see cref="PrimaryMaxLength"/>
        /// of them. The first rule broken is returned.
        /// </summary>
        /// <param name="secret">The secret as typed.</param>
        /// <param name="secretType">Which secret of the unit it is.</param>
        /// <returns><see cref="DeviceSecretValididy.NoError"/> when the secret is valid.</returns>
        public static DeviceSecretValididy Validate(string secret, DeviceSecretType secretType)
        {
            if (string.IsNullOrEmpty(secret))
            {
                return DeviceSecretValididy.StringIsEmpty;
            }

            foreach (char c in secret)
            {
                if (char.IsWhiteSpace(c))
                {
                    return DeviceSecretValididy.Whitespace;
                }
            }

            foreach (char c in secret)
            {
                // Printable ASCII: '!' (0x21) to '~' (0x7E); the space is caught above.
                if (c < '!' || c > '~')
                {
                    return DeviceSecretValididy.InvalidCharacter;
                }
            }

            switch (secretType)
            {
                case DeviceSecretType.ExtioPrimary:
                default:
                    if (secret.Length < PrimaryMinLength || secret.Length > PrimaryMaxLength)
                    {
                        return DeviceSecretValididy.Length;
                    }
                    break;
            }

            return DeviceSecretValididy.NoError;
        }
    }
}

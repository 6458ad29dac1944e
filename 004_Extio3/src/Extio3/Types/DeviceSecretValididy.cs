namespace Extio3.Types
{
    /// <summary>
    /// Result of the check of a device secret, see <see cref="DeviceSecretValidation"/>. Explicit
    /// values keep stored numbers stable.
    /// </summary>
    public enum DeviceSecretValididy
    {
        /// <summary>Not checked yet.</summary>
        Uninitialized = 0,

        /// <summary>The secret is valid.</summary>
        NoError = 1,

        /// <summary>The secret is empty.</summary>
        StringIsEmpty = 2,

        /// <summary>The secret contains white space.</summary>
        Whitespace = 3,

        /// <summary>The secret is too short or too long.</summary>
        Length = 4,

        /// <summary>The secret contains a character that is not printable ASCII.</summary>
        InvalidCharacter = 5,
    }
}

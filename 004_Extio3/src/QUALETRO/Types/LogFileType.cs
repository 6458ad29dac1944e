using System;

namespace QUALETRO.Types
{
    /// <summary>
    /// Kinds of files a unit's logs are downloaded as.
    /// </summary>
    [Flags]
    public enum LogFileType
    {
        None = 0,
        Log = 1,
        Device = 4,
        Audit = 8,
        VerificationFile = 16,
    }
}

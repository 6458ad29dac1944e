using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// Kinds of log files of a unit; flags, so several kinds can be asked for at once. Explicit
    /// values keep transmitted numbers stable.
    /// </summary>
    [Flags]
    public enum LogFileType
    {
        /// <summary>
        /// Zero: no kind.
        /// </summary>
        None = 0,
        /// <summary>
        /// Private logs: the activity log of the unit, for support.
        /// </summary>
        Private = 0x1,
        /// <summary>
        /// Public logs: the session log of the unit.
        /// </summary>
        Public = 0x2,
        /// <summary>
        /// Audit logs: the event log of the unit. Its packages are protected by a password.
        /// </summary>
        Audit = 0x4,
    }

    /// <summary>
    /// Which log files the DeleteLogFilesRequest request empties. Explicit values keep transmitted
    /// numbers stable.
    /// </summary>
    public enum LogDeletionCriteria
    {
        /// <summary>
        /// Zero: every log file.
        /// </summary>
        All = 0,
    }

    /// <summary>
    /// A log package created by the CreateLogPackageRequest request, ready to be downloaded.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "A log package ready to be downloaded.")]
    public class PackageDetails
    {
        /// <summary>
        /// Kind of logs in the package.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(PackageType), Description = "Kind of logs in the package.", IsRequired = true)]
        public LogFileType PackageType { get; set; }

        /// <summary>
        /// Path of the package file under the publicly accessible files (see GetFileListRequest).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(FileName), Description = "Path of the package file under the publicly accessible files.", IsRequired = true)]
        public string FileName { get; set; }

        /// <summary>
        /// Size of the package file, in bytes.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(FileSize), Description = "Size of the package file, in bytes.", IsRequired = true)]
        public long FileSize { get; set; }
    }
}

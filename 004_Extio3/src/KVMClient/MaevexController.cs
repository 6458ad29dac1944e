using System;
using System.Threading;

namespace KVMClient
{
    /// <summary>
    /// Class for controlling Maevex encoders and decoders, which authenticate with a device
    /// password rather than a user account.
    /// </summary>
    public sealed partial class MaevexController
    {
        #region Constants

        /// <summary>
        /// The user name the device password goes with: Maevex units have a single account.
        /// </summary>
        internal const string UserName = "admin";

        #endregion Constants

        #region Private Fields

        private static readonly ILogger2 Log = LoggerManager.GetLogger2();

        private readonly UnitsMonitor unitsMonitor;

        private string password;

        #endregion Private Fields

        #region Internal Constructors

        /// <summary>
        /// Creates a controller without a password, which tells <paramref name="unitsMonitor"/>
        /// of the contexts the units return.
        /// </summary>
        internal MaevexController(UnitsMonitor unitsMonitor)
        {
            this.unitsMonitor = unitsMonitor ?? throw new ArgumentNullException(nameof(unitsMonitor));
        }

        #endregion Internal Constructors

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the device password is set.
        /// </summary>
        public bool AreCredentialsSet => !string.IsNullOrEmpty(Password);

        /// <summary>
        /// Gets or sets the device password requests are made with; null for none.
        /// </summary>
        internal string Password
        {
            get => Volatile.Read(ref password);
            set => Volatile.Write(ref password, value);
        }

        #endregion Properties
    }
}

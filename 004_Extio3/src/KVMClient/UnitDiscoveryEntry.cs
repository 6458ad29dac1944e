namespace KVMClient
{
    /// <summary>
    /// Unit discovery record for APIs that perform manual Unit discovery at the specified address.
    /// </summary>
    public class UnitDiscoveryEntry
    {
        #region Public Properties

        /// <summary>
        /// Gets a value indicating the URN of the Unit type specified in the address
        /// </summary>
        public string UnitTypeUrn { get; }

        /// <summary>
        /// Gets the URI to the Unit to connect to for controlling it
        /// </summary>
        public UnitUri Uri { get; }

        /// <summary>
        /// Gets the UUID of the Unit specified in the address
        /// </summary>
        public string Uuid { get; }

        #endregion Public Properties

        #region Public constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="unitTypeUrn">The URN Unit type of the Unit at the specified URI</param>
        /// <param name="uuid">UUID of the Unit specified in the URI</param>
        /// <param name="uri">URI to the Unit to connect to it for controlling it</param>
        public UnitDiscoveryEntry(string unitTypeUrn, string uuid, UnitUri uri)
        {
            // Values are stored as given, with no null or format checks.
            UnitTypeUrn = unitTypeUrn;
            Uuid = uuid;
            Uri = uri;
        }

        #endregion Public constructors
    }
}

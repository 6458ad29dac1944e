namespace KVMClient
{
    /// <summary>
    /// The outcome of contacting a Unit: whether it is present, and where.
    /// </summary>
    public class UnitPresenceEntry
    {
        #region Public Constructors

        /// <summary>
        /// Constructor. Values are stored as given.
        /// </summary>
        /// <param name="unitTypeUrn">The URN of the Unit type.</param>
        /// <param name="isPresent">Whether the Unit answered.</param>
        /// <param name="uri">The URI of the Unit (as it reported it when present, else as contacted).</param>
        /// <param name="uuid">The UUID of the Unit, or an empty string if unknown.</param>
        public UnitPresenceEntry(string unitTypeUrn, bool isPresent, UnitUri uri, string uuid)
        {
            UnitTypeUrn = unitTypeUrn;
            IsPresent = isPresent;
            Uri = uri;
            Uuid = uuid;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Gets the URN of the Unit type.
        /// </summary>
        public string UnitTypeUrn { get; }

        /// <summary>
        /// Gets a value indicating whether the Unit answered.
        /// </summary>
        public bool IsPresent { get; }

        /// <summary>
        /// Gets the URI of the Unit.
        /// </summary>
        public UnitUri Uri { get; }

        /// <summary>
        /// Gets the UUID of the Unit, or an empty string if unknown.
        /// </summary>
        public string Uuid { get; }

        #endregion Public Properties
    }
}

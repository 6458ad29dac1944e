namespace KVMClient
{
    /// <summary>
    /// How a present Unit answers the client.
    /// </summary>
    public enum UnitResponsiveness
    {
        /// <summary>Not known yet (e.g. the Unit has not been contacted).</summary>
        Unknown = 0,

        /// <summary>The Unit answers requests.</summary>
        Responding,

        /// <summary>The Unit is present but its answers time out.</summary>
        Timeout,

        /// <summary>The Unit is present but cannot be reached over its web service.</summary>
        Unreachable,

        /// <summary>The Unit answers but not as expected (e.g. another Unit or type at its address).</summary>
        Mismatch
    }
}

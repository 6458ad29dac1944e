namespace KVMClient
{
    /// <summary>
    /// A source of Units discovered in the background (e.g. by multicast search) while
    /// monitoring is active.
    /// </summary>
    public interface IBackgroundUnitDiscoveryProvider
    {
        /// <summary>
        /// Gets a value indicating whether background monitoring is active.
        /// </summary>
        bool BackgroundMonitoringActive { get; }

        /// <summary>
        /// Starts background monitoring; every Unit found is passed to
        /// <paramref name="unitDiscoveryEntryDelegate"/>. Calling it again while active has no
        /// further effect.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">If the delegate is null.</exception>
        void ActivateBackgroundMonitoring(UnitDiscoveryEntryDelegate unitDiscoveryEntryDelegate);

        /// <summary>
        /// Stops background monitoring; no Units are reported after it returns.
        /// </summary>
        void DeactivateBackgroundMonitoring();
    }
}

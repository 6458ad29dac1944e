namespace KVMClient
{
    /// <summary>
    /// Receives each Unit found by background discovery.
    /// </summary>
    /// <param name="entry">The Unit found: its type URN, UUID and URIs.</param>
    public delegate void UnitDiscoveryEntryDelegate(UnitDiscoveryEntry entry);
}

using Xunit;

// The tests share the KVMClient.UnitAccess singleton and the stand-in units' loopback addresses.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KVMClient
{
    /// <summary>
    /// Contacts a Unit not known yet, at an address given by the user: a present entry carries the
    /// Unit's UUID and the URI to control it through, both as the Unit reports them.
    /// </summary>
    public interface IUnitFirstContactClient : IUnitContactClient
    {
    }
}

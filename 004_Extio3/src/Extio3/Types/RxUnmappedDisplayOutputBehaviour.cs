namespace Extio3.Types
{
    /// <summary>
    /// What a receiver does with an output that no source is mapped to. Zero is None. Explicit values keep stored or
    /// transmitted numbers stable.
    /// </summary>
    public enum RxUnmappedDisplayOutputBehaviour
    {
        None = 0,
        Activate = 1,
        Deactivate = 2,
    }
}

namespace Extio3.Types
{
    /// <summary>
    /// Whether other receivers may join a transmitter as guests while a user is connected. Zero is Unknown. Explicit values keep stored or
    /// transmitted numbers stable.
    /// </summary>
    public enum GuestConnectionConstraint
    {
        Unknown = 0,
        None = 1,
        NoGuests = 2,
        AnyContinuous = 3,
    }
}

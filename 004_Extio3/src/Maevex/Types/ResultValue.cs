namespace Maevex.Types
{
    /// <summary>
    /// Outcome of an operation on a unit.
    /// </summary>
    public enum ResultValue
    {
        Success,
        Undefined,
        ErrorUnknown,
        Error_Other,
        GENERAL_ERROR,
        Timeout,
        RequestTimeout,
        ConnectionFailed,
        NetworkCommunicationError,
        AuthenticationNeeded,
        InvalidCredentials,
        InvalidInput,
        NotReady,
        NotFound,
    }
}

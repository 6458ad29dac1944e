namespace Extio3.Types
{
    /// <summary>
    /// Outcome of an operation, carried by <see cref="Result"/>. Explicit values keep stored or
    /// transmitted numbers stable; append new values at the end.
    /// </summary>
    public enum ResultValue
    {
        /// <summary>
        /// Zero, so default-initialized values read as a success.
        /// </summary>
        Success = 0,

        /// <summary>
        /// The outcome is not known.
        /// </summary>
        Unknown = 1,
        /// <summary>
        /// At least one of the results of an <see cref="AggregateResult"/> is a failure.
        /// </summary>
        AggregatedFailure = 2,
        /// <summary>
        /// Nothing had to be changed. <see cref="Result.IsSuccess"/> counts it as a success.
        /// </summary>
        NoSettingsChange = 3,

        // Web service calls.
        WebResponseEmpty = 10,
        WebServiceCallFailed = 11,
        WebServiceCallTimeout = 12,
        WebServiceCallUnauthenticated = 13,
        HTTPNOTOK = 14,
        RemoteError = 15,
        UnitError = 16,
        UnitTimeout = 17,
        UnitCommunicationFailure = 18,
        Device_Did_Not_Respond = 19,
        Torn_Down_By_The_Other_End = 20,
        LinkDown = 21,
        Timeout = 22,
        ConnectionError = 24,
        ConnectionRefused = 25,
        ConnectionTimeout = 26,
        SendOperationError = 27,
        IOError = 28,

        // Authentication and permissions.
        AuthenticationFailed = 40,
        AuthenticationPermissionDenied = 42,
        AuthenticationRejected = 43,
        DummyAuthenticationFailure = 44,
        NotAuthenticated = 45,
        AccessDenied = 46,
        AccessDeniedForRole = 47,
        Insufficient_User_Privileges = 48,
        Operation_Denied = 50,
        Rejected_UserNotAllowed = 51,

        // Operations.
        Failed = 60,
        Error = 61,
        OperationFailed = 62,
        OperationAborted = 64,
        OperationInProgressError = 65,
        TaskOperationCancelled = 66,
        UnknownOperation = 67,
        NotSupported = 68,
        UnsupportedDevice = 69,
        UnsupportedOperationException = 70,
        InvalidValue = 71,
        INVALIDARGUMENT = 72,
        INVALIDSTATE = 73,
        PreConditionFailed = 74,
        NotEnoughSpace = 75,
        UploadFailure = 76,
        VCDownloadFailure = 77,

        // Connections of a receiver.
        CONNUUIDINVALIDARGUMENT = 80,
        CONNUUIDTIMEOUT = 81,

        // Internal errors of the application.
        InternalError = 90,
        ERROR_INTERNAL_APPLICATION_ERROR = 92,
        AppError = 93,
        Exception = 94,
        Unexpected_Exception = 95,
        UnexpectedProgramFlow = 96,
        UnknownResultError = 97,

        /// <summary>
        /// The request must go through a web proxy and no proxy address is set.
        /// </summary>
        ERR_PROXY = 98,
    }
}

// Stand-in for ServiceStack.Client's WebServiceException (no registry here serves
// ServiceStack.Client): the error that JsonServiceClient throws when a unit answers a request with
// an HTTP error status.
using System;

namespace ServiceStack
{
    /// <summary>
    /// A unit answered a request with an HTTP error status. Carries the status, the body of the
    /// answer and, when the body holds one, the <see cref="ServiceStack.ResponseStatus"/> that the
    /// unit reported.
    /// </summary>
    public class WebServiceException : Exception
    {
        public WebServiceException() { }

        public WebServiceException(string message) : base(message) { }

        public WebServiceException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>The HTTP status code of the answer, e.g. 401.</summary>
        public int StatusCode { get; set; }

        /// <summary>The HTTP status description (reason phrase) of the answer.</summary>
        public string StatusDescription { get; set; }

        /// <summary>The body of the answer as text; empty when the answer had none.</summary>
        public string ResponseBody { get; set; }

        /// <summary>The error status read from the body, or null when the body carries none.</summary>
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// The error code of <see cref="ResponseStatus"/>; without one, the status description.
        /// </summary>
        public string ErrorCode => !string.IsNullOrEmpty(ResponseStatus?.ErrorCode) ? ResponseStatus.ErrorCode : StatusDescription;

        /// <summary>
        /// The error message of <see cref="ResponseStatus"/>; without one, the status description.
        /// </summary>
        public string ErrorMessage => !string.IsNullOrEmpty(ResponseStatus?.Message) ? ResponseStatus.Message : StatusDescription;
    }
}

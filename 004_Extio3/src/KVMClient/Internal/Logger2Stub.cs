/*
 * Supplies a logger that does nothing. Every level override of LoggerBase has an empty body, so
 * messages, exceptions and format arguments are dropped without being formatted or examined.
 * Because it derives from LoggerBase, it still offers the separator and call-site helpers of
 * ILogger2. Its ToString returns the name given at construction.
 */
using System;
using System.Runtime.CompilerServices;

namespace KVMClient.Internal
{
    /// <summary>
    /// The default logger: it accepts every call and writes nowhere, so the library runs without
    /// any logging set up. It keeps the name it was created for so that it can be told apart when
    /// debugging.
    /// </summary>
    internal sealed class Logger2Stub : LoggerBase
    {
        private readonly string declaringName;

        public Logger2Stub(string declaringName)
        {
            // A null name is stored as empty, so ToString never returns null.
            this.declaringName = declaringName ?? string.Empty;
        }

        public override string ToString() => declaringName;

        /// <summary>
        /// The compiler fills callSite with the caller's member name at the call. The value is
        /// ignored, as are the message and any exception.
        /// </summary>
        public override void Trace(object message, [CallerMemberName] string callSite = "") { }
        public override void Trace(object message, Exception ex, [CallerMemberName] string callSite = "") { }
        /// <summary>
        /// string.Format is never called, so a malformed format string or mismatched arguments
        /// raise nothing here, even though a real logger might throw on them.
        /// </summary>
        public override void TraceFormat(string format, params object[] args) { }

        public override void Debug(object message, [CallerMemberName] string callSite = "") { }
        public override void Debug(object message, Exception ex, [CallerMemberName] string callSite = "") { }
        public override void DebugFormat(string format, params object[] args) { }

        public override void Info(object message, [CallerMemberName] string callSite = "") { }
        public override void Info(object message, Exception ex, [CallerMemberName] string callSite = "") { }
        public override void InfoFormat(string format, params object[] args) { }

        public override void Warn(object message, [CallerMemberName] string callSite = "") { }
        public override void Warn(object message, Exception ex, [CallerMemberName] string callSite = "") { }
        public override void WarnFormat(string format, params object[] args) { }

        public override void Error(object message, [CallerMemberName] string callSite = "") { }
        public override void Error(object message, Exception ex, [CallerMemberName] string callSite = "") { }
        public override void ErrorFormat(string format, params object[] args) { }

        /// <summary>
        /// Fatal takes a string message where the other levels take object, matching the ILogger
        /// contract.
        /// </summary>
        public override void Fatal(string message, [CallerMemberName] string callSite = "") { }
        public override void Fatal(string message, Exception ex, [CallerMemberName] string callSite = "") { }
        public override void FatalFormat(string format, params object[] args) { }
    }
}

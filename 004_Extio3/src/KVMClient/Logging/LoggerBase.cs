/*
 * Gives every concrete logger the ILogger2 helpers: a shared separator and a call-site reader.
 * Derived classes such as Logger2Stub implement only the level methods. Callers build their
 * messages as call site, separator, tag, separator, text, using these two helpers.
 */
using System;
using System.Runtime.CompilerServices;

namespace KVMClient
{
    /// <summary>
    /// Base of the concrete loggers: derived classes write the messages, this class supplies the
    /// <see cref="ILogger2"/> helpers so every logger can be handed out as an <see cref="ILogger2"/>.
    /// </summary>
    public abstract class LoggerBase : ILogger2
    {
        /// <inheritdoc/>
        public string Separator => LoggerManager.Separator;

        /// <inheritdoc/>
        public string GetCallSite([CallerMemberName] string callSite = "")
        {
            // When called with no argument, the compiler passes the calling member's name. For
            // example, Log.GetCallSite() inside SetSettingsNoValidationAsync yields
            // "SetSettingsNoValidationAsync". An explicit null comes back as an empty string.
            return callSite ?? string.Empty;
        }

        /// <summary>
        /// The level methods stay abstract, so each derived logger decides where messages go.
        /// </summary>
        public abstract void Trace(object message, [CallerMemberName] string callSite = "");
        public abstract void Trace(object message, Exception ex, [CallerMemberName] string callSite = "");
        public abstract void TraceFormat(string format, params object[] args);

        public abstract void Debug(object message, [CallerMemberName] string callSite = "");
        public abstract void Debug(object message, Exception ex, [CallerMemberName] string callSite = "");
        public abstract void DebugFormat(string format, params object[] args);

        public abstract void Info(object message, [CallerMemberName] string callSite = "");
        public abstract void Info(object message, Exception ex, [CallerMemberName] string callSite = "");
        public abstract void InfoFormat(string format, params object[] args);

        public abstract void Warn(object message, [CallerMemberName] string callSite = "");
        public abstract void Warn(object message, Exception ex, [CallerMemberName] string callSite = "");
        public abstract void WarnFormat(string format, params object[] args);

        public abstract void Error(object message, [CallerMemberName] string callSite = "");
        public abstract void Error(object message, Exception ex, [CallerMemberName] string callSite = "");
        public abstract void ErrorFormat(string format, params object[] args);

        public abstract void Fatal(string message, [CallerMemberName] string callSite = "");
        public abstract void Fatal(string message, Exception ex, [CallerMemberName] string callSite = "");
        public abstract void FatalFormat(string format, params object[] args);
    }
}

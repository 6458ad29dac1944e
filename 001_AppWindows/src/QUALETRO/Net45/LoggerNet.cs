/*
 * Adapts the KVMClient logging interface onto one shared NLog logger, prefixing each line with the
 * name given at construction. Every level method first compares the process-wide
 * LoggerManager.LogLevel with that level's threshold and returns early when the setting is lower.
 * Otherwise it builds one text: the name, LoggerManager.Separator, the calling member's name
 * (supplied by the compiler through CallerMemberName), the separator again, and the message.
 * Exception overloads hand the exception to NLog beside that text. Format variants leave out the
 * call site and let NLog fill in the arguments.
 */
using System;
using System.Runtime.CompilerServices;
using KVMClient;

namespace QUALETRO.Net45
{
    public class LoggerNet : LoggerBase
    {
        /// <summary>
        /// Static, so every instance writes through this one logger, which GetCurrentClassLogger
        /// names after LoggerNet itself; the per-instance name therefore appears only inside the
        /// message text.
        /// </summary>
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set once in the constructor; a null value simply concatenates as empty text.
        /// </summary>
        private string declaringTypeName;

        public LoggerNet(string declaringTypeName)
        {
            this.declaringTypeName = declaringTypeName;
        }

        public override void Trace(object message, [CallerMemberName]string callSite = "")
        {
            // This check runs before NLog's own configured rules, which may still drop the entry
            // afterwards; both filters must allow it for a line to be written.
            if (LoggerManager.LogLevel < LogLevels.TraceLevel) return;
            // For example, name "UnitsMonitor", caller "Start" and message "ok" give
            // "UnitsMonitor", Separator, "Start", Separator, "ok" joined in that order; the
            // message object is turned into text by string concatenation.
            Log.Trace(declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
        }

        public override void Trace(object message, Exception ex, [CallerMemberName]string callSite = "")
        {
            if (LoggerManager.LogLevel < LogLevels.TraceLevel) return;
            // The exception goes as NLog's separate exception argument rather than being folded
            // into the text, so layouts can render it on their own.
            Log.Trace(ex
                , declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
        }

        public override void TraceFormat(string format, params object[] args)
        {
            if (LoggerManager.LogLevel < LogLevels.TraceLevel) return;
            // Only the name and one separator are prepended, since these overloads have no
            // call-site parameter; the combined string is passed to NLog as the format, and args
            // are substituted there.
            Log.Trace(declaringTypeName + LoggerManager.Separator + format, args);
        }

        public override void Debug(object message, [CallerMemberName]string callSite = "")
        {
            if (LoggerManager.LogLevel < LogLevels.DebugLevel) return;
            Log.Debug(declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator +
                      message);
        }

        public override void Debug(object message, Exception ex, [CallerMemberName]string callSite = "")
        {
            if (LoggerManager.LogLevel < LogLevels.DebugLevel) return;
            Log.Debug(ex,
                declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator +
                message);
        }

        public override void DebugFormat(string format, params object[] args)
        {
            if (LoggerManager.LogLevel < LogLevels.DebugLevel) return;
            Log.Debug(declaringTypeName + LoggerManager.Separator + format, args);
        }

        public override void Info(object message, [CallerMemberName]string callSite = "")
        {
            if (LoggerManager.LogLevel < LogLevels.InfoLevel) return;
            Log.Info(declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator +
                     message);
        }

        public override void Info(object message, Exception ex, [CallerMemberName]string callSite = "")
        {
            if (LoggerManager.LogLevel < LogLevels.InfoLevel) return;
            Log.Info(ex,
                declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator +
                message);
        }

        public override void InfoFormat(string format, params object[] args)
        {
            if (LoggerManager.LogLevel < LogLevels.InfoLevel) return;
            Log.Info(declaringTypeName + LoggerManager.Separator + format, args);
        }
        public override void Warn(object message, [CallerMemberName]string callSite = "")
        {
            // Same pattern as Trace, Debug and Info, with WarnLevel as the threshold.
            if (LoggerManager.LogLevel < LogLevels.WarnLevel) return;
            Log.Warn(declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator +
                     message);
        }
        public override void Warn(object message, Exception ex, [CallerMemberName]string callSite = "")
        {
            if (LoggerManager.LogLevel < LogLevels.WarnLevel) return;
            Log.Warn(ex,
                declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator +
                message);
        }

        public override void WarnFormat(string format, params object[] args)
        {
            if (LoggerManager.LogLevel < LogLevels.WarnLevel) return;
            Log.Warn(declaringTypeName + LoggerManager.Separator + format, args);
        }
        public override void Error(object message, [CallerMemberName]string callSite = "")
        {
            if (LoggerManager.LogLevel < LogLevels.ErrorLevel) return;
            Log.Error(declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator +
                      message);
        }
        public override void Error(object message, Exception ex, [CallerMemberName]string callSite = "")
        {
            if (LoggerManager.LogLevel < LogLevels.ErrorLevel) return;
            Log.Error(ex,
                declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator +
                message);
        }
        public override void ErrorFormat(string format, params object[] args)
        {
            if (LoggerManager.LogLevel < LogLevels.ErrorLevel) return;
            // With zero args the format is still passed through NLog's formatting path together
            // with the prefix.
            Log.Error(declaringTypeName + LoggerManager.Separator + format, args);
        }
        /// <summary>
        /// Unlike the other levels, the Fatal overloads take the message as a string rather than an
        /// object.
        /// </summary>
        public override void Fatal(string message, [CallerMemberName]string callSite = "")
        {
            if (LoggerManager.LogLevel < LogLevels.FatalLevel) return;
            Log.Fatal(declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator +
                      message);
            
        }
        public override void Fatal(string message, Exception ex, [CallerMemberName]string callSite = "")
        {
            if (LoggerManager.LogLevel < LogLevels.FatalLevel) return;
            Log.Fatal(ex,
                declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator +
                message);
        }
        /// <summary>
        /// The gate compares against FatalLevel, so these calls are skipped only when
        /// LoggerManager.LogLevel is set below it.
        /// </summary>
        public override void FatalFormat(string format, params object[] args)
        {
            if (LoggerManager.LogLevel < LogLevels.FatalLevel) return;
            Log.Fatal(declaringTypeName + LoggerManager.Separator + format, args);
        }
    }
}

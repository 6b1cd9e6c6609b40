using System;
using System.Diagnostics;

namespace Evvovik.SivisionConnect.Client.Diagnostics
{
    /// <summary>Helper for the <see cref="LoggerDelegate" /> delegate.</summary>
    public static class LoggerDelegateHelper
    {
        /// <summary>Gets or sets who is the default logger.</summary>
        public static LoggerDelegate Default { get; set; }

        /// <summary>Logs a message if the logger delegate is specified.</summary>
        public static void Log(this LoggerDelegate logger, object sender, TraceLevel traceLevel, Func<string> formatMessage)
        {
            // As an extension method this can be called on a null logger. A null logger or a null
            // message factory makes the call do nothing.
            if (object.ReferenceEquals(logger, null) || object.ReferenceEquals(formatMessage, null))
            {
                return;
            }

            // The message factory is passed on unevaluated, so the delegate decides whether the
            // text is ever built.
            logger.Invoke(sender, traceLevel, formatMessage);
        }
    }
}

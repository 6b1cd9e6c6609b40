/*
 * Convenience wrappers over IAppLog that fill in a null sender or a fixed entry type, or that
 * defer building the message until the log's IsDefined says the type is enabled. Log is the core:
 * the other Log-style helpers call it. It returns the text that was written, or null when nothing
 * was written.
 */
namespace Evvovik.Diagnostics
{
    using System;

    public static class AppLogExtensions
    {
        public static void WriteEntry(IAppLog appLog, AppLogEntryType entryType, string message)
        {
            appLog.WriteEntry(null, entryType, message);
        }

        public static void WriteEntry(IAppLog appLog, AppLogEntryType entryType, string message, Exception exception)
        {
            appLog.WriteEntry(null, entryType, message, exception);
        }

        /// <summary>
        /// The delegate runs only when the type is enabled, so costly message building is skipped
        /// for filtered entries.
        /// </summary>
        public static void WriteEntry(IAppLog appLog, object sender, AppLogEntryType entryType, MessageDelegate message)
        {
            if (appLog.IsDefined(entryType))
            {
                appLog.WriteEntry(sender, entryType, message());
            }
        }

        public static void WriteEntry(IAppLog appLog, AppLogEntryType entryType, MessageDelegate message)
        {
            if (appLog.IsDefined(entryType))
            {
                appLog.WriteEntry(null, entryType, message());
            }
        }

        public static string Log(this IAppLog log, object sender, AppLogEntryType entryType, Func<string> formatMessage)
        {
            // The same level check as WriteEntry with a MessageDelegate: the log's own.
            if (log == null || formatMessage == null || !log.IsDefined(entryType))
            {
                // A null log, a null formatter or a disabled type each produce null without
                // calling the formatter.
                return null;
            }

            // Errors from the formatter or the writer are swallowed and reported through Trace.
            // For example, SimpleAppLogManager rejects an empty message with ArgumentException, so
            // a formatter returning "" yields null here.
            try
            {
                string message = formatMessage();
                log.WriteEntry(sender, entryType, message);
                return message;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error while logging. Reason: " + ex);
                return null;
            }
        }

        public static string Log(this IAppLog log, object sender, AppLogEntryType entryType, string message)
        {
            // Wrapping the string lets it share the same checks and exception handling.
            return log.Log(sender, entryType, () => message);
        }

        public static string Verbose(this IAppLog log, Func<string> formatMessage)
        {
            return log.Log(null, AppLogEntryType.Verbose, formatMessage);
        }

        public static string Info(this IAppLog log, Func<string> formatMessage)
        {
            return log.Log(null, AppLogEntryType.Information, formatMessage);
        }

        public static string Fatal(this IAppLog log, Func<string> formatMessage)
        {
            // Critical shares Error's number (1), so fatal entries pass whenever errors do.
            return log.Log(null, AppLogEntryType.Critical, formatMessage);
        }

        /// <summary>
        /// Returns a writer for debug entries: log.LogDebug()(() => "message").
        /// </summary>
        public static Func<Func<string>, string> LogDebug(this IAppLog log)
        {
            // The returned function captures the log. Each call with a formatter logs at Debug,
            // which shares Verbose's number (4).
            return formatMessage => log.Log(null, AppLogEntryType.Debug, formatMessage);
        }

        public static Func<Func<string>, string> LogInformation(this IAppLog log)
        {
            return formatMessage => log.Log(null, AppLogEntryType.Information, formatMessage);
        }

        public static Func<Func<string>, string> LogError(this IAppLog log)
        {
            return formatMessage => log.Log(null, AppLogEntryType.Error, formatMessage);
        }
    }
}

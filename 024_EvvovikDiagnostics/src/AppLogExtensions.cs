namespace Evvovik.Diagnostics
{
    using System;

    /// <summary>
    /// These are plain static methods, not extension methods, since the first parameter has no
    /// "this" modifier; callers pass the log explicitly.
    /// </summary>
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
        /// The message delegate is invoked only when the entry type passes the level check, so
        /// building an expensive message costs nothing when filtered out.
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
    }
}

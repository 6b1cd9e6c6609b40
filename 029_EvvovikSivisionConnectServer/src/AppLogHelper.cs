using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using Evvovik.Diagnostics;

namespace Evvovik.SivisionConnect.Server
{
    /// <summary>
    /// Logging helpers that skip building a message unless the current entry level lets it through.
    /// </summary>
    public static class AppLogHelper
    {
        /// <summary>
        /// Builds the message lazily, so formatting costs nothing when the entry is filtered out.
        /// </summary>
        public delegate string FormatMessageDelegate();

        public static string Log(this IAppLog log, object sender, AppLogEntryType entryType, FormatMessageDelegate formatMessage)
        {
            IAppLogManager appLogManager = AppLogManager.Instance;
            // An unset (default) level turns logging off entirely; otherwise entries whose type
            // value exceeds the level value are dropped.
            if (log == null || formatMessage == null || appLogManager == null || appLogManager.EntryLevel == default(AppLogEntryLevel) || (int) appLogManager.EntryLevel < (int) entryType)
            {
                return null;
            }

            // A failure in formatting or writing must not escape to the caller; it goes to Trace
            // and null is returned.
            try
            {
                string message = formatMessage();
                log.WriteEntry(sender, entryType, message);
                return message;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error while logging. Reason: " + ex);
                return null;
            }
        }

        /// <summary>
        /// Joins items with the delimiter; null items yields an empty string.
        /// </summary>
        public static string ToString(this IEnumerable items, string delimiter)
        {
            StringBuilder builder = new StringBuilder();
            if (items != null)
            {
                foreach (object item in items)
                {
                    // The delimiter is skipped while the builder is empty, so items rendering as
                    // empty text add no separator of their own.
                    if (builder.Length > 0)
                    {
                        builder.Append(delimiter);
                    }
                    builder.Append(item);
                }
            }
            return builder.ToString();
        }
    }
}

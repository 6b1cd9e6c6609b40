/*
 * Extension helpers for logging. One adapts a FormatMessageDelegate callback to the Func<string>
 * overload of AppLogExtensions.Log. The other joins any non-generic sequence into one delimited
 * string.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using Evvovik.Diagnostics;

namespace Evvovik.SivisionConnect.Server
{
    public static class AppLogHelper
    {
        public delegate string FormatMessageDelegate();

        /// <summary>
        /// A null callback returns null and never reaches the log. Otherwise the delegate is
        /// wrapped in a Func&lt;string&gt;, and that call's result is returned.
        /// </summary>
        public static string Log(this IAppLog log, object sender, AppLogEntryType entryType, FormatMessageDelegate formatMessage)
        {
            // 024's AppLogExtensions.Log is the one implementation of the level check.
            return formatMessage == null ? null : AppLogExtensions.Log(log, sender, entryType, new Func<string>(formatMessage));
        }

        public static string ToString(this IEnumerable items, string delimiter)
        {
            StringBuilder builder = new StringBuilder();
            if (items != null)
            {
                foreach (object item in items)
                {
                    // The delimiter goes in only after something has been written, so a null
                    // sequence gives an empty string and items that append nothing get no
                    // delimiter: {null, "a"} with "," gives "a".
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

/*
 * A text-file trace listener that renders SimpleAppLogEntry objects as single separated lines and
 * passes other objects to the base writer. Its constructors resolve a file path, by default one
 * under the common application data folder, and GetMessageObject builds the entry objects it
 * recognises.
 */
namespace Evvovik.Diagnostics
{
    using System;
    using System.Diagnostics;
    using System.Threading;

    using Simple;

    public class AppLogTraceListener : TextWriterTraceListener
    {
        internal static string GetLogFileName(string baseDirectory = null, string companyName = null, string productName = null, bool debug = false)
        {
            // With debug set, base directory B and product "App", the result is B\Example
            // Company\App\_AppLog\Debug_App_yyyyMMdd.log, using today's date. Null parts fall back
            // to the common application data folder and the default names.
            return (baseDirectory ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)) + "\\" + (companyName ?? "Example Company") + "\\" + (productName ?? "Unnamed") + "\\_AppLog" + (debug ? "\\Debug_" : "\\Trace") + (productName ?? "Unnamed") + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log";
        }

        public AppLogTraceListener()
            : this(null, null, null, false)
        {
        }

        public AppLogTraceListener(string baseDirectory = null, string companyName = null, string productName = null, bool debug = false)
            : this(GetLogFileName(baseDirectory, companyName, productName, debug))
        {
        }

        public AppLogTraceListener(string fileName)
            : this(fileName, "appLogTraceListener")
        {
        }

        public AppLogTraceListener(string fileName, string name)
            : base(fileName, name)
        {
        }

        public override void Write(object o)
        {
            var entry = o as SimpleAppLogEntry;
            if (!ReferenceEquals(entry, null))
            {
                // An entry becomes one line via its ToString, so each record ends with a line
                // break.
                this.WriteLine(entry.ToString());
            }
            else
            {
                base.Write(o);
            }
        }

        public static object GetMessageObject(object sender, AppLogEntryType entryType, string message)
        {
            return new SimpleAppLogEntry
                       {
                           EntryType = entryType,
                           LogDateTime = DateTime.Now,
                           Sender = ReferenceEquals(sender, null) ? string.Empty : " [" + sender + "]",
                           SenderThreadId = Thread.CurrentThread.ManagedThreadId,
                           Message = message
                       };
        }

        public static object GetMessageObject(object sender, TraceLevel traceLevel, string message)
        {
            // TraceLevel numbers Error 1 through Verbose 4 like AppLogEntryType, so the cast keeps
            // the meaning; TraceLevel Off (0) has no named entry type.
            return GetMessageObject(sender, (AppLogEntryType)traceLevel, message);
        }
    }
}

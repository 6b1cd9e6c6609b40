/*
 * Trace filter that defers to the manager's level check by casting the TraceEventType number to
 * AppLogEntryType; Critical (1), for instance, is checked as Error (1).
 */
namespace Evvovik.Diagnostics.Simple
{
    using System.Diagnostics;

    /// <summary>
    /// 	Implements <see cref = "TraceFilter" />.
    /// </summary>
    internal class SimpleAppLogTraceFilter : TraceFilter
    {
        private readonly SimpleAppLogManager _manager;

        public SimpleAppLogTraceFilter(SimpleAppLogManager manager)
        {
            this._manager = manager;
        }

        public override bool ShouldTrace(TraceEventCache cache, string source, TraceEventType eventType, int id, string formatOrMessage, object[] args, object data1, object[] data)
        {
            return this._manager.IsDefined((AppLogEntryType)eventType);
        }
    }
}

/*
 * Logger bound to one manager and one type. Level checks and writes go straight to the manager,
 * which records the bound type as the sender's type. The exception overload appends ": " and the
 * exception's text to the message, so that message is never empty.
 */
namespace Evvovik.Diagnostics.Simple
{
    using System;

    public sealed class SimpleAppLogger : IAppLog
    {
        private readonly SimpleAppLogManager _manager;
        private readonly Type _objectType;

        internal SimpleAppLogger(SimpleAppLogManager manager, Type objectType)
        {
            this._manager = manager;
            this._objectType = objectType;
        }

        public bool IsDefined(AppLogEntryType entryType)
        {
            return this._manager.IsDefined(entryType);
        }

        public void WriteEntry(object sender, AppLogEntryType entryType, string message)
        {
            this._manager.Write(this._objectType, sender, entryType, message);
        }

        public void WriteEntry(object sender, AppLogEntryType entryType, string message, Exception exception)
        {
            this._manager.Write(this._objectType, sender, entryType, message + ": " + exception);
        }
    }
}

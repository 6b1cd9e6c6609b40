/*
 * Logger contract: a level check and two writes, one of which also carries an exception.
 */
namespace Evvovik.Diagnostics
{
    using System;

    public interface IAppLog
    {
        bool IsDefined(AppLogEntryType entryType);

        void WriteEntry(object sender, AppLogEntryType entryType, string message);

        void WriteEntry(object sender, AppLogEntryType entryType, string message, Exception exception);
    }
}

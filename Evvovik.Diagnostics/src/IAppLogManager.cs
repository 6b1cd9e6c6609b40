/*
 * Factory for per-type loggers plus a one-time logging start; the settable level and the
 * flag-based start are obsolete in favour of the options overload.
 */
namespace Evvovik.Diagnostics
{
#pragma warning disable 618

    using System;

    using Evvovik.Diagnostics.Simple;

    public interface IAppLogManager
    {
        IAppLog CreateLogger(Type type);

        void StartLogging(AppLogStartOptions startOptions);

        [Obsolete("Use StartLogging(AppLogStartOptions) instead")]
        AppLogEntryLevel EntryLevel { get; set; }

        [Obsolete("Use StartLogging(AppLogStartOptions) instead")]
        void StartLogging(bool fileLog, string productName, string companyName = null);
    }
}

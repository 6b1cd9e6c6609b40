// Stand-in for the imaging host program's module API (V1): the host's logging.
using System;

namespace Evvovik.Api.Common.V1.CoreServices
{
    public interface ILogger
    {
        void Debug(string format, params object[] args);

        void Info(string format, params object[] args);

        void Warn(string format, params object[] args);

        void Error(string format, params object[] args);

        void Error(string message, Exception exception);
    }

    public interface ILoggerFactory
    {
        ILogger GetLogger(string name);
    }
}

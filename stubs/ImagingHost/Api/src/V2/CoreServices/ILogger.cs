// Stand-in for the imaging host program's module API (V2): the host's logging.
namespace Evvovik.Api.Common.V2.CoreServices
{
    public interface ILogger : V1.CoreServices.ILogger
    {
    }

    public interface ILoggerFactory
    {
        ILogger GetLogger(string name);
    }
}

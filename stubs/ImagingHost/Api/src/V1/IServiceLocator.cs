// Stand-in for the imaging host program's module API (V1): resolution from the host's container.
namespace Evvovik.Api.Common.V1
{
    public interface IServiceLocator
    {
        T Resolve<T>();
    }
}

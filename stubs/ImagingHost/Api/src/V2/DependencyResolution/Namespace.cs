// Stand-in for the imaging host program's module API (V2): the namespace of its dependency
// resolution, which the video module names; the container interfaces that the modules call stand
// in Evvovik.Api.Common.V2 (IServiceRegistrar, IServiceLocator), so nothing else is here.
namespace Evvovik.Api.Common.V2.DependencyResolution
{
    internal static class Namespace
    {
    }
}

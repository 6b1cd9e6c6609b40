// Stand-in for the imaging host program's module API (V2): a module that the host loads. The V2
// container interfaces extend V1's, so one container serves modules of both versions.
namespace Evvovik.Api.Common.V2
{
    public interface IGenericClientStub
    {
        void RegisterComponents(IServiceRegistrar serviceRegistrar);

        void WireComponents(IServiceLocator serviceLocator);

        void ActivateComponents(IServiceLocator serviceLocator);
    }

    public interface IServiceRegistrar : V1.IServiceRegistrar
    {
    }

    public interface IServiceLocator : V1.IServiceLocator
    {
    }
}

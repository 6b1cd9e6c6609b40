// Stand-in for the imaging host program's module API (V1): a module that the host loads.
namespace Evvovik.Api.Common.V1
{
    /// <summary>
    /// A module of the host. The host calls RegisterComponents on every module, then
    /// WireComponents on every module, then ActivateComponents on every module, with one
    /// container shared by all of them.
    /// </summary>
    public interface IGenericClientStub
    {
        void RegisterComponents(IServiceRegistrar serviceRegistrar);

        void WireComponents(IServiceLocator serviceLocator);

        void ActivateComponents(IServiceLocator serviceLocator);
    }
}

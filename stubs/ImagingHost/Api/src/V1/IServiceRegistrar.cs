// Stand-in for the imaging host program's module API (V1): registration into the host's container.
namespace Evvovik.Api.Common.V1
{
    public interface IServiceRegistrar
    {
        /// <summary>
        /// Registers T, resolved as T itself unless As names the services it stands for.
        /// A new instance per resolve unless Singleton is called.
        /// </summary>
        ITypeRegistration RegisterType<T>();
    }

    public interface ITypeRegistration
    {
        ITypeRegistration As<TService>();

        void Singleton();
    }
}

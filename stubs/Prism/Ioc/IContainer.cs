// Stand-in for Prism's container abstractions (Prism is not served here), written from the project's callers.
namespace Prism.Ioc
{
    /// <summary>Registers types; every call returns the registry so that registrations chain.</summary>
    public interface IContainerRegistry
    {
        /// <summary>A new TTo on every resolve of TFrom (under the name, if one is given).</summary>
        IContainerRegistry Register<TFrom, TTo>(string name = null) where TTo : TFrom;

        IContainerRegistry Register<T>(string name = null);

        /// <summary>One shared TTo for every resolve of TFrom (under the name, if one is given).</summary>
        IContainerRegistry RegisterSingleton<TFrom, TTo>(string name = null) where TTo : TFrom;

        IContainerRegistry RegisterSingleton<T>(string name = null);
    }

    public interface IContainerProvider
    {
        object Resolve(Type type);

        object Resolve(Type type, string name);

        T Resolve<T>();

        T Resolve<T>(string name);
    }

    public interface IContainerExtension : IContainerRegistry, IContainerProvider
    {
    }

    /// <summary>Holds the application's container once the bootstrapper has created it.</summary>
    public static class ContainerLocator
    {
        private static IContainerExtension _current;

        public static IContainerProvider Container => _current;

        public static void SetContainerExtension(IContainerExtension container) => _current = container;
    }
}

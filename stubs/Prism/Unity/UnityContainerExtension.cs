// Stand-in for Prism.Unity's container extension (Prism is not served here): hands on to the served Unity container.
using Prism.Ioc;
using Unity;
using Unity.Lifetime;

namespace Prism.Unity
{
    /// <summary>The container the bootstrapper creates: Prism's registry and provider over a Unity container.</summary>
    public class UnityContainerExtension : IContainerExtension
    {
        public UnityContainerExtension()
        {
            Instance = new UnityContainer();
        }

        public IUnityContainer Instance { get; }

        public IContainerRegistry Register<TFrom, TTo>(string name = null) where TTo : TFrom
        {
            Instance.RegisterType<TFrom, TTo>(name);
            return this;
        }

        /// <summary>
        /// A type registered under a name (a view, for the project) can also be resolved as object
        /// under that name, which is how regions and navigation find views by name.
        /// </summary>
        public IContainerRegistry Register<T>(string name = null)
        {
            Instance.RegisterType<T>(name);
            if (name != null)
                Instance.RegisterType(typeof(object), typeof(T), name);
            return this;
        }

        public IContainerRegistry RegisterSingleton<TFrom, TTo>(string name = null) where TTo : TFrom
        {
            Instance.RegisterType<TFrom, TTo>(name, new ContainerControlledLifetimeManager());
            return this;
        }

        public IContainerRegistry RegisterSingleton<T>(string name = null)
        {
            Instance.RegisterType<T>(name, new ContainerControlledLifetimeManager());
            return this;
        }

        public object Resolve(Type type) => Instance.Resolve(type, null);

        public object Resolve(Type type, string name) => Instance.Resolve(type, name);

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public T Resolve<T>(string name) => (T)Resolve(typeof(T), name);
    }
}

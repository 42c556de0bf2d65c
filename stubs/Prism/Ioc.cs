// STAND-IN for the Prism library (not served by any registry here): the members the WPF parts call.
using System;
using Prism.Ioc;
using Unity;
using Unity.Lifetime;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void RegisterSingleton<T>();

        void RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

        /// <summary>
        /// Registers a view that region navigation creates under the given name.
        /// </summary>
        void RegisterForNavigation<TView>(string name);
    }

    public interface IContainerProvider
    {
        T Resolve<T>();

        object Resolve(Type type);

        object Resolve(Type type, string name);
    }
}

namespace Prism.Unity
{
    /// <summary>
    /// The container, handed on to Unity. Unregistered concrete types are built through their
    /// constructors.
    /// </summary>
    public class UnityContainerExtension : IContainerRegistry, IContainerProvider
    {
        private readonly IUnityContainer m_Container = new UnityContainer();

        public UnityContainerExtension()
        {
            m_Container.RegisterInstance<IContainerProvider>(this);
        }

        public void RegisterSingleton<T>()
        {
            m_Container.RegisterType<T>(new ContainerControlledLifetimeManager());
        }

        public void RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            m_Container.RegisterType<TFrom, TTo>(new ContainerControlledLifetimeManager());
        }

        public void RegisterForNavigation<TView>(string name)
        {
            m_Container.RegisterType(typeof(object), typeof(TView), name);
        }

        public T Resolve<T>()
        {
            return m_Container.Resolve<T>();
        }

        public object Resolve(Type type)
        {
            return m_Container.Resolve(type);
        }

        public object Resolve(Type type, string name)
        {
            return m_Container.Resolve(type, name);
        }
    }
}

// Stand-in for Prism's container abstractions and their DryIoc implementation.
using DryIoc;
using Prism.Ioc;

namespace Prism.Ioc
{
    /// <summary>
    /// Handed to RegisterTypes; the application registers through the DryIoc container it wraps (GetContainer).
    /// </summary>
    public interface IContainerRegistry
    {
    }

    public interface IContainerProvider
    {
        object Resolve(Type type);

        T Resolve<T>();
    }
}

namespace Prism.Container.DryIoc
{
    /// <summary>
    /// Wraps the DryIoc container as Prism's registry and provider.
    /// </summary>
    public sealed class DryIocContainerExtension : IContainerRegistry, IContainerProvider
    {
        public DryIocContainerExtension(IContainer container)
        {
            Instance = container;
        }

        public IContainer Instance { get; }

        public object Resolve(Type type) => Instance.Resolve(type);

        public T Resolve<T>() => (T)Instance.Resolve(typeof(T));
    }

    public static class ContainerRegistryExtensions
    {
        public static IContainer GetContainer(this IContainerRegistry containerRegistry) =>
            ((DryIocContainerExtension)containerRegistry).Instance;
    }
}

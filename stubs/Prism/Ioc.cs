// Stand-in for Prism's container abstraction (Prism is not served); the container work is handed on to
// Microsoft.Extensions.DependencyInjection.
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom;
        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;
        IContainerRegistry RegisterSingleton<T>();
        IContainerRegistry RegisterInstance<T>(T instance);
    }

    public interface IContainerProvider
    {
        T Resolve<T>();
        object Resolve(Type type);
    }

    internal class ContainerExtension : IContainerRegistry, IContainerProvider
    {
        private readonly ServiceCollection _services = new();
        private IServiceProvider _provider;

        public IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom
        {
            _services.AddTransient(typeof(TFrom), typeof(TTo));
            return this;
        }

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            _services.AddSingleton(typeof(TFrom), typeof(TTo));
            return this;
        }

        public IContainerRegistry RegisterSingleton<T>()
        {
            _services.AddSingleton(typeof(T));
            return this;
        }

        public IContainerRegistry RegisterInstance<T>(T instance)
        {
            _services.AddSingleton(typeof(T), instance);
            return this;
        }

        public void FinalizeExtension()
        {
            // The provider is built once here, so registrations made afterwards never reach
            // Resolve; the DryIoc and Unity containers behind Prism take registrations at any
            // time.
            _provider = _services.BuildServiceProvider();
        }

        public T Resolve<T>() => _provider.GetRequiredService<T>();

        public object Resolve(Type type) => _provider.GetRequiredService(type);
    }
}

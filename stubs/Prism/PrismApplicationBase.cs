// Stand-in for Prism's Xamarin.Forms application base (Prism is not served): builds the container from the
// app's and the platform's registrations, then hands over to the app.
using Prism.Events;
using Prism.Ioc;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    public abstract class PrismApplicationBase : Xamarin.Forms.Application
    {
        public static new PrismApplicationBase Current => Xamarin.Forms.Application.Current as PrismApplicationBase;

        public IContainerProvider Container { get; }

        protected PrismApplicationBase(IPlatformInitializer initializer)
        {
            var container = new ContainerExtension();
            container.RegisterSingleton<IEventAggregator, EventAggregator>();
            RegisterTypes(container);
            initializer?.RegisterTypes(container);
            container.FinalizeExtension();
            Container = container;
            OnInitialized();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}

using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Prism.Ioc;

namespace TennisUmpireXamarin.Services
{
    /// <summary>
    /// Lets code that the container does not build, such as platform services, resolve from it.
    /// </summary>
    public class ContainerServiceLocator : ServiceLocatorImplBase
    {
        private readonly IContainerProvider _container;

        public ContainerServiceLocator(IContainerProvider container)
        {
            _container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return _container.Resolve(serviceType);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return new[] { _container.Resolve(serviceType) };
        }
    }
}

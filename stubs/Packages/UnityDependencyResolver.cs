// Stand-in for the Unity.Mvc package (not served): the MVC dependency resolver over a Unity container.
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using Unity;

namespace Microsoft.Practices.Unity.Mvc
{
    public class UnityDependencyResolver : IDependencyResolver
    {
        private readonly IUnityContainer _container;

        public UnityDependencyResolver(IUnityContainer container)
        {
            _container = container;
        }

        public object GetService(Type serviceType)
        {
            if (!_container.IsRegistered(serviceType) && (serviceType.IsInterface || serviceType.IsAbstract))
                return null;
            try { return _container.Resolve(serviceType); }
            catch (ResolutionFailedException) { return null; }
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            try { return _container.ResolveAll(serviceType); }
            catch (ResolutionFailedException) { return new object[0]; }
        }
    }
}

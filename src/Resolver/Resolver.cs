namespace Renrilix.Partners.Api.Resolver
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Web.Http.Dependencies;
    using Unity;
    using Unity.Lifetime;


    /// <summary>
    /// Class extension for Unity container.
    /// </summary>
    public static class ResolverExtention
    {
        /// <summary>
        /// Register implementation in request scope
        /// </summary>
        /// <param name="unityContainer">Unity container.</param>
        /// <typeparam name="T1">Interface type.</typeparam>
        /// <typeparam name="T2">Implementation type.</typeparam>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Unity design.")]
        public static void RegisterInRequestScope<T1, T2>(this IUnityContainer unityContainer)
            where T2 : T1
        {
            // HierarchicalLifetimeManager gives one instance per child container; with BeginScope
            // creating a child for each request, that means one instance per request.
            unityContainer.RegisterType<T1, T2>(new HierarchicalLifetimeManager());
        }

        /// <summary>
        /// Register implementation in application scope
        /// </summary>
        /// <param name="unityContainer">Unity container.</param>
        /// <typeparam name="T1">Interface type.</typeparam>
        /// <typeparam name="T2">Implementation type.</typeparam>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Unity design.")]
        public static void RegisterInSingleToneScope<T1, T2>(this IUnityContainer unityContainer)
            where T2 : T1
        {
            // ContainerControlledLifetimeManager keeps one instance for the container's lifetime,
            // shared across all requests and threads.
            unityContainer.RegisterType<T1, T2>(new ContainerControlledLifetimeManager());
        }

        /// <summary>
        /// Register implementation in transient scope
        /// </summary>
        /// <param name="unityContainer">Unity container.</param>
        /// <typeparam name="T1">Interface type.</typeparam>
        /// <typeparam name="T2">Implementation type.</typeparam>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Unity design.")]
        public static void RegisterInTransientScope<T1, T2>(this IUnityContainer unityContainer)
            where T2 : T1
        {
            // A new instance on every resolve.
            unityContainer.RegisterType<T1, T2>(new TransientLifetimeManager());
        }
    }

    /// <summary>
    /// Unity resolver implementation.
    /// </summary>
    public sealed class UnityResolver : IDependencyResolver
    {
        /// <summary>
        /// Unity container.
        /// </summary>
        private readonly IUnityContainer _unityContainer;

        /// <summary>
        /// Constructor for objecte initialization
        /// </summary>
        /// <exception cref="ArgumentNullException">
        /// Will be thrown if living unity container not provided 
        /// </exception>
        /// <param name="unityContainer">Unity container to be used for resolve dependencies.</param>
        public UnityResolver(IUnityContainer unityContainer)
        {
            if (unityContainer == null)
            {
                // The single-argument constructor treats this text as the parameter name.
                throw new ArgumentNullException("Unity  контейнер не предоставлен");
            }
            this._unityContainer = unityContainer;
        }

        /// <summary>
        /// Начало нового скопа
        /// </summary>
        /// <returns>Дочерний скоп</returns>
        IDependencyScope IDependencyResolver.BeginScope()
        {
            // Web API calls BeginScope for each request and disposes the returned scope when the
            // request ends, which disposes only this child container.
            var container = this._unityContainer.CreateChildContainer();
            return new UnityResolver(container);
        }

        /// <summary>
        /// Release resources
        /// </summary>
        public void Dispose()
        {
            // For the root resolver this disposes the whole container and every singleton it owns.
            this._unityContainer.Dispose();
        }

        /// <summary>
        /// Get service by type
        /// </summary>
        /// <param name="serviceType">service type to get</param>
        /// <returns>Service instance</returns>
        public object GetService(Type serviceType)
        {
            // Web API expects null for types it cannot resolve so that it can fall back to its own
            // defaults; throwing would break those lookups.
            try
            {
                return this._unityContainer.Resolve(serviceType);
            }
            catch (ResolutionFailedException)
            {
                return null;
            }
        }

        /// <summary>
        /// Get services bu type list
        /// </summary>
        /// <param name="serviceType">Type of service</param>
        /// <returns>Service instances list</returns>
        public IEnumerable<object> GetServices(Type serviceType)
        {
            try
            {
                // ResolveAll returns only named registrations, so a type registered without a name
                // does not appear here.
                return this._unityContainer.ResolveAll(serviceType);
            }
            catch (ResolutionFailedException)
            {
                return new List<object>();
            }
        }
    }
}

/*
 * Builds one Unity container, fills it through three container extensions and installs it as the
 * resolver for both MVC and Web API, so both frameworks resolve from the same registrations.
 */
using System.Web.Http;
using System.Web.Mvc;
using Renrilix.Partners.Api.Coordinators;
using Renrilix.Partners.Api.Coordinators.Abstract;
using Renrilix.Partners.Api.Models;
using Renrilix.Partners.Api.Modules.Core;
using Renrilix.Partners.Api.Modules.EpaymentSystem;
using Renrilix.Partners.Api.Modules.Metrik;
using Renrilix.Partners.Api.Security;
using Renrilix.Partners.Common;
using Infrastructure.Log4Net;

using Infrastructure.Nlog;

using Unity;
using Microsoft.Practices.Unity.Mvc;

namespace Renrilix.Partners.Api.App_Start
{
	public class UnityConfig
	{
		/// <summary>
		/// Configures the Unity container and sets it as the dependency resolver.
		/// </summary>
		public static void RegisterComponents ()
		{
			var container = new UnityContainer();

			// Registrations are added before the container is handed to either resolver.
			RegisterTypes(container);

			DependencyResolver.SetResolver(new UnityDependencyResolver(container));

			// Web API keeps its own resolver, separate from the MVC one above, so both must be
			// set.
			GlobalConfiguration.Configuration.DependencyResolver = new Resolver.UnityResolver(container);
		}

		private static void RegisterTypes(IUnityContainer container)
		{
			container
				.AddNewExtension<MainModule>()
				.AddNewExtension<EpaymentSystemModule>()
				.AddNewExtension<MetrikModule>();
		}
	}
}

using System.Web.Http;
using Infrastructure.Log4Net;
using Renrilix.Partners.Api.Attributes;
using Renrilix.Partners.Api.Handlers;
using Renrilix.Partners.Api.Security;
using Renrilix.Partners.Domain.DbStore.Jwt;

namespace Renrilix.Partners.Api.App_Start
{
    public static class WebApiConfig
    {
        /// <summary>
        /// Attribute routes, the bearer token handler and the partner filter, built from the
        /// container that UnityConfig set as the resolver.
        /// </summary>
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();

            var resolver = config.DependencyResolver;
            config.MessageHandlers.Add(new JwtSecurityHandler(
                (KeyService)resolver.GetService(typeof(KeyService)),
                (ILogService)resolver.GetService(typeof(ILogService))));
            config.Filters.Add(new PartnerAuthenticationFilterAttribute(
                (JwtSecurityService)resolver.GetService(typeof(JwtSecurityService))));
        }
    }
}

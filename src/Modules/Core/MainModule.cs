/*
 * Unity extension that, when added to a container, registers logging, the date-time adapter, a
 * KeyService and JwtSecurityService, each as one instance per container.
 */
namespace Renrilix.Partners.Api.Modules.Core
{
    using Infrastructure.Domain.Logging;
    using Infrastructure.Log4Net;
    using Infrastructure.Nlog;
    using Unity;
    using Unity.Lifetime;
    using Unity.Extension;
    using System.Web.Configuration;
    using Renrilix.Partners.Api.Common;
    using Renrilix.Partners.Api.Security;
    using Renrilix.Partners.Domain.DbStore.Jwt;
    public class MainModule : UnityContainerExtension
    {

        protected override void Initialize()
        {
            this.RegisterCommonTypes(this.Container);
        }

        private void RegisterCommonTypes(IUnityContainer container)
        {

            //// Хорошего плана не было, оставили регистрации лога - log4net, как было
            container.RegisterType<ILogger, NlogLogger>(new ContainerControlledLifetimeManager());
            container.RegisterType<ILogService, LogService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IDataTime, DataTimeAdapter>(new ContainerControlledLifetimeManager());

            // KeyService is built at registration time from the renrilix_online connection string
            // and the jwt.audience setting; a missing connection string entry makes Initialize
            // throw NullReferenceException.
            container.RegisterInstance<KeyService>(
                new KeyService(
                    WebConfigurationManager.ConnectionStrings["renrilix_online"].ConnectionString,
                    WebConfigurationManager.AppSettings["jwt.audience"]),
                new ContainerControlledLifetimeManager());
            // JwtSecurityService is created once on first resolve and shared afterwards.
            container.RegisterType<JwtSecurityService>(new ContainerControlledLifetimeManager());





        }
    }
}

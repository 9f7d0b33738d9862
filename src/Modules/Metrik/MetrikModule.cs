/*
 * Unity extension that registers the metrics manager when added to a container.
 */
namespace Renrilix.Partners.Api.Modules.Metrik
{
    using Unity;
    using Unity.Injection;
    using Unity.Extension;
    using System.Web.Configuration;
    using Renrilix.Partners.Domain.DbStore.Metrika;
    using Renrilix.Partners.Domain.Metrik;

    /// <summary>
    /// Registers the metrics manager with the renrilix_online connection string as its constructor
    /// argument.
    /// </summary>
    public class MetrikModule : UnityContainerExtension
    {
        protected override void Initialize()
        {
            this.RegisterTypes(this.Container);
        }
        private void RegisterTypes(IUnityContainer unityContainer)
        {
            // A missing renrilix_online entry throws NullReferenceException during Initialize.
            var connectionString = WebConfigurationManager.ConnectionStrings["renrilix_online"].ConnectionString;
            // No lifetime manager is given, so every resolve builds a new MetrikManager with this
            // same string.
            unityContainer.RegisterType<IMetrikManager, MetrikManager>(new InjectionConstructor(connectionString));

        }
    }
}

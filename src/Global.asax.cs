/*
 * Runs once at startup, in order. The container is registered first because WebApiConfig.Register
 * resolves its handler and filter from the resolver; mappings and the metrics worker follow.
 */
using System.Web;
using System.Web.Http;
using Renrilix.Partners.Api.App_Start;
using Renrilix.Partners.Api.Mapping.ApplePay;
using Renrilix.Partners.Api.Workers;

namespace Renrilix.Partners.Api
{
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            UnityConfig.RegisterComponents();
            GlobalConfiguration.Configure(WebApiConfig.Register);
            ApplePayMapster.MapApplePayment();
            BannerMetrikaWorkItem.Init(BannerMetrikaWorkItem.Work);
        }
    }
}

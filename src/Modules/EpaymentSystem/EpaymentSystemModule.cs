/*
 * Registers the payment-provider services, repositories, settings and coordinator in Unity.
 * Settings sections are read once while the extension initializes and registered as fixed
 * instances, the JSON serializer is one shared instance, and the other types, given no lifetime
 * manager, resolve to a new object each time.
 */
using Renrilix.Partners.Api.Common;
using Renrilix.Partners.Api.Coordinators.Abstract;
using Renrilix.Partners.Api.Coordinators.Concrete;
using Renrilix.Partners.Common;
using Renrilix.Partners.Config.Abstract;
using Renrilix.Partners.Config.Concrete;
using Renrilix.Partners.Domain.DbStore.Partners.Epayment;
using Renrilix.Partners.Domain.Partners.Epayment;
using Renrilix.Partners.SberbankPayment.ServiceContract;
using Unity;
using Unity.Lifetime;
using Unity.Injection;
using Unity.Extension;
using System.Web.Configuration;
using System.Web.Script.Serialization;
using Renrilix.Models.YaMoney;
using Renrilix.Repositories.YaMoney;
using Renrilix.Partners.ApplePay.ServiceContract;
using Renrilix.Partners.Communication.ApplePay;
using Renrilix.Partners.Communication.SberbankPayment;
using Renrilix.Partners.Communication.Qiwi;
using Renrilix.Repositories.Balance;
using Renrilix.Qiwi.RenrilixProcessing;
using Renrilix.Qiwi.Abstract;
using Renrilix.Qiwi.Concrete;

namespace Renrilix.Partners.Api.Modules.EpaymentSystem
{
    /// <summary>
    /// Registers the payment providers and their stores; each store receives the renrilix_online
    /// connection string through its constructor.
    /// </summary>
    public class EpaymentSystemModule : UnityContainerExtension
    {
        protected override void Initialize()
        {

            // Read once; a missing renrilix_online entry throws NullReferenceException here,
            // before any registration in this module is made.
            var connectionString = WebConfigurationManager.ConnectionStrings["renrilix_online"].ConnectionString;
            Container.RegisterType<IAcquiringRepository, AcquiringRepository>(new InjectionConstructor(connectionString));

            // The as casts yield null when the eq or webPay section is absent or of another
            // settings type.
            var eqSettings = WebConfigurationManager.GetSection("eq") as PaymentServiceSettings;
            var webpayOptions = WebConfigurationManager.GetSection("webPay") as WebPaySettings;

            // One JavaScriptSerializer is created here and wrapped by the single shared
            // JsonSerializer.
            Container.RegisterType<IJsonSerializer, Common.JsonSerializer>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new JavaScriptSerializer()));
            Container.RegisterInstance(typeof(IPaymentServiceSettings), eqSettings);
            Container.RegisterInstance(typeof(WebPaySettings), webpayOptions);
            Container.RegisterType<IRenrilixPaymentService, RenrilixPaymentService>();
            Container.RegisterType<Qiwi.IQiwiService, Renrilix.Partners.Communication.Qiwi.QiwiService>();
            Container.RegisterType<IApplePaymentService, ApplePaymentService>();
            Container.RegisterType<ICoordinator, Coordinator>();

            //Yandex Money

            Container.RegisterType<IYandexMoneyService, YandexMoneyService>(new InjectionConstructor(connectionString));

            // QIWI
            Container.RegisterType<IBalanceRepository, BalanceRepository>(new InjectionConstructor(connectionString));
            
            Container.RegisterType<IBalanceService, BalanceService>(new InjectionConstructor(connectionString));

            // Maps Renrilix.Qiwi.Abstract.IQiwiService apart from the Qiwi.IQiwiService
            // registration above; which implementation a consumer gets depends on the interface
            // its constructor asks for.
            Container.RegisterType<Renrilix.Qiwi.Abstract.IQiwiService, Renrilix.Qiwi.Concrete.QiwiService>();
        }
    }
}

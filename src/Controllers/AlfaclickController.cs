/*
 * Exposes two Alfa-Click payment endpoints that require the api role and allow any origin.
 * Validation first looks up the client's invoice type through the coordinator. A failed lookup or
 * a blank login ends the request with 412. Otherwise it asks the external customer-check WCF
 * service, authenticated with a configured client certificate, whether the login is a valid
 * customer, then attaches the looked-up client data. Registration passes a valid invoice model to
 * the coordinator. The constructor reads the configuration values and sets the process-wide
 * server-certificate check before either action runs.
 */
using Renrilix.Partners.Domain.Partners.Epayment;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Net;
using Renrilix.Partners.Api.Coordinators.Abstract;
using Renrilix.Partners.Api.Models;
using Renrilix.Partners.Api.Common.Helpers;
using System.Web.Configuration;
using System.Security.Cryptography.X509Certificates;
using Renrilix.Partners.Api.Mapping;
using Renrilix.Partners.Domain.Partners.Alfa;
using Renrilix.Partners.Api.AlfaWSCustomerAlfaClickServiceReference;
using System;
using System.Web.Http.Cors;

namespace Renrilix.Partners.Api.Controllers
{
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    [Authorize(Roles = "api")]
    public class AlfaclickController : ApiController
    {
        private readonly ICoordinator _coordinator;

        /// <summary>
        /// Value of the customer.crt setting, passed to X509Certificate2 as a certificate file name
        /// on each validation call.
        /// </summary>
        private readonly string _customer_crt;
        /// <summary>
        /// Both codes are sent unchanged in inCommonParms of every customer-check request.
        /// </summary>
        private readonly string _externalUserCode;
        private readonly string _externalSystemCode;

       public AlfaclickController(ICoordinator coordinator)
        {
            _coordinator = coordinator;
            // Settings are read on each construction, and a missing key leaves its field null
            // rather than failing here.
            _customer_crt = WebConfigurationManager.AppSettings["customer.crt"];
            _externalSystemCode = WebConfigurationManager.AppSettings["externalSystemCode"];
            _externalUserCode = WebConfigurationManager.AppSettings["externalUserCode"];

            // Sets the process-wide callback on every construction, replacing the previous one; it
            // accepts a server certificate only when it has no policy errors.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = (se, cert, chain, sslerror) =>
            {
                return sslerror == System.Net.Security.SslPolicyErrors.None;
            };
        }

        [HttpPost]
       [Route("api/payment/alfa/validate")]
        public async Task<HttpResponseMessage> ValidateAsync(AlfaclickClient alfaclickClient)
        {
            // Stays -1 unless the invoice-type lookup succeeds.
            var idInvtype = -1;
           var clientInvoiceType = await _coordinator.ClientsInvoiceType(alfaclickClient.ClientId);
            AlfaClient client = null;
            if (clientInvoiceType.Status == Result.Success)
            {
                client = clientInvoiceType.Data;
                idInvtype = client.IdInvType;
            }
            else
            {
                // A failed lookup and a blank login add the same message, and both can accumulate
                // alongside any model-binding errors already present.
                this.ModelState.AddModelError("", "несуществующий пользователь системы альфаклик");
            }

            if (string.IsNullOrWhiteSpace(alfaclickClient.Login))
            {
                this.ModelState.AddModelError("", "несуществующий пользователь системы альфаклик");
            }

            // These precondition failures return 412 with the joined error text in Message, before
            // any external call is made.
            if (!this.ModelState.IsValid)
            {
                alfaclickClient.Message = ModelStateHelper.ModelStateToErrorMessage(this.ModelState);

                return Request.CreateResponse(HttpStatusCode.PreconditionFailed, alfaclickClient);
            }

            var clientServ = new WSCustomerAlfaClickPortTypeClient();
            // The certificate is loaded from the configured file on every request, before the try
            // block, so a failure here propagates out of the action.
            var cert = new X509Certificate2(_customer_crt);
            if (clientServ?.ClientCredentials != null)
            {
                clientServ.ClientCredentials.ClientCertificate.Certificate = cert;
            }

            try
            {
                var validResponse = clientServ.WSCustomerAlfaClickCheck(new WSCustomerAlfaClickCheck
                {
                    inParms = new WSCustomerAlfaClickCheckInParms
                    {
                        ID_client = alfaclickClient.Login
                    },
                    inCommonParms = new WSCommonParms
                    {
                        externalSystemCode = _externalSystemCode,
                        externalUserCode = _externalUserCode
                    }
                });
                // Valid is true only when Valid_client equals y in either case: Y gives true,
                // while N or a null response or field gives false.
                alfaclickClient.Valid = validResponse?.outParms?.Valid_client?.ToLower() == "y";
            }
            catch (Exception ex)
            {
                // A service failure is recorded as a model error, so the caller receives it as
                // Message instead of an exception.
                ModelState.AddModelError("", ex.Message);
            }
            finally
            {
                // A channel faulted by the call is aborted, since Close would throw and replace the
                // original exception.
                if (clientServ.State == System.ServiceModel.CommunicationState.Faulted)
                    clientServ.Abort();
                else
                    clientServ.Close();
            }

            // Errors from the service call are returned with 200, unlike the 412 of the earlier
            // checks, and skip attaching client data.
            if (!this.ModelState.IsValid)
            {
                alfaclickClient.Message = ModelStateHelper.ModelStateToErrorMessage(this.ModelState);
                return Request.CreateResponse(HttpStatusCode.OK, alfaclickClient);
            }

            // Reached only when the lookup succeeded, so client and idInvtype hold its result.
            alfaclickClient.AttachData(client, idInvtype);

            return Request.CreateResponse(HttpStatusCode.OK, alfaclickClient);
        }

        [HttpPost]
        [Route("api/payment/alfa/register")]
        public async Task<CreateInvoiceModel> Register(CreateInvoiceModel createInvoiceModel)
        {
            if (this.ModelState.IsValid)
            {
                // On valid input, the model returned by the coordinator replaces the posted one.
                createInvoiceModel = await _coordinator.RegisterAlfaclickInvoice(createInvoiceModel);
            }
            else
            {
                // The errors are appended, so any StatusMessage already in the posted model is
                // kept ahead of them, and the model is returned with 200 either way.
                createInvoiceModel.StatusMessage += ModelStateHelper.ModelStateToErrorMessage(this.ModelState);
            }

            return createInvoiceModel;
        }        
    }
}

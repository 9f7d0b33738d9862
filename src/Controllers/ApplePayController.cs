/*
 * Accepts an Apple Pay payment request, passes it to the coordinator and returns the coordinator's
 * response with 200.
 */
using Renrilix.Partners.Api.Coordinators.Abstract;
using Renrilix.Partners.Api.Models.ApplePay;
using Renrilix.Partners.ApplePay;
using System.Threading.Tasks;
using System.Web.Http;

namespace Renrilix.Partners.Api.Controllers
{
    [RoutePrefix("api/applepay")]
    public class ApplePayController : ApiController
    {
        private readonly ICoordinator _coordinator;

        public ApplePayController(ICoordinator coordinator)
        {
            _coordinator = coordinator;
        }

        [HttpPost]
        [Route("register")]
        public async Task<IHttpActionResult> ProcessPaymentAsync(ApplePaymentRequestModel order)
        {
            // Invalid models return 400 with the model-state errors and never reach the
            // coordinator.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            var response = await _coordinator.RegisterApplePayment(order);

            return Ok(response);
        }
    }
}

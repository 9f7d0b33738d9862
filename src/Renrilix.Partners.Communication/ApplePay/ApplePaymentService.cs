/*
 * Registers an Apple Pay payment at the gateway. It sends the merchant login, order number, token
 * and language as JSON, runs the blocking GatewayHttp call on the thread pool, and parses the
 * reply.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using Renrilix.Partners.ApplePay;
using Renrilix.Partners.ApplePay.ServiceContract;
using Renrilix.Partners.Common;

namespace Renrilix.Partners.Communication.ApplePay
{
    /// <summary>
    /// Apple Pay through the acquiring gateway: the merchant's payment URL plus applepay/payment.do.
    /// </summary>
    public class ApplePaymentService : IApplePaymentService
    {
        public async Task<ApplePaymentResponse> RegisterApplePayment(ApplePaymentRequest request)
        {
            var body = JsonConvert.SerializeObject(new
            {
                merchant = request.Merchant.Login,
                orderNumber = request.OrderNumber,
                paymentToken = request.PaymentToken,
                language = request.Language
            });
            // The payment URL must end with a separator, because the path is appended directly.
            var answer = await Task.Run(() => GatewayHttp.Send("POST", request.Merchant.PaymentUrl + "applepay/payment.do", body: body, contentType: "application/json"));
            var response = JsonConvert.DeserializeObject<ApplePaymentResponse>(answer);
            // A null result passes through unchanged. The gateway's minor units become roubles
            // here, so 12345 becomes 123.45.
            if (response?.OrderStatus != null)
                response.OrderStatus.Amount /= 100m;
            return response;
        }
    }
}

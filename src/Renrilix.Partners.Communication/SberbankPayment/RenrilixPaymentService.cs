/*
 * Talks to the card acquiring gateway and to WebPay. For WebPay it reads a transaction's state by
 * a GET to the test or live URL. For the gateway it posts form fields to a merchant's payment URL
 * plus the configured operation path, to read an order's status or register an order. Replies are
 * parsed with JObject and mapped field by field, so missing fields come out null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Renrilix.Partners.Common;
using Renrilix.Partners.Config.Abstract;
using Renrilix.Partners.Config.Concrete;
using Renrilix.Partners.SberbankPayment.OrderModels;
using Renrilix.Partners.SberbankPayment.Responses;
using Renrilix.Partners.SberbankPayment.ServiceContract;
using Renrilix.Partners.WebPay;

namespace Renrilix.Partners.Communication.SberbankPayment
{
    /// <summary>
    /// Client of the card acquiring gateway (REST, a merchant's payment URL plus the "eq" paths) and of WebPay.
    /// </summary>
    public class RenrilixPaymentService : IRenrilixPaymentService
    {
        /// <summary>
        /// Supplies the operation paths, here GetOrderStatusDo and RegisterDo.
        /// </summary>
        private readonly IPaymentServiceSettings _settings;
        private readonly WebPaySettings _webPaySettings;

        public RenrilixPaymentService(IPaymentServiceSettings settings, WebPaySettings webPaySettings)
        {
            _settings = settings;
            _webPaySettings = webPaySettings;
        }

        public async Task<WebPayOrderStateModel> RequestStateWebPayOrderAsync(long tId)
        {
            // Test selects the test URL. TrimEnd removes a trailing slash, so exactly one slash
            // comes before "transaction".
            var url = (_webPaySettings.Test ? _webPaySettings.WebPayTestUrl : _webPaySettings.WebPayUrl).TrimEnd('/') + "/transaction/" + tId;
            var answer = await Task.Run(() => GatewayHttp.Send("GET", url));
            var json = JObject.Parse(answer);
            // A reply without orderNum yields null, which callers must treat as no transaction
            // found.
            return json["orderNum"] == null ? null : json.ToObject<WebPayOrderStateModel>();
        }

        public OrderStateResponseModel RequestStateOrder(RequestStateOrderModel request, string paymentUrl)
        {
            // The payment URL must end with a separator, because the path is appended directly.
            // The credentials go as form fields, and a null language is dropped.
            var json = JObject.Parse(GatewayHttp.Send("POST", paymentUrl + _settings.GetOrderStatusDo, new Dictionary<string, object>
            {
                { "userName", request.UserName }, { "password", request.Password }, { "orderId", request.OrderId }, { "language", request.Language }
            }));
            // When cardAuthInfo is absent or not an object, card is null and the three card fields
            // stay null.
            var card = json["cardAuthInfo"] as JObject;
            // The nullable casts give null for a missing field. Amounts stay in the gateway's
            // minor units and are not divided here, unlike the Apple Pay path.
            var state = new OrderStateResponse
            {
                OrderStatus = (int?)json["orderStatus"],
                ErrorCode = (int?)json["errorCode"],
                ErrorMessage = (string)json["errorMessage"],
                Amount = (long?)json["amount"],
                DepositAmount = (long?)json["depositAmount"],
                CardholderNumber = (string)card?["cardholderName"],
                Pan = (string)card?["pan"],
                Expiration = (int?)card?["expiration"]
            };
            return new OrderStateResponseModel { OrderState = state, Status = (string)json["orderStatusDescription"] };
        }

        public RegisterOrderResponse RegisterOrder(RegisterOrderRequest request, string paymentUrl)
        {
            // Amount goes through the invariant culture as whatever type the request holds.
            // jsonParams is sent as a single form field.
            var json = JObject.Parse(GatewayHttp.Send("POST", paymentUrl + _settings.RegisterDo, new Dictionary<string, object>
            {
                { "userName", request.UserName }, { "password", request.Password }, { "orderNumber", request.orderNumber },
                { "amount", request.Amount }, { "currency", request.Currency }, { "returnUrl", request.returnUrl },
                { "description", request.description }, { "language", request.Language }, { "jsonParams", request.jsonParams }
            }));
            // The string casts give a number's text, so an errorCode of 0 reads as "0".
            // PaymentOrderId comes from orderId.
            return new RegisterOrderResponse
            {
                ErrorCode = (string)json["errorCode"],
                ErrorMessage = (string)json["errorMessage"],
                FormUrl = (string)json["formUrl"],
                PaymentOrderId = (string)json["orderId"]
            };
        }
    }
}

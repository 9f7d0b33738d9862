/*
 * Calls the acquiring gateway over HTTP POST. Both the order status request and the refund request
 * go to the caller's service URL with a configured path appended, carrying the merchant's user
 * name and password in the form. The status answer is parsed as JSON and its kopeck amounts are
 * converted to roubles. The refund answer is mapped straight onto RefundOrderResult.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Renrilix.Partners.Common;
using RenrilixServices.Paiment.DomainModel.Models;

namespace RenrilixServices.Paiment.DomainModel.RenrilixPaymentServices
{
    public interface IRenrilixPaymentService
    {
        StateOrderResult RequestStateOrder(RequestStateOrderModel request, string serviceUrl);
        RefundOrderResult RefundOrder(RequestRefundOrderModel request, string serviceUrl);
    }

    /// <summary>
    /// The acquiring gateway's status and refund calls at a service URL plus the configured paths.
    /// </summary>
    public class RenrilixPaymentService : IRenrilixPaymentService
    {
        private readonly string _refundDo;
        private readonly string _getOrderStatusDo;

        public RenrilixPaymentService(string registerDo, string registerPreAuthDo, string depositDo, string reverseDo, string refundDo, string getOrderStatusDo)
        {
            _refundDo = refundDo;
            _getOrderStatusDo = getOrderStatusDo;
        }

        public StateOrderResult RequestStateOrder(RequestStateOrderModel request, string serviceUrl)
        {
            // serviceUrl and the path are joined by plain concatenation, so one of them must
            // supply the separating slash.
            var json = JObject.Parse(GatewayHttp.Send("POST", serviceUrl + _getOrderStatusDo, new Dictionary<string, object>
            {
                { "userName", request.userName }, { "password", request.password }, { "orderId", request.orderId }, { "language", request.language }
            }));
            // An answer without orderStatus yields a result whose OrderState is null, so callers
            // must check it before reading amounts.
            if (json["orderStatus"] == null)
                return new StateOrderResult();
            return new StateOrderResult
            {
                OrderState = new StateOrderInfo
                {
                    orderStatus = (int?)json["orderStatus"],
                    amount = (decimal?)json["amount"] / 100m,
                    depositAmount = (decimal?)json["depositAmount"] / 100m
                }
            };
        }

        public RefundOrderResult RefundOrder(RequestRefundOrderModel request, string serviceUrl)
        {
            // JSON fields other than errorCode and errorMessage are dropped. amount goes out in
            // kopecks exactly as given, with no conversion.
            return JObject.Parse(GatewayHttp.Send("POST", serviceUrl + _refundDo, new Dictionary<string, object>
            {
                { "userName", request.userName }, { "password", request.password }, { "orderId", request.orderId },
                { "amount", request.amount }, { "currency", request.currency }, { "language", request.language }
            })).ToObject<RefundOrderResult>();
        }
    }
}

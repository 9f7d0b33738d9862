/*
 * Contract for a payment gateway client. Order state and order registration go to a payment URL
 * that the caller supplies, and WebPay order state is looked up asynchronously by transaction id.
 */
using System.Threading.Tasks;
using Renrilix.Partners.SberbankPayment.OrderModels;
using Renrilix.Partners.SberbankPayment.Responses;
using Renrilix.Partners.WebPay;

namespace Renrilix.Partners.SberbankPayment.ServiceContract
{
    public interface IRenrilixPaymentService
    {
        Task<WebPayOrderStateModel> RequestStateWebPayOrderAsync(long tId);
        OrderStateResponseModel RequestStateOrder(RequestStateOrderModel request, string paymentUrl);
        RegisterOrderResponse RegisterOrder(RegisterOrderRequest request, string paymentUrl);
    }
}

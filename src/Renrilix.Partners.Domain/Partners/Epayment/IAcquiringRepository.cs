/*
 * Storage contract for e-payment orders, invoices and bills, implemented over PostgreSQL by
 * AcquiringRepository; each method returns a Task, even where the work behind it is synchronous.
 */
using System;
using System.Threading.Tasks;
using Renrilix.Partners.Domain.Partners.Alfa;
using Renrilix.Partners.Domain.Partners.Qiwi;

namespace Renrilix.Partners.Domain.Partners.Epayment
{
    public interface IAcquiringRepository
    {
        Task<OrderOperationResponse> RegisterPaymentOrder(PaymentOrder order);
        Task<CommonResponse<bool>> ProcessPaymentInRenrilixDb(int idEpaymentBalance, bool success, string cardholderName = null,
            int? expiration = null, string pan = null, long? tId = null, string orderId = null);
        Task<CommonResponse<EpaymentBalance>> GetOrderByOrderNumber(string orderId);
        Task<CommonResponse<bool>> UpdateOrderID(Guid paymentOrderId, string gatewayOrderId);
        /// <summary>
        /// Returns null, not a failed response, when the balance row is missing.
        /// </summary>
        Task<CommonResponse<EpaymentBalance>> GetOrderById(int siteOrderId);
        Task<CommonResponse<AlfaClient>> ClientsInvoiceType(int idClients);
        Task<CommonResponse<int>> CreateInvoice(CreateInvoiceData data);
        /// <summary>
        /// System 11 is used when the argument is omitted; each call also increments the account's
        /// max_id.
        /// </summary>
        Task<CommonResponse<EpaymentClient>> FetchPaymentClient(int idClients, string key, int idEpaymentSystem = 11);
        Task<CommonResponse<bool>> PutBillRegistration(PutBillInfo info);
        Task<CommonResponse<EpaymentClient>> FetchMerchantByBill(string billId);
        /// <summary>
        /// True when at least one balance with the bill id was marked paid.
        /// </summary>
        Task<bool> OrderStatusNotification(PutBillInfo info);
    }
}

/*
 * Response models for the Sberbank gateway: OrderStateResponseModel wraps an order's state with a
 * status string, and RegisterOrderResponse carries the payment form address and gateway order id
 * from registration.
 */
namespace Renrilix.Partners.SberbankPayment.Responses
{
    public class OrderStateResponseModel
    {
        public OrderStateResponse OrderState { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// The gateway's order state; amounts in kopecks.
    /// </summary>
    public class OrderStateResponse
    {
        /// <summary>
        /// Nullable, so an absent field stays null rather than 0; EnumKeys.FailedPaymentCodes lists
        /// 3 and 6 as ending a payment unpaid, and OrderStatuses notes 2 as deposited.
        /// </summary>
        public int? OrderStatus { get; set; }
        public int? ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string CardholderNumber { get; set; }
        public int? Expiration { get; set; }
        public string Pan { get; set; }
        public long? Amount { get; set; }
        public long? DepositAmount { get; set; }
    }

    public class RegisterOrderResponse
    {
        /// <summary>
        /// Text here, unlike the int? ErrorCode of OrderStateResponse.
        /// </summary>
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string FormUrl { get; set; }
        /// <summary>
        /// The gateway's own order id as a string; AcquiringRepository.UpdateOrderID stores such an
        /// id in order_id.
        /// </summary>
        public string PaymentOrderId { get; set; }
    }
}

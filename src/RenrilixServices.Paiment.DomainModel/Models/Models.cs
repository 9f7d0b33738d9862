/*
 * Request and answer shapes for the acquiring gateway's order status and refund calls, which
 * RenrilixPaymentService fills in and reads.
 */
namespace RenrilixServices.Paiment.DomainModel
{
    public enum Currency
    {
        RUB
    }
}

namespace RenrilixServices.Paiment.DomainModel.Models
{
    public class RequestStateOrderModel
    {
        public decimal amount { get; set; }
        public Currency currency { get; set; }
        public string language { get; set; }
        public string orderId { get; set; }
        public string password { get; set; }
        public string userName { get; set; }
    }

    public class RequestRefundOrderModel
    {
        /// <summary>
        /// In kopecks.
        /// </summary>
        public long amount { get; set; }
        public string currency { get; set; }
        public string language { get; set; }
        public string orderId { get; set; }
        public string password { get; set; }
        public string userName { get; set; }
    }

    public class StateOrderResult
    {
        /// <summary>
        /// Null when the status answer had no orderStatus field.
        /// </summary>
        public StateOrderInfo OrderState { get; set; }
    }

    /// <summary>
    /// Amounts in roubles.
    /// </summary>
    public class StateOrderInfo
    {
        public int? orderStatus { get; set; }
        public decimal? amount { get; set; }
        public decimal? depositAmount { get; set; }
    }

    public class RefundOrderResult
    {
        /// <summary>
        /// Filled by property name from the refund answer's JSON.
        /// </summary>
        public string errorCode { get; set; }
        public string errorMessage { get; set; }
    }
}

/*
 * Holds the request and response shapes of an Apple Pay payment. A request names the merchant,
 * whose login and payment URL ApplePaymentService uses, together with the order number, language
 * and payment token. The response carries a flag and message, an error block, the order status
 * with card details, and the gateway's order id.
 */
using Renrilix.Partners.Domain.Partners.Epayment;

namespace Renrilix.Partners.ApplePay
{
    public class ApplePaymentRequest
    {
        public Merchant Merchant { get; set; }
        public string OrderNumber { get; set; }
        public string Language { get; set; }
        public string PaymentToken { get; set; }
    }

    /// <summary>
    /// The gateway's answer to an Apple Pay payment; amounts in roubles.
    /// </summary>
    public class ApplePaymentResponse
    {
        /// <summary>
        /// ErrorApplePaymentResponse is the only shown code that sets this to false directly.
        /// </summary>
        public bool Success { get; set; }
        public string Message { get; set; }
        public ApplePaymentError Error { get; set; }
        public ApplePaymentOrderStatus OrderStatus { get; set; }
        public ApplePaymentData Data { get; set; }
    }

    public class ApplePaymentError
    {
        /// <summary>
        /// Unknown is 0, so an error read without a code counts as Unknown.
        /// </summary>
        public ApplePaymentErrorCode Code { get; set; }
        public string Message { get; set; }
        public string Description { get; set; }
    }

    public class ApplePaymentData
    {
        public string OrderId { get; set; }
    }

    public class ApplePaymentOrderStatus
    {
        /// <summary>
        /// An int here, while the request's OrderNumber is a string, so a non-numeric order number
        /// from the gateway does not fit.
        /// </summary>
        public int OrderNumber { get; set; }
        public decimal Amount { get; set; }
        public OrderStatuses OrderStatus { get; set; }
        public CardAuthInfo CardAuthInfo { get; set; }
    }

    public class CardAuthInfo
    {
        public string Expiration { get; set; }
        public string CardholderName { get; set; }
        public string Pan { get; set; }
    }

    public enum ApplePaymentErrorCode
    {
        Unknown,
        ClientIsNotFound,
        Declined
    }

    /// <summary>
    /// Builds a failed answer. The message goes both on the top level and into Error, and
    /// OrderStatus and Data stay null.
    /// </summary>
    public class ErrorApplePaymentResponse : ApplePaymentResponse
    {
        public ErrorApplePaymentResponse(ApplePaymentErrorCode code, string message, string description)
        {
            Success = false;
            Message = message;
            Error = new ApplePaymentError { Code = code, Message = message, Description = description };
        }
    }
}

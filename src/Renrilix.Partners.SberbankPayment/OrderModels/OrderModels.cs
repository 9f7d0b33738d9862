/*
 * Request models for the Sberbank payment gateway, one asking for an order's state and one
 * registering a new order; Currency sits in the parent namespace.
 */
namespace Renrilix.Partners.SberbankPayment
{
    public enum Currency
    {
        Rur
    }
}

namespace Renrilix.Partners.SberbankPayment.OrderModels
{
    public class RequestStateOrderModel
    {
        public long Amount { get; set; }
        public string Currency { get; set; }
        public string Language { get; set; }
        public string OrderId { get; set; }
        public string Password { get; set; }
        public string UserName { get; set; }
    }

    public class RegisterOrderModel
    {
        public long Amount { get; set; }
        public string Currency { get; set; }
        public string returnUrl { get; set; }
        public string description { get; set; }
        public string Language { get; set; }
        public string orderNumber { get; set; }
        public string Password { get; set; }
        public string UserName { get; set; }
        public string jsonParams { get; set; }
    }

    /// <summary>
    /// Declares no members of its own; it is a RegisterOrderModel under another name.
    /// </summary>
    public class RegisterOrderRequest : RegisterOrderModel
    {
    }
}

/*
 * Data shapes for WebPay: the state of an order found through its transaction id (order number,
 * success flag and status text), and the numeric payment type codes that a notification carries.
 */
namespace Renrilix.Partners.WebPay
{
    public class WebPayOrderStateModel
    {
        public int OrderNum { get; set; }
        public long TransactionId { get; set; }
        public bool Success { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// WebPay's payment_type codes of a notification.
    /// </summary>
    public enum WebPayPaymentType
    {
        Visa = 1,
        MasterCard = 2,
        AmericanExpress = 3,
        NotConvert = 4,
        Fail = 5,
        CancelPayment = 6
    }
}

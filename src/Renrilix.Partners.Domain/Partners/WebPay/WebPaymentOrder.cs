/*
 * Adds a Seed string to PaymentOrder and can go wherever a PaymentOrder is expected.
 */
using Renrilix.Partners.Domain.Partners.Epayment;

namespace Renrilix.Partners.Domain.Partners.WebPay
{
    public class WebPaymentOrder : PaymentOrder
    {
        public string Seed { get; set; }
    }
}

/*
 * One invoice line for WebPay: item name, price and quantity.
 */
namespace Renrilix.Partners.Api.Models.WebPay {
    public class WebPayItem {
        public string InvoiceItemName { get; set; }
        public decimal InvoiceItemPrice { get; set; }
        public int InvoiceItemQuantity { get; set; }
    }
}

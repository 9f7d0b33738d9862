/*
 * WebPay payment notification whose snake_case property names match the incoming field names, with
 * a check of its MD5 signature.
 */
namespace Renrilix.Partners.Api.Models.WebPay {
    using Renrilix.Partners.Api.Common.Secure;

    public class NotifyRequestModel {
        public double batch_timestamp { get; set; }

        public string currency_id { get; set; }

        public decimal amount { get; set; }

        public string payment_method { get; set; }

        public long order_id { get; set; }

        public int site_order_id { get; set; }

        public long transaction_id { get; set; }

        public string payment_type { get; set; }

        public string rrn { get; set; }

        public string wsb_signature { get; set; }

        public string key { get; set; }

        /// <summary>
        /// The hash input joins ten fields in this fixed order, formatted with the current culture,
        /// and must match wsb_signature exactly, case included.
        /// </summary>
        public bool MD5Valid =>
            this.wsb_signature == Secure.MD5(
                $"{this.batch_timestamp}{this.currency_id}{this.amount}{this.payment_method}{this.order_id}{this.site_order_id}{this.transaction_id}{this.payment_type}{this.rrn}{this.key}");
    }
}

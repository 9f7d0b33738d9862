/*
 * Data for a WebPay payment: order number, notify, return and cancel URLs, test flag, invoice
 * items, seed, signature, secure key, store id, pay URL and version. Status, Progress and Message
 * report the outcome.
 */
namespace Renrilix.Partners.Api.Models.WebPay {
    using System;

    using Renrilix.Partners.Domain.Partners.Epayment;

    public class WebPaymentInfoModel {
        public int OrderNum { get; set; }
        public string NotifyUrl { get; set; }
        public string ReturnUrl { get; set; }
        public string CancelReturnUrl { get; set; }
        public bool Test { get; set; }
        public WebPayItem[] Items { get; set; }
        public string Seed { get; set; }
        public string Signature { get; set; }

        public string SecureKey { get; set; }

        public bool Status { get; set; }

        public Step Progress { get; set; }

        public string Message { get; set; }

        public string StoreId { get; set; }

        public string PayUrl { get; set; }

        public int Version { get; set; }
    }
}

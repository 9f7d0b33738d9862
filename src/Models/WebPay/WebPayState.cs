/*
 * Holds an IdEpaymentBalance value together with a long Tid.
 */
namespace Renrilix.Partners.Api.Models.WebPay {
    public class WebPayState {
        public int IdEpaymentBalance { get; set; }
        public long Tid { get; set; }
    }
}

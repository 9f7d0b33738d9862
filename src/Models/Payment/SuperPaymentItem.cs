namespace Renrilix.Partners.Api.Models.Payment
{
    /// <summary>
    /// One payment to refund: its balance, its payment system and the amount to return.
    /// </summary>
    public class SuperPaymentItem
    {
        public int IdEpaymentBalance { get; set; }
        public int IdEpaymentSystem { get; set; }
        public bool ReturnPayment { get; set; }
        public decimal? ReturnSummaRur { get; set; }
    }
}

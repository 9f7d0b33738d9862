using System;

namespace Renrilix.Partners.Domain.Partners.Epayment
{
    public class PaymentOrder
    {
        public decimal Amount { get; set; }
        public int ClientId { get; set; }
        public string Comment { get; set; }
        public Guid? PaymentOrderId { get; set; }
        public int PaymentSystemId { get; set; }
        public string PaymentType { get; set; }
        public string PhoneNumber { get; set; }
        public string ReturnUrl { get; set; }
    }

    /// <summary>
    /// How far a registration got; None when the order was not saved.
    /// </summary>
    public enum Step
    {
        None,
        DataSaving,
        Completion,
        WebPayOrder
    }

    public class RegisterOrderResult
    {
        public bool Status { get; set; }
        public string Message { get; set; }
        public int PaymentBalanceId { get; set; }
        public Step Progress { get; set; }
        public string FormUrl { get; set; }
    }

    public class Merchant
    {
        public string Login { get; set; }
        public string Pass { get; set; }
        public string PaymentUrl { get; set; }
    }

    public class OrderOperationResponse
    {
        public RegisterOrderResult RegisterRenrilixResult { get; set; }
        public Merchant EpaymentSystemClient { get; set; }
    }

    /// <summary>
    /// A balance row: one payment of a client through one payment system.
    /// </summary>
    public class EpaymentBalance
    {
        public int IdEpaymentBalance { get; set; }
        public decimal SummaRur { get; set; }
        public OrderStatuses IdEpaymentState { get; set; }
        public Merchant Merchant { get; set; }
    }

    public class EpaymentClient
    {
        public int IdEpaymentClients { get; set; }
        public int MaxId { get; set; }
        public string ShopId { get; set; }
        public string ApiId { get; set; }
        public string ApiPassword { get; set; }
        public Merchant Merchant { get; set; }
    }

    /// <summary>
    /// States of a balance row and of a gateway order (the gateway's deposited status is 2).
    /// </summary>
    public enum OrderStatuses
    {
        created = 0,
        succes = 2,
        complete = 4,
        fail = 6
    }
}

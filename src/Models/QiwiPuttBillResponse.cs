/*
 * Read-only reply for a QIWI bill request, built either from a status and message alone or by
 * copying bill fields out of a QiwiBillResponse.
 */
namespace Renrilix.Partners.Api.Models
{
    using Renrilix.Partners.Domain.Partners.Qiwi;
    using System;
    using Qiwi.Entities;

    public class QiwiPuttBillResponse
    {
        /// <summary>
        /// Sets ResultCode to 300 with the given status and message; every other property keeps its
        /// default, such as null BillId and Lifetime and zero Amount.
        /// </summary>
        public QiwiPuttBillResponse(StatusesEnum status, string message)
        {
            this.ResultCode = 300;
            this.Status = status;
            this.ResultMessage = message;
        }

        public QiwiPuttBillResponse(QiwiBillResponse response)
        {
            this.ResultCode = response.Response.ResultCode;
            this.BillId = response.Response.Bill.bill_id;
            this.User = response.Response.Bill.user;
            this.Amount = response.Response.Bill.amount;
            // Converts the currency through its text: ccy.ToString() must be a Valute member name
            // or a numeric value, otherwise Enum.Parse throws ArgumentException.
            this.Valute = (Valute)Enum.Parse(typeof(Valute), response.Response.Bill.ccy.ToString());
            this.Redirect = response.Redirect;
            this.PaymentType = response.PaymentType;
            this.Status = response.Response.Bill.status;
            this.Lifetime = response.Response.Bill.lifetime;
            this.ResultMessage = response.ResultMessage;
        }

        public int ResultCode { get; }

        public string BillId { get; }
        public string User { get; }
        public decimal Amount { get; }
        public Valute Valute { get; }
        public string Redirect { get; }
        public PaySourceEnum PaymentType { get; }
        public StatusesEnum Status { get; }
        public DateTime? Lifetime { get; }
        public string ResultMessage { get; }
    }
}

/*
 * Models for Alfa-Click invoicing: AlfaClient holds a client's invoice settings plus the counter
 * value handed out by ClientsInvoiceType, and CreateInvoiceData carries what CreateInvoice stores
 * in epayment_balance.
 */
using System;

namespace Renrilix.Partners.Domain.Partners.Alfa
{
    public class AlfaClient
    {
        public int IdInvType { get; set; }
        public string Code { get; set; }
        public string Reason { get; set; }
        /// <summary>
        /// The value after ClientsInvoiceType's increment, so it differs on every call.
        /// </summary>
        public int MaxId { get; set; }
    }

    public class CreateInvoiceData
    {
        public DateTime EndDate { get; set; }
        public string IdStatement { get; set; }
        /// <summary>
        /// Widened to long when stored as invoice_id.
        /// </summary>
        public int IdInvoice { get; set; }
        public decimal Amount { get; set; }
        public string Comment { get; set; }
        public int IdClients { get; set; }
        public int IdInvtype { get; set; }
        public string PaymPurpose { get; set; }
    }
}

/*
 * Carries a QIWI bill between the QIWI flow and AcquiringRepository, which stores its amount,
 * comment, user, ip, payment type and lifetime in epayment_balance and later matches notifications
 * by BillId.
 */
using System;

namespace Renrilix.Partners.Domain.Partners.Qiwi
{
    public class PutBillInfo
    {
        public int ResultCode { get; set; }
        /// <summary>
        /// Stored in id_statement; FetchMerchantByBill and OrderStatusNotification find the balance
        /// by it.
        /// </summary>
        public string BillId { get; set; }
        /// <summary>
        /// Written to the phone column.
        /// </summary>
        public string User { get; set; }
        public decimal Amount { get; set; }
        public string Comment { get; set; }
        public int IdClients { get; set; }
        public Valute Valute { get; set; }
        public int IdEpaymentClients { get; set; }
        public Status Status { get; set; }
        public int Error { get; set; }
        public DateTime LifeTime { get; set; }
        public string Ip { get; set; }
        public string PaymentType { get; set; }
    }

    /// <summary>
    /// Bill states as stored; the names are those of QIWI's StatusesEnum.
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// Order and names match QIWI's StatusesEnum, so both enums share the values 0 to 4.
        /// </summary>
        Waiting,
        Exposed,
        Rejected,
        Unpaid,
        Expired
    }

    public enum Valute
    {
        RUB
    }
}

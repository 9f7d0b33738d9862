/*
 * Holds the data shapes for Yandex.Money payments: a booked balance row looked up by its id, a
 * refund request, a database result and payment kinds. The service returns a YamoneyBalance, and
 * its order and invoice ids feed a YaReturnPaymentRequest.
 */
using System;

namespace Renrilix.Models.YaMoney
{
    public interface IYandexMoneyService
    {
        YamoneyBalance GetYamoneyPaymentById(int idEpaymentBalance);
    }

    /// <summary>
    /// A Yandex.Money payment as booked in the balance.
    /// </summary>
    public class YamoneyBalance
    {
        public int id_epayment_balance { get; set; }
        public decimal summa_rur { get; set; }
        /// <summary>
        /// Null until a refund amount is recorded, as with return_payment_date_time and
        /// returnPaymentResponse.
        /// </summary>
        public decimal? return_summa_rur { get; set; }
        public string payment_type { get; set; }
        public DateTime? return_payment_date_time { get; set; }
        public bool? is_test { get; set; }
        public string shop_id { get; set; }
        public string code { get; set; }
        /// <summary>
        /// May be null here, while YaReturnPaymentRequest.invoiceId cannot be, so building a
        /// request needs a value for it.
        /// </summary>
        public long? invoice_id { get; set; }
        public long clientOrderId { get; set; }
        public string returnPaymentResponse { get; set; }
        public DateTime? payment_date_time { get; set; }
    }

    public class YaReturnPaymentRequest
    {
        public long clientOrderId { get; set; }
        public int currency { get; set; }
        public string shopId { get; set; }
        public string cause { get; set; }
        public DateTime requestDT { get; set; }
        public decimal amount { get; set; }
        public long invoiceId { get; set; }
    }

    /// <summary>
    /// Success is 0 and NotFound is 1, so an unset value reads as Success.
    /// </summary>
    public enum YaMoneyReturnPaymentDBResult
    {
        Success,
        NotFound
    }

    public enum PaymentType
    {
        /// <summary>
        /// The member names stand as written, in mixed case.
        /// </summary>
        bankCard,
        PC,
        AC
    }
}

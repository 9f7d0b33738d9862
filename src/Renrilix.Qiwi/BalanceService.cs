/*
 * Reads and updates payment balances in PostgreSQL through PgStore for QIWI refunds. A balance is
 * loaded together with the payment system account it was paid to, both from one joined row that
 * Read maps into nested objects. A refund is booked by marking its refund request returned and
 * adding the amount to the balance's returned total. The refund request is matched by the
 * epayment_refund id that BalanceRepository.CreateClientOrderId returns, so that call has to
 * happen first.
 */
using System;
using System.Data;
using Renrilix.Partners.Domain.DbStore;

namespace Renrilix.Qiwi.RenrilixProcessing
{
    public interface IBalanceService
    {
        PaymentBalance GetBalanceById(int idEpaymentBalance);
        bool ReturnQiwiPayment(int idEpaymentBalance, long clientOrderId, decimal amount);
    }

    public class PaymentBalance
    {
        public int id_epayment_balance { get; set; }
        public decimal summa_rur { get; set; }
        public decimal? return_summa_rur { get; set; }
        public string payment_type { get; set; }
        public DateTime? return_payment_date_time { get; set; }
        public string ID_statement { get; set; }
        public string order_id { get; set; }
        public PaymentBalanceClient epayment_client { get; set; }
    }

    public class PaymentBalanceClient
    {
        public int id_clients { get; set; }
        public int id_epayment_system { get; set; }
        public string shop_id { get; set; }
        public string API_ID { get; set; }
        public string API_password { get; set; }
        public string login { get; set; }
        public string pass { get; set; }
    }

    public class BalanceService : IBalanceService
    {
        /// <summary>
        /// Connection string passed to every PgStore call; the service keeps no other state.
        /// </summary>
        private readonly string _connectionString;

        public BalanceService(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// The balance with its payment system account; an unknown id throws.
        /// </summary>
        public PaymentBalance GetBalanceById(int idEpaymentBalance)
        {
            // The inner join drops a balance that has no matching epayment_client row, so such a
            // balance throws just as an unknown id does. The account columns are named after b.*
            // so that Read can pick them by name.
            return PgStore.Single(_connectionString,
                "select b.*, c.id_clients, c.id_epayment_system, c.shop_id, c.api_id, c.api_password, c.login, c.pass " +
                "from epayment_balance b join epayment_client c on c.id_epayment_clients = b.id_epayment_clients where b.id_epayment_balance = @idEpaymentBalance",
                new { idEpaymentBalance }, Read) ?? throw new ApplicationException($"Платеж {idEpaymentBalance} не найден");
        }

        /// <summary>
        /// Books a returned amount and its time on the balance and closes the refund request.
        /// </summary>
        public bool ReturnQiwiPayment(int idEpaymentBalance, long clientOrderId, decimal amount)
        {
            // clientOrderId is the id_refund from CreateClientOrderId. The row count of this
            // update is not checked, so an unknown refund id still lets the balance update below
            // run.
            PgStore.Execute(_connectionString, "update epayment_refund set returned = true where id_refund = @clientOrderId", new { clientOrderId });
            // True when the balance row exists and was updated. localtimestamp stamps the database
            // server's local time without a zone.
            return PgStore.Execute(_connectionString,
                "update epayment_balance set return_summa_rur = return_summa_rur + @amount, return_payment_date_time = localtimestamp " +
                "where id_epayment_balance = @idEpaymentBalance", new { amount, idEpaymentBalance }) > 0;
        }

        /// <summary>
        /// Maps one joined row. Column names here must match the select list in GetBalanceById: the
        /// balance columns come from b.* and the account columns are named explicitly.
        /// </summary>
        private static PaymentBalance Read(IDataRecord r) => new PaymentBalance
        {
            id_epayment_balance = r.Get<int>("id_epayment_balance"),
            summa_rur = r.Get<decimal>("summa_rur"),
            return_summa_rur = r.Get<decimal?>("return_summa_rur"),
            payment_type = r.Get<string>("payment_type"),
            return_payment_date_time = r.Get<DateTime?>("return_payment_date_time"),
            ID_statement = r.Get<string>("id_statement"),
            order_id = r.Get<string>("order_id"),
            epayment_client = new PaymentBalanceClient
            {
                id_clients = r.Get<int>("id_clients"),
                id_epayment_system = r.Get<int>("id_epayment_system"),
                shop_id = r.Get<string>("shop_id"),
                API_ID = r.Get<string>("api_id"),
                API_password = r.Get<string>("api_password"),
                login = r.Get<string>("login"),
                pass = r.Get<string>("pass")
            }
        };
    }
}

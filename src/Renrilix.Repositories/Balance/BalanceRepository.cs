/*
 * Database side of payment refunds and gateway lookups, working through PgStore on the given
 * connection string. A refund starts with CreateClientOrderId, which records a request row and
 * returns its id. That id comes back as clientOrderId when ReturnPayment books a Yandex.Money
 * return, marking the request returned and adding to the balance's returned total. The remaining
 * methods read a merchant's login and password, a payment system's http address, and a gateway
 * order with its merchant account. Each of these gives an empty object instead of null when the
 * query finds nothing.
 */
using Renrilix.Models.YaMoney;
using Renrilix.Partners.Domain.DbStore;

namespace Renrilix.Repositories.Balance
{
    public interface IBalanceRepository
    {
        long CreateClientOrderId(int idEpaymentBalance, decimal amount);
        YaMoneyReturnPaymentDBResult ReturnPayment(YamoneyBalance yamoneyBalance);
        Credentials GetSberEpaymentClient(int idClients);
        EpaymentSystemInfo LoadDataAboutEpaymentSystem(int idEpaymentSystem);
        GatewayOrderInfo GetOrderIDByOrderNumber(string orderNumber);
    }

    public class Credentials
    {
        public string login { get; set; }
        public string pass { get; set; }
    }

    public class EpaymentSystemInfo
    {
        public string http { get; set; }
    }

    public class GatewayOrderInfo
    {
        public decimal Amount { get; set; }
        public string OrderID { get; set; }
        public string Password { get; set; }
        public string UserName { get; set; }
        public string ServiceUrl { get; set; }
    }

    public class BalanceRepository : IBalanceRepository
    {
        /// <summary>
        /// Connection string used by every query; the repository keeps no other state.
        /// </summary>
        private readonly string _connectionString;

        public BalanceRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Registers a refund request of a balance; its id is the refund's client order id.
        /// </summary>
        public long CreateClientOrderId(int idEpaymentBalance, decimal amount) =>
            PgStore.Single(_connectionString,
                "insert into epayment_refund (id_epayment_balance, amount) select id_epayment_balance, @amount from epayment_balance " +
                "where id_epayment_balance = @idEpaymentBalance returning id_refund", new { idEpaymentBalance, amount }, r => r.Get<long>("id_refund"));

        /// <summary>
        /// Books a Yandex.Money return: summa_rur holds the returned amount here.
        /// </summary>
        public YaMoneyReturnPaymentDBResult ReturnPayment(YamoneyBalance yamoneyBalance)
        {
            // Parameters are bound by name from yamoneyBalance, so it must expose
            // returnPaymentResponse, clientOrderId, summa_rur and id_epayment_balance. The row
            // count of this refund update is not checked.
            PgStore.Execute(_connectionString, "update epayment_refund set returned = true, response = @returnPaymentResponse where id_refund = @clientOrderId", yamoneyBalance);
            // Only the balance update decides the result: NotFound means no epayment_balance row
            // had that id. For example, a balance with return_summa_rur 100 and a summa_rur of 40
            // here ends at 140.
            return PgStore.Execute(_connectionString,
                "update epayment_balance set return_summa_rur = return_summa_rur + @summa_rur, return_payment_date_time = localtimestamp " +
                "where id_epayment_balance = @id_epayment_balance", yamoneyBalance) > 0
                ? YaMoneyReturnPaymentDBResult.Success
                : YaMoneyReturnPaymentDBResult.NotFound;
        }

        /// <summary>
        /// order by 1 sorts by login, so a client with several accounts of this system gets the one
        /// with the lowest login. A client with no such account gets Credentials with null login
        /// and pass.
        /// </summary>
        public Credentials GetSberEpaymentClient(int idClients) =>
            PgStore.Single(_connectionString, "select login, pass from epayment_client where id_clients = @idClients and id_epayment_system = 17 order by 1 limit 1",
                new { idClients }, r => new Credentials { login = r.Get<string>("login"), pass = r.Get<string>("pass") }) ?? new Credentials();

        /// <summary>
        /// An unknown system gives an EpaymentSystemInfo whose http is null, rather than null
        /// itself.
        /// </summary>
        public EpaymentSystemInfo LoadDataAboutEpaymentSystem(int idEpaymentSystem) =>
            PgStore.Single(_connectionString, "select http from epayment_system where id_epayment_system = @idEpaymentSystem",
                new { idEpaymentSystem }, r => new EpaymentSystemInfo { http = r.Get<string>("http") }) ?? new EpaymentSystemInfo();

        /// <summary>
        /// The gateway order (by the gateway's order id) with the merchant account that registered it.
        /// </summary>
        public GatewayOrderInfo GetOrderIDByOrderNumber(string orderNumber) =>
            PgStore.Single(_connectionString,
                "select b.summa_rur, b.order_id, c.login, c.pass, c.payment_url from epayment_balance b " +
                "join epayment_client c on c.id_epayment_clients = b.id_epayment_clients where lower(b.order_id) = lower(@orderNumber)",
                new { orderNumber }, r => new GatewayOrderInfo
                {
                    Amount = r.Get<decimal>("summa_rur"),
                    OrderID = r.Get<string>("order_id"),
                    Password = r.Get<string>("pass"),
                    UserName = r.Get<string>("login"),
                    ServiceUrl = r.Get<string>("payment_url")
                }) ?? new GatewayOrderInfo();
    }
}

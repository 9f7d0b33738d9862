/*
 * Stores and updates e-payment orders in PostgreSQL for several flows: card acquiring orders,
 * Alfa-Click invoices and QIWI bills all become epayment_balance rows tied to an epayment_client
 * account. Each method runs synchronously through PgStore and wraps its result in a completed
 * Task, mostly a CommonResponse whose Status and Message report not-found cases instead of
 * throwing. GetOrderByOrderNumber matches order_id, which UpdateOrderID fills in by the
 * order_number that RegisterPaymentOrder wrote. ReadMerchant, ReadBalance and ReadClient map the
 * shared column sets into models.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Renrilix.Partners.Domain.Partners.Alfa;
using Renrilix.Partners.Domain.Partners.Epayment;
using Renrilix.Partners.Domain.Partners.Qiwi;

namespace Renrilix.Partners.Domain.DbStore.Partners.Epayment
{
    public class AcquiringRepository : IAcquiringRepository
    {
        /// <summary>
        /// Shared select prefix that ends in a space so callers can append a where clause; the
        /// inner join means a balance without a matching client row is not found.
        /// </summary>
        private const string BalanceSql =
            "select b.id_epayment_balance, b.summa_rur, b.id_epayment_state, c.login, c.pass, c.payment_url " +
            "from epayment_balance b join epayment_client c on c.id_epayment_clients = b.id_epayment_clients ";

        private readonly string _connectionString;

        public AcquiringRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        public Task<OrderOperationResponse> RegisterPaymentOrder(PaymentOrder order)
        {
            // A client with several accounts in the same payment system gets the one with the
            // lowest id.
            var client = PgStore.Single(_connectionString,
                "select id_epayment_clients, login, pass, payment_url from epayment_client " +
                "where id_clients = @ClientId and id_epayment_system = @PaymentSystemId order by id_epayment_clients limit 1",
                new { order.ClientId, order.PaymentSystemId }, r => new { Id = r.Get<int>("id_epayment_clients"), Merchant = ReadMerchant(r) });
            // No account: Status stays false, Progress stays None, EpaymentSystemClient stays
            // null, and nothing is written.
            if (client == null)
            {
                return Task.FromResult(new OrderOperationResponse
                {
                    RegisterRenrilixResult = new RegisterOrderResult
                    {
                        Message = $"Клиент {order.ClientId} не подключен к платежной системе {order.PaymentSystemId}"
                    }
                });
            }

            // A caller-supplied id is kept; otherwise a new Guid is written back onto the order,
            // so the caller holds the value that UpdateOrderID needs later. It is stored as its
            // ToString() text in order_number.
            order.PaymentOrderId = order.PaymentOrderId ?? Guid.NewGuid();
            // returning yields the new row id, which becomes PaymentBalanceId; id_epayment_state
            // is not set by this insert.
            var id = PgStore.Single(_connectionString,
                "insert into epayment_balance (id_epayment_clients, summa_rur, payment_type, order_number, comment, phone) " +
                "values (@Id, @Amount, @PaymentType, @Number, @Comment, @PhoneNumber) returning id_epayment_balance",
                new { client.Id, order.Amount, order.PaymentType, Number = order.PaymentOrderId.ToString(), order.Comment, order.PhoneNumber },
                r => r.Get<int>("id_epayment_balance"));
            return Task.FromResult(new OrderOperationResponse
            {
                RegisterRenrilixResult = new RegisterOrderResult { Status = true, Progress = Step.DataSaving, PaymentBalanceId = id },
                EpaymentSystemClient = client.Merchant
            });
        }

        /// <summary>
        /// success maps to state succes (2), anything else to fail (6). Each coalesce keeps the
        /// stored value when its argument is null, so a later call with fewer card details does not
        /// wipe earlier ones; the ::type casts give each parameter a known type even when it is
        /// sent as DBNull. payment_date_time is overwritten on every call.
        /// </summary>
        public Task<CommonResponse<bool>> ProcessPaymentInRenrilixDb(int idEpaymentBalance, bool success, string cardholderName = null,
            int? expiration = null, string pan = null, long? tId = null, string orderId = null)
        {
            var updated = PgStore.Execute(_connectionString,
                "update epayment_balance set id_epayment_state = @State, payment_date_time = localtimestamp, " +
                "cardholder_name = coalesce(@CardholderName::text, cardholder_name), expiration = coalesce(@Expiration::int, expiration), " +
                "pan = coalesce(@Pan::text, pan), tid = coalesce(@TId::bigint, tid), order_id = coalesce(@OrderId::text, order_id) " +
                "where id_epayment_balance = @Id",
                new
                {
                    State = (int)(success ? OrderStatuses.succes : OrderStatuses.fail), CardholderName = cardholderName,
                    Expiration = expiration, Pan = pan, TId = tId, OrderId = orderId, Id = idEpaymentBalance
                });
            // Zero rows updated means no balance has that id: Data is false with Status
            // FailResult.
            return Task.FromResult(updated > 0
                ? new CommonResponse<bool>(true)
                : new CommonResponse<bool>(false, $"Платеж {idEpaymentBalance} не найден", Result.FailResult));
        }

        public Task<CommonResponse<EpaymentBalance>> GetOrderByOrderNumber(string orderId)
        {
            // Case-insensitive match on the gateway order id; with several matching rows Single
            // takes the first one returned, as there is no order by.
            var balance = PgStore.Single(_connectionString, BalanceSql + "where lower(b.order_id) = lower(@orderId)", new { orderId }, ReadBalance);
            return Task.FromResult(balance != null
                ? new CommonResponse<EpaymentBalance>(balance)
                : new CommonResponse<EpaymentBalance>($"заказ {orderId} не зарегистрирован", Result.FailResult));
        }

        public Task<CommonResponse<bool>> UpdateOrderID(Guid paymentOrderId, string gatewayOrderId)
        {
            // Matches order_number, the Guid text RegisterPaymentOrder stored, so paymentOrderId
            // must be that same Guid; every matching row gets the gateway id.
            var updated = PgStore.Execute(_connectionString, "update epayment_balance set order_id = @gatewayOrderId where order_number = @Number",
                new { gatewayOrderId, Number = paymentOrderId.ToString() });
            return Task.FromResult(updated > 0
                ? new CommonResponse<bool>(true)
                : new CommonResponse<bool>(false, "заказ не найден", Result.FailResult));
        }

        /// <summary>
        /// Null when there is no such balance row.
        /// </summary>
        public Task<CommonResponse<EpaymentBalance>> GetOrderById(int siteOrderId)
        {
            var balance = PgStore.Single(_connectionString, BalanceSql + "where b.id_epayment_balance = @siteOrderId", new { siteOrderId }, ReadBalance);
            // Unlike the other lookups, a missing row yields a null response rather than a
            // FailResult, so callers must check for null before reading Status.
            return Task.FromResult(balance == null ? null : new CommonResponse<EpaymentBalance>(balance));
        }

        /// <summary>
        /// The client's Alfa-Click invoice type; each call hands out the client's next MaxId.
        /// </summary>
        public Task<CommonResponse<AlfaClient>> ClientsInvoiceType(int idClients)
        {
            // The increment and the returning happen in one statement under PostgreSQL's row lock,
            // so concurrent calls get distinct values: max_id 41 becomes 42 and 42 is returned. No
            // alfa_client row means no row back and a null client.
            var client = PgStore.Single(_connectionString,
                "update alfa_client set max_id = max_id + 1 where id_clients = @idClients returning id_invtype, code, reason, max_id",
                new { idClients },
                r => new AlfaClient { IdInvType = r.Get<int>("id_invtype"), Code = r.Get<string>("code"), Reason = r.Get<string>("reason"), MaxId = r.Get<int>("max_id") });
            // This method reports Result.Success where the others report Result.Ok, so callers
            // testing Status must accept both.
            return Task.FromResult(client != null
                ? new CommonResponse<AlfaClient>(client, null, Result.Success)
                : new CommonResponse<AlfaClient>($"клиент {idClients} не подключен к альфаклику", Result.FailResult));
        }

        public Task<CommonResponse<int>> CreateInvoice(CreateInvoiceData data)
        {
            // insert … select: when the client has no account in system 21 the select yields no
            // rows, nothing is inserted, Single returns default 0, and that 0 is the failure
            // signal below. PaymPurpose goes to comment, EndDate to lifetime, and IdInvoice is
            // widened to long.
            var id = PgStore.Single(_connectionString,
                "insert into epayment_balance (id_epayment_clients, summa_rur, id_statement, invoice_id, comment, lifetime) " +
                "select id_epayment_clients, @Amount, @IdStatement, @IdInvoice, @PaymPurpose, @EndDate from epayment_client " +
                "where id_clients = @IdClients and id_epayment_system = @System order by id_epayment_clients limit 1 returning id_epayment_balance",
                new { data.Amount, data.IdStatement, IdInvoice = (long)data.IdInvoice, data.PaymPurpose, data.EndDate, data.IdClients, System = AlfaSystemId },
                r => r.Get<int>("id_epayment_balance"));
            return Task.FromResult(id > 0
                ? new CommonResponse<int>(id)
                : new CommonResponse<int>(0, $"клиент {data.IdClients} не подключен к альфаклику", Result.FailResult));
        }

        /// <summary>
        /// The client's account in a payment system; each call hands out the account's next MaxId.
        /// </summary>
        public Task<CommonResponse<EpaymentClient>> FetchPaymentClient(int idClients, string key, int idEpaymentSystem = 11)
        {
            // The subquery picks the lowest-id account for that client, key and system, and the
            // outer update increments its max_id; returning * hands the whole row after the
            // increment to ReadClient. key takes values such as EnumKeys.QIWI_INFO or
            // EnumKeys.MERCHANT.
            var client = PgStore.Single(_connectionString,
                "update epayment_client set max_id = max_id + 1 where id_epayment_clients = " +
                "(select id_epayment_clients from epayment_client where id_clients = @idClients and key = @key and id_epayment_system = @idEpaymentSystem " +
                "order by id_epayment_clients limit 1) returning *",
                new { idClients, key, idEpaymentSystem }, ReadClient);
            return Task.FromResult(client != null
                ? new CommonResponse<EpaymentClient>(client)
                : new CommonResponse<EpaymentClient>($"Клиент {idClients} не найден. ", Result.FailResult));
        }

        public Task<CommonResponse<bool>> PutBillRegistration(PutBillInfo info)
        {
            // Reports true whenever the insert does not throw; a database error surfaces as an
            // exception, not as a false response. BillId lands in id_statement, which
            // FetchMerchantByBill and OrderStatusNotification later match.
            PgStore.Execute(_connectionString,
                "insert into epayment_balance (id_epayment_clients, summa_rur, id_statement, comment, phone, ip, payment_type, lifetime) " +
                "values (@IdEpaymentClients, @Amount, @BillId, @Comment, @User, @Ip, @PaymentType, @LifeTime)",
                new { info.IdEpaymentClients, info.Amount, info.BillId, info.Comment, info.User, info.Ip, info.PaymentType, info.LifeTime });
            return Task.FromResult(new CommonResponse<bool>(true));
        }

        public Task<CommonResponse<EpaymentClient>> FetchMerchantByBill(string billId)
        {
            // Reaches the account through the bill's balance row; if several balances share the
            // bill id, the first row returned wins.
            var client = PgStore.Single(_connectionString,
                "select c.* from epayment_balance b join epayment_client c on c.id_epayment_clients = b.id_epayment_clients where b.id_statement = @billId",
                new { billId }, ReadClient);
            return Task.FromResult(client != null
                ? new CommonResponse<EpaymentClient>(client)
                : new CommonResponse<EpaymentClient>($"Счет {billId} не найден", Result.FailResult));
        }

        /// <summary>
        /// Marks the bill's balance paid.
        /// </summary>
        public Task<bool> OrderStatusNotification(PutBillInfo info)
        {
            // coalesce keeps the first payment time, so repeated notifications for the same bill
            // do not move it; the result is true when at least one row matched.
            return Task.FromResult(PgStore.Execute(_connectionString,
                "update epayment_balance set id_epayment_state = @State, payment_date_time = coalesce(payment_date_time, localtimestamp) where id_statement = @BillId",
                new { State = (int)OrderStatuses.succes, info.BillId }) > 0);
        }

        /// <summary>
        /// Payment system id of Alfa-Click accounts in epayment_client, used only by CreateInvoice.
        /// </summary>
        private const int AlfaSystemId = 21;

        /// <summary>
        /// Needs login, pass and payment_url in the record; both BalanceSql and select c.* supply
        /// them.
        /// </summary>
        private static Merchant ReadMerchant(IDataRecord r) =>
            new Merchant { Login = r.Get<string>("login"), Pass = r.Get<string>("pass"), PaymentUrl = r.Get<string>("payment_url") };

        /// <summary>
        /// Casts the stored state int straight to OrderStatuses; a null state reads as 0, which is
        /// created.
        /// </summary>
        private static EpaymentBalance ReadBalance(IDataRecord r) => new EpaymentBalance
        {
            IdEpaymentBalance = r.Get<int>("id_epayment_balance"),
            SummaRur = r.Get<decimal>("summa_rur"),
            IdEpaymentState = (OrderStatuses)r.Get<int>("id_epayment_state"),
            Merchant = ReadMerchant(r)
        };

        /// <summary>
        /// Expects a full epayment_client row, as produced by returning * or c.*.
        /// </summary>
        private static EpaymentClient ReadClient(IDataRecord r) => new EpaymentClient
        {
            IdEpaymentClients = r.Get<int>("id_epayment_clients"),
            MaxId = r.Get<int>("max_id"),
            ShopId = r.Get<string>("shop_id"),
            ApiId = r.Get<string>("api_id"),
            ApiPassword = r.Get<string>("api_password"),
            Merchant = ReadMerchant(r)
        };
    }
}

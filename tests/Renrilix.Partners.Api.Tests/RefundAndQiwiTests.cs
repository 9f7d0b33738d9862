/*
 * Integration tests for the api/payment/refund endpoint with payment systems 5, 9 and 11, used in
 * the acquiring, Yandex Money and QIWI tests, plus QIWI invoice registration and status updates.
 * Registration and status updates are called directly on a Coordinator because they have no route.
 * Paid payments come from three sources: the coordinator together with the fake gateways under
 * Host.Gateways, Host.PaidCardOrder, or epayment_balance rows inserted directly with state 2. Each
 * test reads the refunded amount back from return_summa_rur and checks partial refunds, refunds
 * above the rest, and refusals for unpaid, unknown or unsupported payments.
 */
using System;
using System.Net.Http;
using Infrastructure.Log4Net;
using Renrilix.Partners.Api.Coordinators.Concrete;
using Renrilix.Partners.Api.Models;
using Renrilix.Partners.Domain.DbStore.Partners.Epayment;
using Renrilix.Partners.Qiwi.Entities;
using Xunit;

namespace Renrilix.Partners.Api.Tests
{
    public class RefundAndQiwiTests
    {
        /// <summary>
        /// The QIWI calls have no route: the coordinator with the store and QIWI client the container gives it.
        /// </summary>
        private static readonly Coordinator Coordinator = new Coordinator(new AcquiringRepository(Host.ConnectionString), null,
            new Renrilix.Partners.Communication.Qiwi.QiwiService(), null, null, null, new LogService());

        /// <summary>
        /// Sends a one-element refund list with a bearer token and returns the response body. The
        /// Yandex Money tests read lower-case "status" and a different message key from it.
        /// </summary>
        private static Newtonsoft.Json.Linq.JToken Refund(int balanceId, int system, decimal amount) =>
            Host.Send(HttpMethod.Put, "api/payment/refund", new[] { new { IdEpaymentBalance = balanceId, IdEpaymentSystem = system, ReturnPayment = true, ReturnSummaRur = amount } }, Host.Token()).Body;

        /// <summary>
        /// Total refunded so far on the payment; 0 means nothing was booked.
        /// </summary>
        private static decimal Returned(int balanceId) => Host.Scalar<decimal>("select return_summa_rur from epayment_balance where id_epayment_balance = $1", balanceId);

        /// <summary>
        /// Registers a bill, optionally pays it on the fake QIWI gateway, then applies the bill
        /// status so the balance row takes the paid state. The balance id is found through
        /// id_statement, which holds the bill id. With pay false, the bill stays waiting in state
        /// 0.
        /// </summary>
        private static (int BalanceId, string BillId) PaidQiwiBill(decimal amount, PaySourceEnum source = PaySourceEnum.qw, bool pay = true)
        {
            var bill = Coordinator.RegisterQiwiInvoice(new QiwiBillModel { ClientId = 1, Tel = "+79001234567", Amount = amount, Comment = "счет", PaySource = source, Ip = "127.0.0.1" }).Result;
            var billId = bill.Response.Bill.bill_id;
            if (pay)
                Host.Get($"{Host.Gateways}qiwi/order/external/main.action?shop=424242&transaction={billId}");
            // Without this step the row would keep its state from registration, and a refund would
            // be judged against an unpaid bill.
            Coordinator.ApplyQiwiBillStatus(billId).Wait();
            return (Host.Scalar<int>("select id_epayment_balance from epayment_balance where id_statement = $1", billId), billId);
        }

        [Fact]
        public void QiwiBillIsRegisteredAndBookedPaidOncePaid()
        {
            // 150.255 has three decimals; the registered bill carries two, 150.26.
            var bill = Coordinator.RegisterQiwiInvoice(new QiwiBillModel { ClientId = 1, Tel = "+79001234567", Amount = 150.255m, Comment = "счет", PaySource = PaySourceEnum.qw }).Result;
            var billId = bill.Response.Bill.bill_id;
            Assert.Null(bill.ResultMessage);
            Assert.Equal(0, bill.Response.ResultCode);
            Assert.StartsWith("qw_1_", billId);
            Assert.Equal(150.26m, bill.Response.Bill.amount);

            // Before payment, the gateway reports Waiting and the balance row stays in state 0.
            var waiting = Coordinator.ApplyQiwiBillStatus(billId).Result;
            Assert.Equal(StatusesEnum.Waiting, waiting.Data.Response.Bill.status);
            Assert.Equal(0, Host.Scalar<int>("select id_epayment_state from epayment_balance where id_statement = $1", billId));

            // Paying on the fake gateway moves the status to Exposed and the balance row to state
            // 2.
            Host.Get($"{Host.Gateways}qiwi/order/external/main.action?shop=424242&transaction={billId}");
            var paid = Coordinator.ApplyQiwiBillStatus(billId).Result;
            Assert.Equal(StatusesEnum.Exposed, paid.Data.Response.Bill.status);
            Assert.Equal(2, Host.Scalar<int>("select id_epayment_state from epayment_balance where id_statement = $1", billId));
        }

        [Fact]
        public void QiwiCallsForUnknownClientsAndBillsFail()
        {
            // Client 2 has no QIWI client record, so registration fails with result code 300 and a
            // message.
            var noClient = Coordinator.RegisterQiwiInvoice(new QiwiBillModel { ClientId = 2, Tel = "+79001234567", Amount = 10, Comment = "счет" }).Result;
            // A well-formed bill id that was never registered.
            var noBill = Coordinator.ApplyQiwiBillStatus("qw_1_999999").Result;

            Assert.Contains("Клиент платежной системы не найден", noClient.ResultMessage);
            Assert.Equal(300, noClient.Response.ResultCode);
            Assert.NotEqual(Renrilix.Partners.Domain.Partners.Epayment.Result.Ok, noBill.Status);
        }

        [Fact]
        public void AcquiringRefundReturnsPartOfAPaidOrder()
        {
            // 300 paid, then a refund of 100 leaves 200. A refund of 250 exceeds that rest and is
            // refused with a message that quotes 200.00.
            var (balanceId, _) = Host.PaidCardOrder(300);

            var partial = Refund(balanceId, 5, 100);
            var overRest = Refund(balanceId, 5, 250);

            Assert.True((bool)partial["Status"]);
            Assert.Equal(100m, Returned(balanceId));
            Assert.False((bool)overRest["Status"]);
            Assert.StartsWith("Остаток на депозите 200.00 меньше суммы возврата 250", (string)overRest["Message"]);
        }

        [Fact]
        public void AcquiringRefundOfAnUnpaidOrderIsRefused()
        {
            // The order is created but never paid, so its rest is 0 and a refund of 10 is refused.
            var order = Host.Send(HttpMethod.Post, "api/payment", new { Amount = 50, ClientId = 1, PaymentSystemId = 5 }, Host.Token()).Body;
            // A paid row with a random order id that the bank side has never seen, so the refund
            // fails with an order-not-found message.
            var unknownToBank = Host.Scalar<int>("insert into epayment_balance (id_epayment_clients, summa_rur, payment_type, id_epayment_state, order_id) values (1, 40, 'card', 2, $1) returning id_epayment_balance", Guid.NewGuid().ToString());

            var refund = Refund((int)order["PaymentBalanceId"], 5, 10);
            var refused = Refund(unknownToBank, 5, 10);

            Assert.False((bool)refund["Status"]);
            Assert.Contains("Остаток на депозите 0 меньше суммы возврата 10", (string)refund["Message"]);
            Assert.False((bool)refused["Status"]);
            Assert.Equal("Заказ не найден", (string)refused["Message"]);
        }

        [Fact]
        public void YandexMoneyRefundIsSignedSentAndBooked()
        {
            // Ticks make the invoice id unique; the gateway call then registers a 500 payment
            // under it.
            var invoice = DateTime.Now.Ticks;
            var balanceId = Host.Scalar<int>("insert into epayment_balance (id_epayment_clients, summa_rur, payment_type, id_epayment_state, invoice_id) values (4, 500, 'PC', 2, $1) returning id_epayment_balance", invoice);
            Host.Get($"{Host.Gateways}yamoney/pay?invoiceId={invoice}&amount=500");

            var refund = Refund(balanceId, 9, 120);
            // A second refund on the same payment is refused, even though 380 would remain.
            var repeated = Refund(balanceId, 9, 10);

            Assert.True((bool)refund["Status"]);
            Assert.Equal(120m, Returned(balanceId));
            // The gateway's answer is saved in epayment_refund, and its status="0" marks success.
            Assert.Contains("status=\"0\"", Host.Scalar<string>("select response from epayment_refund where id_epayment_balance = $1", balanceId));
            Assert.False((bool)repeated["status"]);
            Assert.Equal("Ошибка при создании заявки на возврат", (string)repeated["строка"]);
        }

        [Fact]
        public void YandexMoneyRefundOfAnUnknownInvoiceIsNotBooked()
        {
            // This invoice is never registered on the gateway. A refund of 30 is therefore
            // rejected there and nothing is booked.
            var balanceId = Host.Scalar<int>("insert into epayment_balance (id_epayment_clients, summa_rur, payment_type, id_epayment_state, invoice_id) values (4, 80, 'PC', 2, $1) returning id_epayment_balance", DateTime.Now.Ticks);

            var refund = Refund(balanceId, 9, 30);
            // 90 exceeds the 80 paid, so it is refused with the rest message before any gateway
            // call.
            var overPayment = Refund(balanceId, 9, 90);
            // A bankCard payment is refused with its own message, even for 10, which is under the
            // 80 paid.
            var bankCard = Host.Scalar<int>("insert into epayment_balance (id_epayment_clients, summa_rur, payment_type, id_epayment_state, invoice_id) values (4, 80, 'bankCard', 2, 1) returning id_epayment_balance");

            Assert.False((bool)refund["status"]);
            Assert.EndsWith("отклонен: Платеж не найден", (string)refund["строка"]);
            Assert.Equal(0m, Returned(balanceId));
            Assert.Contains("Остаток на депозите 80.00 меньше суммы возврата 90", (string)overPayment["Message"]);
            Assert.Equal("Нельзя вернуть сумму, превышающую сумму платежа", (string)Refund(bankCard, 9, 10)["строка"]);
        }

        [Fact]
        public void QiwiRefundReturnsPartOfAPaidBill()
        {
            // Two paid bills of 200 and 90, refunded by 50 and 30 in one request, each booked on
            // its own row.
            var (balanceId, _) = PaidQiwiBill(200);
            var (second, _) = PaidQiwiBill(90);

            var refund = Host.Send(HttpMethod.Put, "api/payment/refund", new[]
            {
                new { IdEpaymentBalance = balanceId, IdEpaymentSystem = 11, ReturnPayment = true, ReturnSummaRur = 50m },
                new { IdEpaymentBalance = second, IdEpaymentSystem = 11, ReturnPayment = true, ReturnSummaRur = 30m }
            }, Host.Token()).Body;
            // A further refund of 10 on the first bill is expected to fail, although 150 remains.
            var repeated = Refund(balanceId, 11, 10);

            Assert.True((bool)refund["Status"]);
            Assert.Equal(50m, Returned(balanceId));
            Assert.Equal(30m, Returned(second));
            Assert.False((bool)repeated["Status"]);
            Assert.Equal("Попытка возврата неудачна-нельзя вернуть сумму, превышающую сумму платежа", (string)repeated["Message"]);
        }

        [Fact]
        public void QiwiRefundsOfUnpaidAndSmsBillsAreRefused()
        {
            // An unpaid bill is refused as an invalid operation, and a paid bill from the SMS
            // source is refused with nothing booked.
            var (unpaid, _) = PaidQiwiBill(70, pay: false);
            var (sms, _) = PaidQiwiBill(70, PaySourceEnum.SMS);

            var unpaidRefund = Refund(unpaid, 11, 10);
            var smsRefund = Refund(sms, 11, 10);

            Assert.False((bool)unpaidRefund["Status"]);
            Assert.Equal("Недопустимая операция", (string)unpaidRefund["Message"]);
            Assert.False((bool)smsRefund["Status"]);
            Assert.Equal(0m, Returned(sms));
        }

        [Fact]
        public void RefundOfAnUnknownPaymentIsRefused()
        {
            // Id 999999 is assumed absent, and the refusal message names it.
            var refund = Refund(999999, 5, 10);

            Assert.False((bool)refund["Status"]);
            Assert.Equal("Платеж 999999 не найден", (string)refund["Message"]);
        }
    }
}

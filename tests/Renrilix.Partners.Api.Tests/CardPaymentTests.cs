using System;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Renrilix.Partners.Api.Common.Secure;
using Xunit;

namespace Renrilix.Partners.Api.Tests
{
    public class CardPaymentTests
    {
        private static int State(int balanceId) => Host.Scalar<int>("select id_epayment_state from epayment_balance where id_epayment_balance = $1", balanceId);

        [Fact]
        public void CardOrderIsRegisteredThenPaidAtTheFormUrl()
        {
            var order = Host.Send(HttpMethod.Post, "api/payment", new { Amount = 1234.567m, ClientId = 1, PaymentSystemId = 5, Comment = "order" }, Host.Token()).Body;
            var formUrl = (string)order["FormUrl"];
            var orderId = formUrl.Substring(formUrl.IndexOf('=') + 1);
            var balanceId = (int)order["PaymentBalanceId"];
            Assert.True((bool)order["Status"]);
            Assert.Equal(1234.57m, Host.Scalar<decimal>("select summa_rur from epayment_balance where id_epayment_balance = $1", balanceId));

            var before = Host.Send(HttpMethod.Put, "api/payment/" + orderId);
            Assert.Equal(HttpStatusCode.OK, before.Status);
            Assert.Equal(0, (int)before.Body["OrderStatus"]);
            Assert.Equal(0, State(balanceId));

            Host.Get(formUrl);
            var after = Host.Send(HttpMethod.Put, "api/payment/" + orderId).Body;
            Assert.Equal(2, (int)after["OrderStatus"]);
            Assert.Equal(123457, (long)after["DepositAmount"]);
            Assert.Equal(2, State(balanceId));
            Assert.Equal("411111**1111", Host.Scalar<string>("select pan from epayment_balance where id_epayment_balance = $1", balanceId));
        }

        [Fact]
        public void StatusOfAnUnknownOrderIsExpectationFailed()
        {
            var (status, body) = Host.Send(HttpMethod.Put, "api/payment/" + Guid.NewGuid());

            Assert.Equal(HttpStatusCode.ExpectationFailed, status);
            Assert.Contains("Платеж не найден", (string)body["ErrorMessage"]);
        }

        [Fact]
        public void GatewayRefusalsEndTheRegistrationWithTheirMessage()
        {
            var number = Guid.NewGuid();
            var first = Host.Send(HttpMethod.Post, "api/payment", new { Amount = 10, ClientId = 1, PaymentSystemId = 5, PaymentOrderId = number }, Host.Token()).Body;
            var repeated = Host.Send(HttpMethod.Post, "api/payment", new { Amount = 10, ClientId = 1, PaymentSystemId = 5, PaymentOrderId = number }, Host.Token()).Body;
            var unknownSystem = Host.Send(HttpMethod.Post, "api/payment", new { Amount = 10, ClientId = 1, PaymentSystemId = 77 }, Host.Token()).Body;
            var noAmount = Host.Send(HttpMethod.Post, "api/payment", new { Amount = 0, ClientId = 1, PaymentSystemId = 5 }, Host.Token()).Body;

            Assert.True((bool)first["Status"]);
            Assert.False((bool)repeated["Status"]);
            Assert.Contains("уже обработан", (string)repeated["Message"]);
            Assert.False((bool)unknownSystem["Status"]);
            Assert.Contains("не подключен", (string)unknownSystem["Message"]);
            Assert.False((bool)noAmount["Status"]);
            Assert.Contains("Неверная сумма", (string)noAmount["Message"]);
        }

        [Fact]
        public void ApplePayPaysTheOrderOfAKnownClient()
        {
            var token = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"amount\":25050,\"cardholderName\":\"IVAN PETROV\"}"));

            var (status, body) = Host.Send(HttpMethod.Post, "api/applepay/register", new { IdClient = 1, Amount = 25050, PaymentData = token, Description = "apple" });

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.True((bool)body["Success"]);
            var balanceId = (int)body["OrderStatus"]["OrderNumber"];
            Assert.Equal(250.50m, (decimal)body["OrderStatus"]["Amount"]);
            Assert.Equal(2, State(balanceId));
            Assert.Equal((string)body["Data"]["OrderId"], Host.Scalar<string>("select order_id from epayment_balance where id_epayment_balance = $1", balanceId));
            Assert.Equal("IVAN PETROV", Host.Scalar<string>("select cardholder_name from epayment_balance where id_epayment_balance = $1", balanceId));
        }

        [Fact]
        public void ApplePayRefusesUnknownClientsAndUnreadableTokens()
        {
            var unknown = Host.Send(HttpMethod.Post, "api/applepay/register", new { IdClient = 2, Amount = 100, PaymentData = "e30=" }).Body;
            var unreadable = Host.Send(HttpMethod.Post, "api/applepay/register", new { IdClient = 1, Amount = 100, PaymentData = "garbage" }).Body;

            Assert.False((bool)unknown["Success"]);
            Assert.Equal(1, (int)unknown["Error"]["Code"]);
            Assert.False((bool)unreadable["Success"]);
            Assert.Contains("токен", (string)unreadable["Message"]);
        }

        [Fact]
        public void WebPayOrderIsSignedCompletedAndNotified()
        {
            var model = Host.Send(HttpMethod.Post, "api/web-pay/register", new { Amount = 15.5m, ClientId = 1, PaymentSystemId = 20 }, Host.Token(), "http://shop.example:8000/basket").Body;
            var orderNum = (int)model["OrderNum"];
            var key = Host.WebConfig("webPay", "secureKey");
            Assert.True((bool)model["Status"]);
            Assert.Equal(Secure.ComputeSHA1Signature($"{model["Seed"]}renrilix-store{orderNum}0BYN15.5{key}"), (string)model["Signature"]);
            Assert.Equal("http://shop.example:8000/payment/success", (string)model["ReturnUrl"]);
            Assert.Equal(Host.Gateways + "webpay/", (string)model["PayUrl"]);
            Assert.Null((string)model["SecureKey"]);
            var noReferer = Host.Send(HttpMethod.Post, "api/web-pay/register", new { Amount = 1, ClientId = 1, PaymentSystemId = 20 }, Host.Token());
            Assert.Equal(Host.Api + "payment/success", (string)noReferer.Body["ReturnUrl"]);

            var transaction = (long)JObject.Parse(Host.Get($"{Host.Gateways}webpay/?wsb_order_num={orderNum}"))["transaction_id"];
            var state = Host.Send(HttpMethod.Put, "api/web-pay/complete", new { IdEpaymentBalance = orderNum, Tid = transaction }).Body;
            Assert.True((bool)state["Success"]);
            Assert.Equal("Success", (string)state["Status"]);
            var unknownTransaction = (long)JObject.Parse(Host.Get($"{Host.Gateways}webpay/?wsb_order_num=999999"))["transaction_id"];
            Assert.Equal("Completed", (string)Host.Send(HttpMethod.Put, "api/web-pay/complete", new { Tid = unknownTransaction }).Body["Status"]);
            Assert.Equal(orderNum, (int)state["OrderNum"]);
            Assert.Equal(transaction, Host.Scalar<long>("select tid from epayment_balance where id_epayment_balance = $1", orderNum));

            var notify = new JObject
            {
                ["batch_timestamp"] = 1700000000, ["currency_id"] = "BYN", ["amount"] = 15.5m, ["payment_method"] = "cc", ["order_id"] = 77,
                ["site_order_id"] = orderNum, ["transaction_id"] = transaction, ["payment_type"] = "1", ["rrn"] = "r1"
            };
            notify["wsb_signature"] = Secure.MD5($"1700000000BYN15.5cc77{orderNum}{transaction}1r1{key}");
            Assert.Equal(HttpStatusCode.OK, Host.Send(HttpMethod.Post, "api/webPay/notify", notify).Status);
            notify["wsb_signature"] = Secure.MD5("another text");
            Assert.Equal(HttpStatusCode.Conflict, Host.Send(HttpMethod.Post, "api/webPay/notify", notify).Status);
        }

        [Fact]
        public void WebPayNotificationMarksAnUnpaidOrder()
        {
            var orderNum = (int)Host.Send(HttpMethod.Post, "api/web-pay/register", new { Amount = 20, ClientId = 1, PaymentSystemId = 20 }, Host.Token(), "http://shop.example/").Body["OrderNum"];
            var key = Host.WebConfig("webPay", "secureKey");
            var notify = new JObject
            {
                ["batch_timestamp"] = 1700000001, ["currency_id"] = "BYN", ["amount"] = 20, ["payment_method"] = "cc", ["order_id"] = 78,
                ["site_order_id"] = orderNum, ["transaction_id"] = 9, ["payment_type"] = "5", ["rrn"] = "r2",
                ["wsb_signature"] = Secure.MD5($"1700000001BYN20cc78{orderNum}95r2{key}")
            };

            Assert.Equal(HttpStatusCode.OK, Host.Send(HttpMethod.Post, "api/webPay/notify", notify).Status);
            Assert.Equal(6, State(orderNum));
        }
    }
}

using System;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Renrilix.Partners.Api.Tests
{
    public class AlfaclickTests
    {
        private static (HttpStatusCode Status, Newtonsoft.Json.Linq.JToken Body) Validate(string login) =>
            Host.Send(HttpMethod.Post, "api/payment/alfa/validate", new { ClientId = 1, Login = login }, Host.Token());

        private static object Invoice(string customer, decimal amount, DateTime end) => new
        {
            ClientId = 1, Login = customer, CustomerNumber = customer, Amount = amount, EndDate = end, Comment = "Счет за товар", IdInvType = "3", Code = "ООО Партнер 1", MaxId = 7
        };

        [Fact]
        public void KnownLoginIsValidAndGetsTheClientsInvoiceData()
        {
            var (status, body) = Validate("alfa-client-1");

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.True((bool)body["Valid"]);
            Assert.Equal("3", (string)body["IdInvType"]);
            Assert.Equal("ООО Партнер 1", (string)body["Code"]);
            Assert.Equal("Оплата заказа", (string)body["Reason"]);
            Assert.True((int)body["MaxId"] > 0);
            new Controllers.AlfaclickController(null);
            new Controllers.AlfaclickController(null);
            Assert.Single(ServicePointManager.ServerCertificateValidationCallback.GetInvocationList());
        }

        [Fact]
        public void UnknownAndEmptyLoginsAreNotValid()
        {
            var unknown = Validate("nobody");
            var empty = Validate("");
            var unknownClient = Host.Send(HttpMethod.Post, "api/payment/alfa/validate", new { ClientId = 2, Login = "alfa-client-1" }, Host.Token());

            Assert.Equal(HttpStatusCode.OK, unknown.Status);
            Assert.False((bool)unknown.Body["Valid"]);
            Assert.Equal(HttpStatusCode.PreconditionFailed, empty.Status);
            Assert.Equal("несуществующий пользователь системы альфаклик", (string)empty.Body["Message"]);
            Assert.Equal(HttpStatusCode.PreconditionFailed, unknownClient.Status);
        }

        [Fact]
        public void InvoiceIsCreatedAtTheBankAndBooked()
        {
            var body = Host.Send(HttpMethod.Post, "api/payment/alfa/register", Invoice("alfa-client-1", 1500, DateTime.Today.AddDays(10)), Host.Token()).Body;

            Assert.Equal(1, (int)body["StateResult"]);
            Assert.True((bool)body["Valid"]);
            Assert.Equal("atd_alfa-client-1_1_7", (string)body["IdStatement"]);
            Assert.False(string.IsNullOrEmpty((string)body["ProcessId"]));
            var balanceId = (int)body["IdEpaymentBalance"];
            Assert.Equal((long)(int)body["IdInvoice"], Host.Scalar<long>("select invoice_id from epayment_balance where id_epayment_balance = $1", balanceId));
            Assert.Equal(1500m, Host.Scalar<decimal>("select summa_rur from epayment_balance where id_epayment_balance = $1", balanceId));
        }

        [Theory]
        [InlineData("stranger", 1500, 10, "Клиент не подключен")]
        [InlineData("alfa-client-1", 1500, -1, "Срок действия счета истек")]
        public void InvoicesTheBankRefusesEndInError(string customer, int amount, int days, string message)
        {
            var body = Host.Send(HttpMethod.Post, "api/payment/alfa/register", Invoice(customer, amount, DateTime.Today.AddDays(days)), Host.Token()).Body;

            Assert.Equal(2, (int)body["StateResult"]);
            Assert.Contains(message, (string)body["StatusMessage"]);
            Assert.Null((int?)body["IdEpaymentBalance"]);
        }

        [Fact]
        public void InvalidInvoiceModelIsNotSentToTheBank()
        {
            var body = Host.Send(HttpMethod.Post, "api/payment/alfa/register", new { ClientId = 1, CustomerNumber = "alfa-client-1", Amount = 10, EndDate = DateTime.Today.AddDays(1) }, Host.Token()).Body;

            Assert.Equal(2, (int)body["StateResult"]);
            Assert.Contains("Comment", (string)body["StatusMessage"]);
            Assert.Null((string)body["IdStatement"]);
        }
    }
}

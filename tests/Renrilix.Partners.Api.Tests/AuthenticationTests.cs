using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;

namespace Renrilix.Partners.Api.Tests
{
    public class AuthenticationTests
    {
        private static HttpStatusCode RegisterOrder(string token) =>
            Host.Send(HttpMethod.Post, "api/payment", new { Amount = 10, ClientId = 1, PaymentSystemId = 5 }, token).Status;

        private static HttpStatusCode ValidateAlfaClient(string token) =>
            Host.Send(HttpMethod.Post, "api/payment/alfa/validate", new { ClientId = 1, Login = "alfa-client-1" }, token).Status;

        [Fact]
        public void ApiTokenPassesHandlerFilterAndApiAuthorization()
        {
            var (status, body) = Host.Send(HttpMethod.Post, "api/payment", new { Amount = 10, ClientId = 1, PaymentSystemId = 5 }, Host.Token());

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.True((bool)body["Status"]);
            Assert.Equal(HttpStatusCode.OK, ValidateAlfaClient(Host.Token()));
        }

        [Fact]
        public void TokenSignedWithTheStoredRsaKeyPasses()
        {
            Assert.Equal(HttpStatusCode.OK, RegisterOrder(Host.RsaToken("api")));
            Assert.Equal(HttpStatusCode.Unauthorized, RegisterOrder(Host.RsaToken("user")));
        }

        [Theory]
        [InlineData("none")]
        [InlineData("wrong key")]
        [InlineData("expired")]
        [InlineData("no api role")]
        public void OtherCallersAreRejected(string caller)
        {
            var token = caller == "none" ? null
                : caller == "wrong key" ? Host.Token(key: Encoding.UTF8.GetBytes("another key of thirty-two bytes!"))
                : caller == "expired" ? Host.Token(minutes: -5)
                : Host.Token(role: "user");

            Assert.Equal(HttpStatusCode.Unauthorized, RegisterOrder(token));
            Assert.Equal(HttpStatusCode.Unauthorized, ValidateAlfaClient(token));
        }
    }
}

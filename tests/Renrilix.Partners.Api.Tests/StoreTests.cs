/*
 * Calls stores and services directly against the test database to check rules that HTTP answers do
 * not show. Covered are the QIWI client lookup and its increasing ids, how unknown orders and
 * clients are answered, RSA key loading per JWT audience, and banner reading. Each test builds its
 * own store from Host.ConnectionString.
 */
using System.Linq;
using Renrilix.Partners.Domain.DbStore.Jwt;
using Renrilix.Partners.Domain.DbStore.Metrika;
using Renrilix.Partners.Domain.DbStore.Partners.Epayment;
using Renrilix.Partners.Domain.Partners.Epayment;
using Renrilix.Partners.Models;
using Renrilix.Repositories.Balance;
using Xunit;

namespace Renrilix.Partners.Api.Tests
{
    /// <summary>
    /// Store rules the jobs rest on that their HTTP answers do not show.
    /// </summary>
    public class StoreTests
    {
        [Fact]
        public void PaymentClientHandsOutTheNextMaxIdOfItsAccount()
        {
            var store = new AcquiringRepository(Host.ConnectionString);

            // Each fetch hands out a MaxId one higher than the previous one, so two back-to-back
            // calls differ by exactly 1.
            var first = store.FetchPaymentClient(1, EnumKeys.QIWI_INFO).Result;
            var second = store.FetchPaymentClient(1, EnumKeys.QIWI_INFO).Result;
            // The MERCHANT key is looked up with the extra argument 17. Without that argument it
            // fails.
            var merchant = store.FetchPaymentClient(1, EnumKeys.MERCHANT, 17).Result;
            var wrongKey = store.FetchPaymentClient(1, EnumKeys.MERCHANT).Result;

            Assert.Equal(first.Data.MaxId + 1, second.Data.MaxId);
            Assert.Equal("424242", second.Data.ShopId);
            Assert.Equal("partner1-sber", merchant.Data.Merchant.Login);
            Assert.Equal(Result.FailResult, wrongKey.Status);
        }

        [Fact]
        public void UnknownOrdersAndRefundsAreTold()
        {
            var store = new AcquiringRepository(Host.ConnectionString);

            // Id 999999 is assumed absent, which yields null, false, a fail status and 0
            // respectively.
            Assert.Null(store.GetOrderById(999999).Result);
            Assert.False(store.ProcessPaymentInRenrilixDb(999999, true).Result.Data);
            Assert.Equal(Result.FailResult, store.ClientsInvoiceType(2).Result.Status);
            Assert.Equal(0, new BalanceRepository(Host.ConnectionString).CreateClientOrderId(999999, 10));
        }

        [Fact]
        public void KeyServiceLoadsTheRsaKeyOfItsAudienceOnly()
        {
            // The audience is taken from the first jwt_audience row, so the key exists. An unknown
            // audience loads nothing and leaves RsaKey null.
            var known = new KeyService(Host.ConnectionString, Host.Scalar<string>("select audience from jwt_audience limit 1"));
            var unknown = new KeyService(Host.ConnectionString, "someone-else");

            Assert.True(known.ReadRsaKeyAsync().Result);
            Assert.NotNull(known.RsaKey);
            Assert.False(unknown.ReadRsaKeyAsync().Result);
            Assert.Null(unknown.RsaKey);
        }

        [Fact]
        public void AllBannersAreReadFromTheDatabase()
        {
            var banners = new MetrikManager(Host.ConnectionString).AllBanners();

            // The ids are expected in this order and match the banners used by the metrics tests,
            // 1000 being the bot marker.
            Assert.Equal(new[] { 1, 2, 3, 1000 }, banners.Select(b => b.Id));
        }
    }
}

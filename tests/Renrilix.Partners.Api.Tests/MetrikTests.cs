/*
 * Integration tests that post banner views and a click to the metrics endpoints, then read back
 * what was stored in the database. Each test takes a fresh city id from a shared counter so its
 * rows cannot mix with rows from other tests or earlier runs. The client IP is derived from that
 * city, which lets bot rows be found by address. Stored view counts are polled through
 * Host.Eventually, because a batch is written only after it fills.
 */
using System;
using System.Net.Http;
using System.Threading;
using Xunit;

namespace Renrilix.Partners.Api.Tests
{
    /// <summary>
    /// Web.config batches views by 3 (MetrikaMaxQueueLength) and stores them (is_page_sql, is_bot_counter).
    /// </summary>
    public class MetrikTests
    {
        /// <summary>
        /// The seed is ticks mod 1,000,000 times 10, so a run starts somewhere in 0..9,999,990.
        /// Interlocked.Increment then gives each test the next id, even when tests run in parallel.
        /// </summary>
        private static int _city = (int)(DateTime.Now.Ticks % 1000000) * 10;

        private static string Ip(int city) => $"10.{city / 65536 % 256}.{city / 256 % 256}.{city % 256}";

        /// <summary>
        /// Each id in banners counts as one view, duplicates included, so three ids make one full
        /// batch of three.
        /// </summary>
        private static void Views(string code, int city, int place, params int[] banners) =>
            Host.Send(HttpMethod.Post, "api/metrik/add", new { BannerCode = code, Banners = banners, CityId = city, Place = place, Ip = Ip(city), Client = 2 });

        /// <summary>
        /// Sums pokazov rather than counting rows, because repeated views of one banner and place
        /// land in one row. The positive-count condition means it cannot confirm a zero, so the
        /// zero checks below use a plain Scalar.
        /// </summary>
        private static long Count(string table, int city, int banner, int place) => Host.Eventually(
            () => Host.Scalar<long>($"select coalesce(sum(pokazov), 0) from {table} where city_id = $1 and id_banner = $2 and place = $3", city, banner, place), c => c > 0);

        [Fact]
        public void ViewsAreCountedPerBannerAndPlace()
        {
            var city = Interlocked.Increment(ref _city);

            // Two views at place 1 and one at place 2 make three views in all, which fills the
            // batch so it gets stored.
            Views("/", city, 1, 1, 2);
            Views("/", city, 2, 1);

            Assert.Equal(1, Count("banner_views", city, 1, 1));
            Assert.Equal(1, Count("banner_views", city, 1, 2));
            Assert.Equal(1, Count("banner_views", city, 2, 1));
            // Three rows, one for each banner and place pair, each holding a count of one; "/"
            // maps to page main.
            Assert.Equal(3, Host.Scalar<long>("select count(*) from banner_views where city_id = $1", city));
            Assert.Equal("main", Host.Scalar<string>("select page from banner_views where city_id = $1 limit 1", city));
        }

        [Theory]
        [InlineData("/web/price/list.aspx", "price")]
        [InlineData("/web/pages/clientsorders.aspx", "order")]
        [InlineData("/about", "main")]
        public void ViewsAreStoredUnderTheDetectedPage(string url, string page)
        {
            var city = Interlocked.Increment(ref _city);

            // Three views of banner 3 fill one batch and collapse into a single row with pokazov
            // 3. That single row is why the page query needs no limit.
            Views(url, city, 1, 3, 3, 3);

            Assert.Equal(3, Count("banner_views", city, 3, 1));
            Assert.Equal(page, Host.Scalar<string>("select page from banner_views where city_id = $1", city));
        }

        [Fact]
        public void BotMarkersOnPricePagesAreCountedApart()
        {
            var city = Interlocked.Increment(ref _city);

            // Banner 1000 on a price page is kept out of banner_views and stored in bot_counter
            // instead. It still counts toward the batch of three.
            Views("/web/price/", city, 1, 1000, 1, 1);

            Assert.Equal(2, Count("banner_views", city, 1, 1));
            Assert.Equal(0, Host.Scalar<long>("select count(*) from banner_views where city_id = $1 and id_banner = 1000", city));
            // bot_counter has no city column in this query, so the row is matched by the IP
            // derived from the city.
            Assert.Equal(1, Host.Eventually(() => Host.Scalar<long>("select count(*) from bot_counter where id_banner = 1000 and ip = $1 and page = 'price'", Ip(city)), c => c > 0));
        }

        [Fact]
        public void ClickIsStoredWithTheCallersAddress()
        {
            // A unique url lets the single inserted click row be found.
            var url = "/banner/" + Guid.NewGuid();

            var (_, body) = Host.Send(HttpMethod.Post, "api/metrik/click", new { BannerId = 2, Url = url, Ip = "8.8.8.8" });

            Assert.True((bool)body);
            // The stored ip is the caller's connection address, not the Ip sent in the body.
            Assert.Equal("127.0.0.1", Host.Scalar<string>("select ip from banner_clicks where url = $1 and id_banner = 2", url));
        }
    }
}

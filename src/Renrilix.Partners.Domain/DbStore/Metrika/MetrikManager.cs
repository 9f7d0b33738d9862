/*
 * Writes banner statistics to PostgreSQL through PgStore, opening a fresh connection for each
 * statement. Clicks go into banner_clicks, the banner list is read back ordered by id, and
 * MetrikaItem lists are inserted row by row into banner_views or bot_counter with one shared
 * column list.
 */
using System.Collections.Generic;
using Renrilix.Partners.Domain.Metrik;

namespace Renrilix.Partners.Domain.DbStore.Metrika
{
    public class MetrikManager : IMetrikManager
    {
        private const string Columns = "(ip, city_id, pokazov, yyyy, mm, dd, hour, minute, page, id_banner, client, place) " +
            "values (@Ip, @CityId, @Pokazov, @Yyyy, @Mm, @Dd, @Hour, @Minute, @Page, @BannerId, @Client, @Place)";

        private readonly string _connectionString;

        public MetrikManager(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Returns ExecuteNonQuery's affected row count, so 1 when the click row is inserted.
        /// </summary>
        public int AddClick(ClickInfo click) =>
            PgStore.Execute(_connectionString, "insert into banner_clicks (id_banner, url, ip) values (@BannerId, @Url, @Ip)", click);

        public IList<BannerItem> AllBanners() =>
            PgStore.Query(_connectionString, "select id_banner, name from banners order by id_banner", null,
                r => new BannerItem { Id = r.Get<int>("id_banner"), Name = r.Get<string>("name") });

        public void AddPokazBannerov(List<MetrikaItem> items) => Insert("banner_views", items);

        public void AddBotCounter(List<MetrikaItem> items) => Insert("bot_counter", items);

        /// <summary>
        /// One insert per item, each on its own connection with no enclosing transaction, so a
        /// throwing row leaves earlier rows written; an empty list writes nothing. table only ever
        /// receives the two fixed names passed by the public methods above.
        /// </summary>
        private void Insert(string table, List<MetrikaItem> items)
        {
            foreach (var item in items)
                PgStore.Execute(_connectionString, $"insert into {table} {Columns}", item);
        }
    }
}

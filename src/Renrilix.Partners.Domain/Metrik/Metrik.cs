/*
 * Contracts and data models for banner metrics: IMetrikManager is the storage interface, and
 * ClickInfo, BannerItem and MetrikaItem carry clicks, banner names and view rows between callers
 * and the store.
 */
using System.Collections.Generic;

namespace Renrilix.Partners.Domain.Metrik
{
    /// <summary>
    /// MetrikManager implements this over PostgreSQL; both list methods insert each item as a
    /// separate row.
    /// </summary>
    public interface IMetrikManager
    {
        int AddClick(ClickInfo click);
        IList<BannerItem> AllBanners();
        void AddPokazBannerov(List<MetrikaItem> items);
        void AddBotCounter(List<MetrikaItem> items);
    }

    public class ClickInfo
    {
        public int BannerId { get; set; }
        public string Url { get; set; }
        public string Ip { get; set; }
    }

    public class BannerItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// One aggregated row of banner views.
    /// </summary>
    public class MetrikaItem
    {
        /// <summary>
        /// Values are set once here and never change; each property name matches an @ parameter in
        /// MetrikManager's column list, so renaming one breaks its inserts.
        /// </summary>
        public MetrikaItem(string ip, int cityId, int pokazov, int yyyy, int mm, int dd, int hour, int minute, string page, int bannerId, int client, int place)
        {
            Ip = ip; CityId = cityId; Pokazov = pokazov; Yyyy = yyyy; Mm = mm; Dd = dd;
            Hour = hour; Minute = minute; Page = page; BannerId = bannerId; Client = client; Place = place;
        }

        public string Ip { get; }
        public int CityId { get; }
        public int Pokazov { get; }
        public int Yyyy { get; }
        public int Mm { get; }
        public int Dd { get; }
        public int Hour { get; }
        public int Minute { get; }
        public string Page { get; }
        public int BannerId { get; }
        public int Client { get; }
        public int Place { get; }
    }
}

/*
 * Holds one raw page-view record and derives its date parts and page kind from Time and Url.
 * BannerMetrikaInfo extends it, and the aggregation in BannerMetrikaWorkItem groups on these
 * derived values rather than on stored fields.
 */
using System;
using Renrilix.Partners.Api.Models.Metrik;

namespace Renrilix.Partners.Api.Workers.Metrika
{
    public class PageMetrikaInfo
    {
        public const string Home = "/";
        public const string DvigeniePotomki = "/web/pages/orderssubclients.aspx";
        public const string DvigeniePredstaviteli = "~/web/pages/clientsorders.aspx";
        public const string Move = "order";
        public const string Price = "price";
        public const string Path = "/path";

        public string Ip { get; set; }
        public string Url { get; set; }
        public DateTime Time { get; set; }
        public string CodeClient { get; set; }
        public ClientType Client { get; set; }
        public int CityID { get; set; }
        public int ClientID{ get; set; }
        public string Code { get; set; }
        public int Pokazov { get; set; }

        public int Yyyy { get { return Time.Year; } }
        public int MM { get { return Time.Month; } }
        public int Dd { get { return Time.Day; } }
        public int Hour { get { return Time.Hour; } }
        public int Minute { get { return Time.Minute; } }
     
        /// <summary>
        /// Recomputed from Url by Detect on every read; the value is not stored.
        /// </summary>
        public string Page { get { return Detect(Url); } }

        /// <summary>
        /// Maps a URL, ignoring case, to "main", "price" or "order". Blank input returns null, and
        /// any URL that matches nothing returns "main". The price check runs first, so
        /// "/order/price" gives "price". "/Web/Pages/ClientsOrders.aspx" lowercases to a string
        /// containing "order", so it gives "order".
        /// </summary>
        public static string Detect(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }

            url = url.ToLower();

            if (url == Pages.Home || url == Pages.Home || url == PageEnum.main.ToString())
            {
                return PageEnum.main.ToString();
            }

            if (url.Contains(Price))
            {
                return PageEnum.price.ToString();
            }

            if (url.Contains(DvigeniePotomki) || url.Contains(DvigeniePredstaviteli) || url.Contains(Move))
            {
                return PageEnum.order.ToString();
            }

            return PageEnum.main.ToString();
        }

    }
}

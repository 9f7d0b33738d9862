/*
 * Converts between page kinds and canonical paths: Detect reads a kind from a URL, and ToStr gives
 * the path stored in aggregated rows.
 */
namespace Renrilix.Partners.Api.Workers.Metrika
{
    public static class Pages
    {
        public const string Home = "/";

        public const string DvigeniePotomki = "/order";
        public const string DvigeniePredstaviteli = "/order";
        public const string Move = "/order";
        public const string Price = "/price";
        public const string Path = "/*";

        /// <summary>
        /// Matches "/price" and "/order" including the slash, and falls back to "any" rather than
        /// "main".
        /// </summary>
        public static string Detect(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }

            url = url.ToLower();

            if (url == Home || url == "/")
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

            return PageEnum.any.ToString();
        }

        public static string ToStr(string page)
        {
            if (page == PageEnum.main.ToString())
            {
                return Home;
            }

            if (page == PageEnum.order.ToString())
            {
                return DvigeniePotomki;
            }

            if (page == PageEnum.price.ToString())
            {
                return Price;
            }

            return Path;
        }
    }
}

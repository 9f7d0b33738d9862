/*
 * Extends the page-view record with BannerID, an optional IdPages and Place; Accum groups on
 * BannerID and Place.
 */
namespace Renrilix.Partners.Api.Workers.Metrika
{
    public sealed class BannerMetrikaInfo : PageMetrikaInfo
    {
        public int BannerID { get; set; }
        public int? IdPages { get; set; }
        public int Place { get; set; }
    }
}

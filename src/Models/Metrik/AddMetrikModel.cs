/*
 * Carries a banner code, banner ids, client IP, city id, client type and place number for one
 * metric entry.
 */
namespace Renrilix.Partners.Api.Models.Metrik {
    public class AddMetrikModel {
        public string BannerCode { get; set; }
        public int[] Banners { get; set; }
        public string Ip { get; set; }
        public int CityId { get; set; }
        public ClientType Client { get; set; }
        public int Place { get; set; }
    }
}

/*
 * Holds one banner's statistics for a date and hour: separate *_pokazov counters for main, price,
 * move, any and all pages, plus clicks and an is_root_date flag.
 */
using System;

namespace Renrilix.Partners.Api.Workers.Metrika
{
    public class BannerStatLinee
    {
        public int id_banner { get; set; }
        public DateTime date { get; set; }
        public int hour { get; set; }
        public int main_pokazov { get; set; }
        public int price_pokazov { get; set; }
        public int move_pokazov { get; set; }
        public int any_pokazov { get; set; }
        public int all_pages_pokazov { get; set; }
        public int clicks { get; set; }
        public bool is_root_date { get; set; }

    }
}

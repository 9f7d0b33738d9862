/*
 * Plain models for banner show counts: StatInfo names a page and holds its ShowBanner list, and
 * each ShowBanner gives a banner id, a count and a page.
 */
using System.Collections.Generic;
using System.Web;

namespace Renrilix.Partners.Api.Workers.Metrika
{
    public class StatInfo
    {
        public string Page { get; set; }

        public List<ShowBanner> Shows { get; set; }

        public StatInfo()
        {
            
        }

        public StatInfo(IEnumerable<ShowBanner> shows)
        {
         
        }
    }

    public class ShowBanner
    {
        public int banner_id { get; set; }
        public int count { get; set; }
        public string page { get; set; }
    }
}

/*
 * Records banner-show and banner-click metrics through endpoints that allow any origin. A show
 * post is expanded into one queued view item per banner id, and each item goes to the
 * BannerMetrikaWorkItem queue together with a maximum queue length read from configuration. A
 * click goes straight to the metrics manager. Both endpoints take the caller's IP from the request
 * where needed.
 */
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using System.Web.Caching;
using System.Web.Http;
using System.Web.Http.Cors;

using Renrilix.Partners.Api.Workers;
using Renrilix.Partners.Domain.Metrik;
using Renrilix.Partners.Api.Models.Metrik;
using Renrilix.Partners.Api.Common.Helpers;
using Renrilix.Partners.Api.Workers.Metrika;
using System.Web.Configuration;

namespace Renrilix.Partners.Api.Controllers
{
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class MetrikController : ApiController
    {
        #region Constructors

        public MetrikController(IMetrikManager metrikManager)
        {
            _metrikManager = metrikManager;
        }

        #endregion

        #region Public methods

        [Route("api/metrik/add")]
        [HttpPost]
        public IHttpActionResult PostShows([FromBody]AddMetrikModel shows)
        {
            // A missing body or banner list returns false and queues nothing. Any other input
            // returns true, even an empty list.
            if (shows?.Banners == null) return Ok(false);

            // A posted Ip takes precedence, and the request's client IP is used only when it is
            // null. BannerCode is passed as both url and code, and -1 as the client id.
            Loop(shows.Ip ?? Request.GetClientIp(),
                            shows.BannerCode,
                            shows.CityId,
                            -1,
                            shows.BannerCode,
                            shows.Banners,
                            shows.Client,
                            shows.Place);
            
            return Ok(true);
        }

        [Route("api/metrik/click")]
        [HttpPost]
        public IHttpActionResult AddClick(ClickInfo click)
        {
            if (click != null)
            {
                // Any IP sent with the click is overwritten by the request's client IP. A null
                // click is ignored but still answered with true.
                click.Ip = Request.GetClientIp();
                _metrikManager.AddClick(click);
            }
            return Ok(true);
        }

        #endregion
        #region Private methods

        /// <summary>
        /// Each item's Time is the local server time at which it is queued.
        /// </summary>
        private void Loop(string ip, string url, int cityID, int idClients, string code, IEnumerable<int> ids, ClientType client, int place)
        {
            // One work item is queued per banner id, so duplicate ids become separate views, and
            // all items share the same IP, city, code, client type and place.
            foreach (var item in ids)
            {
                    //добавляем баннер в фоновый список на показ
                    BannerMetrikaWorkItem.QueueBannerView( new Workers.Metrika.BannerMetrikaInfo()
                    {
                        Url = url,
                        Ip = ip,
                        CityID = cityID,
                        Time = System.DateTime.Now,
                        Code = code,
                        ClientID = idClients,
                        BannerID = item,
                        Client = client,
                        Place = place
                    }, _batchSize);
            }
        }

        private IList<BannerItem> BannersFromCache()
        {
            IList<BannerItem> banners = HttpContext.Current.Cache.Get(_bannersCacheKey) as IList<BannerItem>;

            if (banners == null || !banners.Any())
            {
                banners = _metrikManager.AllBanners();
                if (banners != null && banners.Any())
                    HttpContext.Current.Cache.Insert(_bannersCacheKey, banners, null, System.DateTime.Now.AddHours(1), System.Web.Caching.Cache.NoSlidingExpiration);
            }
            return banners;
        }

        #endregion
        #region Private properties

        private readonly IMetrikManager _metrikManager;
        /// <summary>
        /// Parsed once per controller instance, so a missing or non-integer MetrikaMaxQueueLength
        /// setting makes construction throw.
        /// </summary>
        private readonly int _batchSize = int.Parse(WebConfigurationManager.AppSettings["MetrikaMaxQueueLength"]);
        private readonly string _bannersCacheKey = "__bannersCacheKey";

        #endregion
    }
}

using Renrilix.Partners.Api.Models;
using System.Web.Http;

namespace Renrilix.Partners.Api.Controllers
{
    /// <summary>
    /// Base for controllers that need the calling site user; PartnerAuthenticationFilterAttribute sets
    /// CurrentUser.
    /// </summary>
    public class ApiBaseController : ApiController
    {
        public SiteUser CurrentUser { get; set; }
    }
}

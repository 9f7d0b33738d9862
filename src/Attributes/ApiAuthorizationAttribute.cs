using System.Linq;
using System.Web.Http;
using System.Web.Http.Controllers;
using Renrilix.Partners.Api.Controllers;

namespace Renrilix.Partners.Api.Attributes
{
    /// <summary>
    /// Authorizes by the controller's CurrentUser: it must be in one of Roles; otherwise 401.
    /// </summary>
    public class ApiAuthorizationAttribute : AuthorizeAttribute
    {
        protected override bool IsAuthorized(HttpActionContext actionContext)
        {
            var user = (actionContext.ControllerContext.Controller as ApiBaseController)?.CurrentUser;
            return user != null && (Roles ?? "").Split(',').Select(r => r.Trim()).Where(r => r.Length > 0).Any(user.IsInRole);
        }
    }
}

/*
 * Web API authentication filter that sets CurrentUser on an ApiBaseController from a principal
 * that is already authenticated. It never rejects a request or adds a challenge. Other
 * controllers, unauthenticated principals and principals that are not claims principals pass
 * through with CurrentUser left unchanged.
 */
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Renrilix.Partners.Api.Controllers;
using Renrilix.Partners.Api.Models;
using Renrilix.Partners.Api.Security;

namespace Renrilix.Partners.Api.Attributes
{
	public class PartnerAuthenticationFilterAttribute: FilterAttribute, IAuthenticationFilter
	{
		private readonly JwtSecurityService _jwtSecurityService;
		public PartnerAuthenticationFilterAttribute(JwtSecurityService jwtSecurityService)
		{
			_jwtSecurityService = jwtSecurityService;
		}
		public Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
		{
			// This type check makes the as-cast on the next line non-null.
			if (context.ActionContext?.ControllerContext?.Controller is ApiBaseController)
			{
				var ctrl = context.ActionContext?.ControllerContext?.Controller as ApiBaseController;
				var contextPrincipal = context.Principal;
				if (contextPrincipal != null && contextPrincipal.Identity.IsAuthenticated)
				{
					// A principal in the "api" role becomes an application user of the controller.
					var user = new SiteUser();
					if (contextPrincipal.IsInRole("api"))
					{
						user.Role = "api";
						user.SiteUserType = UserType.Application;
						ctrl.CurrentUser = user;
					}
					else
					{
						// Outside the api role, only a claims principal can be mapped, through
						// JwtSecurityService.SetPrincipal.
						var claimsPrincipal = contextPrincipal as System.Security.Claims.ClaimsPrincipal;
						if (claimsPrincipal != null)
						{
							ctrl.CurrentUser = _jwtSecurityService.SetPrincipal(claimsPrincipal);
						}
					}
				}
			}
			// A completed task, because all the work above runs synchronously.
			return Task.FromResult(0);
		}

		/// <summary>
		/// No challenge is added to any response.
		/// </summary>
		public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
		{
			return Task.FromResult(0);
		} 
	}
}

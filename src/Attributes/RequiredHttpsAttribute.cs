/*
 * Authentication filter that sets a 403 Forbidden response on the action context for any request
 * whose scheme is not https.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Filters;

namespace Renrilix.Partners.Api.Attributes
{
	public class RequiredHttpsAttribute : Attribute, IAuthenticationFilter
	{
		public bool AllowMultiple
		{
			get
			{
				return true;
			}
		}

		public Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
		{
			// Uri.Scheme is lowercase, so a plain comparison with UriSchemeHttps also matches
			// HTTPS.
			if (context.Request.RequestUri.Scheme != Uri.UriSchemeHttps)
				context.ActionContext.Response = new HttpResponseMessage(HttpStatusCode.Forbidden);

			return Task.FromResult<object>(null);
		}

		public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
		{
			return Task.FromResult<object>(null);
		}
	}
}

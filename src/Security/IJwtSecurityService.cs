/*
 * Contract that maps a token string to a principal.
 */
using System.Security.Principal;

namespace Renrilix.Partners.Api.Security
{
	public interface IJwtSecurityService
	{
		IPrincipal SetPrincipal(string token);
	}
}

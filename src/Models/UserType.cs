/*
 * Kinds of user; the authentication filter assigns Application to api-role principals.
 */
namespace Renrilix.Partners.Api.Models
{
	public enum UserType
	{
		None,
		Application,
		Personal
	}
}

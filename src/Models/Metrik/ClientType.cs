/*
 * Whether a client's authentication state is unknown, absent or present.
 */
namespace Renrilix.Partners.Api.Models.Metrik
{
	public enum ClientType
	{
		Unknown,
		WithoutAuthentication,
		Authenticated
	}
}

/*
 * Add is the default value 0, and None is 1.
 */
namespace Renrilix.Partners.Api.Workers
{
	public enum MetrikaActionType
	{
		Add,
		None
	}
}

/*
 * ActionType.None is 0 and AddBannersShows is explicitly 1.
 */
namespace Renrilix.Partners.Api.Workers.Metrika
{
	public enum PageEnum
	{
		main,
		order,
		price,
		any
	}

	public enum ActionType
	{
		None,
		AddBannersShows = 1
	}
}

/*
 * Perks overrides AddInManager with an empty body, so it registers with no list.
 */
using stationGrid;

internal class Perks : DB
{
	public override void AddInManager()
	{
	}
}

/*
 * Buildings registers itself with both the static GridBuilder list and ContainerGenerator.Current.
 */
using stationGrid;

internal class Buildings : DB
{
	public override void AddInManager()
	{
		GridBuilder.SetNewBuildingInList(this);
		ContainerGenerator.Current.SetNewBuildingInList(this);
	}
}

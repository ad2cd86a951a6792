/*
 * Biochips registers itself only with ContainerGenerator.Current when added to the manager.
 */
using stationGrid;

internal class Biochips : DB
{
	public override void AddInManager()
	{
		ContainerGenerator.Current.SetNewBuildingInList(this);
	}
}

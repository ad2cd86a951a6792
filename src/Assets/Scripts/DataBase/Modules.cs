/*
 * Modules registers itself only with ContainerGenerator.Current when added to the manager.
 */
using stationGrid;

public class Modules : DB
{
	public override void AddInManager()
	{
		ContainerGenerator.Current.SetNewBuildingInList(this);
	}
}

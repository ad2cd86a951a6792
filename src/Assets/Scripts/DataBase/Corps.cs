/*
 * Corps registers itself only with ContainerGenerator.Current when added to the manager.
 */
using stationGrid;

internal class Corps : DB
{
	public override void AddInManager()
	{
		ContainerGenerator.Current.SetNewBuildingInList(this);
	}
}

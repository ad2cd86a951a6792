using stationGrid;

internal class Building : DB
{
	public override void AddInManager()
	{
		GridBuilder.SetNewBuildingInList(this);
		ContainerGenerator.Current.SetNewBuildingInList(this);
	}
}

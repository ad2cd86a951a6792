/*
 * Biochip-use action that writes, after the common header, the target cell's coordinates, the crew
 * member id and the biochip description id. On reading, the coordinates are resolved back to a
 * grid cell through HexGrid.GetCellByCoord.
 */
using BattleGrid;
using GServer.Containers;

namespace Assets.Battlefield.Scripts.Actions.Models
{
	public class UseBiochipAction : GameAction
	{
	    public HexCell cell;
		public int crewmemberID;
		public int biochipDescriptionID;

		public UseBiochipAction(int shipId):base(shipId)
		{
			type = ActionType.biochip;
		}

		public override void PushToDs(DataStorage ds)
		{
			Serialize(ds);
			cell.coordinates.PushToDs(ds);
			ds.Push(crewmemberID);
		    ds.Push(biochipDescriptionID);
		}

		public override void ReadFromDs(DataStorage ds)
		{
			Deserialize(ds);
		    var coord = new HexCoordinates();
		    coord.ReadFromDs(ds);
		    cell = HexGrid.GetCellByCoord(coord);
			crewmemberID = ds.ReadInt32();
		    biochipDescriptionID = ds.ReadInt32();
		}
	}
}

/*
 * Move action whose payload, after the common header, is the target hex coordinates, read back
 * into a newly created HexCoordinates.
 */
using BattleGrid;
using GServer.Containers;

namespace Assets.Battlefield.Scripts.Actions.Models
{
	public class MoveAction:GameAction
	{
		public HexCoordinates changedMoveCell;

		public MoveAction(int shipId):base(shipId)
		{
			type = ActionType.move;
		}

		public override void PushToDs(DataStorage ds)
		{
			Serialize(ds);
			changedMoveCell.PushToDs(ds);
		}

		public override void ReadFromDs(DataStorage ds)
		{
			Deserialize(ds);
			changedMoveCell = new HexCoordinates();
			changedMoveCell.ReadFromDs(ds);
		}
	}
}

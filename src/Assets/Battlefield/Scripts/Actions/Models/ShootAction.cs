/*
 * Shot action that writes, after the common header, the target cell, the weapon byte and the
 * target module index, and reads them back in the same order.
 */
using BattleGrid;
using GServer.Containers;
using UnityEngine;

namespace Assets.Battlefield.Scripts.Actions.Models
{
	public class ShootAction : GameAction
	{
		public HexCoordinates shotToCell;
		public byte weaponToShot;
	    public int shotToModuleIndex;

		public ShootAction(int shipId):base(shipId)
		{
			type = ActionType.shoot;
		}

		public override void PushToDs(DataStorage ds)
		{
			Serialize(ds);
			shotToCell.PushToDs(ds);
			ds.Push(weaponToShot);
		    ds.Push(shotToModuleIndex);
		}

		public override void ReadFromDs(DataStorage ds)
		{
			Deserialize(ds);
			shotToCell = new HexCoordinates();
			shotToCell.ReadFromDs(ds);
			weaponToShot = ds.ReadByte();
		    // The module index is read only when data remains, so a payload ending after the
		    // weapon byte still loads and leaves shotToModuleIndex unchanged.
		    if (!ds.Empty)
		    {
		        shotToModuleIndex = ds.ReadInt32();
		    }
		}
	}
}

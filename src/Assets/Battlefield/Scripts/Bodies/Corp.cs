/*
 * Describes a ship's hull, loaded from a DataStorage, and tests whether a hull cell is flanked by
 * working modules. InitCorp must run after loading and before FindNeighbors, because it sets the
 * owning ship and builds the cell list from mure and additionalHexes.
 */
using System.Collections.Generic;
using BattleGrid;
using BattleScene.Bodies;
using GServer.Containers;

namespace Assets.Battlefield.Scripts.Bodies
{
	public class Corp:IDeepDeserializable
	{
		public string name;
		public int desc;
		public int mure;
		public int mass;
		public SteelPlate steelPlate=new SteelPlate();
		public List<int> additionalHexes=new List<int>();
		public Ship ourShip;
		
		List<int> cells = new List<int>();

		public Corp(){}
		public void InitCorp(Ship ship)
		{
			ourShip = ship;
			 // mure 1 gives indices 0 to 6 and any other value gives 0 to 18; the additional hexes
			 // are appended after them.
			 var countCells = mure==1?7:19;
			 cells.Clear();
			for (int i = 0; i < countCells; i++)
				{
					cells.Add(i);
				}
				for (int i = 0; i < additionalHexes.Count; i++)
					{
						cells.Add(additionalHexes[i]);
					}
		}

		/// <summary>
		/// True only when every one of the six directions reaches a working module.
		/// </summary>
		public bool FindNeighbors(int indexCell)
		{
			for (int i = 0; i <= 5; i++)
			{
			  if(!FindNeighborsWithDirection(indexCell, (HexDirection) i))return false;
			}
			return true;
		}

        /// <summary>
        /// Steps one cell in the given direction. It returns false once off the hull, returns true
        /// on a non-destroyed module, and otherwise recurses onward past empty or destroyed cells.
        /// </summary>
        private bool FindNeighborsWithDirection(int indexCell, HexDirection direction)
        {
            var fakeCoords = ShipGridCreator.IndexToXY(indexCell);
			fakeCoords[0] += HexMetrics.coordinateDirections[(int) direction][0];
			fakeCoords[1] += HexMetrics.coordinateDirections[(int) direction][1];
			var index = ShipGridCreator.XYToIndex(fakeCoords[0], fakeCoords[1]);
            if (cells.Contains(index))
                if (
                    ourShip.ContainsModule(index) &&ourShip.GetModule(index).status != Module.Status.destroyed)
                    return true;
                else
                    return FindNeighborsWithDirection(index, direction);
		    return false;
		}

		public void ReadFromDs(DataStorage ds)
		{
		    additionalHexes.Clear();
			mass = ds.ReadInt32();
			desc = ds.ReadInt32();
			mure = ds.ReadInt32();
			name = ds.ReadString();
			additionalHexes.DeserializeFrom(ds);
		    steelPlate.ReadFromDs(ds);
		}
	}
}

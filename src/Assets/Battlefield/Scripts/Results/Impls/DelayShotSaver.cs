/*
 * Delayed shot result read as the common header, hex coordinates resolved to a cell, the weapon
 * index, then the delay flag. The data follows this read order, not the field order.
 */
using Assets.Battlefield.Scripts.Bodies;
using BattleGrid;
using GServer.Containers;

namespace Assets.Battlefield.Scripts.Results.Impls
{
    public class DelayShotSaver : ResultSaver
    {

        public bool delay;
        public HexCell cell;
        public int weaponIndex;

        public override void ReadFromDs(DataStorage ds)
        {
            this.Deserialize(ds);
            HexCoordinates coord = new HexCoordinates();
            coord.ReadFromDs(ds);
            cell = HexGrid.GetCellByCoord(coord);
            weaponIndex = ds.ReadInt32();
            delay = ds.ReadBoolean();
        }
    }
}

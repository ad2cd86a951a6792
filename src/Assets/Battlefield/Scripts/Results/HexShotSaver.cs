/*
 * Hex shot result: after the common header come hex coordinates, resolved to a HexCell through
 * HexGrid, then the weapon index and a creatable object id.
 */
using Assets.Battlefield.Scripts.Bodies;
using BattleGrid;
using GServer.Containers;

namespace Assets.Battlefield.Scripts.Results
{
    public class HexShotSaver : ResultSaver
    {
        public HexCell cell;
        public int weaponIndex;
        public int creatableObjectId;

        public override void ReadFromDs(DataStorage ds)
        {
            this.Deserialize(ds);
            HexCoordinates coord = new HexCoordinates();
            coord.ReadFromDs(ds);
            cell = HexGrid.GetCellByCoord(coord);
            weaponIndex = ds.ReadInt32();
            creatableObjectId = ds.ReadInt32();
        }

    }
}

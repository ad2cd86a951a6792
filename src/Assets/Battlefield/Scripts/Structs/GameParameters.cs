/*
 * Reads battle settings from a DataStorage in a fixed order: grid size X and Z, turn time, the
 * team list, a version string and one more Int32. It then keeps the storage in ds.
 */
using GServer.Containers;

namespace Assets.Battlefield.Scripts.Structs
{
    public class GameParameters : IDeepDeserializable
    {
        public int battleSizeX;
        public int battleSizeZ;
        public int turnTime;
        public System.Collections.Generic.List<int> team;
        public string ver;
        public DataStorage ds;

        public void ReadFromDs(DataStorage ds)
        {
            battleSizeX = ds.ReadInt32();
            battleSizeZ = ds.ReadInt32();
            turnTime = ds.ReadInt32();

            team = new System.Collections.Generic.List<int>();
            team.DeserializeFrom(ds);
            ver = ds.ReadString();
           // This value is read and discarded so the read position moves past it.
           ds.ReadInt32();
            this.ds = ds;
        }
    }
}

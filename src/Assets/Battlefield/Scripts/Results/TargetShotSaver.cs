/*
 * Targeted shot result: after the common header, four ints in order give the target id, weapon
 * index, module index and damage.
 */
using Assets.Battlefield.Scripts.Bodies;
using GServer.Containers;

namespace Assets.Battlefield.Scripts.Results
{
    public class TargetShotSaver : ResultSaver
    {
        public int target;
        public int weaponIndex;
        public int moduleIndex;
        public int damage;

        public override void ReadFromDs(DataStorage ds)
        {
            this.Deserialize(ds);
            target = ds.ReadInt32();
            weaponIndex = ds.ReadInt32();
            moduleIndex = ds.ReadInt32();
            damage = ds.ReadInt32();
        }
    }
}

/*
 * Collision result: the common header, then the other body's id as enemyId.
 */
using GServer.Containers;

namespace Assets.Battlefield.Scripts.Results
{
    public class CollisionSaver : ResultSaver
    {
        public int enemyId;

        public override void ReadFromDs(DataStorage ds)
        {
            this.Deserialize(ds);
            enemyId = ds.ReadInt32();
        }
    }
}

/*
 * Carries one ship's battle state before and after, read from a DataStorage stream and shown by
 * ObjectInfo, RewardsShip and ShipAllInfo.
 */
using System.Collections.Generic;
using GServer.Containers;

namespace Assets.Battlefield.Scripts.Manager.GameResults
{
    public class ShipChanges:IDeepDeserializable
    {
        /// <summary>
        /// Object ID in the current battle, passed to BattleManager.GetObject to find the Ship.
        /// </summary>
        public int id;
        public List<CrewChanges> crews;
        public int creditsBefore;
        public int creditsAfter;
        public int energyBefore;
        public int energyAfter;
        public int blueprintsBefore;
        public int blueprintsAfter;
        public int technologiesBefore;
        public int technologiesAfter;
        public int battlesCountBefore;
        public int battlesCountAfter;
        public int lvlBefore;
        public int lvlAfter;
        public bool destroyed;

        public void ReadFromDs(DataStorage ds)
        {
            // Reads follow the stream layout, not the field order: id, then before/after pairs for
            // battle count, level, credits, technologies, blueprints and energy. The destroyed
            // flag comes next and the crew list last. The crew list is recreated, so repeated
            // reads do not append.
            crews = new List<CrewChanges>();
            id = ds.ReadInt32();
            battlesCountBefore = ds.ReadInt32();
            battlesCountAfter = ds.ReadInt32();
            lvlBefore = ds.ReadInt32();
            lvlAfter = ds.ReadInt32();
            creditsBefore = ds.ReadInt32();
            creditsAfter = ds.ReadInt32();
            technologiesBefore = ds.ReadInt32();
            technologiesAfter = ds.ReadInt32();
            blueprintsBefore = ds.ReadInt32();
            blueprintsAfter = ds.ReadInt32();
            energyBefore = ds.ReadInt32();
            energyAfter = ds.ReadInt32();
            destroyed = ds.ReadBoolean();
            crews.DeserializeFrom(ds);
        }
    }
}

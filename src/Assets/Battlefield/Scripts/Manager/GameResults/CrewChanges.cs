/*
 * Holds one crew member's battle state before and after, read from a DataStorage stream and shown
 * by ObjectInfo.
 */
using System.Collections.Generic;
using Assets.Battlefield.Scripts.Crew;
using GServer.Containers;
using Utils;

namespace Assets.Battlefield.Scripts.Manager.GameResults
{
    public class CrewChanges : IDeepDeserializable
    {
        public int status;
        public int lvlBefore;
        public int lvlAfter;
        public int battleCountBefore;
        public int battleCountAfter;
        public string name;
        public CrewType type;
        public List<int> percsBefore;
        public List<int> percsAfter;

        public void ReadFromDs(DataStorage ds)
        {
            // Both lists are recreated on each read, so a reused instance keeps no old perks.
            // Fields are read in stream order: name, type, levels, battle counts, status, then the
            // two perk lists. Changing this order breaks the data format.
            percsAfter = new List<int>();
            percsBefore = new List<int>();
            name = ds.ReadString();
            type = (CrewType)ds.ReadInt32();
            lvlBefore =  ds.ReadInt32();
            lvlAfter =  ds.ReadInt32();
            battleCountBefore =  ds.ReadInt32();
            battleCountAfter =  ds.ReadInt32();
            status =  ds.ReadInt32();
            percsBefore.DeserializeFrom(ds);
            percsAfter.DeserializeFrom(ds);
        }
    }
}

/*
 * Static holder for the last battle's results. ReadFromDs fills it from a DataStorage, and
 * BattleResults reads it, then calls Clear.
 */
using System.Collections.Generic;
using GServer.Containers;
using UnityEngine;
namespace Assets.Battlefield.Scripts.Manager.GameResults
{
    /// <summary> Storage class for battle results data </summary>
    public static class WinLose
    {
        public static bool gameOver;
        public static bool win;
        public static bool haveRewards;
        public static List<int> resources = new List<int>();
        public static List<ShipChanges> shipChanges = new List<ShipChanges>();

        /// <summary>Clears static variables</summary>
        public static void Clear()
        {
            win = false;
            haveRewards = false;
            resources.Clear();
            shipChanges.Clear();
        }

        /// <summary> Reads results from datastorage </summary>
        public static void ReadFromDs(DataStorage ds)
        {
            win = ds.ReadBoolean();
            haveRewards = ds.ReadBoolean();
            shipChanges.DeserializeFrom(ds);

            // All remaining ints become resources, read until the storage is empty, so this block
            // must be last in the stream. Entries are appended, so Clear must run between reads;
            // otherwise old values stay in front and shift the indexes BattleResults uses.
            while (!ds.Empty)
            {
                resources.Add(ds.ReadInt32());
            }
            Debug.Log("rewards count " + (resources.Count + 2));
        }
    }
}

/*
 * Describes one crew member read from a DataStorage, along with an owning ship that is set
 * separately. ReadFromDs consumes the id, type, biochip list, damaged flag and module index in
 * that order, and refreshes the list through BattleManager.RefreshList on the same storage.
 * Equality and hashing use only id.
 */
using System.Collections.Generic;
using Assets.Battlefield.Scripts.Bodies;
using Assets.Battlefield.Scripts.Structs;
using Assets.Scripts.Persistence;
using GServer.Containers;
using UnityEngine;
using Assets.Battlefield.Scripts.Manager;
using Assets.Battlefield.Scripts.Modules;

namespace Assets.Battlefield.Scripts.Crew
{
    public class Crewmember : IDeepDeserializable
    {
        private Ship _ship;
        private CrewType _type;
        private int _lvl;
        private bool _damaged = false;
        private int _moduleIndex;

        /// <summary>
        /// ReadFromDs sets none of these fields, nor lvl, so they keep whatever value was assigned
        /// elsewhere.
        /// </summary>
        public int ability;
        public int id;
        public string name;
        public List<Biochip> biochips = new List<Biochip>();
        public int mf = 1;
        public Crewmember()
        {
        }


        public CrewType type
        {
            set { _type = value; }
            get { return _type; }
        }

        public int lvl
        {
            set { _lvl = value; }
            get { return _lvl; }
        }

        public bool damaged
        {
            set { _damaged = value; }
            get { return _damaged; }
        }

        /// <summary>
        /// InitCrewmember must have run first, because this reads the id of the stored ship.
        /// </summary>
        public int shipID
        {
            get { return _ship.id; }
        }

        public int moduleIndex
        {
            get { return _moduleIndex; }
        }


        public void InitCrewmember(Ship ship)
        {
            _ship = ship;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || ((Crewmember)obj).id != id)
                return false;
            return true;
        }

        public override int GetHashCode()
        {
            return id;
        }

        public void ReadFromDs(DataStorage ds)
        {
            id = ds.ReadInt32();
            type = (CrewType)ds.ReadInt32();
            // This runs between type and damaged, so it must consume exactly the biochip entries
            // for the reads that follow to line up.
            BattleManager.RefreshList(ref biochips, ds);
            damaged = ds.ReadBoolean();
            _moduleIndex = ds.ReadInt32();
            
        }
    }
}

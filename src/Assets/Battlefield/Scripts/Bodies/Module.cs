/*
 * Describes one ship module: its index, status, type, combat numbers and a
 * GeneralParametersStruct, all loaded from a DataStorage. Equality and hashing use only index, so
 * two modules with the same index count as equal whatever their other fields. Events are declared
 * for damage taken and for destruction.
 */
using Assets.Battlefield.Scripts.Bodies;
using GServer.Containers;

namespace BattleScene.Bodies
{
    public class Module:IDeepDeserializable
    {
        public enum Status
        {
            working,
            disconnected,
            destroyed,
            overheat
        }

        public enum ModuleType
        {
            simpleShotWeapon,
            throughShotWeapon,
            atomizationShotWeapon,
            massDestructionWeapon,
            mortarWeapon,
            moveImpactWeapon,
            shieldImpactWeapon,
            nuclearWeapon,
            /// <summary>
            /// capmass shares nuclearWeapon's value and compares equal to it; engine continues
            /// counting from that shared value, so it is 8 rather than 9.
            /// </summary>
            capmass = nuclearWeapon,
            engine,
            container,
            bridge,
            radar,
            scanner,
            shield,
            combat_computer,
            interferer,
            reactor,
            dronStation,
            roketLauncher,
            building
        }

        public int index;
        public Status status;
        public GeneralParametersStruct generalParameters = new GeneralParametersStruct();
        public string name;
        public int desc;
        public bool destroy;
        public ModuleType type;
        public int damage;
        public int overheat;
        public int fire_range;

        public event System.Action<int> tookDamage;
        public event System.Action<Module> destroyModule;

        public Module()
        {
            index = 0;
            destroy = false;
            name = string.Empty;
            // Because the parameter setters add or keep only a larger value, these lines on a
            // zeroed struct leave every field at 0 except detectingRangeRadar, which becomes 3.
            generalParameters.energy = 0;
            generalParameters.hp = 0;
            type = ModuleType.simpleShotWeapon;
            generalParameters.flightRange = 0;
            generalParameters.detectingRangeRadar = 3;
            generalParameters.detectingRangeScanner = 0;
            generalParameters.makeNoise = 0;
            generalParameters.shieldPower = 0;
            generalParameters.accuracy = 0;
            generalParameters.extraction = 0;
            generalParameters.actionTime = 0;
            damage = 0;
            overheat = 0;
            fire_range = 0;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || ((Module) obj).index != index)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The hash uses the same index as Equals, which keeps hash-based lookups consistent with
        /// equality.
        /// </summary>
        public override int GetHashCode()
        {
            return index;
        }


        public void ReadFromDs(DataStorage ds)
        {
            // Reads fields in the writer's order; type and status are cast from integers, so their
            // numbering must match these enums.
            desc = ds.ReadInt32();
            generalParameters.ReadFromDs(ds);
            index = ds.ReadInt32();
            destroy = ds.ReadBoolean();
            type = (ModuleType) ds.ReadInt32();
            damage = ds.ReadInt32();
            overheat = ds.ReadInt32();
            fire_range = ds.ReadInt32();
            status = (Status) ds.ReadInt32();
        }
    }
}

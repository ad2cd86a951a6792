/*
 * Holds one biochip's description id, usability flag and effect, read from a DataStorage in that
 * order; equality and hashing use only descriptionId.
 */
using GServer.Containers;

namespace Assets.Battlefield.Scripts.Crew
{
    public class Biochip : IDeepDeserializable
    {
        public int descriptionId;
        public bool canUse;

        public EffectType effect;

        public Biochip()
        {
        }

        public void ReadFromDs(DataStorage ds)
        {
            descriptionId = ds.ReadInt32();
            canUse = ds.ReadBoolean();
            effect = (EffectType) ds.ReadInt32();
        }

        public override bool Equals(object obj)
        {
            // Chips with descriptionId 5 compare equal even if canUse or effect differ.
            if (obj == null || ((Biochip) obj).descriptionId != descriptionId)
                return false;
            return true;
        }

        public override int GetHashCode()
        {
            return descriptionId;
        }
    }
}

/*
 * Base of every turn result, holding its type, iteration and owner body id. Deserialize reads the
 * owner and then the iteration, the header that most subclasses read first.
 */
using Assets.Battlefield.Scripts.Bodies;
using BattleGrid;
using GameEngine;
using GServer.Containers;

namespace Assets.Battlefield.Scripts.Results
{
    public abstract class ResultSaver : IDeepDeserializable
    {
        /// <summary>
        /// The values are implicit positions 0–7 that ResultFactory casts from the wire, so
        /// reordering them changes what incoming tags mean.
        /// </summary>
        public enum ResultType
        {
            TargetShot,
            HexShot,
            Destruction,
            Collision,
            Disappearing,
            Final,
            Escaping,
            Delay
        }

        public ResultType type;
        public int iteration;
        public int ownerID;


        public abstract void ReadFromDs(DataStorage ds);

        public ResultSaver()
        {
        }

        public ResultSaver(PhysicalBody _owner, int _iteration)
        {
            ownerID = _owner.id;
            iteration = _iteration;
        }

        public void Deserialize(DataStorage ds)
        {
            ownerID = ds.ReadInt32();
            iteration = ds.ReadInt32();
        }
    }
}

/*
 * Rebuilds a turn result from serialized data: a leading int picks the ResultSaver subclass, which
 * then reads its own fields.
 */
using Assets.Battlefield.Scripts.Bodies;
using Assets.Battlefield.Scripts.Results.Impls;
using GameEngine;
using GServer.Containers;

namespace Assets.Battlefield.Scripts.Results
{
    class ResultFactory
    {
        /// <summary>
        /// The tag is a ResultType position, so 0 is TargetShot, 1 is HexShot and 7 is Delay. Any
        /// other tag returns null with only the tag consumed, so the rest of that record stays
        /// unread in data.
        /// </summary>
        public static ResultSaver Build(DataStorage data)
        {
            ResultSaver result = null;
            ResultSaver.ResultType type = (ResultSaver.ResultType)data.ReadInt32();
            switch (type)
            {
                case ResultSaver.ResultType.TargetShot:
                    result = new TargetShotSaver();
                    break;
                case ResultSaver.ResultType.HexShot:
                    result = new HexShotSaver();
                    break;
                case ResultSaver.ResultType.Destruction:
                    result = new DestructionSaver();
                    break;
                case ResultSaver.ResultType.Collision:
                    result = new CollisionSaver();
                    break;
                case ResultSaver.ResultType.Disappearing:
                    result = new DisappearingSaver();
                    break;
                case ResultSaver.ResultType.Final:
                    result = new FinalSaver();
                    break;
                case ResultSaver.ResultType.Escaping:
                    result = new EscapingSaver();
                    break;
                case ResultSaver.ResultType.Delay:
                    result = new DelayShotSaver();
                    break;
                default:
                    return null;
            }
            // Set here because ReadFromDs reads only what follows the tag.
            result.type = type;
            result.ReadFromDs(data);
            return result;
        }
    }
}

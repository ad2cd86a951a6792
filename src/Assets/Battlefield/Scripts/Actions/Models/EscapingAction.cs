/*
 * Escape action with no payload of its own: it writes and reads only the common type and ship-id
 * header.
 */
using GServer.Containers;

namespace Assets.Battlefield.Scripts.Actions.Models
{
    public class EscapingAction:GameAction
    {
        public EscapingAction(int shipId):base(shipId)
        {
            type = ActionType.escape;
        }

        public override void PushToDs(DataStorage ds)
        {
            Serialize(ds);
        }

        public override void ReadFromDs(DataStorage ds)
        {
            Deserialize(ds);
        }
    }
}

/*
 * End-of-turn action carrying the ship's energy split. Its payload is the common header followed
 * by the three energy floats, and reading fills a freshly created EnergyDistribution.
 */
using Assets.Battlefield.Scripts.Bodies;
using GServer.Containers;

namespace Assets.Battlefield.Scripts.Actions.Models
{
    public class EndTurnAction:GameAction
    {
        public EnergyDistribution energyDistribution;

        public EndTurnAction(int shipId):base(shipId)
        {
            type = ActionType.endTurn;
        }

        public override void PushToDs(DataStorage ds)
        {
            Serialize(ds);
            energyDistribution.PushToDs(ds);
        }

        public override void ReadFromDs(DataStorage ds)
        {
            Deserialize(ds);
            energyDistribution = new EnergyDistribution();
            energyDistribution.ReadFromDs(ds);
        }
    }
}

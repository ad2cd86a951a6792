/*
 * Lists the six crew roles a crew member can hold.
 */
namespace Assets.Battlefield.Scripts.Crew
{
    public enum CrewType { captain, pilot, gunner, mechanic, tactician, signalman }
}

/*
 * Kinds of battle body; a Station's Init sets its own type to station.
 */
namespace Assets.Battlefield.Scripts.Bodies {
    public enum ECreatableObjects { mine, collaps, asteroid, drone, rocket, capsule, physicalBody, ship, station, phantom, destroyedShip }
}

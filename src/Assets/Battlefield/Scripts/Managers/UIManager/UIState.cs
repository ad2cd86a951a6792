/*
 * Declares the UI modes, the events that switch them, and the UI elements these act on.
 */
namespace Assets.Battlefield.Scripts.Manager.UIManager
{
    public enum UIState
    {
        actions,
        ship,
        deactivatedShip
    }

    public enum UIEvent
    {
        beginTurn,
        endTurn,
        changeShip
    }

    public enum UIElements
    {
        endTurnButton,
        weaponContainers,
        moveButton,
        crewContainers,
        energyDistButton
    }
}

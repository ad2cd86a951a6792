/*
 * Implementers react to a new turn and to a change of ship.
 */
namespace Assets.Battlefield.Scripts.ViewContainers
{
    public interface ContainerController
    {
        void BeginNewTurn();
        void ChangeShip();
    }
}

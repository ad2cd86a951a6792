/*
 * Lists the phases of a battle turn that the battle code switches between.
 */
namespace Assets.Battlefield.Scripts.Manager {
    public enum GameState { changeMove, changeShot, changeBiochip, planing, cancelActions, atack, enemyAction, sendingOutActions, actions, waiting }
}

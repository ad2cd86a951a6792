/*
 * Highlight states a battle-grid cell can be colored with.
 */
namespace Assets.Battlefield.Scripts.Grid
{
    public enum EColors { invisible, movePath, moveRange, shootRange, shootTarget, biochipRange, biochipTarget }
}

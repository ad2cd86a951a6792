/*
 * Lists the three states of whether a ship can leave the battle.
 */
namespace Assets.Battlefield.Scripts.Bodies
{
	public enum LeaveBattleStatus { portalGun, possible, impossible }
}

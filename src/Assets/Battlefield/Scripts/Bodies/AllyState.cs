/*
 * Lists the three sides a body can be on relative to the player.
 */
namespace Assets.Battlefield.Scripts.Bodies
{
	public enum AllyState { our, friend, enemy }
}

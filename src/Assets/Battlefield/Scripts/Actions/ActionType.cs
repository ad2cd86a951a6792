/*
 * The kinds of action a battle turn can hold, ending the turn included.
 */
namespace Assets.Battlefield.Scripts.Actions
{
	public enum ActionType { move, shoot, biochip, escape, endTurn }
}

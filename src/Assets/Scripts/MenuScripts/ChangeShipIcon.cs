/*
 * When the animator leaves this state, it gives the battle scene a new sprite picked at random
 * from its ship icon list.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeShipIcon : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        BattleSceneChange.instance.ChangeSprite(BattleSceneChange.instance.GetShipIcon()[Random.Range(0, BattleSceneChange.instance.GetShipIcon().Count)]);
    }
}

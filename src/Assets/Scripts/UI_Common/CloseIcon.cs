/*
 * Sets the animator's "exit" bool whenever this state is left.
 */
using UnityEngine;

public class CloseIcon : StateMachineBehaviour {

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool("exit", true);
    }
}

using UnityEngine;

public class PreviewHouseCompleteBehaviour : StateMachineBehaviour
{
    // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Turns the animator off once this state is left, so the preview stays frozen on its final
        // pose.
        animator.enabled = false;
    }
}

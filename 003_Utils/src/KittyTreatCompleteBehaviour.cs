/*
 * When the treat state ends, reports completion with true to the cat's controller, if it has one.
 */
using UnityEngine;

public class KittyTreatCompleteBehaviour : StateMachineBehaviour
{
    override
    public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        KittyController kitty = animator.gameObject.GetComponent<KittyController>();
        if (kitty != null)
        {
            kitty.TreatAnimComplete (true);
        }
    }
}

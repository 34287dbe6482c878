/*
 * When a furniture animation state ends, reports completion with true to the cat's controller, if
 * the GameObject has one.
 */
using UnityEngine;

public class KittyFurnitureAnimBehaviour : StateMachineBehaviour
{
    override
    public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        KittyController kitty = animator.gameObject.GetComponent<KittyController>();
        if (kitty != null)
        {
            kitty.PropAnimComplete(true);
        }
    }
}

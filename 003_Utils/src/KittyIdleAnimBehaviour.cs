using UnityEngine;

/// <summary>
/// While dragging, exiting idle re-triggers PickedUp instead of reporting idle complete, so the
/// held pose persists.
/// </summary>
public class KittyIdleAnimBehaviour : StateMachineBehaviour
{
    override
    public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        KittyController kitty = animator.gameObject.GetComponent<KittyController>();
        if (kitty != null)
        {
            if (kitty.CurrentAction == KittyController.CurrentActions.Dragging)
            {
                // This would apply if a user picks up a kitty and then holds them in a
                // flying idle pose, releasing them onto the ground gracefully back to idle
                kitty.Animator.SetTrigger("PickedUp");
            }
            else
            {
                kitty.IdleAnimComplete();
            }
        }
    }
}

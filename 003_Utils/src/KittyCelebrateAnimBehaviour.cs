/*
 * On leaving the celebrate state, notifies the cat's controller if there is one, and fires the
 * level-up story moment in every case.
 */
using UnityEngine;

public class KittyCelebrateAnimBehaviour : StateMachineBehaviour
{
    override
    public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        KittyController kitty = animator.gameObject.GetComponent<KittyController>();
        if (kitty != null)
        {
            kitty.CelebrateAnimCompleted();
        }

        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.MI6_LevelUp, true);
    }
}

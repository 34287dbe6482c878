/*
 * Animator state behaviour that, once its state's normalized time reaches 1, tells the Panel on
 * the same object that hiding has finished.
 */
using UnityEngine;

public class PanelHideListener : StateMachineBehaviour
{
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (stateInfo.normalizedTime >= 1f)
        {
            Panel panel = animator.GetComponent<Panel>();
            if (panel != null)
            {
                panel.HideComplete();
            }
            else
            {
                Debug.LogError("No Panel found on gameObject");
            }
        }
    }
}

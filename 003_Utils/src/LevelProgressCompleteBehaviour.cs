/*
 * When the animator state exits in card-assigning mode, hides the panel's particles that the
 * assign-card behaviour switched on.
 */
using UnityEngine;

public class LevelProgressCompleteBehaviour : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        var panel = Singleton<PanelManager>.Instance.GetPanel<InventoryCatCollectionPanel>();
        if (panel.Type != InventoryCatCollectionPanel.CollectionType.AssignCard)
        {
            return;
        }
        panel.Particles.gameObject.SetActive(false);

    }
}

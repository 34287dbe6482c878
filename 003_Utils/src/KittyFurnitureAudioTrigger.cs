/*
 * When its animator state is entered, plays the named 3D audio clip from the named bank at the
 * position of the kitty's current prop. This happens only if the animator's object carries a
 * KittyController.
 */
using UnityEngine;
using TorvaRa;

public class KittyFurnitureAudioTrigger : StateMachineBehaviour
{
    [SerializeField]
    private string audioClipName;

    [SerializeField]
    private string audioBankName;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        KittyController kittyController = animator.gameObject.GetComponent<KittyController>();
        if (kittyController != null)
        {
            MKLog.Log("Playing audio clip: " + audioClipName, "yellow");
            MKAudioManager.Play3D(audioClipName, audioBankName, kittyController.CurrentProp.transform.position, false, 1f);
        }
    }
}

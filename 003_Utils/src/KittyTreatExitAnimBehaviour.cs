/*
 * On entering the treat exit state, plays the eating clip if one is assigned, hides the cat's
 * treat and picks a random exit variant. A new variant is drawn again on exit.
 */
using UnityEngine;

public class KittyTreatExitAnimBehaviour : StateMachineBehaviour
{
    [SerializeField]
    private AudioClip treatEatingClip = null;

    override
    public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Play the treat sound
        if (treatEatingClip != null)
        {
            TorvaRa.MKAudioManager.Play (treatEatingClip);
        }

        // Hide the treat
        KittyController kitty = animator.gameObject.GetComponent<KittyController>();
        if (kitty != null)
        {
            kitty.HideTreat ();
        }

        // Integer Random.Range excludes 5, so TreatExitRandom takes values 0 to 4.
        animator.SetInteger("TreatExitRandom", Random.Range(0, 5));

        base.OnStateEnter(animator, stateInfo, layerIndex);
    }

    override
    public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetInteger("TreatExitRandom", Random.Range(0, 5));

        base.OnStateExit(animator, stateInfo, layerIndex);
    }
}

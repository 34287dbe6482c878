/*
 * On entering the treat state, looks up the cat's current treat in the treat catalogue and spawns
 * that treat's first particle effect at the treat.
 */
using UnityEngine;

public class KittyTreatAnimBehaviour : StateMachineBehaviour
{
    override
    public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        KittyController kitty = animator.gameObject.GetComponent<KittyController>();
        if (kitty != null)
        {
            KittyTreat treat = kitty.GetTreat();
            if (treat != null)
            {
                // Only generate the particle effect when the treat object is valid
                TreatObject? obj = TreatsManager.Instance.GetTreatObjectWithKey(treat.TreatID);

                if (obj != null)
                {
                    TreatObject treatObj = obj.Value;
                    // Only the first entry is used, so each catalogued treat needs at least one
                    // particle effect.
                    TreatsManager.Instance.GenerateParticleEffect(treatObj.particles[0], treat.transform);
                }
            }
        }

        base.OnStateEnter(animator, stateInfo, layerIndex);
    }

    override
    public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);
    }
}

/*
 * Keeps a bool animator parameter true for a set number of entries into the state.
 */
using UnityEngine;

public class KittyFurnitureLoopBehaviour : StateMachineBehaviour
{
 
    [SerializeField]
    private int loop = 0;
    private int loopCount = 0;

    [SerializeField]
    private string parameter = "parameter_to_trigger";

    override
    public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The count is never reset in this class: with loop 2, the first two entries set true and
        // the third and later set false.
        if (loopCount >= loop)
        {
            animator.SetBool(parameter, false);
        }
        else
        {
            loopCount++;
            animator.SetBool(parameter, true);
        }
    }
}

/*
 * Animator behaviour with Inspector fields for a range (default 2) and a parameter name; its
 * state-enter and state-machine-enter callbacks have empty bodies.
 */
using UnityEngine;

public class RandomStateBehaviour : StateMachineBehaviour
{
    [SerializeField]
    private int range = 2;

    [SerializeField]
    private string parameter = "parameter_to_trigger";

    override
    public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }

    override
    public void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
    {
    }
}

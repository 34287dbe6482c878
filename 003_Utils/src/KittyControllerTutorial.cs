/*
 * A KittyController for the tutorial that reports player interactions through public delegate
 * fields and trims behaviour. Each override runs the base behaviour first and then invokes its
 * delegate if one is assigned, so a listener sees the state after the base has run. Outside
 * dragging, ChooseAction only walks to a random destination, aura checks do nothing, and the cat
 * menu never opens.
 */
using UnityEngine;
using TorvaRa;

public class KittyControllerTutorial : KittyController
{
    /// <summary>
    /// Each delegate is a plain field: assigning with = replaces any earlier listener, while +=
    /// combines them.
    /// </summary>
    public delegate void PickedUpDelegate();
    public PickedUpDelegate pickedUpDelegate;

    /// <summary>
    /// Receives the catId of this kitty.
    /// </summary>
    public delegate void DroppedOnFurnitureDelegate(string catId);
    public DroppedOnFurnitureDelegate droppedOnFurnitureDelegate;

    public delegate void DroppedOnGroundDelegate();
    public DroppedOnGroundDelegate droppedOnGroundDelegate;

    public delegate void KittyCamEnterDelegate();
    public KittyCamEnterDelegate kittyCamEnterDelegate;

    public delegate void KittyCamExitDelegate();
    public KittyCamExitDelegate kittyCamExitDelegate;

    public delegate void KittyReceivedTreatDelegate();
    public KittyReceivedTreatDelegate kittyReceivedTreatDelegate;

    public delegate void KittyTreatCompleteDelegate();
    public KittyTreatCompleteDelegate kittyTreatCompleteDelegate;

    public override void PickUp()
    {
        base.PickUp();

        if (pickedUpDelegate != null)
        {
            pickedUpDelegate();
        }
    }

    public override void DropGroundBegin()
    {
        base.DropGroundBegin();

        if (droppedOnGroundDelegate != null)
        {
            droppedOnGroundDelegate();
        }
    }

    #region simulate
    /// <summary>
    /// Leaves a dragged kitty alone. Otherwise it clears the current prop and walks to a random
    /// destination instead of choosing an action.
    /// </summary>
    protected override void ChooseAction()
    {
        if (currentAction == CurrentActions.Dragging) return;

        TorvaRa.MKLog.Log("Choose action. Current: " + currentAction.ToString());
        currentProp = null;

        MoveToRandomDestination();
    }

    /// <summary>
    /// Stops navigation and plays the idle pose selected through the IdleRandom animator parameter,
    /// which defaults to 3. It is refused with an error log while the kitty is being dragged.
    /// </summary>
    public void ForceIdle(int idlePose = 3)
    {
        if (currentAction != CurrentActions.Dragging)
        {
            CurrentAction = CurrentActions.Idle;
            DisableNavigation();
            animator.SetInteger("IdleRandom", idlePose);
            animator.SetTrigger("Idle");
        }
        else
        {
            Debug.LogError("CAUGHT!");
        }
    }
    #endregion

    #region simulate else

    protected override void TreatGiven()
    {
        base.TreatGiven();

        if (kittyReceivedTreatDelegate != null)
        {
            kittyReceivedTreatDelegate();
        }
    }


    /// <summary>
    /// Left empty, so no aura check runs for this kitty.
    /// </summary>
    protected override void CheckAura()
    {
    }
    protected override void ShowHearts()
    {
        base.ShowHearts();
    }

    /// <summary>
    /// The delegate fires after the base drop whether or not a prop was given.
    /// </summary>
    public override void DropProp(FurnitureItem prop = null)
    {
        base.DropProp(prop);
        if (droppedOnFurnitureDelegate != null)
        {
            droppedOnFurnitureDelegate(this.Attributes.catId);
        }
    }

    public override void KittyCamEnter()
    {
        base.KittyCamEnter();
        if (kittyCamEnterDelegate != null)
        {
            kittyCamEnterDelegate();
        }
    }

    public override void KittyCamExit()
    {
        base.KittyCamExit();
        if (kittyCamExitDelegate != null)
        {
            kittyCamExitDelegate();
        }
    }

    /// <summary>
    /// Overridden to do nothing, so no cat menu opens.
    /// </summary>
    public override void ShowCatMenu()
    {
        return;
    }

    /// <summary>
    /// Passes allowReward through to the base, then notifies the listener.
    /// </summary>
    public override void TreatAnimComplete(bool allowReward = true)
    {
        base.TreatAnimComplete(allowReward);
        if (kittyTreatCompleteDelegate != null)
        {
            kittyTreatCompleteDelegate();
        }
    }

    #endregion
}

/*
 * Shows SpecialsInfoPanel when an XP doubler offer can be shown, otherwise goes straight to
 * GameState. Each Execute exits to GameState once the active panel is no longer a
 * SpecialsInfoPanel.
 */
using UnityEngine;

public class IAPSpecialsState : State
{
    public IAPSpecialsState()
    {

    }

    public override void Enter()
    {
        if(ShopCurrencyPanel.CanShowXPDoublerOffer())
            Singleton<PanelManager>.Instance.ShowPanel(typeof(SpecialsInfoPanel));
        else
            Exit();
    }

    public override void Execute()
    {
        if(Singleton<PanelManager>.Instance.GetActivePanel() as SpecialsInfoPanel == null)
        {
            if(this.house.StateMachine.IsState(typeof(IAPSpecialsState)))
            {
                Exit();
            }
        }
    }

    public override void Exit()
    {
        house.StateMachine.ChangeState(new GameState());
    }
}

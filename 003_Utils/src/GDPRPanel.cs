/*
 * Button handlers that save the player's GDPR choice, accept or decline, through the GDPR
 * singleton, then call the hide callback if one is assigned.
 */
using UnityEngine;

public class GDPRPanel : MonoBehaviour
{
    public delegate void HideDelegate();
    public HideDelegate hideDelegate;

    public void Accept()
    {
        Singleton<GDPR>.Instance.SaveGDPR(true);
        if (hideDelegate != null)
        {
            this.hideDelegate();
        }
    }

    public void Decline()
    {
        Singleton<GDPR>.Instance.SaveGDPR(false);
        if (hideDelegate != null)
        {
            this.hideDelegate();
        }
    }
}

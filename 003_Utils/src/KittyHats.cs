/*
 * Shows hats by id from a serialized list, hiding every hat first, so an id with no match leaves
 * all of them hidden.
 */
using System.Collections.Generic;
using UnityEngine;

public class KittyHats : MonoBehaviour {

    [SerializeField]
    private List<KittyHat> hats;

    public void ShowHat(string hatId,  bool showPayoff = false)
    {
        HideHats();

        foreach(KittyHat hat in hats)
        {
            if(hat.HatId == hatId)
            {
                hat.Show(showPayoff);
            }
        }
    }

    public void HideHats()
    {
        foreach (KittyHat hat in hats)
        {
            hat.Hide();
        }
    }
}

/*
 * Three scaled seconds after Awake, starts a laser-pointer toy interaction in the living room for
 * the first kitty in KittyManager.Kitties.
 */
using UnityEngine;

public class TestKittyInteraction : MonoBehaviour
{
    private void Awake()
    {
        StartCoroutine(TestIE());
    }

    System.Collections.IEnumerator TestIE()
    {
        yield return new WaitForSeconds(3);

        ToyInteractionLauncher.Instance.PrepareToyInteraction(
            ToyInteractionManager.ToyInteractionTypes.LaserPointer, 
            HouseController.Instance.LivingRoomR01Identifier, 
            KittyManager.Instance.Kitties[0].Attributes
        );
    }
}

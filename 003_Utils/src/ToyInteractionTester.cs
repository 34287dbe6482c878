/*
 * Loads the player's cats, waits one second, then starts the inspector-chosen toy interaction in
 * the named room with the second cat in the collection.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Used for testing toy interactions
/// </summary>
public class ToyInteractionTester : MonoBehaviour
{
    [SerializeField] private KittyItem testKittyItem;
    [SerializeField] private ToyInteractionManager.ToyInteractionTypes testType;
    [SerializeField] private string roomNumber;
    
    private void Start()
    {
        PlayerKitties.Instance.LoadCats(true);
        
        StartCoroutine(WaitIE());
    }

    private IEnumerator WaitIE()
    {
       // By one second after Start, ToyInteractionManager.Instance, which is set in Awake, is
       // assigned.
       yield return new WaitForSeconds(1);
       
       // Index 1 needs at least two loaded cats.
       ToyInteractionManager.Instance.StartToyInteraction(testType, roomNumber, PlayerKitties.Instance.CatCollection[1]);
    }
}

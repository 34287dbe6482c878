/*
 * Lets a tester cycle through furniture prefabs and replay a cat animation on each one. Item
 * buttons swap the spawned instance and then replay; animation buttons pick the type to play. Each
 * replay is one coroutine that places the cat on the item and fires trigger names on the cat's
 * Animator and on any Animator the item has. It then pauses the cat for half a second.
 */
using TorvaRa;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimationTester : MonoBehaviour
{
    [SerializeField] private List<FurnitureItem> furniture;
    [SerializeField] private Animator kittyAnimator;
    
    private int currentItemIndex;
    private FurnitureItem currentItem;
    private AnimTypes currentAnimType;
    
    private enum AnimTypes
    {
        WalkUp,
        Drop,
        Sleep
    }

    void Start()
    {

    }

    private void CreateItem()
    {
        if (currentItem != null)
        {
            Destroy(currentItem.gameObject);
        }

        currentItem = Instantiate(furniture[currentItemIndex], Vector3.zero, Quaternion.identity);
        RepeatButtonPressed();
    }

    private IEnumerator RunAnimForFurnitureIE()
    {
        // Null when the item has no Animator, in which case only the cat is animated.
        Animator propAnimator = currentItem.GetComponent<Animator>();

        switch (currentAnimType)
        {
            case AnimTypes.WalkUp:
                kittyAnimator.transform.position = currentItem.transform.position;
                kittyAnimator.transform.rotation = currentItem.transform.rotation;
                kittyAnimator.SetTrigger(currentItem.WalkUpTrigger);
                currentItem.TriggerAudio(false);

                if (propAnimator != null)
                {
                    propAnimator.SetTrigger("WalkUp");
                }

                break;
            case AnimTypes.Drop:
                kittyAnimator.transform.position = currentItem.transform.position;
                kittyAnimator.transform.rotation = currentItem.transform.rotation;
                kittyAnimator.SetTrigger("PickedUp");
                kittyAnimator.SetTrigger(currentItem.DropTrigger);
                currentItem.TriggerAudio(true);

                if (propAnimator != null)
                {
                    propAnimator.SetTrigger("Drop");
                }

                MKLog.Log("DropTrigger: " + currentItem.DropTrigger);
                break;
            case AnimTypes.Sleep:
                kittyAnimator.transform.position = currentItem.transform.position;
                kittyAnimator.transform.rotation = currentItem.transform.rotation;
                kittyAnimator.SetTrigger(currentItem.SleepingTrigger);
                break;
        }

        // The triggers are already set, but at speed 0 the Animator does not advance, so the cat
        // holds for 0.5 seconds before playing on.
        kittyAnimator.speed = 0;
        yield return new WaitForSeconds(0.5F);
        kittyAnimator.speed = 1;
    }

    public void RepeatButtonPressed()
    {
        // Stopping first means an earlier run cut off during its pause cannot reset speed partway
        // through this one; the new run sets speed to 0 and back itself.
        StopAllCoroutines();
        StartCoroutine(RunAnimForFurnitureIE());
    }

    public void NextButtonPressed()
    {
        // Wraps below zero to the last item: with 3 items, index 0 becomes -1 and then 2.
        currentItemIndex--;

        if (currentItemIndex < 0)
        {
            currentItemIndex = furniture.Count - 1;
        }

        CreateItem();
    }

    public void PreviousButtonPressed()
    {
        currentItemIndex++;

        if (currentItemIndex >= furniture.Count)
        {
            currentItemIndex = 0;
        }

        CreateItem();
    }

    public void WalkUpPressed()
    {
        currentAnimType = AnimTypes.WalkUp;
        RepeatButtonPressed();
    }

    public void DropPressed()
    {
        currentAnimType = AnimTypes.Drop;
        RepeatButtonPressed();
    }

    public void SleepingPressed()
    {
        // Only records the type; the sleep animation plays on the next replay, such as an item
        // change or a repeat press.
        currentAnimType = AnimTypes.Sleep;
    }
}

/*
 * Spawns kittyCount cats at start, each built from a randomly chosen body prefab and head prefab.
 * The head's bone chain is grafted onto the body's neck so both move with one skeleton. Each cat
 * is placed at a random ground position and given an Animator that uses the shared controller.
 */
using System.Collections.Generic;
using UnityEngine;

public class KittyBodyPooler : MonoBehaviour
{
    public List<GameObject> bodies;
    public List<GameObject> heads;
    public int kittyCount = 30;
    public RuntimeAnimatorController anim;

    private List<GameObject> activeBodies;

    // Start is called before the first frame update
    void Start()
    {
        activeBodies = new List<GameObject>(); 

        for (int i = 0; i < kittyCount; ++i)
        {
            GameObject body = bodies[Random.Range(0, bodies.Count)];
            GameObject bodyCopy = Instantiate(body);

            GameObject head = heads[Random.Range(0, heads.Count)];
            GameObject headCopy = Instantiate(head);
            headCopy.transform.parent = bodyCopy.transform;

             
            // Both bone paths must exist in the prefabs: Find returns null for a missing path, and
            // the .transform access then throws.
            Transform neckBone = bodyCopy.transform.Find("RootTransform/Root_M/Spine2_M/Spine3_M/Chest_M/Neck_M/NeckPart1_M/NeckEnd_M").transform;
            Transform headBone = headCopy.transform.Find("RootTransform/Root_M/Spine2_M/Spine3_M/Chest_M/Neck_M/NeckPart1_M/NeckEnd_M/Head_M").transform;
            headBone.parent = neckBone;
            // Snaps the head bone onto the neck end with no offset or rotation.
            headBone.localPosition = new Vector3(0, 0, 0);
            headBone.localRotation = Quaternion.identity;

            // x and z each fall between -3 and 2; y stays on the ground plane.
            bodyCopy.transform.position = new Vector3(Random.Range(-3f, 2f), 0, Random.Range(-3f, 2f));

            // Add an animator to each kitty
            bodyCopy.AddComponent<Animator>();
            
            Animator animator = bodyCopy.GetComponent<Animator>();
            animator.runtimeAnimatorController = anim;

        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

/*
 * Every few seconds, moves the material's main texture offset to a randomly picked tile of a
 * numColumns by numRows atlas. The wait between moves is a new random whole number of seconds each
 * time.
 */
using UnityEngine;

public class KittyFaceTextureRandomizer : MonoBehaviour
{

    public int numColumns;
    public int numRows;

    public Material material;

    public int randmMin, randmMax;
    private float cooldown = 0;
    private float timeUntilUpdate = 0;

    // Use this for initialization
    void Start()
    {
        // The integer overload excludes the maximum, so randmMin 1 and randmMax 4 give waits of 1,
        // 2 or 3 seconds.
        cooldown = Random.Range(randmMin, randmMax);
        timeUntilUpdate = cooldown;

    }

    // Update is called once per frame
    void Update()
    {


        timeUntilUpdate -= Time.deltaTime;
        if (timeUntilUpdate <= 0)
        {
            SetTextureUpdate();
            cooldown = Random.Range(randmMin, randmMax);
            timeUntilUpdate = cooldown;
        }


    }

    void SetTextureUpdate()
    {
        // Just work out the correct tile index in this brain-dead way.
        float sizeX = 1.0f / numColumns;
        float sizeY = 1.0f / numRows;

        // Example: 4 columns give a tile width of 0.25 and possible offsets of 0, 0.25, 0.5 or
        // 0.75.
        float tilingX = sizeX * Random.Range(0, numColumns);
        float tilingY = sizeY * Random.Range(0, numRows);

        Vector2 uvArray = new Vector2(tilingX, tilingY);
        Debug.Log("Offset Value: " + uvArray);
        material.SetTextureOffset("_MainTex", uvArray);
    }

}

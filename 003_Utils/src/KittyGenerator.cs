/*
 * Creates random cat attributes, builds cat GameObjects from head, body and fur prefabs with
 * materials made for each cat, and renders cat portraits to PNG files. GenerateNewKittyAttributes
 * picks random parts and colors, gives the cat a saved sequential id, adds it to the player's
 * collection and by default queues its photo. LoadKitty turns stored component ids into parts and
 * hands them to GenerateKittyObject, which joins the head to the body and builds the materials.
 * SaveCatImage feeds a queue that one coroutine drains: it loads each cat, poses it in front of a
 * disabled capture camera, renders it to a temporary texture and writes a full-size image and a
 * thumbnail.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TorvaRa;

public class KittyGenerator : MonoBehaviour
{
    [SerializeField]
    private List<KittyComponentHead> kittyHeads;

    [SerializeField]
    private List<KittyComponentBody> kittyBodies;

    [SerializeField]
    private List<KittyComponentFur> kittyFurs;

    [SerializeField]
    private List<KittyComponentColorPalette> colorPalettes;

    [SerializeField]
    private Material furBaseMaterial;

    [SerializeField]
    private Material eyeBaseMaterial;

    [SerializeField]
    private Camera captureCamera;

    [SerializeField]
    private Transform[] captureCameraKittyPositions;

    [SerializeField]
    private RuntimeAnimatorController genericController;

    [SerializeField]
    private RuntimeAnimatorController poseController;

    /// <summary>
    /// Set in Awake, so the last instance to wake replaces any earlier one.
    /// </summary>
    public static KittyGenerator Instance { get; private set; }

    /// <summary>
    /// Holds the attributes of the most recently generated cat.
    /// </summary>
    private CustomKittyAttributes attributes;
    public CustomKittyAttributes Attributes
    {
        get
        {
            return attributes;
        }
    }

    /// <summary>
    /// Saved under customKittyCountPref so cat ids keep counting up across sessions.
    /// </summary>
    private int customKittyCount;
    private const string customKittyCountPref = "Custom_Kitty_Count";

    /// <summary>
    /// Cats waiting for a portrait. imageGenerationRoutine is non-null while the coroutine draining
    /// this queue runs, which keeps a second one from starting.
    /// </summary>
    private Queue<CustomKittyAttributes> imageGenerationQueue = new Queue<CustomKittyAttributes>();
    private Coroutine imageGenerationRoutine;

    private int currentSaveCount;

    private void Awake ()
    {
        Instance = this;

        // Restores the id counter, which starts at 0 when nothing has been saved.
        customKittyCount = MKPlayerPrefs.GetInt(customKittyCountPref, 0);
    }

    private void Start()
    {
        ConfigureCaptureCam();
    }

    // Create a new random kitty
    public CustomKittyAttributes GenerateNewKittyAttributes(KittyController.Gender gender, string roomNumber, bool savePhoto = true)
    {
        // Random.Range with integer bounds excludes the maximum, so each pick is a valid index
        // from 0 to Length minus 1.
        KittyComponentColorPalette palette = colorPalettes[Random.Range(0, colorPalettes.Count)];

        List<int> colorIndexes = new List<int>();
        int mainIndex = Random.Range(0, palette.Colors.Length);
        colorIndexes.Add(mainIndex);

        // Redraws until the second index differs from the main one, and the third below differs
        // from both, so the palette needs at least three colors for these loops to finish.
        int secondIndex = Random.Range(0, palette.Colors.Length);
        while (colorIndexes.Contains(secondIndex))
        {
            secondIndex = Random.Range(0, palette.Colors.Length);
        }
        colorIndexes.Add(secondIndex);

        int tertiaryIndex = Random.Range(0, palette.Colors.Length);
        while (colorIndexes.Contains(tertiaryIndex))
        {
            tertiaryIndex = Random.Range(0, palette.Colors.Length);
        }

        Color mainColor = palette.Colors[mainIndex];
        Color secondaryColor = palette.Colors[secondIndex];
        Color tertiaryColor = palette.Colors[tertiaryIndex];

        Color eyeColor = palette.EyeColors[Random.Range(0, palette.EyeColors.Length)];

        KittyComponentHead head = GetRandomHead();
        KittyComponentBody body = GetRandomBody();
        KittyComponentFur fur = GetRandomFur();

        // Pads the counter to five digits, so a count of 42 gives "C00042". The counter is raised
        // and saved before the cat is built, so this id is never handed out again.
        string catId = "C" + customKittyCount.ToString("D5");
        customKittyCount++;
        MKPlayerPrefs.SetInt(customKittyCountPref, customKittyCount);
        MKPlayerPrefs.Save(true);

        CustomKittyAttributes catAttributes = new CustomKittyAttributes(catId, gender, GenerateName(gender), roomNumber);
        // New cats always start as Common.
        catAttributes.SetRarity(KittyController.Rarity.Common);
        catAttributes.SetComponents(head.ComponentId, body.ComponentId, fur.ComponentId);
        catAttributes.SetColors(mainColor, secondaryColor, tertiaryColor, palette.OutlineColor, eyeColor);
        catAttributes.SetBio(DataController.Instance.CatBioManager.GenerateBio());

        // The cat joins the collection before its photo is queued.
        PlayerKitties.Instance.AddToCatCollection(catAttributes);

        attributes = catAttributes;

        if (savePhoto)
        {
            SaveCatImage(catAttributes);
        }

        return catAttributes;
    }

    private string GenerateName(KittyController.Gender gender)
    {
        string kittyName = DataController.Instance.NamesManager.GenerateName(gender);
        return kittyName;
    }

    public GameObject LoadKittyRig(CustomKittyAttributes attributes)
    {
        // Uses the prebuilt rig registered for this catId instead of putting parts together, and
        // returns null when no rig exists for the id.
        KittyItem rigItem = KittyManager.Instance.GetKittyItem(attributes.catId);

        if (rigItem == null)
        {
            return null;
        }
        GameObject kittyObject = Instantiate(rigItem.Rig);

        if (!string.IsNullOrEmpty(attributes.hatId))
        {
            KittyHats hats = kittyObject.GetComponentInChildren<KittyHats>();
            if (hats != null)
            {
                hats.ShowHat(attributes.hatId, false);
            }
        }

        return kittyObject;
    }

    public GameObject LoadKitty(CustomKittyAttributes attributes, bool removeKittyScripts = false)
    {
        // Returns null when any of the three stored component ids matches no configured part, in
        // which case nothing is instantiated.
        KittyComponentHead head = GetHeadForId(attributes.headId);
        KittyComponentBody body = GetBodyForId(attributes.bodyId);
        KittyComponentFur fur = GetFurForId(attributes.furId);

        if (head == null || body == null || fur == null)
        {
            return null;
        }

        GameObject kittyObject = GenerateKittyObject(head, body, fur, attributes, removeKittyScripts);

        return kittyObject;
    }

    public GameObject GenerateKittyObject(KittyComponentHead head, KittyComponentBody body, KittyComponentFur fur, CustomKittyAttributes attributes, bool removeKittyScripts = false)
    {
        // Instantiate to the prefabs and finally a cat obj
        GameObject headObj = Instantiate(head.HeadPrefab);
        GameObject bodyObj = Instantiate(body.BodyPrefab);
        KittyController kittyController = bodyObj.GetComponent<KittyController>();

        // With scripts kept, the controller gets the attributes and its room, taken from the
        // friend's house when one exists and otherwise from the player's house. With
        // removeKittyScripts set, the controller and drag components are destroyed so the cat is
        // only for display.
        if (!removeKittyScripts)
        {
            if(kittyController != null)
            {
                kittyController.Attributes = attributes;
                if (FriendHouseController.Instance != null)
                {
                    kittyController.Room = FriendHouseController.Instance.GetRoom(attributes.roomNumber);
                }
                else
                {
                    kittyController.Room = HouseController.Instance.GetRoom(attributes.roomNumber);
                }
            }
        }
        else
        {
            Destroy(bodyObj.GetComponent<KittyController>());
            Destroy(bodyObj.GetComponent<DragKitty>());
        }

        // Moves the head joint onto the body's neck end and zeroes its local offset so the head
        // follows the body's skeleton. Both prefabs must contain these exact bone paths.
        headObj.transform.parent = bodyObj.transform;
        Transform neckPoint = bodyObj.transform.Find("RootTransform/Root_M/Spine2_M/Spine3_M/Chest_M/Neck_M/NeckPart1_M/NeckEnd_M").transform;
        Transform headJoint = headObj.transform.Find("RootTransform/Root_M/Spine2_M/Spine3_M/Chest_M/Neck_M/NeckPart1_M/NeckEnd_M/Head_M").transform;
        headJoint.parent = neckPoint;
        headJoint.localPosition = new Vector3(0f, 0f, 0f);
        headJoint.localRotation = Quaternion.identity;

        // Main Fur Material Properties
        Material furMaterial = new Material(furBaseMaterial);
        // Each cat gets new material instances, so its colors and textures leave the shared base
        // materials and other cats unchanged.
        furMaterial.SetColor("_ColourR", attributes.mainColor);
        furMaterial.SetColor("_ColourG", attributes.secondaryColor);
        furMaterial.SetColor("_ColourB", attributes.tertiaryColor);
        furMaterial.SetColor("_OutlineColor", attributes.outlineColor);

        // Copied after the four colors are set and before the head textures, so it keeps the
        // colors and then takes the body textures.
        Material furMaterialNoOutline = new Material(furMaterial);

        // Set color mask and main texture for head and body
        furMaterial.SetTexture("_ColorMask", fur.GetHeadTexture(head));
        furMaterial.SetTexture("_MainTex", fur.GetHeadAOTexture(head));
        furMaterialNoOutline.SetTexture("_ColorMask", fur.GetBodyTexture(body));
        furMaterialNoOutline.SetTexture("_MainTex", fur.GetBodyAOTexture(body));

        // Specific materials for head and body
        Material furHeadMaterial = new Material(furMaterial);
        // The copies with _Outline set to 0 go to each part's no-outline renderer, while the main
        // renderers keep the outline value from the base material.
        furHeadMaterial.SetFloat("_Outline", 0f);

        Material furMaterialBodyNoOutline = new Material(furMaterialNoOutline);
        furMaterialBodyNoOutline.SetFloat("_Outline", 0f);

        // Eye
        Material eyeMaterial = new Material(eyeBaseMaterial);
        eyeMaterial.SetColor("_ColourA", attributes.eyeColor);

        CustomKittyRenderers bodyRenderer = bodyObj.GetComponentInChildren<CustomKittyRenderers>();
        CustomKittyRenderers headRenderer = headObj.GetComponentInChildren<CustomKittyRenderers>();

        // Apply materials
        if (bodyRenderer != null)
        {
            if (bodyRenderer.MainTextureRenderer != null)
            {
                bodyRenderer.MainTextureRenderer.material = furMaterialNoOutline;
            }
            if (bodyRenderer.NoOutlineTextureRenderer != null)
            {
                bodyRenderer.NoOutlineTextureRenderer.material = furMaterialBodyNoOutline;
            }
        }

        if (headRenderer != null)
        {
            if (headRenderer.MainTextureRenderer != null)
            {
                headRenderer.MainTextureRenderer.material = furMaterial;
            }
            if (headRenderer.NoOutlineTextureRenderer != null)
            {
                headRenderer.NoOutlineTextureRenderer.material = furHeadMaterial;
            }
            if (headRenderer.EyeTextureRenderer != null)
            {
                headRenderer.EyeTextureRenderer.material = eyeMaterial;
            }
        }

        // Apply animator override
        Animator animator = bodyObj.GetComponent<Animator>();
        // The body prefab must carry an Animator; the generic controller replaces whatever it had.
        animator.runtimeAnimatorController = genericController;

        if (!string.IsNullOrEmpty(attributes.hatId))
        {
            KittyHats hats = bodyObj.GetComponentInChildren<KittyHats>();
            if(hats != null)
            {
                hats.ShowHat(attributes.hatId, false);
            }
        }

        // The returned root is the body, which now also holds the head.
        return bodyObj;
    }

    private KittyComponentHead GetHeadForId(string componentId)
    {
        // Linear search by ComponentId that returns the first match or null; the body, fur and
        // palette lookups below work the same way.
        for (int i = 0; i < kittyHeads.Count; i++)
        {
            if (kittyHeads[i].ComponentId == componentId)
            {
                return kittyHeads[i];
            }
        }

        return null;
    }

    public KittyComponentHead GetRandomHead()
    {
        // Each configured head has an equal chance; the body and fur pickers below do the same.
        int randomIndex = Random.Range(0, kittyHeads.Count);
        return kittyHeads[randomIndex];
    }

    private KittyComponentBody GetBodyForId(string componentId)
    {
        for (int i = 0; i < kittyBodies.Count; i++)
        {
            if (kittyBodies[i].ComponentId == componentId)
            {
                return kittyBodies[i];
            }
        }

        return null;
    }

    public KittyComponentBody GetRandomBody()
    {
        int randomIndex = Random.Range(0, kittyBodies.Count);
        return kittyBodies[randomIndex];
    }

    private KittyComponentFur GetFurForId(string componentId)
    {
        for (int i = 0; i < kittyFurs.Count; i++)
        {
            if (kittyFurs[i].ComponentId == componentId)
            {
                return kittyFurs[i];
            }
        }

        return null;
    }

    public KittyComponentFur GetRandomFur()
    {
        int randomIndex = Random.Range(0, kittyFurs.Count);
        return kittyFurs[randomIndex];
    }

    public KittyComponentColorPalette GetRandomColourPalette()
    {
        return colorPalettes.RandomItem();
    }

    public KittyComponentColorPalette GetColourPalette(string id)
    {
        for (int i = 0; i < colorPalettes.Count; i++)
        {
            if (colorPalettes[i].ComponentId == id)
            {
                return colorPalettes[i];
            }
        }

        return null;
    }

    public Color GetRandomColorForPalette(KittyComponentColorPalette palette)
    {
        int randomIndex = Random.Range(0, palette.Colors.Length);
        return palette.Colors[randomIndex];
    }

    private void ConfigureCaptureCam()
    {
        // Disabled so the camera draws only when Render is called during a capture.
        captureCamera.enabled = false;
    }

    public void SaveCatImage(CustomKittyAttributes attributes)
    {
        // Null attributes are ignored, and a cat already waiting in the queue is not added a
        // second time.
        if (attributes == null)
        {
            return;
        }

        if (!imageGenerationQueue.Contains(attributes))
        {
            MKLog.Log("QUEUEING SAVIE OF CAT IMAGE FOR CAT:" + attributes.catId, "orange");
            imageGenerationQueue.Enqueue(attributes);
        }

        // The coroutine clears this field when it finishes, so a call after that starts a new one.
        if(imageGenerationRoutine == null)
        {
            MKLog.Log("NO CAT SAVE COROUTINE EXISTS. START", "orange");
            imageGenerationRoutine = StartCoroutine(SaveCatImageIE());
        }
    }

    public void SaveAdventureCatImage(string catId, string saveId)
    {
        // Renders in the calling frame and writes saveId.png and saveId-thumb.png under the
        // persistent data path. It does nothing when the cat has no registered rig.
        GameObject cat = null;
        // Get a random cat pos
        Transform randomPos = captureCameraKittyPositions[Random.Range(0, captureCameraKittyPositions.Length)];
        int imageSize = 512;

        KittyItem rigItem = KittyManager.Instance.GetKittyItem(catId);
        if(rigItem != null)
        {
            cat = Instantiate(rigItem.Rig);
        }

        if(cat == null)
        {
            return;
        }

        // Placed at and parented to a randomly chosen capture spot. Gameplay, navigation and drag
        // components are destroyed so the posed cat does not move or react.
        cat.transform.position = randomPos.position;
        cat.transform.rotation = randomPos.rotation;
        cat.transform.parent = randomPos;
        Destroy(cat.GetComponent<KittyController>());
        Destroy(cat.GetComponent<UnityEngine.AI.NavMeshAgent>());
        Destroy(cat.GetComponent<DragKitty>());

        // Apply animator override
        Animator animator = cat.GetComponent<Animator>();
        // Switches to the pose controller for the photo.
        animator.runtimeAnimatorController = poseController;

        // Create the pic
        Texture2D tex = new Texture2D(imageSize, imageSize, TextureFormat.ARGB32, false);
        // The temporary render texture has a 32-bit depth buffer. Clearing it to fully transparent
        // black leaves a transparent background around the cat in the PNG.
        RenderTexture rt = RenderTexture.GetTemporary(imageSize, imageSize, 32, RenderTextureFormat.Default);
        RenderTexture.active = rt;

        // Clear the background
        GL.Clear(true, true, new Color(0, 0, 0, 0));

        // Render
        captureCamera.targetTexture = rt;
        captureCamera.Render();

        // ReadPixels copies from the active render texture, which is why rt was made active above;
        // Apply uploads the copy before it is encoded.
        tex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
        tex.Apply();

        System.IO.File.WriteAllBytes(Application.persistentDataPath + "/" + saveId + ".png", tex.EncodeToPNG());

        // A scale of 0.25 turns the 512-pixel image into a 128-pixel thumbnail.
        Texture2D thumbnail = MKExtensions.ResizeTexture(tex, MKExtensions.ImageFilterMode.Average, 0.25f);
        System.IO.File.WriteAllBytes(Application.persistentDataPath + "/" + saveId + "-thumb.png", thumbnail.EncodeToPNG());

        // Releases the temporary texture and detaches the camera from it. The textures and the cat
        // object made for this shot are destroyed afterwards.
        RenderTexture.ReleaseTemporary(rt);
        captureCamera.targetTexture = null;

        if (tex != null)
        {
            Object.Destroy(tex);
        }

        if (thumbnail != null)
        {
            Object.Destroy(thumbnail);
        }

        if (cat != null)
        {
            Destroy(cat);
        }
    }

    /// <summary>
    /// Cats added to the queue while this runs are picked up by the same loop, so one coroutine
    /// serves every queued request.
    /// </summary>
    private IEnumerator SaveCatImageIE(int imageSize = 512)
    {
        if (imageGenerationQueue == null)
        {
            yield break;
        }

        MKLog.Log("STARTING CAT IMAGE SAVE QUEUE. COUNT:" + imageGenerationQueue.Count, "orange");

        while (imageGenerationQueue != null && imageGenerationQueue.Count > 0)
        {
            CustomKittyAttributes attrib = imageGenerationQueue.Dequeue();

            // Null entries are skipped without waiting a frame.
            if(attrib == null)
            {
                continue;
            }

            // Waits one frame before each cat, which spreads the instantiating, rendering and file
            // writing of a long queue across frames.
            yield return null;

            // KittyAdventures cats use their unique catId as their save Id
            if (KittyManager.Instance.IsAdventuresKitty(attrib.catId))
            {
                // Adventures cats use the rig-based capture, with their catId as the file name.
                SaveAdventureCatImage(attrib.catId, attrib.catId);
            }
            // Normal cats are built from their components and saved under their catId
            else
            {
                // Get a random cat pos
                Transform randomPos = captureCameraKittyPositions[Random.Range(0, captureCameraKittyPositions.Length)];

                // Load a kitty and place it on a position
                GameObject cat = LoadKitty(attrib, removeKittyScripts: false);

                // Same capture steps as SaveAdventureCatImage, but the cat is built from its
                // components. A cat whose component ids cannot be resolved is skipped and gets no
                // image.
                if (cat == null)
                {
                    continue;
                }

                cat.transform.position = randomPos.position;
                cat.transform.rotation = randomPos.rotation;
                cat.transform.parent = randomPos;
                Destroy(cat.GetComponent<KittyController>());
                Destroy(cat.GetComponent<UnityEngine.AI.NavMeshAgent>());
                Destroy(cat.GetComponent<DragKitty>());

                // Apply animator override
                Animator animator = cat.GetComponent<Animator>();
                animator.runtimeAnimatorController = poseController;

                // Create the pic
                Texture2D tex = new Texture2D(imageSize, imageSize, TextureFormat.ARGB32, false);
                RenderTexture rt = RenderTexture.GetTemporary(imageSize, imageSize, 32, RenderTextureFormat.Default);
                RenderTexture.active = rt;

                // Clear the background
                GL.Clear(true, true, new Color(0, 0, 0, 0));

                // Render
                captureCamera.targetTexture = rt;
                captureCamera.Render();

                tex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
                tex.Apply();

                // Files are named after the catId, so a new capture of the same cat overwrites its
                // earlier images.
                System.IO.File.WriteAllBytes(Application.persistentDataPath + "/" + attrib.catId + ".png", tex.EncodeToPNG());

                Texture2D thumbnail = MKExtensions.ResizeTexture(tex, MKExtensions.ImageFilterMode.Average, 0.25f);
                System.IO.File.WriteAllBytes(Application.persistentDataPath + "/" + attrib.catId + "-thumb.png", thumbnail.EncodeToPNG());
                MKLog.Log("WROTE CAT IMAGE TO: " + Application.persistentDataPath + "/" + attrib.catId + "-thumb.png", null);

                RenderTexture.ReleaseTemporary(rt);
                captureCamera.targetTexture = null;

                MKLog.Log("COMPLETED SAVING CAT IMAGES" + attrib.catId + " .FRAME: " + Time.frameCount, "orange");

                if (tex != null)
                {
                    Object.Destroy(tex);
                }

                if (thumbnail != null)
                {
                    Object.Destroy(thumbnail);
                }

                if (cat != null)
                {
                    Destroy(cat);
                }

                MKLog.Log("DONE WITH CAT" + attrib.catId + " .FRAME: " + Time.frameCount, "orange");
            }
        }

        // Cleared so the next SaveCatImage call starts a new coroutine.
        imageGenerationRoutine = null;
    }
}

/*
 * Drives a placement footprint for one furniture item: each frame it turns green, light blue or
 * red depending on how many other furniture buffer triggers it overlaps, and enables or disables
 * the finalise action on its FurniturePlacementCanvas to match. Awake caches the current room's
 * center, position and size from HouseController, and Configure must then bind a FurnitureItem,
 * size the guide to the item's buffer and, for new purchases, search for a free starting spot.
 * Rotate and ClampBounds keep the item on the room grid by sampling four inset footprint corners
 * with downward raycasts and stepping the item back toward the room center. Trigger callbacks keep
 * collisionCount balanced, and ResetCollisions zeroes it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ItemPlacementGuide : MonoBehaviour
{
    private Material mat;
    /// <summary>
    /// While false, a guide with no overlaps shows light blue and leaves the finalise button alone;
    /// Configure sets it to placingItem, and SelectItem or DeselectItem change it later.
    /// </summary>
    private bool selectedItem = true;
    private bool isValid = true;
    /// <summary>
    /// Raised in OnTriggerEnter and lowered in OnTriggerExit under matching conditions; Update
    /// treats exactly zero as a valid placement.
    /// </summary>
    private int collisionCount = 0;
    /// <summary>
    /// Created by Configure at the rounded buffer center and used as the pivot for Rotate; it is
    /// parented to this guide one frame later.
    /// </summary>
    private Transform interactionPoint;
    private BoxCollider boxCollider;
    [SerializeField] FurniturePlacementCanvas furniturePlacementCanvas;
    /// <summary>
    /// Snapped to whole units on x and z, with y at the room's ground height, so it is both the
    /// first candidate position and the target that ClampBounds steps toward.
    /// </summary>
    private Vector3 roomCenter;
    private Vector3 roomPos;
    /// <summary>
    /// Rounded room size, used as the scan limits of the grid search in FindStartingPosition; x
    /// gives the width and y gives the depth along z.
    /// </summary>
    private int roomWidth;
    private int roomHeight;
    private FurnitureItem item;
    /// <summary>
    /// Captured in Configure before any move, so callers can read where the item started.
    /// </summary>
    private Vector3 furnitureStartPosition;
    private Vector3 furnitureStartRotation;
    private bool alwaysHideMoveToStorage;
    public Transform InteractionPoint => interactionPoint;
    public BoxCollider BoxCollider => boxCollider;
    public FurniturePlacementCanvas FurniturePlacementCanvas => furniturePlacementCanvas;
    public FurnitureItem Item => item;
    public bool IsValid => isValid;
    public Vector3 FurnitureStartPosition => furnitureStartPosition;
    public Vector3 FurnitureStartRotation => furnitureStartRotation;

    private PlacementMode itemPlacementMode;
    /// <summary>
    /// Each assignment also refreshes the move-to-storage button, which is shown only in Edit mode
    /// and only when Configure did not ask for it to stay hidden.
    /// </summary>
    public PlacementMode ItemPlacementMode
    {
        get
        {
            return itemPlacementMode;
        }
        set
        {
            itemPlacementMode = value;

            furniturePlacementCanvas.ShowMoveToStorage(itemPlacementMode == PlacementMode.Edit && !alwaysHideMoveToStorage);
        }
    }

    /// <summary>
    /// Needs HouseController.Instance.CurrentRoom to be set when the guide is created, because
    /// every clamp and search later uses these cached values.
    /// </summary>
    private void Awake()
    {
        boxCollider = GetComponent<BoxCollider>();

        roomCenter = HouseController.Instance.CurrentRoom.GetBounds().center;
        roomCenter = new Vector3(Mathf.RoundToInt(roomCenter.x), HouseController.Instance.CurrentRoom.GroundHeight(), Mathf.RoundToInt(roomCenter.z));

        roomPos = HouseController.Instance.CurrentRoom.transform.position;

        roomWidth = Mathf.RoundToInt(HouseController.Instance.CurrentRoom.RoomSize.x);
        roomHeight = Mathf.RoundToInt(HouseController.Instance.CurrentRoom.RoomSize.y);
    }

    private void Start()
    {
        // Reading Renderer.material gives this renderer its own material instance, so the colour
        // changes in Update affect only this guide.
        mat = GetComponent<Renderer>().material;
    }

    private void Update()
    {
        // Checks run every frame rather than inside the trigger callbacks, so the colour and the
        // finalise button follow collisionCount even after ResetCollisions.
        if (collisionCount == 0)
        {
            // An unselected free guide counts as valid but does not call EnableFinalise.
            if (!selectedItem)
            {
                mat.color = new Color(0.53f, 0.81f, 0.98f, 1f);
                isValid = true;
                return;
            }

            // A purchase preview uses translucent green (alpha 0.6); an edit uses opaque green.
            if (itemPlacementMode == PlacementMode.Purchase)
                mat.color = new Color(0, 1, 0, 0.6f);
            else
                mat.color = new Color(0, 1, 0, 1);
            isValid = true;

            furniturePlacementCanvas.EnableFinalise();
        }
        else
        {
            // One overlap is enough to mark the spot invalid and block finalising.
            mat.color = new Color(1, 0, 0, 1);
            isValid = false;

            furniturePlacementCanvas.DisableFinalise();
        }
    }

    /// <summary>
    /// Debug Functions for the manual adjustment of object placement and boundaries.
    /// </summary>
    private void OnDrawGizmos()
    {
        // In edit mode outside play, Awake has not run and boxCollider is unset, so nothing is
        // drawn.
        if (Application.isEditor && !Application.isPlaying)
        {
            return;
        }

        float groundHeight = HouseController.Instance.CurrentRoom.GroundHeight();

        Color defaultColor = Gizmos.color;

        Vector3 topRight = new Vector3(boxCollider.bounds.max.x, groundHeight, boxCollider.bounds.max.z);
        Vector3 topLeft = new Vector3(boxCollider.bounds.min.x, groundHeight, boxCollider.bounds.max.z);
        Vector3 bottomLeft = new Vector3(boxCollider.bounds.min.x, groundHeight, boxCollider.bounds.min.z);
        Vector3 bottomRight = new Vector3(boxCollider.bounds.max.x, groundHeight, boxCollider.bounds.min.z);
        Gizmos.DrawSphere(topRight, 0.2f);
        Gizmos.DrawSphere(topLeft, 0.2f);
        Gizmos.DrawSphere(bottomLeft, 0.2f);
        Gizmos.DrawSphere(bottomRight, 0.2f);

        // The smaller spheres, each moved half a unit inward, mark the exact points that
        // IsClampNeeded raycasts.
        Gizmos.DrawSphere(topRight + new Vector3(-0.5f, 0, -0.5f), 0.1f);
        Gizmos.DrawSphere(topLeft + new Vector3(0.5f, 0, -0.5f), 0.1f);
        Gizmos.DrawSphere(bottomLeft + new Vector3(0.5f, 0, 0.5f), 0.1f);
        Gizmos.DrawSphere(bottomRight + new Vector3(-0.5f, 0, 0.5f), 0.1f);

        Gizmos.color = Color.red;
        Gizmos.DrawSphere(InteractionPoint.position, 0.1f);

        Gizmos.color = defaultColor;
    }

    /// <summary>
    /// A null prop returns before any state changes. The ItemPlacementMode setter already calls
    /// ShowMoveToStorage, and that call is repeated below after DisableSwapRoomAndRemoveItem.
    /// </summary>
    public void Configure(FurnitureItem prop, bool placingItem = true, bool hideSwapRoomAndRemoveItem = false, bool alwaysHideMoveToStorage = false)
    {
        if (prop == null) return;

        this.alwaysHideMoveToStorage = alwaysHideMoveToStorage;

        ItemPlacementMode = placingItem ? PlacementMode.Purchase : PlacementMode.Edit;
        item = prop;
        furnitureStartPosition = item.transform.position;
        furnitureStartRotation = item.transform.eulerAngles;
        selectedItem = placingItem;

        interactionPoint = new GameObject("InteractionPoint").transform;

        // The canvas is detached from the guide so it does not scale with it; it tracks the follow
        // target assigned in SetInteractionParentIE.
        furniturePlacementCanvas.transform.parent = null;

        // An existing item being edited starts with its canvas hidden until ShowCanvas or
        // SelectItem is called.
        if (!placingItem)
        {
            HideCanvas();
        }

        // The guide takes the x and z size of the item's FurnitureBuffer, with y scale 1, and sits
        // 0.01 units above its parent's origin plane.
        transform.localScale = new Vector3(prop.FurnitureBuffer.size.x, 1, prop.FurnitureBuffer.size.z);
        transform.localPosition = new Vector3(0, 0.01f, 1f);
        transform.localEulerAngles = Vector3.zero;

        furniturePlacementCanvas.DisableSwapRoomAndRemoveItem(hideSwapRoomAndRemoveItem);

        // Only purchases search for a free spot; an edited item stays where it is.
        if(placingItem)
            FindStartingPosition();

        furniturePlacementCanvas.ShowMoveToStorage(itemPlacementMode == PlacementMode.Edit && !alwaysHideMoveToStorage);
        // The pivot is rounded on x and z, for example a buffer center of (2.4, y, -1.6) gives (2,
        // item y, -2), so 90 degree turns keep the item on whole units.
        interactionPoint.position = new Vector3(Mathf.RoundToInt(prop.FurnitureBuffer.bounds.center.x), prop.transform.position.y, Mathf.RoundToInt(prop.FurnitureBuffer.bounds.center.z));

        // Parenting the pivot and creating the follow target wait until the end of the frame.
        StartCoroutine(SetInteractionParentIE(prop));
    }

    /// <summary>
    /// The checks read this guide's collider bounds after moving item.transform, so they rely on
    /// the guide moving with the item. The room center is tested for overlaps only; later
    /// candidates must also lie fully on the grid.
    /// </summary>
    void FindStartingPosition()
    {
        item.transform.position = roomCenter;

        bool collisionFound = CheckForFurnitureCollision();
        if (!collisionFound)
            return;

        // For each distance i from 1 to 3, eight offsets are tried: four along the axes, then four
        // diagonals. For i = 2 these are (2,0), (-2,0), (0,2), (0,-2), (2,2), (-2,-2), (-2,2) and
        // (2,-2) on x and z, giving up to 24 candidates.
        for (int i = 1; i < 4; i++)
        {
            item.transform.position = roomCenter;
            item.transform.position += new Vector3(i, 0, 0);
            if (!CheckForFurnitureCollision() && !IsClampNeeded())
                return;

            item.transform.position = roomCenter;
            item.transform.position += new Vector3(-i, 0, 0);
            if (!CheckForFurnitureCollision() && !IsClampNeeded())
                return;

            item.transform.position = roomCenter;
            item.transform.position += new Vector3(0, 0, i);
            if (!CheckForFurnitureCollision() && !IsClampNeeded())
                return;

            item.transform.position = roomCenter;
            item.transform.position += new Vector3(0, 0, -i);
            if (!CheckForFurnitureCollision() && !IsClampNeeded())
                return;

            item.transform.position = roomCenter;
            item.transform.position += new Vector3(i, 0, i);
            if (!CheckForFurnitureCollision() && !IsClampNeeded())
                return;

            item.transform.position = roomCenter;
            item.transform.position += new Vector3(-i, 0, -i);
            if (!CheckForFurnitureCollision() && !IsClampNeeded())
                return;

            item.transform.position = roomCenter;
            item.transform.position += new Vector3(-i, 0, i);
            if (!CheckForFurnitureCollision() && !IsClampNeeded())
                return;

            item.transform.position = roomCenter;
            item.transform.position += new Vector3(i, 0, -i);
            if (!CheckForFurnitureCollision() && !IsClampNeeded())
                return;
        }

        // The fallback scan starts at roomPos and moves in negative x and z. A room 4 wide and 3
        // deep tests 12 cells, from roomPos to roomPos + (-3, 0, -2).
        for (int h = 0; h < roomHeight; h++)
        {
            for (int w = 0; w < roomWidth; w++)
            {
                item.transform.position = roomPos;
                item.transform.position += new Vector3(-w, 0, -h);
                if (!CheckForFurnitureCollision() && !IsClampNeeded())
                    return;
            }
        }

        // If no candidate is free, the item returns to the center and Update will show the overlap
        // in red.
        item.transform.position = roomCenter;
    }

    /// <summary>
    /// Tests the axis-aligned bounds against every other registered guide, without stopping early;
    /// an empty list returns false.
    /// </summary>
    bool CheckForFurnitureCollision()
    {
        bool boundsIntersects = false;
        foreach (ItemPlacementGuide guide in ItemPlacement.Instance.PlacementGuides)
        {
            if (guide == this)
                continue;

            if (boxCollider.bounds.Intersects(guide.BoxCollider.bounds))
            {
                boundsIntersects = true;
            }
        }

        return boundsIntersects;
    }

    public void HideCanvas()
    {
        furniturePlacementCanvas.gameObject.SetActive(false);
    }

    public void ShowCanvas()
    {
        furniturePlacementCanvas.gameObject.SetActive(true);

        furniturePlacementCanvas.ShowMoveToStorage(itemPlacementMode == PlacementMode.Edit && !alwaysHideMoveToStorage);
    }

    /// <summary>
    /// Setting selectedItem back to true makes Update show green or red again and drive the
    /// finalise button.
    /// </summary>
    public void SelectItem()
    {
        selectedItem = true;
        furniturePlacementCanvas.gameObject.SetActive(true);

        furniturePlacementCanvas.ShowMoveToStorage(itemPlacementMode == PlacementMode.Edit && !alwaysHideMoveToStorage);
    }

    public void DeselectItem()
    {
        selectedItem = false;
        furniturePlacementCanvas.gameObject.SetActive(false);
    }

    /// <summary>
    /// Turns the item 90 degrees about the interaction point, positive when clockwise is requested,
    /// then pulls it back onto the grid.
    /// </summary>
    public void Rotate(bool rotateClockwise = false)
    {
        float rot = rotateClockwise ? 90 : -90;
        item.transform.RotateAround(interactionPoint.position, Vector3.up, rot);

        ClampBounds(item.transform);
    }

    /// <summary>
    /// Parenting with worldPositionStays true keeps the pivot where Configure placed it. Each
    /// Configure call creates a new pivot and a new follow target.
    /// </summary>
    private IEnumerator SetInteractionParentIE(FurnitureItem prop)
    {
        yield return new WaitForEndOfFrame();

        interactionPoint.SetParent(this.transform, true);

        Transform followTarget = new GameObject("FollowTarget").transform;
        followTarget.SetParent(this.transform);
        followTarget.position = prop.FurnitureBuffer.bounds.center;
        furniturePlacementCanvas.followObject = followTarget;
    }

    /// <summary>
    /// FurnitureChanged is raised even when no clamp is needed. The parameter named item hides the
    /// field of the same name.
    /// </summary>
    public void ClampBounds(Transform item)
    {
        ItemPlacement.Instance.FurnitureChanged();

        if (!IsClampNeeded())
            return;

        Vector3 itemCenter = boxCollider.bounds.center;

        // Each step is +1, -1 or 0, pointing toward the room center on that axis; 0 means the item
        // center is already level with the room center on that axis.
        int xStep = 0;

        if (itemCenter.x < roomCenter.x)
        {
            xStep = 1;
        }
        else if (itemCenter.x > roomCenter.x)
        {
            xStep = -1;
        }

        int zStep = 0;

        if (itemCenter.z < roomCenter.z)
        {
            zStep = 1;
        }
        else if (itemCenter.z > roomCenter.z)
        {
            zStep = -1;
        }

        ClampTestResult xTest = TestStepsToClamp(item, xStep, 0);
        ClampTestResult zTest = TestStepsToClamp(item, 0, zStep);
        ClampTestResult xzTest = TestStepsToClamp(item, xStep, zStep);

        // The fewest steps wins, and ties go to x first, then z, then the diagonal. For example
        // x=2, z=2, xz=2 picks x, while x=3, z=3, xz=2 picks xz.
        ClampTestResult finalTest = xzTest;

        if (zTest.steps <= finalTest.steps)
            finalTest = zTest;

        if (xTest.steps <= finalTest.steps)
            finalTest = xTest;

        // The chosen position is rounded to whole units so the item stays on the grid.
        item.transform.position = new Vector3(Mathf.RoundToInt(finalTest.finalPos.x), Mathf.RoundToInt(finalTest.finalPos.y), Mathf.RoundToInt(finalTest.finalPos.z));
        ItemPlacement.Instance.FurnitureChanged();
    }

    /// <summary>
    /// Samples each footprint corner half a unit inward, which is the center of the corner cell.
    /// For a footprint from x=0 to x=3, the samples fall at x=0.5 and x=2.5. Clamping is needed
    /// unless all four samples hit the grid.
    /// </summary>
    private bool IsClampNeeded()
    {
        float groundHeight = HouseController.Instance.CurrentRoom.GroundHeight();

        Vector3 topRight = new Vector3(boxCollider.bounds.max.x, groundHeight, boxCollider.bounds.max.z);
        Vector3 topLeft = new Vector3(boxCollider.bounds.min.x, groundHeight, boxCollider.bounds.max.z);
        Vector3 bottomLeft = new Vector3(boxCollider.bounds.min.x, groundHeight, boxCollider.bounds.min.z);
        Vector3 bottomRight = new Vector3(boxCollider.bounds.max.x, groundHeight, boxCollider.bounds.min.z);

        Collider grid = HouseController.Instance.CurrentRoom.Grid.GetComponent<Collider>();
        bool trInside = IsInside(grid, topRight + new Vector3(-0.5f, 0, -0.5f));
        bool tlInside = IsInside(grid, topLeft + new Vector3(0.5f, 0, -0.5f));
        bool brInside = IsInside(grid, bottomLeft + new Vector3(0.5f, 0, 0.5f));
        bool blInside = IsInside(grid, bottomRight + new Vector3(-0.5f, 0, 0.5f));

        if (trInside && tlInside && brInside && blInside)
            return false;

        return true;
    }

    /// <summary>
    /// Snaps the item to the room's closest drag position, then steps it by (xStep, 0, zStep) until
    /// all four inset corners are inside the grid. It restores the original position and returns
    /// the position it found and the loop count.
    /// </summary>
    private ClampTestResult TestStepsToClamp(Transform item, int xStep, int zStep)
    {
        Collider grid = HouseController.Instance.CurrentRoom.Grid.GetComponent<Collider>();

        Vector3 originPos = item.position;

        Vector3 closestPos = HouseController.Instance.CurrentRoom.GetClosestDragPos(item.position);
        item.position = new Vector3(Mathf.RoundToInt(closestPos.x), Mathf.RoundToInt(closestPos.y), Mathf.RoundToInt(closestPos.z));

        float groundHeight = HouseController.Instance.CurrentRoom.GroundHeight();
        Vector3 topRight = new Vector3(boxCollider.bounds.max.x, groundHeight, boxCollider.bounds.max.z);
        Vector3 topLeft = new Vector3(boxCollider.bounds.min.x, groundHeight, boxCollider.bounds.max.z);
        Vector3 bottomLeft = new Vector3(boxCollider.bounds.min.x, groundHeight, boxCollider.bounds.min.z);
        Vector3 bottomRight = new Vector3(boxCollider.bounds.max.x, groundHeight, boxCollider.bounds.min.z);

        bool trInside = IsInside(grid, topRight + new Vector3(-0.5f, groundHeight, -0.5f));
        bool tlInside = IsInside(grid, topLeft + new Vector3(0.5f, groundHeight, -0.5f));
        bool brInside = IsInside(grid, bottomLeft + new Vector3(0.5f, groundHeight, 0.5f));
        bool blInside = IsInside(grid, bottomRight + new Vector3(-0.5f, groundHeight, 0.5f));

        // Past 60 iterations the loop breaks before moving, so a search that never gets inside
        // reports 61 steps after 60 moves; a step of (0, 0) that is not inside always ends this
        // way.
        int safeLoopCount = 0;

        while (!(blInside && brInside && trInside && tlInside))
        {
            safeLoopCount += 1;

            if (safeLoopCount > 60)
            {
                break;
            }

            item.transform.position = item.transform.position + new Vector3(xStep, 0, zStep);
            topRight = new Vector3(boxCollider.bounds.max.x, groundHeight, boxCollider.bounds.max.z);
            topLeft = new Vector3(boxCollider.bounds.min.x, groundHeight, boxCollider.bounds.max.z);
            bottomLeft = new Vector3(boxCollider.bounds.min.x, groundHeight, boxCollider.bounds.min.z);
            bottomRight = new Vector3(boxCollider.bounds.max.x, groundHeight, boxCollider.bounds.min.z);

            trInside = IsInside(grid, topRight + new Vector3(-0.5f, 0, -0.5f));
            tlInside = IsInside(grid, topLeft + new Vector3(0.5f, 0, -0.5f));
            brInside = IsInside(grid, bottomLeft + new Vector3(0.5f, 0, 0.5f));
            blInside = IsInside(grid, bottomRight + new Vector3(-0.5f, 0, 0.5f));
        }

        Vector3 finalPos = item.transform.position;
        // Putting the item back means only ClampBounds commits a move.
        item.transform.position = originPos;

        return new ClampTestResult(finalPos, safeLoopCount);
    }

    /// <summary>
    /// Casts down from 0.5 units above the point, for up to 10 units, against the grid collider
    /// alone; the point counts as inside only if that collider lies below it.
    /// </summary>
    private static bool IsInside(Collider test, Vector3 point)
    {
        Vector3 pointUp = Vector3.down;

        Ray ray = new Ray(point + new Vector3(0f, 0.5f, 0f), pointUp);
        RaycastHit hit;
        bool inside = test.Raycast(ray, out hit, 10f);
        return inside;
    }

    /// <summary>
    /// Only FurnitureBuffer-layer colliders under a different parent are counted, which leaves out
    /// the item's own buffer. A suitcase parent always counts; in Edit mode, only other guides also
    /// in Edit mode count; in Purchase mode, every buffer counts. OnTriggerExit uses the same
    /// conditions so the count stays balanced, so a change on one side must be made on the other
    /// too.
    /// </summary>
    private void OnTriggerEnter(Collider collider)
    {
        if (collider.transform.parent != this.transform.parent && collider.gameObject.layer == LayerMask.NameToLayer(Utils.LayerMasks.FurnitureBuffer))
        {
            if (collider.transform.parent.gameObject.layer == LayerMask.NameToLayer(Utils.LayerMasks.Suitcase))
            {
                collisionCount++;
                Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().FurniturePurchasePopup.SetBuyButtonStatus(false);
                ItemPlacement.Instance.FurnitureChanged();
            }
            else if (itemPlacementMode == PlacementMode.Edit && collider.transform.parent.GetComponentInChildren<ItemPlacementGuide>() != null && collider.transform.parent.GetComponentInChildren<ItemPlacementGuide>().ItemPlacementMode == PlacementMode.Edit)
            {
                collisionCount++;
                Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().FurniturePurchasePopup.SetBuyButtonStatus(false);
                ItemPlacement.Instance.FurnitureChanged();
            }
            else if (itemPlacementMode == PlacementMode.Purchase)
            {
                collisionCount++;
                Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().FurniturePurchasePopup.SetBuyButtonStatus(false);
                ItemPlacement.Instance.FurnitureChanged();
            }
        }
    }

    /// <summary>
    /// The buy button is not re-enabled here; Update restores the finalise state once
    /// collisionCount returns to zero.
    /// </summary>
    private void OnTriggerExit(Collider collider)
    {
        if (collider.transform.parent != this.transform.parent && collider.gameObject.layer == LayerMask.NameToLayer(Utils.LayerMasks.FurnitureBuffer))
        {
            if (collider.transform.parent.gameObject.layer == LayerMask.NameToLayer(Utils.LayerMasks.Suitcase))
            {
                collisionCount--;
                ItemPlacement.Instance.FurnitureChanged();
            }
            else if (itemPlacementMode == PlacementMode.Edit)
            {
                var placementGuide = collider.transform.parent.GetComponentInChildren<ItemPlacementGuide>();
                if (placementGuide == null)
                    return;

                if (collider.transform.parent.GetComponentInChildren<ItemPlacementGuide>().ItemPlacementMode == PlacementMode.Edit)
                {
                    collisionCount--;
                    ItemPlacement.Instance.FurnitureChanged();
                }
            }
            else if (itemPlacementMode == PlacementMode.Purchase)
            {
                collisionCount--;
                ItemPlacement.Instance.FurnitureChanged();
            }
        }
    }

    /// <summary>
    /// The canvas was detached in Configure, so it is not a child of this guide and has to be
    /// destroyed separately.
    /// </summary>
    public void CleanUpSelf()
    {
        if (furniturePlacementCanvas != null)
        Destroy(furniturePlacementCanvas.gameObject);

        Destroy(gameObject);
    }

    /// <summary>
    /// Clears the count without touching the colours; Update picks up the change on the next frame.
    /// </summary>
    public void ResetCollisions()
    {
        collisionCount = 0;
    }

    /// <summary>
    /// Deactivates and reactivates the object in one call, which restarts its components;
    /// collisionCount is left unchanged.
    /// </summary>
    public void ToggleOffOn()
    {
        gameObject.SetActive(false);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Holds a candidate position from TestStepsToClamp and its loop count, which ClampBounds
    /// compares to choose a direction.
    /// </summary>
    private struct ClampTestResult
    {
        public Vector3 finalPos;
        public int steps;

        public ClampTestResult(Vector3 finalPos, int steps)
        {
            this.finalPos = finalPos;
            this.steps = steps;
        }

        public override string ToString()
        {
            return $"Steps: {steps}. Final Pos: {finalPos}";
        }
    }

    /// <summary>
    /// Purchase is used for new items, which get a translucent preview, a search for a free spot
    /// and all buffer overlaps counted. Edit is used for existing items, which can show the
    /// move-to-storage button and count only suitcases and other edit-mode guides.
    /// </summary>
    public enum PlacementMode
    {
        Purchase,
        Edit
    }
}

/*
 * Represents a cart that AI agents drag across the grid, drawn as a sprite-sheet animation chosen
 * from its facing and from how full its owner's inventory is. Its state is saved as CartSaveData
 * and restored in three passes: LoadSaveData copies the cart's own fields, BindSaveData looks up
 * the owning NPC by ID, and AfterLoadingFinished builds the clip dictionaries and draws the cart.
 * While the cart is dragged, OnDraggedMovement moves it, sets its rotation, opens doors it rolls
 * onto and redraws it, and OnNoDraggedMovement stops the animation. The rotation string and the
 * fill index are joined into state keys, which must match the keys built by the two clip
 * factories.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CartSaveData : IDBItemSaveData
{
    public int id;
    public Vector3 position;
    //owner
    public int ownerID;
    /// <summary>
    /// Rotation key prefix such as "R0" or "R270", which starts every animation state name.
    /// </summary>
    public string rotation;
    public bool moving;
    public bool resetAnimatorFlag;

    public int GetNumID()
    {
        return id;
    }
}

public class Cart : MonoBehaviour, IAIDraggable, ISerializable, IDBItem
{
    public int id;
    /// <summary>
    /// The cell the cart occupies, always kept with z set to 0.
    /// </summary>
    private Vector3Int posInGrid;
    public ActiveNPC owner;

    public AudioPlayer audioPlayer;

    private string rotation;
    private bool moving;
    /// <summary>
    /// Set while a resource sprite is shown, so that the next animated refresh restarts both
    /// animators at frame 0.
    /// </summary>
    private bool resetAnimatorFlag;

    /// <summary>
    /// When this is not null, a static sprite for the carried resource replaces the fill animation.
    /// TestForResourceSprite sets it.
    /// </summary>
    private Sprite resourceSprite;

    [SerializeField]
    private SelectionHighlight selectionHighlight;
    [SerializeField]
    private SpritesheetAnimator cartAnimator;
    [SerializeField]
    private SpritesheetAnimator shadowAnimator;
    [SerializeField]
    private SpriteAnimationByVariationRotation[] cartAnimations;
    [SerializeField]
    private SpriteAnimationByVariationRotation[] shadowAnimations;

    private void Awake()
    {
        // The cart starts facing R0 and standing still, with no resource sprite. Clips are not
        // registered until AfterLoadingFinished.
        selectionHighlight.SetTargetSize(new Vector2(1, 1));
        rotation = "R0";
        resetAnimatorFlag = false;
        ToggleMoving(false);
        resourceSprite = null;
    }

    public ISerializableItem Serialize()
    {
        CartSaveData data = new CartSaveData();
        data.id = id;
        data.position = this.transform.position;
        data.rotation = rotation;
        data.moving = moving;
        data.resetAnimatorFlag = resetAnimatorFlag;

        // owner
        if (owner != null)
        {
            data.ownerID = owner.GetNumID();
        }
        else
        {
            // -1 marks a cart with no owner, which is the value BindSaveData tests for.
            data.ownerID = -1;
        }

        return data;
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        // Only the cart's own fields are restored here. The owner reference is resolved later by
        // BindSaveData, by ID from the active NPC database.
        CartSaveData typedSaveData = (CartSaveData)saveData;
        rotation = typedSaveData.rotation;
        this.transform.position = typedSaveData.position;
        id = typedSaveData.id;
        moving = typedSaveData.moving;
        resetAnimatorFlag = typedSaveData.resetAnimatorFlag;
        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        CartSaveData typedSaveData = (CartSaveData)saveData;
        if (typedSaveData.ownerID != -1)
        {
            owner = NPCManager.instance.activeNPCDB.GetItemByID(typedSaveData.ownerID);
        }
        yield break;
    }

    private bool hasExecutedAfterLoadingFinished = false;
    public IEnumerator AfterLoadingFinished()
    {
        // This guard stops repeated calls from registering the clips again.
        if (hasExecutedAfterLoadingFinished) { yield break; }
        hasExecutedAfterLoadingFinished = true;

        // Clips must be registered before RefreshVisuals, because it selects states by key from
        // these dictionaries. The resource sprite is tested first because it decides which branch
        // RefreshVisuals takes.
        cartAnimator.SetAnimationClips(CreateCartAnimationClips(), 13);
        shadowAnimator.SetAnimationClips(CreateShadowAnimationClips(), 12);
        TestForResourceSprite();
        RefreshVisuals();

        yield break;
    }

    public void RefreshVisuals()
    {
        // A carried resource sprite takes priority over the fill animation. Both animators stop,
        // the cart shows the static sprite and the shadow is cleared. The flag then makes the next
        // animated refresh start at frame 0.
        if (resourceSprite != null)
        {
            cartAnimator.ToggleAnimation(false);
            shadowAnimator.ToggleAnimation(false);
            cartAnimator.spriteRenderer.sprite = resourceSprite;
            shadowAnimator.spriteRenderer.sprite = null;

            resetAnimatorFlag = true;
            return;
        }

        // Figure out which sprite to display
        float cartPercentage = Utils.GetCartFilledPercentage(owner.AIAgent.GetInventory(), GameManager.instance.gameSettings.inventoryCartFilledWeight);
        // The fill fraction is split into equal bands, one per cart animation. With 4 animations
        // each band is 0.25, so a fill of 0.6 gives 2.4 and index 2, while a full cart gives 4,
        // which is clamped to 3.
        float increment = 1.0f / cartAnimations.Length;
        int index = Mathf.Clamp((int)(cartPercentage / increment), 0, cartAnimations.Length - 1);

        // Keys such as "R90A2" and "R90S2" match those built by the clip factories. The shadow
        // reuses the cart's index, so shadowAnimations needs an entry for each cart index.
        cartAnimator.SetState(rotation + "A" + index.ToString());
        shadowAnimator.SetState(rotation + "S" + index.ToString());

        if (resetAnimatorFlag)
        {
            cartAnimator.SetFrame(0);
            shadowAnimator.SetFrame(0);
            resetAnimatorFlag = false;
        }

        // The animation plays only while the cart is being moved, and otherwise the current frame
        // holds.
        if (moving)
        {
            cartAnimator.ToggleAnimation(true);
            shadowAnimator.ToggleAnimation(true);
        }
        else
        {
            cartAnimator.ToggleAnimation(false);
            shadowAnimator.ToggleAnimation(false);
        }
    }


    public void TestForResourceSprite()
    {
        resourceSprite = Utils.GetCartResourceSprite(owner.AIAgent.GetInventory());
    }

    /// <summary>
    /// Each entry adds four keys, one per rotation, for example "R0A0" through "R270A0" for entry
    /// 0. Only the first variation of each entry is used.
    /// </summary>
    public Dictionary<string, SpritesheetAnimation> CreateCartAnimationClips()
    {
        Dictionary<string, SpritesheetAnimation> animationClips = new Dictionary<string, SpritesheetAnimation>();
        for (int i = 0; i < cartAnimations.Length; i++)
        {
            animationClips.Add("R0A" + i.ToString(), cartAnimations[i].spriteAnimationByVariationRotations[0].animationR0);
            animationClips.Add("R90A" + i.ToString(), cartAnimations[i].spriteAnimationByVariationRotations[0].animationR90);
            animationClips.Add("R180A" + i.ToString(), cartAnimations[i].spriteAnimationByVariationRotations[0].animationR180);
            animationClips.Add("R270A" + i.ToString(), cartAnimations[i].spriteAnimationByVariationRotations[0].animationR270);
        }
        return animationClips;
    }

    /// <summary>
    /// Uses the same layout as the cart clips, but with "S" in the key, for example "R180S1".
    /// </summary>
    public Dictionary<string, SpritesheetAnimation> CreateShadowAnimationClips()
    {
        Dictionary<string, SpritesheetAnimation> animationClips = new Dictionary<string, SpritesheetAnimation>();
        for (int i = 0; i < shadowAnimations.Length; i++)
        {
            animationClips.Add("R0S" + i.ToString(), shadowAnimations[i].spriteAnimationByVariationRotations[0].animationR0);
            animationClips.Add("R90S" + i.ToString(), shadowAnimations[i].spriteAnimationByVariationRotations[0].animationR90);
            animationClips.Add("R180S" + i.ToString(), shadowAnimations[i].spriteAnimationByVariationRotations[0].animationR180);
            animationClips.Add("R270S" + i.ToString(), shadowAnimations[i].spriteAnimationByVariationRotations[0].animationR270);
        }
        return animationClips;
    }

    public string GetState()
    {
        return null;
    }



    // Drag
    public bool CanDrag()
    {
        return true;
    }
    public void StartDragging(AIAgent agent)
    {

    }
    public void StopDragging()
    {
        // Ending a drag deletes the cart: it is removed from the cart database and its GameObject
        // is destroyed.
        Remove();
    }
    public void SetPositionByGrid(Vector3Int posInGrid)
    {
        this.posInGrid = posInGrid;
        this.posInGrid.z = 0;
        transform.position = WorldManager.instance.worldGrid.GetCellCenterLocal(posInGrid);
        // The z value is taken from y minus 0.5, so the cart's depth follows its row.
        transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.y - 0.5f);
    }
    public void OnNoDraggedMovement()
    {
        ToggleMoving(false);
        RefreshVisuals();
    }
    public void OnDraggedMovement(Vector3 previousPos, Vector3 nextPos)
    {
        Vector3 currPos = this.transform.position;

        // The next position comes from Utils with factor 0.7, based on the path from previousPos
        // to nextPos. The rotation is then chosen by comparing that position with the current one.
        Vector3 pos = Utils.GetDraggablePosOnMovement(0.7f, this.transform.position, previousPos, nextPos);
        // Same x with a lower y gives R0, and same x with a higher y gives R180. Otherwise a
        // larger x gives R90, and every other case gives R270, including no movement at all.
        if (pos.x == currPos.x && pos.y < currPos.y)
        {
            // up
            rotation = "R0";
        }
        else if (pos.x == currPos.x && pos.y > currPos.y)
        {
            // down
            rotation = "R180";
        }
        else if (pos.x > currPos.x)
        {
            // right
            rotation = "R90";
        }
        else
        {
            //left
            rotation = "R270";
        }
        transform.position = pos;
        ToggleMoving(true);

        // Checks the cell under the new position. Bounds are tested first, so mapData is only
        // indexed inside the map, and a structure there whose behavior is a door gets opened.
        posInGrid = WorldManager.instance.worldGrid.WorldToCell(transform.position);
        posInGrid.z = 0;
        if (WorldManager.IsWithinMapBoundaries(posInGrid) && WorldManager.instance.mapData[posInGrid.x, posInGrid.y].structure != null)
        {
            StructureBehavior.DoorBehavior door = WorldManager.instance.mapData[posInGrid.x, posInGrid.y].structure.GetStructureBehavior() as StructureBehavior.DoorBehavior;
            if (door != null)
            {
                door.Open();
            }
        }

        RefreshVisuals();
    }
    private void ToggleMoving(bool val)
    {
        if (moving != val)
        {
            moving = val;
        }
    }


    public string GetID()
    {
        // Returns a prefixed string ID; for example, id 7 gives "CA_7".
        return "CA_" + id.ToString();
    }
    public int GetNumID()
    {
        return id;
    }

    public void OnPrepareDestroyDBItem()
    {
    }

    public void OnDestroyDBItem()
    {
    }

    public void Spawn()
    {

    }

    public void Remove()
    {
        EconomyManager.instance.cartDB.RemoveFromDB(id);
        Destroy(this.gameObject);
    }


    /// <summary>
    /// Unity calls this in the editor when the component's values change, and it runs the
    /// conversion on every cart and shadow animation entry.
    /// </summary>
    private void OnValidate()
    {
        for (int i = 0; i < cartAnimations.Length; i++)
        {
            cartAnimations[i].OnValidateConversion();
        }
        for (int i = 0; i < shadowAnimations.Length; i++)
        {
            shadowAnimations[i].OnValidateConversion();
        }
    }
}

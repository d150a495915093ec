/*
 * Animates a felled tree tipping over to a random side and destroys it once it is nearly flat.
 * Spawn must be called first: it assigns the sprite and mask, sets the sort order, picks a side
 * and starts the fall. Update then multiplies the angle each frame.
 */
using UnityEngine;

public class FallingTree : MonoBehaviour
{
    float rotation = 0.01f;
    public SpriteRenderer treeSprite;
    public SpriteMask treeMask;
    bool falling = false;
    bool left = false;

    public void Spawn(Sprite treeSprite, Sprite treeMask)
    {
        this.treeSprite.sprite = treeSprite;
        this.treeMask.sprite = treeMask;

        this.treeSprite.sortingLayerName = "Content";
        this.treeSprite.sortingOrder = 13;

        if (Random.value < 0.5f)
        {
            left = true;
        }

        falling = true;
    }

    private void Update()
    {
        if (falling)
        {
            // The angle grows per frame, not per second, scaled by game speed. At a multiplier of
            // 1 it goes 0.01, 0.011 and so on, and reaches 85 degrees after about 95 frames.
            rotation = rotation * Mathf.Pow(1.1f, GameManager.instance.GetGameSpeedMultiplierBySpeedLvl());
            if (left)
            {
                this.transform.localEulerAngles = new Vector3(0f, 0f, rotation);
            }
            else
            {
                this.transform.localEulerAngles = new Vector3(0f, 0f, -rotation);
            }

            // The tree is removed at 85 degrees, before it lies fully flat.
            if (90f - rotation <= 5f)
            {
                Destroy(this.gameObject);
            }
        }
    }
}

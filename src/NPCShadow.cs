/*
 * Swaps an NPC's shadow sprite to match its age group and facing rotation, choosing from eight
 * sprites assigned in the inspector.
 */
using UnityEngine;

public class NPCShadow : MonoBehaviour
{
    /// <summary>
    /// One sprite for each of the four rotations (0, 90, 180 and 270) and each of the two age
    /// groups. They are named R&lt;angle&gt;_&lt;age&gt;.
    /// </summary>
    public Sprite R0_Adult;
    public Sprite R90_Adult;
    public Sprite R180_Adult;
    public Sprite R270_Adult;
    public Sprite R0_Young;
    public Sprite R90_Young;
    public Sprite R180_Young;
    public Sprite R270_Young;
    /// <summary>
    /// Renderer whose sprite is replaced; it must be assigned before SetShadow is called.
    /// </summary>
    public SpriteRenderer spriteRenderer;

    /// <summary>
    /// r must be exactly 0, 90, 180 or 270. Any other value, such as 45, -90 or 360, returns
    /// without changing the current sprite.
    /// </summary>
    public void SetShadow(NPCAgeGroup ageGroup, int r)
    {
        if (ageGroup == NPCAgeGroup.Young)
        {
            if (r==0)
            {
                this.spriteRenderer.sprite = this.R0_Young;
                return;
            }
            if (r == 90)
            {
                this.spriteRenderer.sprite = this.R90_Young;
                return;
            }
            if (r == 180)
            {
                this.spriteRenderer.sprite = this.R180_Young;
                return;
            }
            if (r == 270)
            {
                this.spriteRenderer.sprite = this.R270_Young;
                return;
            }
        }
        else
        {
            if (r == 0)
            {
                this.spriteRenderer.sprite = this.R0_Adult;
                return;
            }
            if (r == 90)
            {
                this.spriteRenderer.sprite = this.R90_Adult;
                return;
            }
            if (r == 180)
            {
                this.spriteRenderer.sprite = this.R180_Adult;
                return;
            }
            if (r == 270)
            {
                this.spriteRenderer.sprite = this.R270_Adult;
                return;
            }
        }
    }
}

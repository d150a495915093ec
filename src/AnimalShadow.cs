/*
 * Holds a shadow sprite set and swaps the renderer's sprite among four rotated variants by index.
 * Initialize must run before SetShadow, because SetShadow reads sprites from the stored
 * collection.
 */
using UnityEngine;

public class AnimalShadow : MonoBehaviour
{
    public AnimalShadowCollection shadowCollection;
    public SpriteRenderer spriteRenderer;

    public void Initialize(AnimalShadowCollection shadowCollection)
    {
        this.shadowCollection = shadowCollection;
    }

    public void SetShadow(int i)
    {
        // Indices 0 to 3 select R0, R90, R180 and R270 in that order; any other value leaves the
        // current sprite unchanged.
        if (i == 0)
        {
            this.spriteRenderer.sprite = this.shadowCollection.R0Shadow;
        }
        else if (i == 1)
        {
            this.spriteRenderer.sprite = this.shadowCollection.R90Shadow;
        }
        else if (i == 2)
        {
            this.spriteRenderer.sprite = this.shadowCollection.R180Shadow;
        }
        else if (i == 3)
        {
            this.spriteRenderer.sprite = this.shadowCollection.R270Shadow;
        }
    }
}

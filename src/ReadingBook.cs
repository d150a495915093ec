/*
 * Shows a reading book sprite matching a rotation in degrees, and hides it again.
 */
using UnityEngine;

public class ReadingBook : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    public Sprite R0;
    public Sprite R90;
    public Sprite R180;
    public Sprite R270;

    public void Awake()
    {
        // Sorting layer and order are fixed once at startup.
        spriteRenderer.sortingLayerName = "Content";
        spriteRenderer.sortingOrder = 13;
    }

    public void ToggleOnReading(int r)
    {
        // Default offset of -0.001 on local z; only the 180 case moves it to +0.001.
        transform.localPosition = new Vector3(0, 0, -0.001f);
        if (r == 0)
        {
            spriteRenderer.sprite = R0;
        }
        else if (r == 90)
        {
            spriteRenderer.sprite = R90;
        }
        else if (r == 180)
        {
            spriteRenderer.sprite = R180;
            transform.localPosition = new Vector3(0, 0, 0.001f);
        }
        else
        {
            // Any value other than 0, 90 or 180 falls through to the 270 sprite.
            spriteRenderer.sprite = R270;
        }
        gameObject.SetActive(true);
    }

    public void ToggleOffReading()
    {
        gameObject.SetActive(false);
    }
}

/*
 * Loops a sprite animation on an image, advancing one frame each time secondsOnEachFrame has
 * passed and wrapping back to the first frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingCampfire : MonoBehaviour
{
    public Image image;
    public Sprite[] animation;

    public float secondsOnEachFrame;

    private int i;
    private float timer;

    private void Awake()
    {
        i = 0;
        timer = 0f;

        image.sprite = animation[0];
    }

    private void Update()
    {
        timer += Time.deltaTime;
        if(timer > secondsOnEachFrame)
        {
            // Keeps the leftover time, so 0.13 s with 0.1 s frames leaves 0.03 s; at most one
            // frame advances per Update.
            timer = timer % secondsOnEachFrame;
            i++;
            if(i >= animation.Length)
            {
                i = 0;
            }

            image.sprite = animation[i];
        }
    }
}

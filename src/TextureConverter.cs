using UnityEngine;

public static class TextureConverter
{
    /// <summary>
    /// Returns a new texture for a sprite narrower than its texture, otherwise the sprite's own
    /// texture, which callers then share.
    /// </summary>
    public static Texture2D TextureFromSprite(Sprite sprite)
    {
        // Only width is compared; a sprite of full width but smaller height returns the whole
        // texture.
        if (sprite.rect.width != sprite.texture.width)
        {
            //Since the sprite is atlased, we need to copy the texture pixels to a new texture to resize it
            Texture2D newText = new Texture2D((int)sprite.rect.width, (int)sprite.rect.height);
            Color[] newColors = sprite.texture.GetPixels((int)sprite.textureRect.x, (int)sprite.textureRect.y, (int)sprite.textureRect.width, (int)sprite.textureRect.height);
            newText.SetPixels(newColors);
            newText.Apply();
            return newText;
        }
        else
        {
            return sprite.texture;
        }
    }
}

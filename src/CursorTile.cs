/*
 * Supplies the sprite for a cursor tile. When rotatable, it takes the first key frame of the
 * animation for the current variation and rotation from the shared sprite set; otherwise it uses
 * the tile's own sprite. Colour, transform, object and flags are copied straight from the tile.
 */
using UnityEngine.Tilemaps;

/// <summary>
/// Class that calculates clients cursor look.
/// </summary>
[UnityEngine.CreateAssetMenu(fileName = "CursorTile", menuName = "Tiles/Cursor Tile", order = 5)]
public class CursorTile : UnityEngine.Tilemaps.Tile
{
    public SpriteAnimationByVariationRotation sprites;

    public int rotation = 0;
    public bool rotatable = false;
    
    public int visualVariation = 0;
    public override void GetTileData(UnityEngine.Vector3Int location, ITilemap tilemap, ref UnityEngine.Tilemaps.TileData tileData)
    {
        tileData.color = color;
        tileData.transform = transform;
        tileData.gameObject = gameObject;
        tileData.flags = flags;

        // Only the exact values 0, 90, 180 and 270 pick a sprite, and any other rotation assigns
        // none here. visualVariation must be a valid index into the variation list.
        if (rotatable)
        {
            switch (rotation)
            {
                case 0:
                    tileData.sprite = sprites.spriteAnimationByVariationRotations[visualVariation].animationR0.keyFrames[0];
                    break;
                case 90:
                    tileData.sprite = sprites.spriteAnimationByVariationRotations[visualVariation].animationR90.keyFrames[0];
                    break;
                case 180:
                    tileData.sprite = sprites.spriteAnimationByVariationRotations[visualVariation].animationR180.keyFrames[0];
                    break;
                case 270:
                    tileData.sprite = sprites.spriteAnimationByVariationRotations[visualVariation].animationR270.keyFrames[0];
                    break;
                default:
                    break;
            }
        }
        else
        {
            tileData.sprite = sprite;
        }
    }

    /// <summary>
    /// Unity calls this in the editor when the asset's values change, so the sprite set's
    /// OnValidateConversion runs on every edit.
    /// </summary>
    private void OnValidate()
    {
        sprites.OnValidateConversion();
    }
}

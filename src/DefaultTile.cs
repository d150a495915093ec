/*
 * Plain tile asset with no custom behaviour, created from the Tiles menu.
 */
using UnityEngine.Tilemaps;

[UnityEngine.CreateAssetMenu(fileName = "DefaultTile", menuName = "Tiles/DefaultTile", order = 7)]
public class DefaultTile : UnityEngine.Tilemaps.Tile
{
    public DefaultTile()
    {
    }
}

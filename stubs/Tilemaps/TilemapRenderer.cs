// Stand-in for Unity's UnityEngine.Tilemaps.TilemapRenderer (Unity is not on this machine): nothing
// is drawn; the renderer settings (sorting layer and order, material) are kept by Renderer.
namespace UnityEngine.Tilemaps
{
    public class TilemapRenderer : Renderer
    {
    }
}

// Stand-in for Unity's UnityEngine.Renderer, SpriteRenderer and SpriteMask (Unity is not on this
// machine): nothing is drawn; a renderer keeps its material, sorting and sprite settings.
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material assignedMaterial;

        // A copy of this renderer (Instantiate) makes its own instance of the material again.
        [System.NonSerialized]
        bool materialIsInstance;

        /// <summary>
        /// As in Unity, the first read gives this renderer its own copy of the assigned material,
        /// so that changes made through it touch no other renderer.
        /// </summary>
        public Material material
        {
            get
            {
                if (!materialIsInstance && assignedMaterial != null)
                {
                    assignedMaterial = new Material(assignedMaterial) { name = assignedMaterial.name + " (Instance)" };
                    materialIsInstance = true;
                }
                return assignedMaterial;
            }
            set
            {
                assignedMaterial = value;
                materialIsInstance = false;
            }
        }

        public int sortingOrder { get; set; }

        public string sortingLayerName { get; set; } = "Default";
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        /// <summary>The drawn size in world units, used by the sliced and tiled draw modes.</summary>
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }
    }
}

// Stand-in for Unity's UnityEngine.Sprite (Unity is not on this machine): a rectangle of a
// texture with a pivot and a pixels-per-unit scale, as Sprite.Create makes it.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        Sprite() { }

        /// <summary>pivot is given relative to the rect: (0.5, 0.5) is its centre.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
            };

        public Texture2D texture { get; private set; }

        /// <summary>The sprite's area of its texture, in pixels.</summary>
        public Rect rect { get; private set; }

        /// <summary>The area in the texture; the same as rect, as sprites here are not packed in atlases.</summary>
        public Rect textureRect => rect;

        /// <summary>The pivot in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get; private set; }

        public float pixelsPerUnit { get; private set; }

        /// <summary>The sprite's box in world units around its pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector2 size = new Vector2(rect.width, rect.height) / pixelsPerUnit;
                Vector2 center = size / 2f - pivot / pixelsPerUnit;
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0f));
            }
        }
    }
}

// Stand-in for Unity's UnityEngine.Cursor, CursorMode and CursorLockMode (Unity is not on this machine).
// Nothing is drawn: the lock state and the cursor image are only kept. (src has its own global class
// Cursor too; its callers name this one as UnityEngine.Cursor.)
namespace UnityEngine
{
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;

        /// <summary>The cursor image last set, or null for the system's.</summary>
        internal static Texture2D texture { get; private set; }

        internal static Vector2 hotspot { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Cursor.texture = texture;
            Cursor.hotspot = hotspot;
        }
    }

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }
}

// Stand-in for Unity's UnityEngine.InputSystem.EnhancedTouch.EnhancedTouchSupport (Unity's Input System
// package is not on this machine). src only imports the EnhancedTouch namespace and reads no touch, so
// this holds just whether touch support was switched on.
namespace UnityEngine.InputSystem.EnhancedTouch
{
    public static class EnhancedTouchSupport
    {
        public static bool enabled { get; private set; }

        public static void Enable()
        {
            enabled = true;
        }

        public static void Disable()
        {
            enabled = false;
        }
    }
}

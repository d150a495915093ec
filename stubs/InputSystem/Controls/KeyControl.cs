// Stand-in for Unity's UnityEngine.InputSystem.Controls.KeyControl (Unity's Input System package is not
// on this machine): a key of the keyboard.
namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl : ButtonControl
    {
        internal KeyControl(string name, string path, string displayName)
            : base(name, path, "Key", displayName, null)
        {
        }
    }
}

// Stand-in for Unity's UnityEngine.InputSystem.Controls.ButtonControl (Unity's Input System package is
// not on this machine): a control of layout "Button", such as a mouse button.
namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        internal ButtonControl(string name, string path, string layout, string displayName, string shortDisplayName)
            : base(name, path, layout, displayName, shortDisplayName)
        {
        }
    }
}

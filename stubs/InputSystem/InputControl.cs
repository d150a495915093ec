// Stand-in for Unity's UnityEngine.InputSystem.InputControl (Unity's Input System package is not on this
// machine). There are no devices here: a control stands for one control of the Keyboard or Mouse layout
// (see Layouts/InputControlLayout.cs) and is what InputAction.controls resolves a binding's path to.
namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        internal InputControl(string name, string path, string layout, string displayName, string shortDisplayName)
        {
            this.name = name;
            this.path = path;
            this.layout = layout;
            this.displayName = displayName;
            this.shortDisplayName = shortDisplayName;
        }

        internal string name { get; }

        /// <summary>Path of the control in binding form, e.g. "&lt;Keyboard&gt;/escape".</summary>
        internal string path { get; }

        internal string layout { get; }

        internal string shortDisplayName { get; }

        public string displayName { get; }

        public override string ToString() => path;
    }
}

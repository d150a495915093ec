// Stand-in for Unity's UnityEngine.InputSystem.Layouts.InputControlLayout (Unity's Input System package
// is not on this machine). Unity reads device layouts from its device descriptions; here the layouts of
// the two devices that the project's bindings name, Keyboard and Mouse, are written out: each control's
// name, its own layout ("Key", "Button", "Axis", "Vector2") and its display names.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Layouts
{
    public class InputControlLayout
    {
        internal sealed class ControlItem
        {
            public string name;
            public string layout;
            public string displayName;
            public string shortDisplayName;
        }

        static readonly Dictionary<string, InputControlLayout> s_Layouts = CreateLayouts();

        readonly Dictionary<string, ControlItem> controls = new Dictionary<string, ControlItem>(StringComparer.OrdinalIgnoreCase);

        internal string name { get; }

        InputControlLayout(string name)
        {
            this.name = name;
        }

        /// <summary>The layout of the given name (case ignored), or null when it is not one of the known devices.</summary>
        internal static InputControlLayout Find(string layoutName)
        {
            if (string.IsNullOrEmpty(layoutName))
                return null;
            s_Layouts.TryGetValue(layoutName, out InputControlLayout layout);
            return layout;
        }

        /// <summary>The control at the given path inside the device ("escape", "scroll/y"), or null.</summary>
        internal ControlItem FindControl(string controlPath)
        {
            if (string.IsNullOrEmpty(controlPath))
                return null;
            controls.TryGetValue(controlPath, out ControlItem item);
            return item;
        }

        /// <summary>
        /// Whether a control of layout <paramref name="controlLayout"/> can serve where
        /// <paramref name="expectedLayout"/> is expected: a key is a button, a button is an axis.
        /// </summary>
        internal static bool IsCompatible(string controlLayout, string expectedLayout)
        {
            if (string.IsNullOrEmpty(expectedLayout))
                return true;
            if (string.Equals(controlLayout, expectedLayout, StringComparison.OrdinalIgnoreCase))
                return true;
            bool isButton = controlLayout == "Key" || controlLayout == "Button";
            if (string.Equals(expectedLayout, "Button", StringComparison.OrdinalIgnoreCase))
                return isButton;
            if (string.Equals(expectedLayout, "Axis", StringComparison.OrdinalIgnoreCase))
                return isButton || controlLayout == "Axis";
            return false;
        }

        void Add(string controlName, string layout, string displayName = null, string shortDisplayName = null)
        {
            controls[controlName] = new ControlItem
            {
                name = controlName,
                layout = layout,
                displayName = displayName ?? InputControlPath.ToDisplayName(controlName),
                shortDisplayName = shortDisplayName
            };
        }

        static Dictionary<string, InputControlLayout> CreateLayouts()
        {
            var keyboard = new InputControlLayout("Keyboard");
            for (char c = 'a'; c <= 'z'; c++)
                keyboard.Add(c.ToString(), "Key");
            for (char c = '0'; c <= '9'; c++)
                keyboard.Add(c.ToString(), "Key");
            for (int i = 1; i <= 12; i++)
                keyboard.Add("f" + i, "Key");
            foreach (string key in new[]
            {
                "space", "enter", "tab", "escape", "backspace", "delete", "insert", "home", "end", "pageUp", "pageDown",
                "leftArrow", "rightArrow", "upArrow", "downArrow", "leftShift", "rightShift", "leftCtrl", "rightCtrl",
                "leftAlt", "rightAlt", "leftMeta", "rightMeta", "contextMenu", "capsLock", "numLock", "scrollLock",
                "printScreen", "pause", "numpadEnter", "numpadDivide", "numpadMultiply", "numpadPlus", "numpadMinus",
                "numpadPeriod", "numpadEquals", "numpad0", "numpad1", "numpad2", "numpad3", "numpad4", "numpad5",
                "numpad6", "numpad7", "numpad8", "numpad9"
            })
                keyboard.Add(key, "Key");
            keyboard.Add("backquote", "Key", "`");
            keyboard.Add("quote", "Key", "'");
            keyboard.Add("semicolon", "Key", ";");
            keyboard.Add("comma", "Key", ",");
            keyboard.Add("period", "Key", ".");
            keyboard.Add("slash", "Key", "/");
            keyboard.Add("backslash", "Key", "\\");
            keyboard.Add("leftBracket", "Key", "[");
            keyboard.Add("rightBracket", "Key", "]");
            keyboard.Add("minus", "Key", "-");
            keyboard.Add("equals", "Key", "=");

            var mouse = new InputControlLayout("Mouse");
            mouse.Add("leftButton", "Button", "Left Button", "LMB");
            mouse.Add("rightButton", "Button", "Right Button", "RMB");
            mouse.Add("middleButton", "Button", "Middle Button", "MMB");
            mouse.Add("forwardButton", "Button", "Forward");
            mouse.Add("backButton", "Button", "Back");
            mouse.Add("position", "Vector2");
            mouse.Add("delta", "Vector2");
            mouse.Add("scroll", "Vector2", "Scroll Wheel");
            // The vertical axis of the wheel is what turning the wheel moves.
            mouse.Add("scroll/y", "Axis", "Scroll Wheel");

            return new Dictionary<string, InputControlLayout>(StringComparer.OrdinalIgnoreCase)
            {
                { keyboard.name, keyboard },
                { mouse.name, mouse }
            };
        }
    }
}

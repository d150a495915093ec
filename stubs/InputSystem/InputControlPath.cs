// Helper of the Input System stand-in (Unity's Input System package is not on this machine): reads
// binding paths such as "<Keyboard>/escape" or "/Mouse/leftButton", gives their readable form
// ("Escape", "LMB") and resolves them to the controls of the Keyboard and Mouse layouts.
// src calls none of Unity's InputControlPath members, so this one is internal.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Layouts;

namespace UnityEngine.InputSystem
{
    internal static class InputControlPath
    {
        static readonly Dictionary<string, InputControl> s_Controls = new Dictionary<string, InputControl>();

        /// <summary>
        /// Splits "&lt;Keyboard&gt;/escape" or "/Keyboard/escape" into the device layout ("Keyboard") and the
        /// path of the control inside it ("escape"). False for anything else, e.g. a composite's name.
        /// </summary>
        internal static bool TryParse(string path, out string deviceLayout, out string controlPath)
        {
            deviceLayout = null;
            controlPath = null;
            if (string.IsNullOrEmpty(path))
                return false;
            int slash;
            if (path[0] == '<')
            {
                int close = path.IndexOf('>');
                if (close < 2 || close + 1 >= path.Length || path[close + 1] != '/')
                    return false;
                deviceLayout = path.Substring(1, close - 1);
                slash = close + 1;
            }
            else if (path[0] == '/')
            {
                slash = path.IndexOf('/', 1);
                if (slash < 2)
                    return false;
                deviceLayout = path.Substring(1, slash - 1);
            }
            else
            {
                return false;
            }
            controlPath = path.Substring(slash + 1);
            return controlPath.Length > 0;
        }

        /// <summary>"leftShift" gives "Left Shift", "f5" gives "F5", "scroll/y" gives "Scroll Y".</summary>
        internal static string ToDisplayName(string controlPath)
        {
            var text = new StringBuilder();
            foreach (string part in controlPath.Split('/'))
            {
                for (int i = 0; i < part.Length; i++)
                {
                    char c = part[i];
                    bool wordStart = i == 0 || (char.IsUpper(c) && !char.IsUpper(part[i - 1]));
                    if (wordStart && text.Length > 0)
                        text.Append(' ');
                    text.Append(wordStart ? char.ToUpperInvariant(c) : c);
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// Readable form of a binding path: the control's display name (its short one, such as "LMB", when
        /// <paramref name="useShortNames"/> and there is one). An empty path gives an empty string.
        /// </summary>
        internal static string ToHumanReadableString(string path, out string deviceLayoutName, out string controlPath, bool useShortNames)
        {
            deviceLayoutName = null;
            controlPath = null;
            if (string.IsNullOrEmpty(path))
                return string.Empty;
            if (!TryParse(path, out string layoutName, out string control))
                return path;

            InputControlLayout layout = InputControlLayout.Find(layoutName);
            InputControlLayout.ControlItem item = layout?.FindControl(control);
            deviceLayoutName = layout?.name ?? layoutName;
            controlPath = item?.name ?? control;
            if (item == null)
                return ToDisplayName(control);
            if (useShortNames && !string.IsNullOrEmpty(item.shortDisplayName))
                return item.shortDisplayName;
            return item.displayName;
        }

        /// <summary>The control the path names, or null when it names no control of the known layouts.</summary>
        internal static InputControl TryFindControl(string path)
        {
            if (!TryParse(path, out string layoutName, out string control))
                return null;
            InputControlLayout layout = InputControlLayout.Find(layoutName);
            InputControlLayout.ControlItem item = layout?.FindControl(control);
            if (item == null)
                return null;

            string canonical = "<" + layout.name + ">/" + item.name;
            if (!s_Controls.TryGetValue(canonical, out InputControl result))
            {
                if (item.layout == "Key")
                    result = new KeyControl(item.name, canonical, item.displayName);
                else if (item.layout == "Button")
                    result = new ButtonControl(item.name, canonical, item.layout, item.displayName, item.shortDisplayName);
                else
                    result = new InputControl(item.name, canonical, item.layout, item.displayName, item.shortDisplayName);
                s_Controls.Add(canonical, result);
            }
            return result;
        }

        /// <summary>Whether two paths name the same control (names compared ignoring case).</summary>
        internal static bool Matches(string pathA, string pathB)
        {
            if (string.IsNullOrEmpty(pathA) || string.IsNullOrEmpty(pathB))
                return false;
            if (TryParse(pathA, out string layoutA, out string controlA) && TryParse(pathB, out string layoutB, out string controlB))
                return string.Equals(layoutA, layoutB, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(controlA, controlB, StringComparison.OrdinalIgnoreCase);
            return string.Equals(pathA, pathB, StringComparison.OrdinalIgnoreCase);
        }
    }
}

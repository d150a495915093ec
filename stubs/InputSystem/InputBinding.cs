// Stand-in for Unity's UnityEngine.InputSystem.InputBinding (Unity's Input System package is not on this
// machine): one binding of an action to a control path, with an optional override path that rebinding
// sets. A composite binding ("2DVector") is followed by its parts ("up", "down", ...).
using System;

namespace UnityEngine.InputSystem
{
    [Serializable]
    public struct InputBinding : IEquatable<InputBinding>
    {
        /// <summary>How GetBindingDisplayString writes a binding.</summary>
        [Flags]
        public enum DisplayStringOptions
        {
            /// <summary>Use the long display names ("Left Button") where a control also has a short one ("LMB").</summary>
            DontUseShortDisplayNames = 1 << 0
        }

        /// <summary>Path of the default binding, e.g. "&lt;Keyboard&gt;/escape"; a composite's type for a composite.</summary>
        public string path { get; set; }

        /// <summary>Path that replaces <see cref="path"/>; null for none. An empty string binds to nothing.</summary>
        public string overridePath { get; set; }

        /// <summary>The override path where there is one, else the default path.</summary>
        public string effectivePath => overridePath ?? path;

        /// <summary>Name of a composite or of a composite's part ("up", "modifier", ...).</summary>
        public string name { get; set; }

        /// <summary>Name of the action the binding belongs to.</summary>
        public string action { get; set; }

        public Guid id { get; set; }

        public bool isComposite { get; set; }

        public bool isPartOfComposite { get; set; }

        public bool Equals(InputBinding other) =>
            id == other.id && path == other.path && overridePath == other.overridePath && name == other.name
            && action == other.action && isComposite == other.isComposite && isPartOfComposite == other.isPartOfComposite;

        public override bool Equals(object obj) => obj is InputBinding other && Equals(other);

        public override int GetHashCode() => id.GetHashCode() ^ (effectivePath?.GetHashCode() ?? 0);

        public static bool operator ==(InputBinding left, InputBinding right) => left.Equals(right);

        public static bool operator !=(InputBinding left, InputBinding right) => !left.Equals(right);

        public override string ToString() => string.IsNullOrEmpty(action) ? effectivePath : action + ":" + effectivePath;
    }
}

using System;

namespace Debuffs
{
    /// <summary>
    /// Types of labor an agent can do. They are assigned actions, some of which are considered of a higher level than other, and those
    /// are used to alter the heat meter of agents (how easier it is for them to become hot).
    /// </summary>
    [Flags]
    public enum ActivityLaborCategory
    {
        /// <summary>
        /// Bit flags, so several labor levels can be combined, for example Light | Heavy = 5. None
        /// (0) means no labor.
        /// </summary>
        None, Light = 1, Medium = 2, Heavy = 4
    }
}

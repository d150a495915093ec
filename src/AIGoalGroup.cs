using System;

/// <summary>
/// Groups of goals that count as the same kind of work: an agent that just finished or failed a
/// goal of one group does not store away its inventory before another goal of a group it shares.
/// Flags, so a goal may belong to several groups; None belongs to none.
/// </summary>
[Flags]
public enum AIGoalGroup
{
    None = 0,
    FarmFieldWork = 1 << 0,
}

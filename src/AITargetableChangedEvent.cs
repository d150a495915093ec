/*
 * Declares a UnityEvent type whose listeners receive one IAITargetable argument.
 */
using UnityEngine.Events;

public class AITargetableChangedEvent : UnityEvent<IAITargetable>
{
}

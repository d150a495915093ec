using UnityEngine.Events;

/// <summary>
/// Concrete subclass giving Unity a serializable event carrying a Corpse.
/// </summary>
public class CorpseEvent : UnityEvent<Corpse>
{
}

/*
 * A serializable UnityEvent that passes one Corpse, so Unity can store its listeners in serialized
 * fields.
 */
using UnityEngine.Events;

[System.Serializable]
public class CorpseEvent : UnityEvent<Corpse>
{
}

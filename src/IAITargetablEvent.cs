/*
 * Serializable UnityEvent subclass carrying an IAITargetable argument, so Unity can serialize its
 * listeners.
 */
using UnityEngine.Events;

[System.Serializable]
public class IAITargetablEvent : UnityEvent<IAITargetable>
{    
}

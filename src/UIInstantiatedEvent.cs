using UnityEngine.Events;

/// <summary>
/// Raised by the UI manager with each dialogue it opens (cached or newly instantiated).
/// </summary>
public class UIInstantiatedEvent : UnityEvent<IUIDialogue>
{

}

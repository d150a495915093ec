/*
 * A UnityEvent whose listeners each receive the BaseNPC that changed.
 */
using UnityEngine.Events;

public class NPCChangedEvent : UnityEvent<BaseNPC>
{

}

/*
 * A UnityEvent that passes a zone together with an active organization; it adds no members.
 */
using UnityEngine.Events;

public class ZoneTenureEvent : UnityEvent<Zone, ActiveOrganization>
{

}

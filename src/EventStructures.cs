/*
 * Non-generic UnityEvent subclasses for structure, zone, wall and roof callbacks; none adds
 * members of its own.
 */
using UnityEngine.Events;

public class StructureEvent : UnityEvent<Structure>
{

}

public class ZoneEvent : UnityEvent<Zone>
{

}

public class StructureZoneEvent : UnityEvent<Structure, Zone>
{

}

public class WallZoneEvent : UnityEvent<Wall, Zone>
{

}

public class RoofZoneEvent : UnityEvent<Roof, Zone>
{
    
}

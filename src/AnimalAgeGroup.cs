using UnityEngine;
using Inworld;
using Polyglot;
using Pathfinding;

/// <summary>
/// Kid is zero, so a default value means a young animal.
/// </summary>
public enum AnimalAgeGroup
{
    Kid = 0,
    Adult = 1
}

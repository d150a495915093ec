using UnityEngine;
using Polyglot;
using Inworld;
using ProjectDawnUtils;
using Pathfinding;

public interface IAnimatorObject
{
    /// <summary>
    /// Returns whether the set ID was accepted.
    /// </summary>
    bool SetSetID(int id);
    SpritesheetAnimator GetSpritesheetAnimator();
}

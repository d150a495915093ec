/*
 * Object with a spritesheet animator whose set is chosen by integer id, with a bool result.
 */
using UnityEngine;

public interface IAnimatorObject
{
    bool SetSetID(int id);
    SpritesheetAnimator GetSpritesheetAnimator();
}

/*
 * Two gender values; Male is 0 and therefore the default value.
 */
using UnityEngine;

public enum Gender
{
    Male = 0,
    Female = 1
}

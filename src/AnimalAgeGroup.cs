/*
 * Two animal age groups; Kid is 0 and therefore the default value.
 */
using UnityEngine;

public enum AnimalAgeGroup
{
    Kid = 0,
    Adult = 1
}

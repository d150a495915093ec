/*
 * Three climate templates; Meditorian is 0 and therefore the default value.
 */
using UnityEngine;

public enum ClimateTemplateName
{
    Meditorian = 0,
    Arctics = 1,
    Tropics = 2
}

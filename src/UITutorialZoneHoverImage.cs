/*
 * Holds one zone asset reference, set in the inspector, for tutorial hover images.
 */
using UnityEngine;

public class UITutorialZoneHoverImage : MonoBehaviour
{
    [SerializeField] public ZoneAsset zoneAsset;
}

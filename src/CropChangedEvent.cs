/*
 * A serializable UnityEvent whose listeners receive a CropName and an int.
 */
using UnityEngine.Events;
using UnityEngine;

[System.Serializable]
public class CropChangedEvent : UnityEvent<CropName, int>
{
}

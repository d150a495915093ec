/*
 * Replaces this object's text with the zone-toggle key when a PlayerManager exists and returns
 * one.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIDIsplayKeyForZoneToggle : MonoBehaviour
{
    void Awake()
    {
        if(PlayerManager.instance != null)
        {
            string key = PlayerManager.instance.GetToggleZoneKeyAsString();
            if (key != null) GetComponent<TMP_Text>().text = key;
        }
    }
}

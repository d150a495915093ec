/*
 * Shows the application version, prefixed with "Build v", in this object's text.
 */
using UnityEngine;

public class UIBuildVersion : MonoBehaviour
{
    void Awake()
    {
        GetComponent<TMPro.TMP_Text>().text = "Build v" + Application.version;
    }
}

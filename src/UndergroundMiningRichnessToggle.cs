/*
 * Forwards the toggle's on/off value to PlayerManager's underground mining richness setting.
 */
using UnityEngine;

public class UndergroundMiningRichnessToggle : MonoBehaviour
{
    public UnityEngine.UI.Toggle toggle;

    void Awake()
    {
        toggle.onValueChanged.AddListener(OnClickAction);
    }

    public void OnClickAction(bool val)
    {
        PlayerManager.instance.OnToggleUndergroundMiningRichnessSet(val);
    }

}

/*
 * Opens and closes one build-menu panel from a toggle and keeps the listed scrollviews' entries
 * current. They are refreshed when the panel opens and, while it is shown, whenever GameManager
 * reports a completed goal group, so newly unlocked entries appear at once.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class BuildMenuToggle : MonoBehaviour
{
    public Toggle buildMenuToggle;
    public GameObject buildMenuScrollview;
    public List<BuildMenuScrollview> refreshScrollviewList;

    private void Awake()
    {
        buildMenuToggle.onValueChanged.AddListener(OnValueChanged);
        GameManager.instance.OnGoalGroupCompleted.AddListener(OnGoalGroupCompleted);
    }

    void OnValueChanged(bool val)
    {
        buildMenuScrollview.SetActive(val);

        if(val)
        {
            foreach(BuildMenuScrollview scroll in refreshScrollviewList)
            {
                scroll.RefreshActiveElements();
            }
        }
    }

    private void OnDestroy()
    {
        buildMenuToggle.onValueChanged.RemoveListener(OnValueChanged);
        GameManager.instance.OnGoalGroupCompleted.RemoveListener(OnGoalGroupCompleted);
    }

    void OnGoalGroupCompleted()
    {
        // activeSelf checks only the panel itself, so a closed panel skips the refresh and catches
        // up when it next opens.
        if(buildMenuScrollview.activeSelf)
        {
            foreach (BuildMenuScrollview scroll in refreshScrollviewList)
            {
                scroll.RefreshActiveElements();
            }
        }
    }
}

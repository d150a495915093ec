/*
 * Spawns one control-hint display per configured entry when the object wakes. Each copy of the
 * prefab is parented under contextTransform and receives its entry's action name and split-axis
 * flags. Each copy is then activated.
 */
using System.Collections.Generic;
using UnityEngine;

public class UISpeachBubbleControlCreator : MonoBehaviour
{

    [SerializeField]
    public GameObject displayPrefab;

    [SerializeField]
    public List<ControlSpecification> controlsToSpawn;

    /// <summary>
    /// One entry per spawned display; its three fields are copied unchanged onto the display
    /// component.
    /// </summary>
    [System.Serializable]
    public class ControlSpecification
    {
        public string actionName;

        public bool isSplitAxisInteraction;

        public bool splitAxisInteractionPositive;
    }

    [SerializeField]
    public Transform contextTransform;

    private void Awake()
    {
        foreach (ControlSpecification controlSpec in controlsToSpawn)
        {

            // The fields are assigned before SetActive(true). If the prefab is saved inactive, the
            // display's own startup code therefore already sees them.
            GameObject inGameControlDisplay = Instantiate(displayPrefab, contextTransform);
            UITutorialControlsDisplay uITutorialControlsDisplay = inGameControlDisplay.GetComponent<UITutorialControlsDisplay>();
            uITutorialControlsDisplay.initWithAction = controlSpec.actionName;
            uITutorialControlsDisplay.isSplitAxisInteraction = controlSpec.isSplitAxisInteraction;
            uITutorialControlsDisplay.splitAxisInteractionPositive = controlSpec.splitAxisInteractionPositive;

            inGameControlDisplay.SetActive(true);
        }
    }
}

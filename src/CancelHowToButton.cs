/*
 * Cancels the current tutorial how-to by clearing the linked sequence and then completing the
 * current one.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class CancelHowToButton : MonoBehaviour
{
    public Button button;

    public void Awake()
    {
        button.onClick.AddListener(OnButtonClick);
    }

    public void OnButtonClick()
    {
        TutorialSequenceManager.instance.ResetLinkedSequence();
        TutorialSequenceManager.instance.CompleteSequence();
    }
}

/*
 * Keeps a TMP label showing one goal group's localized speech text, rewriting it at Start and on
 * each language change.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIGoalGroupSpeechLabel : MonoBehaviour
{
    public GoalGroupName associatedGoalGroup;
    private TMP_Text text;

    private void Start()
    {
        this.text = this.gameObject.GetComponent<TMP_Text>();
        if (this.text != null)
        {
            UpdateText();
        }
        LocalizationManager.onLanguageChange.AddListener(UpdateText);
    }
    public void UpdateText()
    {
        // Fetches the component on demand in case UpdateText is called before Start has run.
        if(this.text == null)
        {
            this.text = this.gameObject.GetComponent<TMP_Text>();
        }
        this.text.text = LocalizationManager.GetGoalGroupSpeechText(associatedGoalGroup);
    }

    void OnDestroy()
    {
        // Unsubscribes so that the static event stops calling a destroyed label.
        if(LocalizationManager.onLanguageChange != null)
        {
            LocalizationManager.onLanguageChange.RemoveListener(UpdateText);
        }
    }
}

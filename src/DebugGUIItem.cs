/*
 * Shows one goal row with a goal name and priority, and colours both labels by result: white while
 * open, red on failure, green on success. SetItem fills the row and resets it to open. GetGoalName
 * returns the stored name, which DebugGUI compares when it marks history rows.
 */
using UnityEngine;
using TMPro;

public class DebugGUIItem : MonoBehaviour
{
    public TMP_Text goalNameLabel;
    public TMP_Text goalPriorityLabel;

    private string goalName;
    private DebugGUIItemState state;

    public void SetItem(string goalName, float goalPriority)
    {
        this.goalName = goalName;
        goalNameLabel.text = goalName;
        // Priority is printed with float.ToString, which uses the current culture's default
        // format.
        goalPriorityLabel.text = goalPriority.ToString();

        // Resetting to Open when a row is filled again turns it white if it had been red or green.
        SetState(DebugGUIItemState.Open);
    }

    public string GetGoalName()
    {
        return goalName;
    }

    public void SetState(DebugGUIItemState newState)
    {
        // Colours change only on a real state change; a state outside the three cases updates the
        // field but leaves the colours as they were.
        if (state != newState)
        {
            state = newState;

            switch (state)
            {
                case DebugGUIItemState.Open:
                    goalNameLabel.color = Color.white;
                    goalPriorityLabel.color = Color.white;
                    break;
                case DebugGUIItemState.Failed:
                    goalNameLabel.color = Color.red;
                    goalPriorityLabel.color = Color.red;
                    break;
                case DebugGUIItemState.Success:
                    goalNameLabel.color = Color.green;
                    goalPriorityLabel.color = Color.green;
                    break;                                        
            }
        }
    }
}

/*
 * Shows an AI debug panel for one agent, with text fields for needs, debuffs, activities and
 * roles, and two lists of goal rows copied from the debugGUIItem prefab. The queue list is keyed
 * by goal object, so its rows can be recoloured by state and cleared as a group. The history list
 * keeps the ten newest rows and is searched by goal name. Start hides the panel and hooks the UI
 * manager's debug button, whose clicks show or hide it only while the linked NPC or animal is
 * highlighted. The Log methods run their bodies only in debug mode while the panel is visible.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class DebugGUI : MonoBehaviour
{
    /// <summary>
    /// Queue rows keyed by the goal instance, so UpdateGoalStateInQueue finds a row through the
    /// same object that was added.
    /// </summary>
    private Dictionary<AIGoal, DebugGUIItem> goalQueue = new Dictionary<AIGoal, DebugGUIItem>();
    /// <summary>
    /// History rows in insertion order: index 0 is the oldest and the last index the newest, while
    /// on screen the newest row sits at the top.
    /// </summary>
    private List<DebugGUIItem> goalHistory = new List<DebugGUIItem>();

    [SerializeField] private VisualNPC npcScript;
    [SerializeField] private VisualAnimal activeAnimalScript;

    [SerializeField] private TMP_Text needsText;
    [SerializeField] private TMP_Text debuffsText;
    [SerializeField] private TMP_Text activitiesText;
    [SerializeField] private TMP_Text activeRolesText;
    [SerializeField] private Transform goalsQueueList;
    [SerializeField] private Transform goalsHistoryList;
    [SerializeField] private GameObject debugGUIItem;

    public GameObject temperatureDebug;
    public TMP_Text bodyTemp;
    public TMP_Text tempNeed;

    /// <summary>
    /// Passes straight through to the label, so setting it replaces the whole displayed string.
    /// </summary>
    public string NeedsText
    {
        get { return needsText.text; }
        set { needsText.text = value; }
    }

    public string ActivitiesText
    {
        get { return activitiesText.text; }
        set { activitiesText.text = value; }
    }

    public string DebuffsText
    {
        get { return debuffsText.text; }
        set { debuffsText.text = value; }
    }


    public void Start()
    {
        // Needs a Canvas on the same object and points it at the main camera.
        GetComponent<Canvas>().worldCamera = Camera.main;
        // The debug button is hooked only when a UIManager exists; without one, clicking can never
        // show the panel.
        if (UIManager.instance != null)
        {
            UIManager.instance.debugButton.onClick.AddListener(OnClick);
        }
        // Deactivating comes last, so the panel stays hidden until OnClick; Start runs only once,
        // so later toggles don't repeat this setup.
        gameObject.SetActive(false);
    }

    public void ClearGoalQueue()
    {
        if (goalQueue != null)
        {
            // Only the rows' GameObjects are destroyed here and the dictionary itself is untouched
            // until the loop ends, so iterating it stays valid.
            foreach (var item in goalQueue)
            {
                Destroy(item.Value.gameObject);
            }
            goalQueue.Clear();
        }
    }

    public void AddGoalToQueue(AIGoal goal, float priority)
    {
        // Each row is a fresh prefab copy parented under the queue list, so it follows that list's
        // layout order.
        var newItem = Instantiate(debugGUIItem, goalsQueueList);
        DebugGUIItem comp = newItem.GetComponent<DebugGUIItem>();
        comp.SetItem(goal.GetGoalName(), priority);

        // The copy is activated explicitly because Instantiate keeps the template's active state.
        newItem.SetActive(true);
        // Dictionary.Add throws on a duplicate key, so each goal can be added once between calls
        // to ClearGoalQueue.
        goalQueue.Add(goal, comp);
    }

    public void UpdateGoalStateInQueue(AIGoal goal, DebugGUIItemState newState)
    {
        // Goals that are not in the queue are ignored rather than throwing.
        if (goalQueue.ContainsKey(goal))
        {
            goalQueue[goal].SetState(newState);
        }
    }

    public void UpdateRoles(List<FamilyAIOrchestratorRoles> roles)
    {
        // A null list and an empty list both show the placeholder.
        if(roles == null || roles.Count == 0)
        {
            activeRolesText.text = "No Roles";
            return;
        }

        string allRoles = "";
        // Each role goes on its own line via ToString; for two roles the text is the first role, a
        // newline, the second role and a trailing newline.
        foreach (var item in roles)
        {
            allRoles = allRoles + item.ToString() + "\n";
        }
        activeRolesText.text = allRoles;
    }

    public void AddGoalToHistory(AIGoal goal, float priority)
    {
        var newItem = Instantiate(debugGUIItem, goalsHistoryList);
        DebugGUIItem comp = newItem.GetComponent<DebugGUIItem>();
        comp.SetItem(goal.GetGoalName(), priority);
        // Moving the row to first sibling draws the newest goal at the top, while the list itself
        // appends it at the end.
        comp.transform.SetAsFirstSibling();

        newItem.SetActive(true);
        goalHistory.Add(comp);

        //remove from bottom of list
        if (goalHistory.Count > 10)
        {
            // On the eleventh add, index 0 (the oldest, drawn at the bottom) is destroyed and
            // removed, which keeps ten rows.
            Destroy(goalHistory[0].gameObject);
            goalHistory.RemoveAt(0);
        }
    }

    public void MarkResultOfGoalInHistory(string goalName, DebugGUIItemState newState)
    {
        // Searches from newest to oldest and stops at the first match, so if a goal name appears
        // twice only its latest row is recoloured; with no match nothing changes.
        for (int i = goalHistory.Count - 1; i >= 0; i--)
        {
            if (goalHistory[i].GetGoalName() == goalName)
            {
                goalHistory[i].SetState(newState);
                return;
            }
        }
    }

    public void OnClick()
    {
        // The shared debug button flips only the panel whose NPC or animal reports being
        // highlighted; the two checks run independently of each other.
        if (npcScript != null && npcScript.IsHighlighted())
        {
            gameObject.SetActive(!gameObject.activeInHierarchy);
        }
        if(activeAnimalScript != null && activeAnimalScript.IsHighlighted())
        {
            gameObject.SetActive(!gameObject.activeInHierarchy);
        }

        return;
    }

    public void LogInterruptedPlan(string goalName, string debugInterruptReason)
    {
        if (GameManager.instance.IsDebugMode() && gameObject.activeInHierarchy)
        {
            // Uses Unity console rich-text tags to print the message in red, with the lead-in in
            // bold.
            Debug.Log("<color=red><b>XDebug:Interrupting goal:</b> " + goalName + " by " + debugInterruptReason + "</color>");
        }
    }

    public void LogPlanExecutionFail(string goalName, string activity, string reason, string fullPlanText, int stepsLeft, int maxSteps)
    {
        if (GameManager.instance.IsDebugMode() && gameObject.activeInHierarchy)
        {
        }
    }

    public void LogAccessPointFail(string goalName, string activity, string target, string reason, string fullPlanText, int stepsLeft, int maxSteps)
    {
        if (GameManager.instance.IsDebugMode() && gameObject.activeInHierarchy)
        {
        }
    }

    public void LogTargetFail(string goalName, string activity, string target, string reason, string fullPlanText, int stepsLeft, int maxSteps)
    {
        if (GameManager.instance.IsDebugMode() && gameObject.activeInHierarchy)
        {
        }
    }

    public void LogFailedPlan(string goalName, HashSet<AIActivity> successActivities, HashSet<AIActivity> failedActivities, HashSet<AIActivity> penalisedActivities)
    {
        if (GameManager.instance.IsDebugMode() && gameObject.activeInHierarchy)
        {
            string successText = "";
            string failedText = "";
            string penalisedText = "";
            
            foreach (var item in successActivities)
            {
                successText += item.GetActivityFullName() + ", ";
            }

            foreach (var item in failedActivities)
            {
                failedText += item.GetActivityFullName() + ", ";
            }

            foreach (var item in penalisedActivities)
            {
                penalisedText += item.GetActivityFullName() + ", ";
            }
        }
    }
}

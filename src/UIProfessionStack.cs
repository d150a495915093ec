/*
 * Shows the profession draw stack of either the peasant or the artisan group from NPCManager and
 * lets the player draft one or ten professions from it, listing the drafted entries and how often
 * each was drawn. Draft pops from that group, records each draw in selectedCounter and
 * totalSelectedCounter, then redraws the stack so every row shows its score, draw count and share
 * of draws. Switching group or pressing clear resets the counters and the drafted list and redraws
 * the active group's stack.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class UIProfessionStack : MonoBehaviour, IUIDialogue
{
    /// <summary>
    /// Chooses the group that Draft pops from and ClearSelection renders.
    /// </summary>
    public bool isPeasantMode = true;
    public UIDeskScreen UIDeskScreenScript;
    public GameObject professionStackItem;
    public Toggle peasantsToggle;
    [FormerlySerializedAs("noblesToggle")]
    public Toggle artisansToggle;
    public Button roll1;
    public Button roll10;
    public Button clearList;
    public Button closeButton;

    public RectTransform stackList;
    public RectTransform selectedList;

    public List<UIProfessionStackItem> stackListItems;
    public List<UIProfessionStackItem> selectedListItems;

    /// <summary>
    /// Draws per profession since the last clear, with their sum kept in totalSelectedCounter;
    /// RenderStack divides one by the other.
    /// </summary>
    public Dictionary<NPCProfessionName, int> selectedCounter;
    public int totalSelectedCounter;

    #region IUIDialogue Interface
    public UIDialogueName GetName()
    {
        return UIDialogueName.ProfessionStack;
    }

    public GameObject GetParentGameObject()
    {
        return this.gameObject;
    }

    public bool IsCached()
    {
        return UIDeskScreenScript.isCached;
    }

    public void InitForCache()
    {

    }
    #endregion

    public void Init()
    {

        closeButton.onClick.AddListener(delegate {
            UIManager.instance.CloseUIDialogue(this);
        });
        peasantsToggle.onValueChanged.AddListener(PeasantToggled);
        artisansToggle.onValueChanged.AddListener(NoblesToggled);
        roll1.onClick.AddListener(delegate {
            Draft(1);
        });
        roll10.onClick.AddListener(delegate
        {
            Draft(10);
        });
        clearList.onClick.AddListener(ClearSelection);
        // Init ends with a clear so the counters exist and the current group's stack is shown
        // before any draft.
        ClearSelection();
    }

    public void PeasantToggled(bool val)
    {
        // Only a switch into peasant mode acts; the toggle turning off, or turning on while
        // already in peasant mode, is ignored.
        if(!isPeasantMode && val)
        {
            isPeasantMode = true;
            ClearSelection();
            RenderPeasantStack();

        }
    }

    public void NoblesToggled(bool val)
    {
        if (isPeasantMode && val)
        {
            isPeasantMode = false;
            ClearSelection();
            RenderNobleStack();
        }
    }

    void ClearSelection()
    {
        selectedCounter = new Dictionary<NPCProfessionName, int>();
        totalSelectedCounter = 0;
        // Drafted items are destroyed back to front, then the list is replaced.
        for (int i = selectedListItems.Count - 1; i >= 0; i--)
        {
            Destroy(selectedListItems[i].gameObject);
        }
        selectedListItems = new List<UIProfessionStackItem>();
        if (isPeasantMode)
        {
            RenderPeasantStack();
        }
        else
        {
            RenderNobleStack();
        }
    }

    void ClearStackList()
    {
        for (int i = stackListItems.Count - 1; i >= 0; i--)
        {
            Destroy(stackListItems[i].gameObject);
        }
        stackListItems = new List<UIProfessionStackItem>();
    }

    void RenderStack(List<Tuple<NPCProfessionName, int>> stack)
    {
        // The draw share is this profession's draws over all draws, rounded: 3 of 10 draws gives
        // 30, and with no draws every row shows 0.
        for (int i = 0; i < stack.Count; i++)
        {
            GameObject item = GameObject.Instantiate(professionStackItem, stackList);
            UIProfessionStackItem stackItem = item.GetComponent<UIProfessionStackItem>();
            int selectedCount = 0;
            if (selectedCounter.ContainsKey(stack[i].first))
            {
                selectedCount = selectedCounter[stack[i].first];
            }
            float prob = 0f;
            if(totalSelectedCounter > 0)
            {
                prob = (selectedCount / (float)totalSelectedCounter) * 100f;
            }
           
            stackItem.Init(stack[i].first, stack[i].second, selectedCount, Mathf.RoundToInt(prob));
            stackListItems.Add(stackItem);
            item.SetActive(true);
        }
    }

    /// <summary>
    /// The score is read from index 0 before Pop, so the recorded score is that of the top entry at
    /// draw time; the stack must not be empty.
    /// </summary>
    void DraftItemFromStack(ProfessionGroup stack)
    {
        int score = stack.GetProfessionStack()[0].second;
        NPCProfessionName draft = stack.Pop();
        GameObject item = GameObject.Instantiate(professionStackItem, selectedList);
        UIProfessionStackItem stackItem = item.GetComponent<UIProfessionStackItem>();
        if (selectedCounter.ContainsKey(draft))
        {
            selectedCounter[draft]++;
        }
        else
        {
            selectedCounter.Add(draft, 1);
        }
        totalSelectedCounter++;
        stackItem.Init(draft, score);
        selectedListItems.Add(stackItem);
        item.SetActive(true);
    }

    void RenderPeasantStack()
    {
        ClearStackList();
        RenderStack(NPCManager.instance.peasantProfessionGroup.GetProfessionStack());
    }

    void RenderNobleStack()
    {
        ClearStackList();
        RenderStack(NPCManager.instance.artisanProfessionGroup.GetProfessionStack());
    }

    /// <summary>
    /// Draws amount entries one at a time, then rebuilds the stack view once so the rows show the
    /// new order and shares.
    /// </summary>
    public void Draft(int amount)
    {
        if (isPeasantMode)
        {
            ProfessionGroup selectedStack = NPCManager.instance.peasantProfessionGroup;
            for (int i = 0; i < amount; i++)
            {
                DraftItemFromStack(selectedStack);
            }
            RenderPeasantStack();
        }
        else
        {
            ProfessionGroup selectedStack = NPCManager.instance.artisanProfessionGroup;
            for (int i = 0; i < amount; i++)
            {
                DraftItemFromStack(selectedStack);
            }
            RenderNobleStack();
        }
    }

    public void Open()
    {
        UIDeskScreenScript.Render();
    }
    public bool Close(bool forceClose)
    {
        UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);
        return true;
    }
}

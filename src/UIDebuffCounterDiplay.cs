/*
 * Shows a clickable count of the targets that carry one debuff, and hides itself while the count
 * is zero. SetDebuff must run first, because it creates the target list and wires the button. The
 * add and remove methods then maintain the listed targets and a separate untargetable tally, and
 * each of them calls Refresh. Clicking pans the camera to the listed targets one after another,
 * using a stored index.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIDebuffCounterDiplay : MonoBehaviour
{
    public Image icon;
    public TMP_Text counter;

    public Debuffs.DebuffDefinition displayedDebuff;
    public Button button;

    private int lastClickedIndex = 0;
    /// <summary>
    /// Created in SetDebuff; adding, removing, refreshing and clicking all rely on it, so none of
    /// them may run before SetDebuff.
    /// </summary>
    private List<INotificationTarget> targetables;

    /// <summary>
    /// Targets that count toward the number but are not in the list, so clicking never reaches
    /// them.
    /// </summary>
    public int untargetableTargets = 0;

    public UIOnHoverTooltip onHoverTooltip;

    public void SetDebuff(Debuffs.DebuffDefinition displayedDebuff)
    {
        this.displayedDebuff = displayedDebuff;
        this.untargetableTargets = 0;
        

        this.icon.sprite = this.displayedDebuff.icon;

        this.lastClickedIndex = 0;

        // Stays hidden until Refresh finds a count above zero.
        this.gameObject.SetActive(false);

        this.targetables = new List<INotificationTarget>();

        this.button.onClick.AddListener(this.OnClick);
    }

    public void AddTargetable(INotificationTarget targetable)
    {
        if(!this.targetables.Contains(targetable))
        {
            this.targetables.Add(targetable);
        }

        Refresh();
    }

    public void RemoveTargetable(INotificationTarget targetable)
    {
        if (this.targetables.Contains(targetable))
        {
            this.targetables.Remove(targetable);
        }

        // Keeps the click index inside the shorter list. With 3 targets and index 2, removing one
        // target resets the index to 0.
        if(this.lastClickedIndex >= this.targetables.Count)
        {
            this.lastClickedIndex = 0;
        }

        Refresh();
    }


    public void AddUntargetableTarget()
    {
        this.untargetableTargets += 1;
        Refresh();
    }

    public void RemoveUntargetableTarget()
    {
        this.untargetableTargets -= 1;
        Refresh();
    }

    public void Refresh()
    {
        int count = this.untargetableTargets;

        Debuffs.HealthConditionDebuffDefinition healthConditionDebuffDefinition = this.displayedDebuff as Debuffs.HealthConditionDebuffDefinition;
        // For health-condition debuffs, each listed target counts unless it is an ActiveNPC that
        // has entries of this debuff type but none of them has incubated at the current world
        // time. Targets that are not ActiveNPCs, or that have no entry for the type, also count.
        if(healthConditionDebuffDefinition != null)
        {
            uint gameTime = GameManager.instance.GetWorldTime();
            foreach(INotificationTarget targetable in this.targetables)
            {
                ActiveNPC target = targetable as ActiveNPC;
                List<Debuffs.Debuff<Debuffs.AgentHealthConditionDebuffType>> healthConditionDebuffs;

                if (target == null || !target.GetHealthConditionDebuffModule().GetDebuffDict().TryGetValue(healthConditionDebuffDefinition.agentHealthConditionDebuffDebuffType, out healthConditionDebuffs))
                {
                    count++;
                }
                else
                {
                    bool hasIncubatedDebuff = false;
                    foreach(Debuffs.DebuffWithHealthCondition<Debuffs.AgentHealthConditionDebuffType> debuff in healthConditionDebuffs)
                    {
                        if(debuff != null && debuff.HasIncubated(gameTime))
                        {
                            hasIncubatedDebuff = true;
                            break;
                        }
                    }

                    if (hasIncubatedDebuff)
                    {
                        count++;
                    }
                }
            }
        }
        else
        {
            // Every other debuff counts all listed targets.
            count += this.targetables.Count;
        }

        this.counter.text = count.ToString();
        // For example, 2 untargetable targets plus 1 listed target show "3"; a count of zero hides
        // the item.
        this.gameObject.SetActive(count > 0);
    }


    public void OnClick()
    {
        if(this.targetables != null && this.targetables.Count > 0)
        {
            // Pans to the target at the current index, then highlights it when it provides a
            // selectable.
            CameraManager.instance.PanToPosition(this.targetables[this.lastClickedIndex].GetNotificationPosition());

            ISelectable selectable = this.targetables[this.lastClickedIndex].GetSelectableFromTarget();
            if(selectable != null)
            {
                PlayerManager.instance.SetHighlightedObject(selectable);
            }
            // Advances and wraps the index, so with 3 targets successive clicks visit targets 0,
            // 1, 2 and then 0 again.
            lastClickedIndex += 1;

            if (this.lastClickedIndex >= this.targetables.Count)
            {
                this.lastClickedIndex = 0;
            }
        }
    }
}

/*
 * Fills this object with one icon-and-label item for each health-condition debuff type whose
 * definition matches the chosen category, cloning a template item, and stops once maxItems items
 * exist. Injury lists also get a fracture item when the cap has not been reached.
 */
using System;
using Debuffs;
using UnityEngine;

public class UIHealthConditionList : MonoBehaviour
{
    public UIIconWithLabelItem healthConditionItem;
    public HealthConditionType healthTypeFilter;
    public int maxItems = 32;

    private void Awake() {
        int itemCount = 0;
        if (this.healthConditionItem != null) {
            // Enum order decides the order of the items and which ones are dropped when the cap is
            // hit.
            foreach (AgentHealthConditionDebuffType debuffType in Enum.GetValues(typeof(AgentHealthConditionDebuffType))) {
                if (DebuffManager.instance.debuffFactory.GetHealthConditionDebuffDefinition(debuffType).healthConditionType == this.healthTypeFilter) {
                    GameObject item = UnityEngine.Object.Instantiate(this.healthConditionItem.gameObject, this.transform);
                    item.GetComponent<UIIconWithLabelItem>().Setup(debuffType);
                    itemCount++;
                    if (itemCount == this.maxItems) {
                        break;
                    }
                }
                
            }
        }
        // The fracture item is added only below the cap, so the list never exceeds maxItems; with
        // 32 allowed and 31 matches, for example, the fracture becomes item 32.
        if (healthTypeFilter == HealthConditionType.Injury && itemCount != maxItems) {
            GameObject item = UnityEngine.Object.Instantiate(this.healthConditionItem.gameObject, this.transform);
            item.GetComponent<UIIconWithLabelItem>().SetupFracture();
        }
    }
}

/*
 * At Awake, fills this object with one clone of resourceItem for each resource that passes the
 * filters, up to maxItems, and may then add a single pie entry. Resources are visited in
 * Enum.GetValues order, which sorts by value. The six pie resources are skipped, as are
 * uncountable resources and ones the game settings make unobtainable. Nothing happens when
 * resourceItem is null.
 */
using System;
using UnityEngine;

public class UIResourceList : MonoBehaviour
{
    public int maxItems = 32;
    public UIIconWithLabelItem resourceItem;
    /// <summary>
    /// The -1 default has every bit set, so it matches all types and switches the type filter off;
    /// the ingredient filter below works the same way.
    /// </summary>
    public ResourceType resourceTypeFilter = (ResourceType)(-1);
    public CookingIngredient ingredientTypeFilter = (CookingIngredient)(-1);

    private void Awake()
    {
        // parse all the resource names
        int shownItemCount = 0;
        if (null != resourceItem)
        {
            foreach (object enumValue in Enum.GetValues(typeof(ResourceName)))
            {
                ResourceName res = (ResourceName)enumValue;
                switch (res)
                {
                    case ResourceName.ApplePie:
                    case ResourceName.BlueberryPie:
                    case ResourceName.CarrotPie:
                    case ResourceName.MeatPie:
                    case ResourceName.PearPie:
                    case ResourceName.PumpkinPie:
                        break;
                    default:
                        if (!EconomyManager.instance.GetResourceDefinition(res).uncountable
                            && GameManager.instance.gameSettings.IsResourceObtainable(res))
                        {
                            // A resource passes if its flags share any bit with the filter, for
                            // example a Food type against a Food filter; the -1 test also admits
                            // resources whose type is 0.
                            if ((EconomyManager.instance.GetResourceType(res) & resourceTypeFilter) != 0
                                || resourceTypeFilter == (ResourceType)(-1))
                            {
                                if ((EconomyManager.instance.GetResourceIngredient(res) & ingredientTypeFilter) != 0
                                || ingredientTypeFilter == (CookingIngredient)(-1))
                                {
                                    GameObject resourceItem0 = Instantiate(resourceItem.gameObject, this.transform);
                                    resourceItem0.GetComponent<UIIconWithLabelItem>().Setup(res);
                                    shownItemCount++;
                                    // Reaching the cap returns from Awake, which also skips the
                                    // pie entry; because the test follows the increment, a
                                    // maxItems of 0 or less never stops the loop.
                                    if (shownItemCount == maxItems)
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                        break;
                }
            }

            // The combined pie entry appears only when the filters include Food and MadeProduct,
            // which the -1 defaults do.
            if ((resourceTypeFilter & ResourceType.Food) != 0)
            {
                if ((ingredientTypeFilter & CookingIngredient.MadeProduct) != 0)
                {
                    // shownItemCount is not incremented here, because this is the last item that can be
                    // added.
                    if (shownItemCount != maxItems)
                    {
                        GameObject resourceItem0 = Instantiate(resourceItem.gameObject, this.transform);
                        resourceItem0.GetComponent<UIIconWithLabelItem>().SetupPie();
                    }
                }
            }
        }
    }
}

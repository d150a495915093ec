/*
 * Lays out one production recipe as a cost list beside a product list, one row per resource entry,
 * and sizes itself to the longer of the two lists.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RecipeListItem : MonoBehaviour
{
	public GameObject delimiter;
	public GameObject resourceItem;
	public RectTransform costList;
	public RectTransform productList;
	public RectTransform rectTransform;

	/// <summary>
	/// Returns the height it also applies: the longer list's length times row height plus spacing;
	/// e.g. 2 costs, 3 products, 30 high rows and spacing 4 give 3 * 34 = 102. Spacing is read from
	/// the cost list's layout only.
	/// </summary>
	public float Setup(ProductionRecipe recipe)
	{
		float maxHeight;
		foreach (ResourceCostTupleSO cost in recipe.cost)
		{
			// Each row reads as the amount, a space and the localized resource name.
			Instantiate(resourceItem, costList).GetComponent<BuildItemHoverTableItem>().SetListItem(cost.first.mainIcon, cost.second.ToString() + " " + LocalizationManager.GetDisplayName(cost.first.resourceName));
		}

		foreach (ResourceCostTupleSO production in recipe.production)
		{
			Instantiate(resourceItem, productList).GetComponent<BuildItemHoverTableItem>().SetListItem(production.first.mainIcon, production.second.ToString() + " " + LocalizationManager.GetDisplayName(production.first.resourceName));
		}

		maxHeight = recipe.cost.Length;
		if (recipe.production.Length > maxHeight)
		{
			maxHeight = recipe.production.Length;
		}

		float itemHeight = resourceItem.GetComponent<RectTransform>().sizeDelta.y;
		float layoutSpacing = costList.GetComponent<VerticalLayoutGroup>().spacing;
		float height = ((itemHeight + layoutSpacing) * maxHeight);
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, height);

		return height;
	}
}

/*
 * Fills a tree tooltip from the tree named by the tree priority item two levels up the hierarchy.
 * It shows the icon, name, growing time in days and the wood cutting outputs, and for fruit trees
 * also the fruit outputs and fruiting seasons. Rows are added as children of the panel in order,
 * so sibling order decides what appears where.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class TreeInfoHover : MonoBehaviour, IUIHoverItem
{
	public new TMP_Text label;
	public Image icon;
	public TMP_Text daysToGrow;
	public GameObject produces;
	public TMP_Text seasonsToGrow;
	public UIResourceTupleItem resourceItem;
	public RectTransform rectTransform;

	public void Spawn(Vector2 offset, UIOnHoverTooltip onHoverTooltip)
	{
		rectTransform.anchoredPosition = offset;

		TreeName treeName = transform.parent.parent.GetComponent<UIAccountingReportTreePriorityItem>().GetTreeName();
		TreeAsset treeAsset = BuildManager.instance.GetTreeAsset(treeName);

		icon.sprite = treeAsset.menuSprite;

		label.text = LocalizationManager.GetDisplayName(treeName);
		// Growing time is converted from minutes to days and shown with two decimals; e.g. 4320
		// minutes gives 3.00.
		daysToGrow.text = LocalizationManager.GetUIText("UI_DaysToGrow") + " " + (treeAsset.GetFullGrowingTimeInMinutes() / 60f / 24f).ToString("F2");

		foreach(var production in treeAsset.woodCuttingRecipe.production)
		{
			var item = Instantiate(resourceItem.gameObject, rectTransform);
			item.GetComponent<UIResourceTupleItem>().SetResource(production.first.resourceName, production.second);
			item.SetActive(true);
		}

		// For trees without fruit, the produces header and seasons line keep their prefab state.
		if (treeAsset.IsFruitTree())
		{
			produces.gameObject.SetActive(true);
			seasonsToGrow.gameObject.SetActive(true);
			// Moving the header to the end after the wood rows and before cloning fruit rows
			// places it between the two groups; the seasons line is moved last after the fruit
			// rows for the same reason.
			produces.transform.SetAsLastSibling();
			foreach (var production in treeAsset.fruitHarvestRecipe.production)
			{
				var item = Instantiate(resourceItem.gameObject, rectTransform);
				item.GetComponent<UIResourceTupleItem>().SetResource(production.first.resourceName, production.second);
				item.SetActive(true);
			}

			seasonsToGrow.transform.SetAsLastSibling();
			// fruitsInSeason is tested as bit flags and matching seasons are joined in spring to
			// winter order with ", " between them; no flags leave the line empty.
			seasonsToGrow.text = "";
			bool isFirst = true;
			if((treeAsset.fruitsInSeason & SeasonName.Spring) != 0)
			{
				seasonsToGrow.text = LocalizationManager.GetDisplayName(SeasonName.Spring);
				isFirst = false;
			}
			if ((treeAsset.fruitsInSeason & SeasonName.Summer) != 0)
			{
				if(!isFirst)
				{
					seasonsToGrow.text += ", ";
				}
				seasonsToGrow.text += LocalizationManager.GetDisplayName(SeasonName.Summer);
				isFirst = false;
			}
			if ((treeAsset.fruitsInSeason & SeasonName.Autumn) != 0)
			{
				if (!isFirst)
				{
					seasonsToGrow.text += ", ";
				}
				seasonsToGrow.text += LocalizationManager.GetDisplayName(SeasonName.Autumn);
				isFirst = false;
			}
			if ((treeAsset.fruitsInSeason & SeasonName.Winter) != 0)
			{
				if (!isFirst)
				{
					seasonsToGrow.text += ", ";
				}
				seasonsToGrow.text += LocalizationManager.GetDisplayName(SeasonName.Winter);
			}
		}
		

		GetComponent<Canvas>().sortingLayerName = "UI";
		rectTransform.localScale = Vector3.one;
	}

	public void Refresh()
	{

	}
}

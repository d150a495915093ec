/*
 * Fills a crop tooltip from the crop named by the soil priority item two levels up the hierarchy.
 * It shows the icon, name, days to grow, yield and weight per crop, the seasons the crop can be
 * planted in, and, when the crop has a processing recipe, one resource row per recipe output. All
 * work happens once in Spawn; Refresh does nothing.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class CropDetailHover : MonoBehaviour, IUIHoverItem
{
	public new TMP_Text label;
	public Image icon;
	public TMP_Text daysToGrow;
	public TMP_Text yield;
	public TMP_Text weight;
	public TMP_Text growInseasons;
	public TMP_Text seasonsToGrow;
	public GameObject produces;
	public UIResourceTupleItem resourceItem;
	public RectTransform rectTransform;

	public void Spawn(Vector2 offset, UIOnHoverTooltip onHoverTooltip)
	{
		rectTransform.anchoredPosition = offset;

		CropName cropName = transform.parent.parent.GetComponent<UIAccountingReportSoilPriorityItem>().GetCropName();
		CropAsset cropAsset = BuildManager.instance.GetCropAsset(cropName);

		icon.sprite = cropAsset.menuSprite;

		label.text = LocalizationManager.GetDisplayName(cropName);
		daysToGrow.text = LocalizationManager.GetUIText("UI_DaysToGrow") + " " + cropAsset.daysToFullyGrow.ToString();
		yield.text = LocalizationManager.GetUIText("UI_YieldPerCrop") + " " + cropAsset.harvestedQuantity.ToString();
		weight.text = LocalizationManager.GetUIText("UI_WeightPerCrop") + " " + cropAsset.resourceFromHarvest.weightPerUnit.ToString();
		growInseasons.text = LocalizationManager.GetUIText("UI_GrowInSeasons");
		// plantableSeasons is tested as bit flags and matching seasons are joined in spring,
		// summer, autumn, winter order, with isFirst suppressing the separator before the first
		// match; e.g. Summer and Winter set give "Summer, Winter", and no flags leave the text
		// empty.
		seasonsToGrow.text = "";
		bool isFirst = true;
		if ((cropAsset.plantableSeasons & SeasonName.Spring) != 0)
		{
			seasonsToGrow.text = LocalizationManager.GetDisplayName(SeasonName.Spring);
			isFirst = false;
		}
		if ((cropAsset.plantableSeasons & SeasonName.Summer) != 0)
		{
			if (!isFirst)
			{
				seasonsToGrow.text += ", ";
			}
			seasonsToGrow.text += LocalizationManager.GetDisplayName(SeasonName.Summer);
			isFirst = false;
		}
		if ((cropAsset.plantableSeasons & SeasonName.Autumn) != 0)
		{
			if (!isFirst)
			{
				seasonsToGrow.text += ", ";
			}
			seasonsToGrow.text += LocalizationManager.GetDisplayName(SeasonName.Autumn);
			isFirst = false;
		}
		if ((cropAsset.plantableSeasons & SeasonName.Winter) != 0)
		{
			if (!isFirst)
			{
				seasonsToGrow.text += ", ";
			}
			seasonsToGrow.text += LocalizationManager.GetDisplayName(SeasonName.Winter);
		}

		// Without a processing recipe the produces section keeps its prefab state; with one, each
		// output row is cloned from the template item, parented to the panel itself after the
		// existing children, and activated explicitly.
		if (cropAsset.processingRecipe != null)
		{
			produces.SetActive(true);
			foreach (var production in cropAsset.processingRecipe.production)
			{
				var item = Instantiate(resourceItem.gameObject, rectTransform);
				item.GetComponent<UIResourceTupleItem>().SetResource(production.first.resourceName, production.second);
				item.SetActive(true);
			}
		}

		// Puts the tooltip's canvas on the "UI" sorting layer and resets its scale to 1 after
		// placement.
		GetComponent<Canvas>().sortingLayerName = "UI";
		rectTransform.localScale = Vector3.one;
	}

	public void Refresh()
	{

	}
}

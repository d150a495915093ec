/*
 * Fills a hover panel that describes a zone: its name, flavor text, recommended size, required
 * professions, furnishings, storages, and consumed and produced resources, each shown as rows
 * cloned from one list item prefab. Spawn does all the work in one pass. It reads row height,
 * label height, spacings and grid constraint counts from the scene layout, then resolves the zone
 * asset from the parent object. It then fills each table, widens the panel for overflowing tables,
 * sizes the shared tables area and forces a layout rebuild. Start reads the sizes Spawn set and
 * raises the panel if its bottom would fall off screen, so Spawn must have run first.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class BuildItemZoneHover : MonoBehaviour, IUIHoverItem
{
	public TMP_Text itemName;
	public TMP_Text flavorText;

	public GameObject hoverListItem;
	public RectTransform professionsTable;
	public TMP_Text professionsTableLabel;
	public RectTransform allTables;
	public RectTransform consumesTable;
	public RectTransform producesTable;
	public RectTransform structuresTable;
	public RectTransform storagesTable;
	public RectTransform rectTransform;
	public TMP_Text recommendedSizeText;

	/// <summary>
	/// Fallback sizes only: Spawn overwrites all four of these from the prefab and layout
	/// components before any size math uses them.
	/// </summary>
	private float itemHeight = 30f;
	private float labelHeight = 30f;
	private float professionSpacing = 6f;
	private float allTablesSpacing = 6f;

	/// <summary>
	/// Per-grid limits taken from each GridLayoutGroup's constraintCount; a list with more entries
	/// than its limit widens both the panel and that table by 175 units, and caps that table's row
	/// count in the height math.
	/// </summary>
	private int consumesMaxRows;
	private int producesMaxRows;
	private int structuresMaxRows;
	private int storagesMaxRows;

	/// <summary>
	/// Zone shown by this panel, resolved in Spawn from the parent object; every step after
	/// resolution dereferences it without a null check.
	/// </summary>
	private ZoneAsset asset;

	public void Spawn(Vector2 offset, UIOnHoverTooltip onHoverTooltip)
	{
		rectTransform.anchoredPosition = offset;
		rectTransform.localScale = Vector3.one;
		// Reads the real row height, label height and list spacing from the prefab and layout
		// components so the size math below matches the scene.
		itemHeight = hoverListItem.GetComponent<RectTransform>().sizeDelta.y;
		labelHeight = professionsTableLabel.gameObject.GetComponent<RectTransform>().sizeDelta.y;
		professionSpacing = professionsTable.gameObject.GetComponent<VerticalLayoutGroup>().spacing;
		consumesMaxRows = consumesTable.gameObject.GetComponent<GridLayoutGroup>().constraintCount;
		producesMaxRows = producesTable.gameObject.GetComponent<GridLayoutGroup>().constraintCount;
		structuresMaxRows = structuresTable.gameObject.GetComponent<GridLayoutGroup>().constraintCount;
		// Storage row limit is read from the storages grid's own constraint count.
		storagesMaxRows = storagesTable.gameObject.GetComponent<GridLayoutGroup>().constraintCount;
		// allTablesSpacing ends as the largest vertical spacing of the four grids, starting from
		// the structures grid; e.g. spacings 4, 6, 2 and 5 give 6.
		allTablesSpacing = structuresTable.gameObject.GetComponent<GridLayoutGroup>().spacing.y;
		var spacing = consumesTable.gameObject.GetComponent<GridLayoutGroup>().spacing.y;
		if (spacing > allTablesSpacing)
		{
			allTablesSpacing = spacing;
		}
		spacing = producesTable.gameObject.GetComponent<GridLayoutGroup>().spacing.y;
		if (spacing > allTablesSpacing)
		{
			allTablesSpacing = spacing;
		}
		spacing = storagesTable.gameObject.GetComponent<GridLayoutGroup>().spacing.y;
		if (spacing > allTablesSpacing)
		{
			allTablesSpacing = spacing;
		}

		// The parent decides the source: a BuildMenuItemButton on the parent means the build menu,
		// otherwise the parent is expected to carry UITutorialZoneHoverImage.
		BuildMenuItemButton menuItem = transform.parent.gameObject.GetComponent<BuildMenuItemButton>();
		if (menuItem != null)
		{
			// this comes from the build menu
			asset = menuItem.menuAsset as ZoneAsset;
			// A build menu entry may hold a BuildableTemplateAsset instead of a zone, in which
			// case the zone is looked up by its created zone name in the build manager's zone
			// library; an entry of neither type leaves asset null.
			if(asset == null)
			{
				BuildableTemplateAsset assetData = menuItem.menuAsset as BuildableTemplateAsset;
				if(assetData != null)
				{
					asset = BuildManager.instance.zoneAssetLibrary[assetData.GetCreatedZoneName()];
				}
			}
		}
		else
		{
			// this comes from the tutorial
			ZoneAsset zoneAsset = transform.parent.gameObject.GetComponent<UITutorialZoneHoverImage>().zoneAsset;
			asset = zoneAsset;
		}
		

		itemName.text = asset.GetName();
		flavorText.text = asset.GetUIFlavorText();

		// Renders as the localized label, a colon, then width x height; e.g. a recommended size of
		// (4, 6) yields the label followed by ": 4x6".
		recommendedSizeText.text = LocalizationManager.GetUIText("ZoneRecommendedSize") + ": " + asset.recommendedSize.x + "x" + asset.recommendedSize.y;

		professionsTableLabel.text = LocalizationManager.GetUIText("ProfessionsLabel");
		var professions = asset.GetRequiredProfessions();
		// An empty profession list still gets one "none" row, so the table is sized as one row
		// plus the label plus a single spacing.
		if (professions.Count == 0)
		{
			var professionsTableItem = Instantiate(hoverListItem, professionsTable);
			professionsTableItem.GetComponent<BuildItemHoverTableItem>().SetListItem(null, LocalizationManager.GetUIText("NoneLabelNeuter"));
			professionsTable.sizeDelta = new Vector2(professionsTable.sizeDelta.x, itemHeight + labelHeight + professionSpacing);
		}
		else
		{
			foreach (ProfessionDefinition profession in professions)
			{
				var professionsTableItem = Instantiate(hoverListItem, professionsTable);
				professionsTableItem.GetComponent<BuildItemHoverTableItem>().SetListItem(NPCManager.instance.GetProfessionIcon(profession.professionName), LocalizationManager.GetDisplayName(profession.professionName));
			}
			// One row plus spacing per profession, plus the label; e.g. 3 professions, 30 high
			// rows, spacing 6 and a 30 high label give (30 + 6) * 3 + 30 = 138.
			professionsTable.sizeDelta = new Vector2(professionsTable.sizeDelta.x, ((itemHeight + professionSpacing) * professions.Count) + labelHeight);
		}

		// Sorts the zone's UI-visible buildables into furnishings and storages. A fixed
		// structureAsset always counts as a furnishing; a tier collection contributes one tier,
		// chosen by the default storage tier for the Storage category and by the default furniture
		// tier otherwise.
		var structures = asset.GetBuildableObjectsInZone();
		List<StructureAsset> structureFurnishings = new List<StructureAsset>();
		List<StructureAsset> structureStorages = new List<StructureAsset>();
		foreach (var structure in structures)
		{
			if (structure.visibleInUI)
			{
				// Visible entries with neither a structureAsset nor a tierCollection are skipped.
				if (structure.structureAsset != null)
				{
					structureFurnishings.Add(structure.structureAsset);
				}
				else if (structure.tierCollection != null)
				{
					int count = structure.tierCollection.assetForTier.Count;
					if (structure.tierCollection.categoryName == StructureSubCategoryName.Storage)
					{
						// A default tier past the end of the collection falls back to the last
						// entry; e.g. with 3 tiers and a default tier of 5, index 2 is used.
						if ((int)asset.defaultStorageTier >= count)
						{
							// if higher tier doesn't exists, use highest available tier
							structureStorages.Add(structure.tierCollection.assetForTier[count - 1]);
						}
						else
						{
							structureStorages.Add(structure.tierCollection.assetForTier[(int)asset.defaultStorageTier]);
						}
					}
					else
					{
						if ((int)asset.defaultFurnitureTier >= count)
						{
							// if higher tier doesn't exists, use highest available tier
							structureFurnishings.Add(structure.tierCollection.assetForTier[count - 1]);
						}
						else
						{
							structureFurnishings.Add(structure.tierCollection.assetForTier[(int)asset.defaultFurnitureTier]);
						}
					}
				}
			}
		}

		// Each overflow widens the panel independently, so the widths add up: furnishings and
		// storages both over their limits widen the panel by 350 in total.
		if (structureFurnishings.Count > structuresMaxRows)
		{
			rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x + 175, rectTransform.sizeDelta.y);
			structuresTable.sizeDelta = new Vector2(structuresTable.sizeDelta.x + 175, structuresTable.sizeDelta.y);
		}
		if (structureStorages.Count > storagesMaxRows)
		{
			rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x + 175, rectTransform.sizeDelta.y);
			storagesTable.sizeDelta = new Vector2(storagesTable.sizeDelta.x + 175, storagesTable.sizeDelta.y);
		}

		// An empty list gets a single "nothing" row in place of entries; the height math below
		// counts it as one row.
		if (structureFurnishings.Count == 0)
		{
			var consumableTableItem = Instantiate(hoverListItem, structuresTable);
			consumableTableItem.GetComponent<BuildItemHoverTableItem>().SetListItem(null, LocalizationManager.GetUIText("NothingLabel"));
		}
		else
		{
			foreach (var structure in structureFurnishings)
			{
				var consumableTableItem = Instantiate(hoverListItem, structuresTable);
				consumableTableItem.GetComponent<BuildItemHoverTableItem>().SetListItem(structure.GetMenuGraphics(), structure.GetName());
			}
		}

		if (structureStorages.Count == 0)
		{
			var consumableTableItem = Instantiate(hoverListItem, storagesTable);
			consumableTableItem.GetComponent<BuildItemHoverTableItem>().SetListItem(null, LocalizationManager.GetUIText("NothingLabel"));
		}
		else
		{
			foreach (var structure in structureStorages)
			{
				var consumableTableItem = Instantiate(hoverListItem, storagesTable);
				consumableTableItem.GetComponent<BuildItemHoverTableItem>().SetListItem(structure.GetMenuGraphics(), structure.GetName());
			}
		}

		var consumables = asset.GetResourceConsumption();
		if (consumables.Count > consumesMaxRows)
		{
			rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x + 175, rectTransform.sizeDelta.y);
			consumesTable.sizeDelta = new Vector2(consumesTable.sizeDelta.x + 175, consumesTable.sizeDelta.y);
		}

		// The consumes and produces tables have no else branch, but their loops add nothing for an
		// empty list, so each still shows only the "nothing" row.
		if (consumables.Count == 0)
		{
			var consumableTableItem = Instantiate(hoverListItem, consumesTable);
			consumableTableItem.GetComponent<BuildItemHoverTableItem>().SetListItem(null, LocalizationManager.GetUIText("NothingLabel"));
		}
		foreach (var consumable in consumables)
		{
			var consumableTableItem = Instantiate(hoverListItem, consumesTable);
			consumableTableItem.GetComponent<BuildItemHoverTableItem>().SetListItem(consumable.mainIcon, LocalizationManager.GetDisplayName(consumable.resourceName));
		}

		var produces = asset.GetResourceProduction();
		if (produces.Count > producesMaxRows)
		{
			rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x + 175, rectTransform.sizeDelta.y);
			producesTable.sizeDelta = new Vector2(producesTable.sizeDelta.x + 175, consumesTable.sizeDelta.y);
		}
		if (produces.Count == 0)
		{
			var producedTableItem = Instantiate(hoverListItem, producesTable);
			producedTableItem.GetComponent<BuildItemHoverTableItem>().SetListItem(null, LocalizationManager.GetUIText("NothingLabel"));
		}
		foreach (ZoneResourceProduction produce in produces)
		{
			var producedTableItem = Instantiate(hoverListItem, producesTable);
			// Product icons come from the economy manager by resource name, whereas consumed
			// resources use the asset's own mainIcon.
			producedTableItem.GetComponent<BuildItemHoverTableItem>().SetListItem(EconomyManager.instance.GetResourceIcon(produce.resourceAsset.resourceName), LocalizationManager.GetDisplayName(produce.resourceAsset.resourceName));
		}

		// The tables area is as tall as the tallest of the consumes, produces and furnishings
		// tables, each counted as its entry count capped at its row limit, or 1 for the "nothing"
		// row; e.g. 5 consumables with limit 4, 2 products and no furnishings give max(4, 2, 1) =
		// 4 rows.
		float consumablesMaxHeight = (consumables.Count == 0 ? 1 : 0) + Mathf.Min(consumables.Count, consumesMaxRows);
		float producesMaxHeight = (produces.Count == 0 ? 1 : 0) + Mathf.Min(produces.Count, producesMaxRows);
		float structuresMaxMaxHeight = (structureFurnishings.Count == 0 ? 1 : 0) + Mathf.Min(structureFurnishings.Count, structuresMaxRows);
		float maxHeight = Mathf.Max(consumablesMaxHeight, Mathf.Max(producesMaxHeight, structuresMaxMaxHeight));
		// Converts rows to height; e.g. 4 rows, 30 high items, spacing 6 and a 30 high label give
		// 4 * (30 + 6) + 30 + 6 = 180.
		maxHeight = (maxHeight * (itemHeight + allTablesSpacing)) + labelHeight + allTablesSpacing;
		allTables.sizeDelta = new Vector2(allTables.sizeDelta.x, maxHeight);

		// Rebuilds the layout immediately so the newly cloned rows and resized tables are laid out
		// now rather than at the next canvas update.
		LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
	}

	public void Start()
	{
		// adjust position to make sure it's on the screen
		Vector3 position = CameraManager.instance.UICamera.WorldToScreenPoint(rectTransform.transform.position);

		// UI scale //
		float uiScale = UIManager.instance.GetUIScale();

		// diff is the panel's screen y minus the scaled height of panel and flavor text. A
		// negative value is how far the panel would extend below the screen, so it is raised by
		// that amount in unscaled units plus a margin; e.g. y 100, heights 150 and 30, scale 1
		// give diff -80 and a rise of 85.
		float diff = (position.y - ((rectTransform.sizeDelta.y + flavorText.rectTransform.sizeDelta.y) * uiScale));
		if (diff < 0)
		{
			rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, rectTransform.anchoredPosition.y - (diff / uiScale) + (5f * uiScale));
		}
	}

	/// <summary>
	/// Intentionally empty; the panel is filled once in Spawn and never updated.
	/// </summary>
	public void Refresh()
	{
	}
}

/*
 * Fills the hover panel for a build-menu asset taken from the UIOnHoverTooltip passed to Spawn.
 * The panel shows name, flavor text, tier, costs, beauty, deterioration, storage capacity,
 * insulation, walkability and a variations flag. Structures may also get a stores list, or a raw
 * production grid and a recipe list. Table heights are calculated by hand from spacing values read
 * off the layout components, and the layout is rebuilt at the end of Spawn. Start then uses the
 * resulting size to push the panel up if it would run off the bottom of the screen.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BuildItemHover : MonoBehaviour, IUIHoverItem
{
	public TMP_Text itemName;
	public TMP_Text flavorText;
	public GameObject hoverListItem;
	public RectTransform rectTransform;
	/// <summary>
	/// When at most this many recipes are displayed, all of them go in the first column. Above it,
	/// the recipes are split roughly in half across two columns and the panel is widened.
	/// </summary>
	public int maxRecipesInFirstColumn = 5;

	[Header("Costs")]
	public RectTransform costsTable;
	public TMP_Text costsTableLabel;
	[Header("Production")]
	public RectTransform producesTable;
	public TMP_Text producesTableLabel;
	[Header("Stores")]
	public RectTransform storesTable;
	public TMP_Text storesTableLabel;
	[Header("Recipes")]
	public RectTransform recipesTable;
	public RectTransform recipesC1Table;
	public RectTransform recipesC2Table;
	public TMP_Text recipesTableLabel;
	public GameObject recipeItem;

	[Header("Walkability")]
		public RectTransform walkableParent;
		public Image walkableIcon;
		public Sprite isWalkableIcon;
		public Sprite isNotWalkableIcon;
		public TMP_Text isWalkableLabel;
	[Header("Beauty Rating")]
		public Sprite[] beautyRatingIcons;
		public TMP_Text beautyRatingText;
		public Image beautyRatingImage;
	[Header("Buildable Tier")]
		public GameObject buildableTierParent;
		public Image buildableTierIcon;
		public TMP_Text buildableTierText;
	[Header("Has Variations")]
		public GameObject hasVariationsWrapper;
	[Header("Capacity")]
		public GameObject capacityWrapper;
		public TMP_Text capacityLabel;
	[Header("Deterioration")]
		public RectTransform deteriorationParent;
		public Image deteriorationRatingIcon;
		public TMP_Text deteriorationLabel;
		public Sprite[] deteriorationRatingIcons;
	[Header("Insulation")]
		public RectTransform insulationParent;
		public Image insulationRatingIcon;
		public TMP_Text insulationRatingLabel;
		public Sprite[] insulationRatingIcons;

	/// <summary>
	/// These defaults are replaced in Spawn by values read from the row prefab and the layout
	/// groups.
	/// </summary>
	private float itemHeight = 30f;
	private float costsSpacing = 6f;
	private float producesSpacing = 6f;
	private float storesSpacing = 6f;
	private float recipesSpacing = 6f;

	/// <summary>
	/// Assigned from the tooltip in Spawn and used by every section after it.
	/// </summary>
	IBuildMenuAsset asset;
	public void Spawn(Vector2 offset, UIOnHoverTooltip onHoverTooltip)
	{
		rectTransform.anchoredPosition = offset;
		rectTransform.localScale = Vector3.one;
		
		// Reads the row height and each table's spacing from the prefab, so the hand-computed
		// table heights match what the layout groups actually draw.
		itemHeight = hoverListItem.GetComponent<RectTransform>().sizeDelta.y;
		costsSpacing = costsTable.gameObject.GetComponent<VerticalLayoutGroup>().spacing;
		producesSpacing = producesTable.gameObject.GetComponent<GridLayoutGroup>().spacing.y;
		storesSpacing = storesTable.gameObject.GetComponent<GridLayoutGroup>().spacing.y;
		recipesSpacing = recipesC1Table.gameObject.GetComponent<VerticalLayoutGroup>().spacing;

        //==========================
        UIOnHoverTooltip uIOnHoverTooltip = onHoverTooltip;
		// Without a tooltip, Spawn stops after positioning, and every label keeps its prefab
		// content.
		if (uIOnHoverTooltip != null)
		{
			asset = uIOnHoverTooltip.buildMenuAsset;
		}
        else
        {
            return;
        }

		//==========================

		//Name
		itemName.text = asset.GetName();
		flavorText.text = asset.GetUIFlavorText();

		// Buildable tier
		if (asset.GetBuildableTierDefinition() != null && GameManager.instance.IsGameModuleActive(GameModuleName.ConstructionTiers))
		{
			// The tier row appears only when the asset has a tier definition and the
			// ConstructionTiers game module is active.
			buildableTierParent.SetActive(true);
			buildableTierIcon.sprite = asset.GetBuildableTierDefinition().tierIcon;
			buildableTierText.text = LocalizationManager.GetDisplayName(asset.GetBuildableTierDefinition().buildableTierName);
		}
		else
		{
			buildableTierParent.SetActive(false);
		}

		//==========================
		//Generate cost table
		costsTableLabel.text = LocalizationManager.GetUIText("CostsLabel");
		//==========================
		List<ResourceCostTupleSO> resourceCost = asset.GetResourceCost();

		// A free asset gets a single "Nothing" row with no icon. The table is sized to one row
		// plus one spacing.
		if(resourceCost.Count == 0) //it's free
		{
			GameObject newCostsItemObj = GameObject.Instantiate<GameObject>(hoverListItem, costsTable);

            newCostsItemObj.gameObject.SetActive(true);
            newCostsItemObj.GetComponent<BuildItemHoverTableItem>().SetListItem(null, LocalizationManager.GetUIText("NothingLabel"));

            costsTable.sizeDelta = new Vector2(costsTable.sizeDelta.x, itemHeight + costsSpacing);
        }
        else //it's not free
        {
			foreach(ResourceCostTupleSO resourceCostTuple in resourceCost)
			{
				GameObject newCostsItemObj = GameObject.Instantiate<GameObject>(hoverListItem, costsTable);

				newCostsItemObj.gameObject.SetActive(true);
				newCostsItemObj.GetComponent<BuildItemHoverTableItem>().SetListItem(resourceCostTuple.first.mainIcon, resourceCostTuple.second + " " + LocalizationManager.GetDisplayName( resourceCostTuple.first.resourceName));

			}

			// Each cost row reads as "amount name", and the table is sized to rows × (row height +
			// spacing). For example, three costs with 30 + 6 give 108.
			costsTable.sizeDelta = new Vector2(costsTable.sizeDelta.x, (itemHeight + costsSpacing) * resourceCost.Count);
        }

        //==========================
        BeautyRating beautyRating = asset.GetBeautyRating();

        beautyRatingText.text = LocalizationManager.GetDisplayName(beautyRating);

        // Beauty ratings map in order to icons 0 to 6, so the array needs seven sprites. A rating
        // outside these branches leaves the image's previous sprite.
        if (beautyRating == BeautyRating.Ugly) { beautyRatingImage.sprite = beautyRatingIcons[0]; }
		else if (beautyRating == BeautyRating.Poor) { beautyRatingImage.sprite = beautyRatingIcons[1]; }
		else if (beautyRating == BeautyRating.Neutral) { beautyRatingImage.sprite = beautyRatingIcons[2]; }
		else if (beautyRating == BeautyRating.Average) { beautyRatingImage.sprite = beautyRatingIcons[3]; }
		else if (beautyRating == BeautyRating.Pretty) { beautyRatingImage.sprite = beautyRatingIcons[4]; }
		else if (beautyRating == BeautyRating.Beautiful) { beautyRatingImage.sprite = beautyRatingIcons[5]; }
		else if (beautyRating == BeautyRating.Astonishing) { beautyRatingImage.sprite = beautyRatingIcons[6]; }

		//==========================
		if (asset.GetBuildMenuAssetType() == BuildMenuAssetType.Floor || asset.GetBuildMenuAssetType() == BuildMenuAssetType.Structure || asset.GetBuildMenuAssetType() == BuildMenuAssetType.Roof)
		{
			// Only floors, structures and roofs show deterioration. The five ratings map in order
			// to icons 0 to 4.
			deteriorationParent.gameObject.SetActive(true);

            DeteriorationRating deteriorationRating = asset.GetDeteriorationRating();

            deteriorationLabel.text = LocalizationManager.GetDisplayName(deteriorationRating);

			if (deteriorationRating == DeteriorationRating.Weak) { deteriorationRatingIcon.sprite = deteriorationRatingIcons[0]; }
			else if (deteriorationRating == DeteriorationRating.Stable) { deteriorationRatingIcon.sprite = deteriorationRatingIcons[1]; }
			else if (deteriorationRating == DeteriorationRating.Sturdy) { deteriorationRatingIcon.sprite = deteriorationRatingIcons[2]; }
			else if (deteriorationRating == DeteriorationRating.Reinforced) { deteriorationRatingIcon.sprite = deteriorationRatingIcons[3]; }
			else if (deteriorationRating == DeteriorationRating.NoDeterioration) { deteriorationRatingIcon.sprite = deteriorationRatingIcons[4]; }
        }
		else
		{
			deteriorationParent.gameObject.SetActive(false);
		}

		//==========================
		if (asset.GetBuildMenuAssetType() == BuildMenuAssetType.Structure && (asset as StructureAsset).subCategoryName == StructureSubCategoryName.Storage)
		{
            // Storage structures other than caravan storage and loading site show capacity. For
            // those two, the wrapper keeps whatever active state it already had.
            StructureAsset structureAsset = asset as StructureAsset;

			if (structureAsset.structureName != StructureName.CaravanStorage && structureAsset.structureName != StructureName.LoadingSite)
			{
                capacityWrapper.gameObject.SetActive(true);

                InventoryType inventoryType = (asset as StructureAsset).inventoryType;
                if (inventoryType != InventoryType.None)
                {
                    // maxCapacity is divided by 1000 and shown with one decimal, so 25000 becomes
                    // "25.0". This format uses the current culture, not en-US.
                    capacityLabel.text = (EconomyManager.instance.GetInventoryDefinition(inventoryType).maxCapacity / 1000f).ToString("F1") + " " + LocalizationManager.GetUIText("KilogramLabel"); 
                }
                else
                {
                    capacityWrapper.gameObject.SetActive(false);
                }
            }
        }
		else
		{
            capacityWrapper.gameObject.SetActive(false);
        }

		//==========================
		if (asset.GetBuildMenuAssetType() == BuildMenuAssetType.Wall || asset.GetBuildMenuAssetType() == BuildMenuAssetType.Structure || asset.GetBuildMenuAssetType() == BuildMenuAssetType.Roof)
		{
			// Only walls, structures and roofs show insulation. The five ratings map in order to
			// icons 0 to 4.
			insulationParent.gameObject.SetActive(true);

            InsulationRating insulationRating = asset.GetInsulationRating();
			insulationRatingLabel.text = LocalizationManager.GetDisplayName(insulationRating);

			if (insulationRating == InsulationRating.Breathable) { insulationRatingIcon.sprite = insulationRatingIcons[0]; }
			else if (insulationRating == InsulationRating.Resistant) { insulationRatingIcon.sprite = insulationRatingIcons[1]; }
			else if (insulationRating == InsulationRating.Absorbing) { insulationRatingIcon.sprite = insulationRatingIcons[2]; }
			else if (insulationRating == InsulationRating.Insulating) { insulationRatingIcon.sprite = insulationRatingIcons[3]; }
			else if (insulationRating == InsulationRating.NoInsulation) { insulationRatingIcon.sprite = insulationRatingIcons[4]; }
        }
		else
		{
			insulationParent.gameObject.SetActive(false);
		}

        //==========================
        //Set walkable label
        if (asset.GetBuildMenuAssetType() == BuildMenuAssetType.Decoration || asset.GetBuildMenuAssetType() == BuildMenuAssetType.Roof)
        {
            // Decorations and roofs hide the walkability row. Every other type shows a walkable or
            // not-walkable icon and label.
            walkableParent.gameObject.SetActive(false);
        }
        else
        {
            walkableParent.gameObject.SetActive(true);

            if (asset.IsWalkable())
            {
                walkableIcon.sprite = isWalkableIcon;
                isWalkableLabel.text = LocalizationManager.GetUIText("IsWalkable");
            }
            else
            {
                walkableIcon.sprite = isNotWalkableIcon;
                isWalkableLabel.text = LocalizationManager.GetUIText("IsNotWalkable");
            }
        }

        //========================== 
        // Structure variation indicator
        if (asset.GetBuildMenuAssetType() == BuildMenuAssetType.Structure && (asset as StructureAsset).HasVariations())
        {
            // The variations marker is shown only for structures that report having variations.
            hasVariationsWrapper.gameObject.SetActive(true);
        }
        else
        {
            hasVariationsWrapper.gameObject.SetActive(false);
        }

        //==========================
        //Set up the storages and recipes list

        storesTable.gameObject.SetActive(false);
        // All four optional sections start hidden, and each is switched back on only when it gets
        // content.
        storesTableLabel.gameObject.SetActive(false);
        producesTable.gameObject.SetActive(false);
		producesTableLabel.gameObject.SetActive(false);
		recipesTableLabel.gameObject.SetActive(false);
        recipesTable.gameObject.SetActive(false);

        // The storage library is checked before the production library. A structure listed in both
        // shows only its stores.
        if (asset.GetBuildMenuAssetType() == BuildMenuAssetType.Structure)
		{
            StructureAsset structure = asset as StructureAsset;

            //Add a list for the stores
            if (BuildManager.instance.storageSubAssetLibrary.ContainsKey(structure.structureName))
            {
                storesTable.gameObject.SetActive(true);
                storesTableLabel.gameObject.SetActive(true);

				storesTableLabel.text = LocalizationManager.GetUIText("StoresLabel");

                // Knackery, caravan storage and loading site each show one fixed label row. The
                // table is sized to exactly one row height, with no spacing.
                if (structure.structureName == StructureName.Knackery) // Only special case
                {
                    GameObject newStoresList = GameObject.Instantiate<GameObject>(hoverListItem, storesTable);

                    newStoresList.gameObject.SetActive(true);
                    newStoresList.GetComponent<BuildItemHoverTableItem>().SetListItem(null, LocalizationManager.GetUIText("AnimalCorpses"));

                    storesTable.sizeDelta = new Vector2(storesTable.sizeDelta.x, itemHeight);
                }
                else if (structure.structureName == StructureName.CaravanStorage)
                {
                    GameObject newStoresList = GameObject.Instantiate<GameObject>(hoverListItem, storesTable);

                    newStoresList.gameObject.SetActive(true);
                    newStoresList.GetComponent<BuildItemHoverTableItem>().SetListItem(null, LocalizationManager.GetUIText("UI_CaravanStorageList"));

                    storesTable.sizeDelta = new Vector2(storesTable.sizeDelta.x, itemHeight);
                }
                else if (structure.structureName == StructureName.LoadingSite)
                {
                    GameObject newStoresList = GameObject.Instantiate<GameObject>(hoverListItem, storesTable);

                    newStoresList.gameObject.SetActive(true);
                    newStoresList.GetComponent<BuildItemHoverTableItem>().SetListItem(null, LocalizationManager.GetUIText("UI_LoadingSite"));

                    storesTable.sizeDelta = new Vector2(storesTable.sizeDelta.x, itemHeight);
                }
                else
                {
                    InventoryType inventoryType = structure.inventoryType;
                    InventoryDefinition inventoryDefinition = EconomyManager.instance.GetInventoryDefinition(inventoryType);
                    List<ResourceDefinition> storedResource = inventoryDefinition.allowedResources;

                    // Scans first for at least one resource obtainable in the current game
                    // settings. If none is found, a single "Nothing" row is shown instead of an
                    // empty grid.
                    bool hasResourceInList = false;
                    foreach (ResourceDefinition r in storedResource)
                    {
                        if (GameManager.instance.gameSettings.IsResourceObtainable(r.resourceName))
                        {
                            hasResourceInList = true;
                            break;
                        }
                    }

                    if (!hasResourceInList)
                    {
                        //Add "Nothing" instead
                        GameObject newStoresList = GameObject.Instantiate<GameObject>(hoverListItem, storesTable);

                        newStoresList.gameObject.SetActive(true);
                        newStoresList.GetComponent<BuildItemHoverTableItem>().SetListItem(null, LocalizationManager.GetUIText("NothingLabel"));

                        storesTable.sizeDelta = new Vector2(storesTable.sizeDelta.x, itemHeight);
                    }
                    else
                    {
                        float resourceCounter = 0;
                        foreach (ResourceDefinition resource in storedResource)
                        {
                            if (GameManager.instance.gameSettings.IsResourceObtainable(resource.resourceName))
                            {
                                resourceCounter++;

                                GameObject newStoresList = GameObject.Instantiate<GameObject>(hoverListItem, storesTable);

                                newStoresList.gameObject.SetActive(true);
                                newStoresList.GetComponent<BuildItemHoverTableItem>().SetListItem(resource.mainIcon, LocalizationManager.GetDisplayName(resource.resourceName));
                            }
                        }

                        // The stores grid holds two items per row, so its height is ceil(count /
                        // 2) × (row height + spacing). For example, 5 obtainable resources give 3
                        // rows, or 108 with 30 + 6.
                        storesTable.sizeDelta = new Vector2(storesTable.sizeDelta.x, (itemHeight + storesSpacing) * Mathf.Ceil(resourceCounter / 2f));
                    }
                }
            }
			//Add a list for the production
			else if (BuildManager.instance.productionSubAssetLibrary.ContainsKey(structure.structureName))
			{
				// Raw production uses the same two-per-row grid sizing as the stores list, based
				// on the length of rawProduction.
				if(structure.rawProduction != null && structure.rawProduction.Length > 0)
				{
					producesTable.gameObject.SetActive(true);
					producesTableLabel.gameObject.SetActive(true);
					producesTableLabel.text = LocalizationManager.GetUIText("RawProductionLabel");

					foreach (ResourceDefinition resource in structure.rawProduction)
					{
						GameObject newStoresList = GameObject.Instantiate<GameObject>(hoverListItem, producesTable);

						newStoresList.gameObject.SetActive(true);
						newStoresList.GetComponent<BuildItemHoverTableItem>().SetListItem(resource.mainIcon, LocalizationManager.GetDisplayName(resource.resourceName));
					}

					producesTable.sizeDelta = new Vector2(producesTable.sizeDelta.x, (itemHeight + producesSpacing) * Mathf.Ceil(structure.rawProduction.Length / 2f));
				}

				//Add a list for the recipes
				if (structure.productionRecipes != null && structure.productionRecipes.Length > 0)
				{
					// Column heights come from the sum of each recipe item's own height, because
					// recipe rows can differ in size.
					bool atLeastOneListItem = false;
					float c1Height = 0;
					float c2Height = 0;
					int c1Count = 0;
					int c2Count = 0;

					//If less than max, they are in the same column, if more, recalc
					int firstColumnMax = maxRecipesInFirstColumn;
					List<ProductionRecipe> allowedItems = new List<ProductionRecipe>();

					//Check for what to display
					foreach (ProductionRecipe rt in structure.productionRecipes)
					{
						if (rt.displayedRecipe)
						{
							// Only recipes flagged as displayed are counted and shown.
							allowedItems.Add(rt);
						}
					}

					//Calculate the column amount
					if(allowedItems.Count > maxRecipesInFirstColumn)
					{
						// The first column takes ceil(n / 2) recipes. With a maximum of 5 and 7
						// displayed recipes, column one gets 4 and column two gets 3.
						firstColumnMax = Mathf.CeilToInt(allowedItems.Count / 2f);
					}

					foreach (ProductionRecipe rt in allowedItems)
					{
						atLeastOneListItem = true;
						if (c1Count < firstColumnMax)
						{
							GameObject newStoresList = GameObject.Instantiate<GameObject>(recipeItem, recipesC1Table);
							newStoresList.gameObject.SetActive(true);

							// Setup returns the created item's height, which is added to the
							// running height of column one.
							c1Height += newStoresList.GetComponent<RecipeListItem>().Setup(rt);

							c1Count++;
						}
						else
						{
							GameObject newStoresList = GameObject.Instantiate<GameObject>(recipeItem, recipesC2Table);
							newStoresList.gameObject.SetActive(true);

							c2Height += newStoresList.GetComponent<RecipeListItem>().Setup(rt);

							c2Count++;
						}
					}

					// Adds spacing only between items, count − 1 times. For an empty column this
					// gives −spacing, which the +spacing on the next line cancels, leaving a
					// height of 0.
					c1Height = c1Height + (c1Count - 1) * recipesSpacing;
					c2Height = c2Height + (c2Count - 1) * recipesSpacing;

					recipesC1Table.sizeDelta = new Vector2(recipesC1Table.sizeDelta.x, recipesSpacing + c1Height);
					recipesC2Table.sizeDelta = new Vector2(recipesC2Table.sizeDelta.x, recipesSpacing + c2Height);

					if (allowedItems.Count > maxRecipesInFirstColumn)
					{
						// The panel is widened by 420 to make room for the second recipe column.
						rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x + 420, rectTransform.sizeDelta.y);
					}

					// This is true exactly when at least one recipe is displayed. If every recipe
					// is hidden, the recipe section stays hidden even though its tables were
					// resized.
					if (atLeastOneListItem)
					{
                        recipesTable.gameObject.SetActive(true);
                        recipesTableLabel.gameObject.SetActive(true);
						recipesTableLabel.text = LocalizationManager.GetUIText("RecipesLabel");
                    }
				}
			}
		}

		// Rebuilding immediately applies the new table sizes in this frame, so Start reads the
		// final panel height.
		LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
    }
	/// <summary>
	/// Keeps the panel on screen. Its position is converted to screen pixels with the world UI
	/// camera when the object is on layer 7, and with the UI camera otherwise. The bottom edge is
	/// estimated from the panel height plus the flavor text height, scaled by the UI scale.
	/// </summary>
	public void Start()
	{
		Vector3 screenSpacePos = Vector3.zero;

		if (this.gameObject.layer == 7)
		{
            screenSpacePos = CameraManager.instance.worldUICamera.WorldToScreenPoint(rectTransform.position);
		}
		else
		{
			screenSpacePos = CameraManager.instance.UICamera.WorldToScreenPoint(rectTransform.position);
        }

		float overlayScale = UIManager.instance.GetUIScale();

        float bottomScreenPos = screenSpacePos.y - (rectTransform.sizeDelta.y + flavorText.rectTransform.sizeDelta.y) * overlayScale;

        if (bottomScreenPos < 0)
		{
            // A negative bottom means the panel overflows the screen. Dividing by the scale turns
            // the overflow in pixels back into canvas units, so at scale 1 a bottom of −250 moves
            // the panel up 250 plus a margin of 5.
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, rectTransform.anchoredPosition.y - (bottomScreenPos / overlayScale) + (5f * overlayScale));
        }
    }

	public void Refresh() { }

}

// The scene builder's part for the tooltips and hovers: the tooltip box that the scene's tooltips show, the hover
// prefabs that the build menu, the world menus, the books and the reports show on their controls, the clock's date
// and speed tooltips, and the entries of the overlay legends.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Start.SceneKit;

namespace Start
{
    public static partial class GameScene
    {
        /// <summary>The tooltip box, that the scene's tooltips show where they have no hover of their own.</summary>
        internal static GameObject TooltipBox => HoverKit.TooltipBox;

        /// <summary>Built once the managers are there: the clock's tooltips, the overlay legends (from the data the
        /// overlays read), the cost that the propaganda button previews, and the tooltip box on every tooltip of
        /// the HUD and of the prefabs that has no hover of its own.</summary>
        static void Hovers(UIManager uiManager, PlayerManager playerManager)
        {
            // The clock's date, and each speed toggle's speed (GameManager's multiplier of its level).
            UIClock clock = Get<UIClock>(uiManager, "uiClock");
            HoverKit.Tooltip(clock, HoverKit.TooltipBox).displayType = UIOnHoverTooltipDisplayType.DayOfSeason;
            foreach (var (speed, multiplier) in new[] { (clock.speedS, 0), (clock.speedI, 1), (clock.speedII, 2), (clock.speedIII, 4), (clock.speedIV, 8), (clock.speedNight, 32) })
            {
                UIOnHoverTooltip tooltip = HoverKit.Tooltip(speed, HoverKit.TooltipBox);
                tooltip.displayType = UIOnHoverTooltipDisplayType.SpeedToggle;
                tooltip.amountValue = multiplier;
            }

            // The legends, a band each: temperatures against the villagers' tolerance, the soil's qualities as the
            // plants name them, the beauty ratings from ugly to astonishing (from red to green, as the soil's), the underground richness in the red
            // the overlay's texture is written in.
            Vector2 tolerance = UnityEngine.Object.FindObjectOfType<NPCManager>().npcData.defaultMinMaxTemperatureTolerance;
            playerManager.temperatureLegend = new List<LegendTuple> { new LegendTuple("< " + tolerance.x + "°", Color.blue),
                new LegendTuple(tolerance.x + "° - " + tolerance.y + "°", Color.green), new LegendTuple("> " + tolerance.y + "°", Color.red) };
            playerManager.soilQualityLegend = new List<LegendTuple>();
            string[] soils = { "UI_SoilBad", "UI_SoilPoor", "UI_SoilAverage", "UI_SoilGood", "UI_SoilPerfect" };
            for (int i = 0; i < soils.Length; i++)
                playerManager.soilQualityLegend.Add(new LegendTuple(soils[i], new Color(1f - i / 4f, i / 4f, 0f)));
            playerManager.beautyLegend = new List<LegendTuple>();
            BeautyRating[] ratings = ((BeautyRating[])Enum.GetValues(typeof(BeautyRating))).OrderBy(rating => (int)rating).ToArray();
            for (int i = 0; i < ratings.Length; i++)
                playerManager.beautyLegend.Add(new LegendTuple(ratings[i].ToString(), new Color(1f - i / (ratings.Length - 1f), i / (ratings.Length - 1f), 0f)));
            playerManager.undergroundResourcesLegend = new List<LegendTuple>();
            foreach (float richness in new[] { 0f, 0.5f, 1f })
                playerManager.undergroundResourcesLegend.Add(new LegendTuple(richness * 100 + "%", new Color(richness, 0f, 0f)));

            // The propaganda costs the clergy's relationship, shown on a bar from -1 to 1.
            float propagandaCost = UnityEngine.Object.FindObjectOfType<ClergyManager>().clergyData.propagandaRelationshipCost;
            foreach (UIBarPreviewHover preview in HoverKit.TooltipBox.transform.parent.GetComponentsInChildren<UIBarPreviewHover>(true))
                preview.difference = propagandaCost / 2f;

            uiManager.WithTooltips();
            // The holder of the prefabs.
            HoverKit.TooltipBox.transform.parent.WithTooltips();
        }

        /// <summary>The hover prefabs (each built once, on an object with a canvas, its rectTransform its own) and
        /// the tooltips that show them.</summary>
        static class HoverKit
        {
            static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

            /// <summary>A tooltip on the control that shows the hover, spawned under the control, telling of info.</summary>
            public static UIOnHoverTooltip Tooltip(Component control, GameObject hover, GameObject info = null)
            {
                UIOnHoverTooltip tooltip = control.gameObject.AddComponent<UIOnHoverTooltip>();
                tooltip.hoverItem = hover;
                tooltip.rectTransform = (RectTransform)control.transform;
                tooltip.parentInfoGameObject = info;
                tooltip.displayType = UIOnHoverTooltipDisplayType.CustomPrefab;
                return tooltip;
            }

            /// <summary>Does add to each TItem of the prefab (its templates too); gives back the prefab.</summary>
            public static Component Each<TItem>(Component prefab, Action<TItem> add) where TItem : Component
            {
                foreach (TItem item in prefab.GetComponentsInChildren<TItem>(true))
                    add(item);
                return prefab;
            }

            /// <summary>The tooltip box: a text that its tooltip's kind fills.</summary>
            public static GameObject TooltipBox => Hover<UIOnHoverTooltipContent>("TooltipHover", box => box.LayoutElement = box.gameObject.AddComponent<LayoutElement>());

            /// <summary>A buildable's name, tier, cost, ratings and what it stores or makes, with its recipes.</summary>
            public static GameObject BuildItem => Hover<BuildItemHover>("Build Item Hover", hover =>
            {
                hover.hoverListItem = Row(hover);
                hover.costsTable = Table<VerticalLayoutGroup>(hover, "Costs");
                hover.producesTable = Table<GridLayoutGroup>(hover, "Produces");
                hover.storesTable = Table<GridLayoutGroup>(hover, "Stores");
                hover.recipesTable = UIChild(hover, "Recipes");
                hover.recipesC1Table = Table<VerticalLayoutGroup>(hover.recipesTable, "Recipes 1");
                hover.recipesC2Table = Table<VerticalLayoutGroup>(hover.recipesTable, "Recipes 2");
                hover.recipeItem = Part<RecipeListItem>(hover, recipe =>
                {
                    recipe.rectTransform = (RectTransform)recipe.transform;
                    recipe.resourceItem = Row(recipe);
                    recipe.costList = Table<VerticalLayoutGroup>(recipe, "Costs");
                    recipe.productList = Table<VerticalLayoutGroup>(recipe, "Products");
                }, true).gameObject;
                // An icon for each rating.
                hover.beautyRatingIcons = Blanks(Enum.GetValues(typeof(BeautyRating)).Length);
                hover.deteriorationRatingIcons = Blanks(Enum.GetValues(typeof(DeteriorationRating)).Length);
                hover.insulationRatingIcons = Blanks(Enum.GetValues(typeof(InsulationRating)).Length);
            });

            /// <summary>A zone's size, the professions, furnishings and storages it needs, what it consumes and makes.</summary>
            public static GameObject BuildItemZone => Hover<BuildItemZoneHover>("Build Item Zone Hover", hover =>
            {
                hover.hoverListItem = Row(hover);
                hover.professionsTable = Table<VerticalLayoutGroup>(hover, "Professions");
                hover.allTables = UIChild(hover, "Tables");
                hover.consumesTable = Table<GridLayoutGroup>(hover.allTables, "Consumes");
                hover.producesTable = Table<GridLayoutGroup>(hover.allTables, "Produces");
                hover.structuresTable = Table<GridLayoutGroup>(hover.allTables, "Structures");
                hover.storagesTable = Table<GridLayoutGroup>(hover.allTables, "Storages");
            });

            /// <summary>An animal's ages, yields and food (of the accounting report's row two levels up).</summary>
            public static GameObject AnimalDetail => Hover<AnimalDetailHover>("Animal Detail Hover", hover => hover.resourceTouple = Part<UIIconWithLabelItem>(hover, null, true));

            /// <summary>A crop's growth, yield and seasons (of the soil row two levels up).</summary>
            public static GameObject CropDetail => Hover<CropDetailHover>("Crop Detail Hover", hover => hover.resourceItem = Part<UIResourceTupleItem>(hover, null, true));

            /// <summary>A tree's growth and yields (of the trees row two levels up).</summary>
            public static GameObject TreeInfo => Hover<TreeInfoHover>("Tree Info Hover", hover => hover.resourceItem = Part<UIResourceTupleItem>(hover, null, true));

            /// <summary>What the tooltip's blueprint has been supplied, of what it needs.</summary>
            public static GameObject BlueprintSupply => Hover<UIBlueprintSupplyHover>("Blueprint Supply Hover", hover => hover.tupleItem = Part<UIResourceTupleItem>(hover, null, true));

            /// <summary>The tooltip's blueprint's fee and the cost of its materials.</summary>
            public static GameObject BlueprintCost => Hover<UIBlueprintCostHover>("Blueprint Cost Hover");

            /// <summary>The funds of the tooltip's family against the amount it needs.</summary>
            public static GameObject BlueprintFunds => Hover<UIBlueprintFundsHover>("Blueprint Funds Hover");

            /// <summary>The person of the tooltip's tree item.</summary>
            public static GameObject NPCDetail => Hover<NPCDetailHover>("NPC Detail Hover", hover => hover.deadIndicator = Inactive(hover, "deadIndicator"));

            /// <summary>The person of the lineage tree's item it is spawned under.</summary>
            public static GameObject LineageTreeDetail => Hover<UILineageTreeDetailHover>("Lineage Tree Detail Hover", hover => hover.deadIndicator = Inactive(hover, "deadIndicator"));

            /// <summary>The price of the amount typed in the tooltip's finances book row.</summary>
            public static GameObject MarketPrice => Hover<MarketPriceHover>("Market Price Hover");

            /// <summary>The animals of the family of the accept new family dialogue, a row for each kind.</summary>
            public static GameObject AnimalInfo => Hover<AnimalInfoHover>("Animal Info Hover", hover => hover.item = Part<UIAnimalItem>(hover, null, true));

            /// <summary>The finances book row's action button tooltip: the price of the amount when buying or sending, else the tooltip box.</summary>
            public static void ActionButtonTip(UIWarehouseResourceListItem row)
            {
                row.actionButton = UIChild<Image>(row, "actionButton").gameObject.AddComponent<Button>();
                row.actionButtonTooltip = Tooltip(row.actionButton, null, row.gameObject);
                row.MarketPriceHoverPrefab = MarketPrice;
                row.UITooltipContentHoverPrefab = TooltipBox;
            }

            static GameObject Hover<T>(string name, Action<T> setup = null) where T : Component
            {
                if (prefabs.TryGetValue(name, out GameObject hover) && hover)
                    return hover;
                return prefabs[name] = Dialogue<T>(name, item =>
                {
                    typeof(T).GetField("rectTransform")?.SetValue(item, item.transform);
                    setup?.Invoke(item);
                }).gameObject;
            }

            /// <summary>The template of a table's rows: an icon and a label, 30 high.</summary>
            static GameObject Row(Component parent) => Part<BuildItemHoverTableItem>(parent, row => ((RectTransform)row.transform).sizeDelta = new Vector2(170, 30), true).gameObject;

            static RectTransform Table<TLayout>(Component parent, string name) where TLayout : LayoutGroup => (RectTransform)UIChild<TLayout>(parent, name).transform;

            static GameObject Inactive(Component parent, string name)
            {
                GameObject child = UIChild(parent, name).gameObject;
                child.SetActive(false);
                return child;
            }

            static Sprite[] Blanks(int count)
            {
                var sprites = new Sprite[count];
                for (int i = 0; i < count; i++)
                    sprites[i] = BlankSprite();
                return sprites;
            }
        }
    }
}

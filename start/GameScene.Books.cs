// The scene builder's part for the books: the population book and the dialogues it opens, the finances book, the king's report and the families' market presence, with their HUD openers.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Start.SceneKit;

namespace Start
{
    public static partial class GameScene
    {
        /// <summary>The dialogues of this part, in the UI manager's dialogue library.</summary>
        static void BookDialogues(UIDialogueLibrary library)
        {
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.FamilyDetail, BookKit.PopulationBook()));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.LineageTree, BookKit.LineageTree()));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.RelationshipDetail, BookKit.RelationshipDetail()));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.InventoryDetail, BookKit.InventoryDetail()));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.MarriageProposal, BookKit.MarriageProposal()));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.PromoteGeneral, Dialogue<UIPromoteImportantPersonDialogue>("Promote General").gameObject));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.KingsReport, BookKit.KingsReport()));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.FinancesBook, BookKit.FinancesBook()));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.FamilyMarketPresence, BookKit.FamilyMarketPresence()));
        }

        /// <summary>The HUD pieces of this part, on the UI manager's canvases: the buttons of the population
        /// book and the finances book, and the toggle of the king's report (which the game shows while the
        /// king's taxes are on), in the HUD under the camera canvas, which hides with the rest of the HUD.</summary>
        static void BookHud(UIManager uiManager, Canvas cameraCanvas, Canvas overlayCanvas)
        {
            GameObject hud = Get<GameObject>(uiManager, "underlayHUD");
            UIChild<NPCListButton>(hud.transform, "NPC List Button").WithControls();
            UIChild<FinancesBookButton>(hud.transform, "Finances Book Button").WithControls();
            KingsTaxesToggle kingsTaxes = UIChild<KingsTaxesToggle>(hud.transform, "Kings Taxes Toggle").WithControls();
            Set(uiManager, "kingsReportToggle", kingsTaxes.toggle);
        }

        /// <summary>The prefabs of the books and their dialogues.</summary>
        static class BookKit
        {
            /// <summary>The population book (cached): the list of families by kind and its tabs, the left
            /// page of the selected family and the right page of the selected person with its sub-pages,
            /// the templates of its lists and pools, and the buttons that open the lineage tree and the
            /// relationships of the person.</summary>
            public static GameObject PopulationBook()
            {
                UIPopulationBook populationBook = Dialogue<UIPopulationBook>("Population Book", book =>
                {
                    book.leftPageStandardContent = UIChild<VerticalLayoutGroup>(book, "Left Page").gameObject;
                    book.familyList = Part<UIPopulationBookNPCList>(book, list =>
                    {
                        list.UIPopulationBook = book;
                        list.UIFamilyDetailListItem = Part<UIPopulationBookNPCListItem>(list, item => item.bookDialogueDetail = book, true).gameObject;
                    });
                    book.familyTypeToggleGroup = Part<UIPopulationBookMainTypeToggleGroup>(book, tabs =>
                    {
                        tabs.populationBook = book;
                        tabs.familyList = book.familyList;
                        tabs.peasantFamiliesToggle = Tab(tabs, FamilyBookPageType.Peasant);
                        tabs.artisanFamiliesToggle = Tab(tabs, FamilyBookPageType.Artisan);
                        tabs.nobleFamiliesToggle = Tab(tabs, FamilyBookPageType.Noble);
                        tabs.clergyToggle = Tab(tabs, FamilyBookPageType.Clergy);
                        tabs.demesneToggle = Tab(tabs, FamilyBookPageType.Demesne);
                    });
                    // The tabs of the selected person's sub-pages.
                    book.personalitySubType = SubTab(book, UIPopulationBookSubTypeType.Personality);
                    book.familyTreeSubType = SubTab(book, UIPopulationBookSubTypeType.FamilyTree);
                    book.intelligenceReportSubType = SubTab(book, UIPopulationBookSubTypeType.IntelligenceReports);
                    book.equipmentPreferenceSubType = SubTab(book, UIPopulationBookSubTypeType.Equipment);
                    book.sentencingSubType = SubTab(book, UIPopulationBookSubTypeType.Sentencing);
                    book.propagandaSubType = SubTab(book, UIPopulationBookSubTypeType.Propaganda);
                    book.publicCelebrationsSubType = SubTab(book, UIPopulationBookSubTypeType.PublicCelebration);
                    book.questsSubType = SubTab(book, UIPopulationBookSubTypeType.Quests);
                    // The templates of the book's pools and lists.
                    book.familyTreeItem = Part<NPCTreeItem>(book, item => item.UIBookDialoguePopulationBookScript = book, true).gameObject;
                    book.familyTreeRow = UIChild(book, "Family Tree Row").gameObject;
                    book.familyTreeRow.SetActive(false);
                    book.feedbackItem = Template<FeedbackItem>(book).gameObject;
                    book.relationshipPairItem = Template<UIRelationshipPairItem>(book).gameObject;
                    book.needItem = Template<UINeedItem>(book).gameObject;
                    book.professionItem = Template<ProfessionItem>(book).gameObject;
                    book.skillItem = Template<SkillItem>(book).gameObject;
                    book.conditionItemPrefab = Template<ConditionItem>(book);
                    book.questDeliveryItemPrefab = Template<QuestDeliveryItem>(book);
                    book.questDeliveryResourceItemPrefab = Template<QuestDeliveryResourceItem>(book);
                    book.ownershpiItemPrefab = Template<UIZoneNameDisplayItem>(book).gameObject;
                    book.regimentItemToggle = Template<RegimentItemToggle>(book);
                    book.equipmentForSlotTogglePrefab = Part<EquipmentForSlotToggle>(book, toggle => toggle.populationBook = book, true);
                    book.selectedEquipmentRecipeItem = Template<ResourceListItem>(book);
                    Toggle day = Template<Toggle>(book);
                    UIChild<TMPro.TextMeshProUGUI>(day, "Label");
                    day.gameObject.AddComponent<UIOnHoverTooltip>().WithParts();
                    book.celebrationSchedulingToggle = day.gameObject;
                    // A toggle of each equipment slot, to change what the slot takes, and a display of each.
                    book.modifyEquipmentSlotToggles = new List<RestrictEquipmentSlotToggle>();
                    book.equipmentSlotDisplays = new List<EquipmentSlotDisplay>();
                    foreach (EquipmentSlot slot in Enum.GetValues(typeof(EquipmentSlot)))
                    {
                        if (slot == EquipmentSlot.Undefined)
                            continue;
                        book.modifyEquipmentSlotToggles.Add(Part<RestrictEquipmentSlotToggle>(book, toggle => toggle.usedForSlot = slot));
                        book.equipmentSlotDisplays.Add(Part<EquipmentSlotDisplay>(book, display => display.equipmentSlotName = slot));
                    }
                });
                // Shown only while intelligence is gathered or propaganda goes on.
                populationBook.reportInProgressLabel.gameObject.SetActive(false);
                populationBook.ongoingPropagandaLabel.gameObject.SetActive(false);
                foreach (RestrictEquipmentSlotToggle toggle in populationBook.modifyEquipmentSlotToggles)
                    toggle.assignedEquipment = null;
                // The person's buttons to their lineage tree and their relationships (hidden by the book).
                InspectorCall.OnClick(UIChild<Image>(populationBook.NPCNameAndActions, "Lineage Tree Button").gameObject.AddComponent<Button>(), populationBook, "OpenLineageTreeUI");
                InspectorCall.OnClick(populationBook.relationships, populationBook, "OpenRelationshipsDialogue");
                HoverKit.Each<NPCTreeItem>(populationBook, item => HoverKit.Tooltip(item, HoverKit.NPCDetail, item.gameObject));
                populationBook.orderNewPropagandaButton.gameObject.AddComponent<UIBarPreviewHover>().uiBar = populationBook.clergyRelationshipBar;
                return populationBook.InRows(book => new Component[] { book.initiateRegimentCreationButton, book.gatherIntelligenceButton,
                    book.interruptGatheringIntelligenceButton, book.lastPropagandaOutcomeLabel, book.propagandaCostLabel }).WithTooltips().gameObject;
            }

            /// <summary>The lineage tree of a person: parents, the person and partner, and rows of siblings and children.</summary>
            public static GameObject LineageTree() => HoverKit.Each<UINPCLineageTreeItem>(Dialogue<UINPCLineageTree>("Lineage Tree", tree =>
                tree.treeItem = Part<UINPCLineageTreeItem>(tree, item => item.lineageTreeScript = tree, true).gameObject), item => HoverKit.Tooltip(item, HoverKit.LineageTreeDetail)).gameObject;

            /// <summary>The relationships of a person, a row for each.</summary>
            public static GameObject RelationshipDetail() => Dialogue<UIRelationshipDetail>("Relationship Detail", detail =>
                detail.relationshipItem = Template<UIRelationshipItemDetail>(detail)).gameObject;

            /// <summary>What a family, a person or a zone holds, a row for each resource.</summary>
            public static GameObject InventoryDetail() => Dialogue<UIInventoryDetail>("Inventory Detail", detail =>
                detail.resourcesItem = Template<UIResourceTupleItem>(detail).gameObject).WithTooltips().gameObject;

            /// <summary>The marriage proposal to a person of another family.</summary>
            public static GameObject MarriageProposal() => Dialogue<UIMarriageProposal>("Marriage Proposal", proposal =>
                proposal.resourceItemPrefab = Template<UIIconWithLabelItem>(proposal)).gameObject;

            /// <summary>The king's report (cached): a row for each resource under its category, the
            /// soldiers' bonus equipment, and the royal family's delivery quests of the year.</summary>
            public static GameObject KingsReport()
            {
                UIKingsReportScreen kingsReport = Dialogue<UIKingsReportScreen>("Kings Report", report =>
                {
                    report.UIDeskScreenScript.isCached = true;
                    report.categoryPrefab = Template<UIKingTaxResourceCategoryItem>(report).gameObject;
                    report.resourceItemPrefab = Template<UIKingTaxResourceListItem>(report).gameObject;
                    report.bonusEquipmentItem = Template<UIKingTaxSoldierEquipmentItem>(report);
                    report.questManager = Part<UIKingTaxQuestsLoopItemManager>(report, quests =>
                    {
                        quests.loopScrollRect = quests.gameObject.AddComponent<LoopScrollRect>();
                        ((RectTransform)quests.transform).sizeDelta = new Vector2(400, 600);
                        quests.questDeliveryItem = Part<QuestDeliveryItem>(quests, item => ((RectTransform)item.transform).sizeDelta = new Vector2(400, 100), true);
                        quests.questDeliveryResourceItemPrefab = Template<QuestDeliveryResourceItem>(quests);
                    });
                });
                // A portrait of the king and of the queen for each step of the relationship.
                kingsReport.kingPortraitImage.kingSprites = new List<Sprite> { BlankSprite() };
                kingsReport.kingPortraitImage.queenSprites = new List<Sprite> { BlankSprite() };
                return kingsReport.WithTooltips().gameObject;
            }

            /// <summary>The finances book (cached) with its tabs: giving to, seizing from, buying from and
            /// sending to a family share the warehouse tab, trading has a tab of its own.</summary>
            public static GameObject FinancesBook()
            {
                UIWarehouseSellTab sellTab = null;
                UIFinancesBook financesBook = Dialogue<UIFinancesBook>("Finances Book", book =>
                {
                    book.financeTabsController = Part<UITabController>(book, tabs => tabs.tabParent = UIChild(tabs, "Tab Items").gameObject);
                    UIWarehouseGenericTab warehouseTab = Part<UIWarehouseGenericTab>(book, tab =>
                    {
                        tab.financeBook = book;
                        tab.tabController = book.financeTabsController;
                        tab.resourceCategoryVerticalItem = Part<UIWarehouseResourceCategoryItem>(tab, category =>
                            category.resourceItemPrefab = Part<UIWarehouseResourceListItem>(category, item =>
                            {
                                item.genericTab = tab;
                                HoverKit.ActionButtonTip(item);
                                item.resourceSpentItem = SpentLabel(item);
                            }, true).gameObject, true);
                    });
                    sellTab = Part<UIWarehouseSellTab>(book, tab =>
                    {
                        tab.financeBook = book;
                        tab.resourceCategoryGridItem = Part<UIWarehouseResourceCategoryOptionsItem>(tab, category =>
                        {
                            category.sellTab = tab;
                            category.resourceItemToggle = Part<UIWarehouseResourceItemToggle>(category, item => item.sellTab = tab, true);
                        }, true);
                        tab.animalForSaleToggle = Template<UIWarehouseAnimalForSaleToggle>(tab);
                        tab.localMarketSubTypeToggle = MarketType(tab, MarketActionDataType.LocalMarket);
                        tab.caravanMarketSubTypeToggle = MarketType(tab, MarketActionDataType.CaravanMarket);
                        tab.localButchersSubTypeToggle = MarketType(tab, MarketActionDataType.LocalButchers);
                    });
                    // The action, the amount's mode and the pricing are one choice each (the tab sets only the chosen action on).
                    foreach (Toggle[] choice in new[] { new[] { sellTab.buyMode, sellTab.sellMode, sellTab.ignoreMode }, new[] { sellTab.sellAllToggle, sellTab.untilLimitToggle, sellTab.sellSpecificToggle },
                        new[] { sellTab.sellForFreeToggle, sellTab.sellForCaravanPriceToggle, sellTab.sellForCaravanThresholdPriceToggle, sellTab.sellForMarketPriceToggle, sellTab.sellForCustomPriceToggle } })
                    {
                        ToggleGroup group = Child<ToggleGroup>(sellTab, "Choice");
                        choice[0].SetIsOnWithoutNotify(true);
                        foreach (Toggle toggle in choice)
                            toggle.group = group;
                    }
                    foreach (FinancesTabName name in new[] { FinancesTabName.Donate, FinancesTabName.Trade, FinancesTabName.Seize, FinancesTabName.Purchase, FinancesTabName.Send })
                        Part<UIFinancesBookTabItem>(book.financeTabsController.tabParent.transform, item =>
                        {
                            item.tabName = name;
                            item.tabParentGO = name == FinancesTabName.Trade ? sellTab.gameObject : warehouseTab.gameObject;
                        });
                    // A tab shows once the book has opened.
                    warehouseTab.gameObject.SetActive(false);
                    sellTab.gameObject.SetActive(false);
                });
                // Nothing is chosen to trade until a resource or an animal is picked.
                sellTab.activeResource = null;
                sellTab.activeAnimal = null;
                UIWarehouseResourceItemToggle itemToggle = sellTab.resourceCategoryGridItem.resourceItemToggle;
                itemToggle.resource = null;
                itemToggle.animal = null;
                return financesBook.WithTooltips().gameObject;
            }

            /// <summary>What a family looks to buy and sell at the market, a row for each.</summary>
            public static GameObject FamilyMarketPresence() => Dialogue<UIFamilyMarketList>("Family Market Presence", list =>
                list.marketListItem = Template<UIMarketListItem>(list)).gameObject;

            static UIPopulationBookMainTypeToggle Tab(UIPopulationBookMainTypeToggleGroup tabs, FamilyBookPageType type)
                => Part<UIPopulationBookMainTypeToggle>(tabs, tab => tab.type = type);

            static UIPopulationBookSubTypeItem SubTab(UIPopulationBook book, UIPopulationBookSubTypeType type)
                => Part<UIPopulationBookSubTypeItem>(book, tab => tab.type = type);

            static MarketActionDataTypeToggle MarketType(UIWarehouseSellTab tab, MarketActionDataType type)
                => Part<MarketActionDataTypeToggle>(tab, toggle => toggle.type = type);

            /// <summary>An inactive list item of the parent, that its script copies.</summary>
            static T Template<T>(Component parent) where T : Component => Part<T>(parent, null, true);
        }
    }

    /// <summary>Helpers of the books' prefabs.</summary>
    static class BookPrefabs
    {
        /// <summary>Puts each of the parts in a row of a section of its own: the script shows and hides
        /// the row (the part's parent) or the section (its grandparent) with the part.</summary>
        public static T InRows<T>(this T dialogue, Func<T, Component[]> parts) where T : Component
        {
            foreach (Component part in parts(dialogue))
            {
                RectTransform section = UIChild(part.transform.parent, part.name + " Section");
                part.transform.SetParent(UIChild(section, part.name + " Row"), false);
            }
            return dialogue;
        }
    }
}

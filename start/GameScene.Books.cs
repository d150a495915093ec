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
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.PromoteGeneral, BookKit.PromoteGeneral()));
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
            TutorialKit.Glow(Get<Button>(UIChild<NPCListButton>(hud.transform, "NPC List Button").WithControls(), "npcListButton"), GlowElementID.PopulationBookButton);
            TutorialKit.Glow(Get<Button>(UIChild<FinancesBookButton>(hud.transform, "Finances Book Button").WithControls(), "financesBookButton"), GlowElementID.WarehouseBook);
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
                    // The regiment types, one chosen at a time.
                    book.selectRegimentTypeParent = UIChild(book, "selectRegimentTypeParent").gameObject;
                    book.regimentTogglesParent = UIChild<ToggleGroup>(book.selectRegimentTypeParent.transform, "regimentTogglesParent").GetComponent<RectTransform>();
                    book.regimentItemToggle = Template<RegimentItemToggle>(book);
                    book.regimentItemToggle.toggle.group = book.regimentTogglesParent.GetComponent<ToggleGroup>();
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
                // The controls that a guided sequence steps to: the tabs of the families' kinds, the ruling actions, the
                // regiments' and the equipment's controls, and the items that the book turns on for the one asked for.
                UIPopulationBookMainTypeToggleGroup kinds = populationBook.familyTypeToggleGroup;
                foreach (var (control, id) in new (Selectable, GlowElementID)[] { (kinds.peasantFamiliesToggle.button, GlowElementID.PopulationBookPeasantsTab),
                    (kinds.artisanFamiliesToggle.button, GlowElementID.PopulationBookArtisansTab), (kinds.clergyToggle.button, GlowElementID.PopulationBookClergyTab),
                    (kinds.demesneToggle.button, GlowElementID.PopulationBookDemesneTab), (populationBook.forceToServantButton, GlowElementID.RulingActionEnlistServant),
                    (populationBook.sendToClergyButton, GlowElementID.RulingActionEnlistClergy), (populationBook.enlistToMilitaryButton, GlowElementID.RulingActionEnlistMilitary),
                    (populationBook.promoteToGeneral, GlowElementID.RulingActionPromoteGeneral), (populationBook.sendToWarButton, GlowElementID.SendRegimentToWarButton),
                    (populationBook.initiateRegimentCreationButton, GlowElementID.CreateNewRegimentButton), (populationBook.confirmCreation, GlowElementID.ConfirmNewRegimentButton),
                    (populationBook.regularWorkGroupMembers.increaseWorkGroupMembers, GlowElementID.IncreaseGroupLimitationButton), (populationBook.equipmentPreferenceSubType.button, GlowElementID.OpenEditEquipment),
                    (populationBook.isCavalryToggle, GlowElementID.RegimentCavalryFlag), (populationBook.confirmEquipmentChanges, GlowElementID.ConfirmEquipmentChange) })
                    TutorialKit.Glow(control, id);
                foreach (var (button, glow) in new[] { (populationBook.promoteToExecutioner, populationBook.promoteToExecutionerGlow), (populationBook.promoteToIntelligenceOfficer, populationBook.promoteToIntelligenceOfficerGlow),
                    (populationBook.promoteToMasterOfCoin, populationBook.promoteToMasterOfCoinGlow), (populationBook.promoteToMasterOfLaw, populationBook.promoteToMasterOfLawGlow), (populationBook.promoteToMarshal, populationBook.promoteToMarshalGlow),
                    (populationBook.promoteToMasterOfAffairs, populationBook.promoteToMasterOfAffairsGlow), (populationBook.promoteToBishop, populationBook.promoteToBishopGlow), (populationBook.promoteToMinister, populationBook.promoteToMinisterGlow) })
                    TutorialKit.Glow(button, GlowElementID.RulingActionMakeImportantPerson, glow);
                UIPopulationBookNPCListItem family = populationBook.familyList.UIFamilyDetailListItem.GetComponent<UIPopulationBookNPCListItem>();
                TutorialKit.Glow(family.button, GlowElementID.PopulationBookCategoryItem, family.elementGlow);
                foreach (NPCTreeItem person in populationBook.GetComponentsInChildren<NPCTreeItem>(true))
                    TutorialKit.Glow(person.npcButton, GlowElementID.PopulationBookNPCListItem, person.elementGlow);
                TutorialKit.Glow(populationBook.regimentItemToggle.toggle, GlowElementID.SelectNewRegimentTypeButton, populationBook.regimentItemToggle.elementGlow);
                foreach (RestrictEquipmentSlotToggle slot in populationBook.modifyEquipmentSlotToggles)
                    TutorialKit.Glow(slot.toggle, GlowElementID.SelectEquipmentSlot, slot.elementGlow);
                TutorialKit.Glow(populationBook.equipmentForSlotTogglePrefab.toggle, GlowElementID.SelectEquipmentItem, populationBook.equipmentForSlotTogglePrefab.elementGlow);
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

            /// <summary>The promotion of a person to a regiment's general: the prompt and the regiments to choose
            /// from, or the label that all of them have one, each in the object the dialogue shows for it.</summary>
            public static GameObject PromoteGeneral()
            {
                UIPromoteImportantPersonDialogue promote = Dialogue<UIPromoteImportantPersonDialogue>("Promote General");
                promote.fullInformationLabel.transform.SetParent(promote.noFreeRegimentLabelObject.transform, false);
                promote.dropdown.transform.SetParent(promote.dropdownObject.transform, false);
                promote.messageLabel.transform.SetParent(promote.messageLabelObject.transform, false);
                return promote.gameObject;
            }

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
                // A category's glow shows once it is evaluated (closed with the item that a sell sequence asks for in it).
                sellTab.resourceCategoryGridItem.categoryGlow.SetActive(false);
                UIWarehouseResourceItemToggle itemToggle = sellTab.resourceCategoryGridItem.resourceItemToggle;
                itemToggle.resource = null;
                itemToggle.animal = null;
                // Each set of the tab's toggles is a group of its own: the page sets the chosen one on and the group
                // turns the others off. Of an action, mode and pricing one is on (the data's default first); no item
                // is, until one is picked.
                InGroup(sellTab, "Market Action Group", false, sellTab.ignoreMode, sellTab.buyMode, sellTab.sellMode);
                InGroup(sellTab, "Market Mode Group", false, sellTab.sellAllToggle, sellTab.untilLimitToggle, sellTab.sellSpecificToggle);
                InGroup(sellTab, "Pricing Type Group", false, sellTab.sellForMarketPriceToggle, sellTab.sellForFreeToggle,
                    sellTab.sellForCaravanPriceToggle, sellTab.sellForCaravanThresholdPriceToggle, sellTab.sellForCustomPriceToggle);
                InGroup(sellTab, "Item Group", true, itemToggle.toggle);
                // The mode and pricing toggles are in the parts the page shows only for a purchase or a sale.
                foreach (Toggle toggle in new[] { sellTab.sellAllToggle, sellTab.untilLimitToggle, sellTab.sellSpecificToggle })
                    toggle.transform.SetParent(sellTab.marketModeTransform.transform, false);
                foreach (Toggle toggle in new[] { sellTab.sellForMarketPriceToggle, sellTab.sellForFreeToggle, sellTab.sellForCaravanPriceToggle,
                    sellTab.sellForCaravanThresholdPriceToggle, sellTab.sellForCustomPriceToggle })
                    toggle.transform.SetParent(sellTab.pricingTypeTransform.transform, false);
                // The controls that a guided sequence steps to: the book's tabs, the kinds of family, the trade's market,
                // action, mode, amount and price, and the items that the tabs turn on for the resource asked for.
                var tabs = new Dictionary<FinancesTabName, GlowElementID> { [FinancesTabName.Donate] = GlowElementID.FinanceGrantTab,
                    [FinancesTabName.Trade] = GlowElementID.FinanceTradeTab, [FinancesTabName.Seize] = GlowElementID.FinanceSeizeTab, [FinancesTabName.Purchase] = GlowElementID.FinanceBuyTab };
                foreach (UIFinancesBookTabItem tab in financesBook.GetComponentsInChildren<UIFinancesBookTabItem>(true))
                    if (tabs.TryGetValue(tab.tabName, out GlowElementID tabID))
                        TutorialKit.Glow(tab.button, tabID);
                UIWarehouseGenericTab warehouse = financesBook.GetComponentInChildren<UIWarehouseGenericTab>(true);
                foreach (var (control, id) in new (Selectable, GlowElementID)[] { (warehouse.peasantsToggle, GlowElementID.WarehouseBookPeasantTab),
                    (warehouse.artisansToggle, GlowElementID.WarehouseBookArtisanTab), (warehouse.clergyToggle, GlowElementID.WarehouseBookClergyTab),
                    (warehouse.caravansToggle, GlowElementID.WarehouseBookCaravanTab), (warehouse.noblesToggle, GlowElementID.WarehouseBookNoblesTab),
                    (warehouse.royaltyToggle, GlowElementID.WarehouseBookRoyaltyTab), (sellTab.localMarketSubTypeToggle.button, GlowElementID.WarehouseTradeLocalMarket),
                    (sellTab.sellMode, GlowElementID.WarehouseTradeSellAction), (sellTab.sellSpecificToggle, GlowElementID.WarehouseTradeSellSpecificMode),
                    (sellTab.marketSettingsAmountInput, GlowElementID.WarehouseTradeSpecificAmountInput), (sellTab.marketSettingsSetButton, GlowElementID.WarehouseTradeSpecificAmountConfirm),
                    (sellTab.sellForFreeToggle, GlowElementID.WarehouseTradePricingTypeFree) })
                    TutorialKit.Glow(control, id);
                UIWarehouseResourceListItem resource = warehouse.resourceCategoryVerticalItem.resourceItemPrefab.GetComponent<UIWarehouseResourceListItem>();
                TutorialKit.Glow(resource.amountInput, GlowElementID.WarehouseResourceItemAmountInput, resource.amountInputGlow);
                TutorialKit.Glow(resource.actionButton, GlowElementID.WarehouseResourceItemActionButton, resource.actionButtonGlow);
                TutorialKit.Glow(itemToggle.toggle, GlowElementID.WarehouseTradeItem, itemToggle.tutorialGlow);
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

            /// <summary>A toggle group of the parent with the toggles; unless they may all be off, the first is on.</summary>
            static void InGroup(Component parent, string name, bool allowSwitchOff, params Toggle[] toggles)
            {
                ToggleGroup group = UIChild<ToggleGroup>(parent, name);
                group.allowSwitchOff = allowSwitchOff;
                foreach (Toggle toggle in toggles)
                    toggle.group = group;
                toggles[0].SetIsOnWithoutNotify(!allowSwitchOff);
            }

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

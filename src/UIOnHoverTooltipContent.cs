/*
 * Fills the body of a hover tooltip. Spawn takes the owning UIOnHoverTooltip and a position, keeps
 * the tooltip, fills the label and picks a wrap width. RefreshContent builds the text by branching
 * on the tooltip's displayType. Depending on the branch, it reads localized strings, game managers
 * or a component on the tooltip's parentInfoGameObject, then wraps the text into the label. An
 * exception while building is logged, and the label still gets whatever text was built up to that
 * point. On each frame, Update rebuilds the text if the tooltip sets refreshWithUpdate, then moves
 * the panel back inside the screen.
 */
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIOnHoverTooltipContent : MonoBehaviour, IUIHoverItem
{
    public TMP_Text label;
    public RectTransform rectTransform;
    /// <summary>
    /// Set by Spawn. While it is null, RefreshContent does nothing and Update only corrects the
    /// position.
    /// </summary>
    UIOnHoverTooltip tooltip;
    /// <summary>
    /// Spawn sets its preferredWidth so that long single-line text wraps at a fixed width.
    /// </summary>
    public LayoutElement LayoutElement;

    public void Spawn(Vector2 offset, UIOnHoverTooltip onHoverTooltip)
    {
        // The offset is applied as anchoredPosition, which is relative to the rect's anchors. The
        // content is refreshed before the width test so that the test measures the new text.
        rectTransform.anchoredPosition = offset;
        tooltip = onHoverTooltip;

        RefreshContent();

        if(LayoutElement == null)
        {
            Debug.Log(rectTransform.name);
        }

        // Text with no newline and more than 55 characters gets a preferred width of 400 so it
        // wraps. For example, a 60-character line gets 400, but 60 characters containing a line
        // break keep -1. A value of -1 leaves LayoutElement with no preferred width, so the size
        // follows the content.
        if (!label.text.Contains("\n") && label.text.Length > 55)
        {
            LayoutElement.preferredWidth = 400;
        }
        else
        {
            LayoutElement.preferredWidth = -1;
        }

        // Needs a Canvas on the same GameObject. The canvas goes on the "UI" sorting layer and the
        // scale is reset to 1.
        GetComponent<Canvas>().sortingLayerName = "UI";
        rectTransform.localScale = Vector3.one;
    }

    

    /// <summary>
    /// Rebuilds the text from the tooltip's current state on every call. If no branch matches, or
    /// the matching branch assigns nothing, the label gets ParseLines of an empty string.
    /// </summary>
    public void RefreshContent()
    {
        if (tooltip != null)
        {
            // Starts empty because several branches append with +=, and any branch that assigns
            // nothing leaves it empty.
            string text = "";
            try
            {
                // TextByKey localizes variants[0].key, while TextByValue shows variants[0].value
                // as it is. Both need at least one variant.
                if (tooltip.displayType == UIOnHoverTooltipDisplayType.TextByKey)
                {
                    text = LocalizationManager.GetUIText(tooltip.variants[0].key);
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.TextByValue)
                {
                    text = tooltip.variants[0].value;
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.ToggleTooltip)
                {
                    // Checks in priority order, and a variant counts only if its used flag is set.
                    // Variant 1 applies when the target is not interactable. Variant 2 applies
                    // when the target is interactable and the toggle is on. Variant 0 is the
                    // fallback. For example, a disabled toggle with variant 1 unused falls through
                    // to variant 0.
                    if (tooltip.variants[1].used && !tooltip.TargetIsInteractable())
                    {
                        text = LocalizationManager.GetUIText(tooltip.variants[1].key);
                    }
                    else if (tooltip.variants[2].used && tooltip.TargetIsInteractable() && tooltip.toggleToTest.isOn)
                    {
                        text = LocalizationManager.GetUIText(tooltip.variants[2].key);
                    }
                    else if (tooltip.variants[0].used)
                    {
                        text = LocalizationManager.GetUIText(tooltip.variants[0].key);
                    }
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.ButtonTooltip || tooltip.displayType == UIOnHoverTooltipDisplayType.DropdownTooltip)
                {
                    // Uses the same priority as ToggleTooltip but has no toggle-on case: variant 1
                    // for a disabled target, otherwise variant 0.
                    if (tooltip.variants[1].used && !tooltip.TargetIsInteractable())
                    {
                        text = LocalizationManager.GetUIText(tooltip.variants[1].key);
                    }
                    else if (tooltip.variants[0].used)
                    {
                        text = LocalizationManager.GetUIText(tooltip.variants[0].key);
                    }
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.ZoneName)
                {
                    // The zone comes from a component on parentInfoGameObject. If that component
                    // or its zone is missing, the text stays empty.
                    UIZoneNameDisplayItem zoneNameDisplayItem = tooltip.parentInfoGameObject.GetComponent<UIZoneNameDisplayItem>();
                    if (zoneNameDisplayItem != null && zoneNameDisplayItem.zone != null)
                    {
                        text = zoneNameDisplayItem.zone.GetZoneName();
                    }
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.ZoneOwner)
                {
                    UIZoneOwnerDisplayItem zoneOwnerDisplayItem = tooltip.parentInfoGameObject.GetComponent<UIZoneOwnerDisplayItem>();
                    // An owned zone shows the family head's full name from the owner's
                    // organization. An unowned zone shows the no-owner text.
                    if (zoneOwnerDisplayItem.zone.IsOwned())
                    {
                        text = zoneOwnerDisplayItem.zone.GetZoneOwner().worldOrganization.GetFamilyHeadFullName();
                    }
                    else
                    {
                        text = LocalizationManager.GetUIText("UIZoneNoOwner");
                    }
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.BarLabel)
                {
                    UIBar uiBar = tooltip.parentInfoGameObject.GetComponent<UIBar>();
                    if (uiBar != null)
                    {
                        float percentage = uiBar.currentPercentage;
                        // Divides the bar's percentage into variants.Count equal bands. For
                        // example, with 4 variants and 0.6, the index is 0.6 / 0.25 = 2.4, which
                        // truncates to 2.
                        int variantIndex = (int)(percentage / (1f / tooltip.variants.Count));
                        // A value of exactly 1 would give index Count, one past the end, so values
                        // within 0.0001 of 1 are clamped to the last variant.
                        if (Math.Abs(percentage - 1f) < 0.0001f)
                        {
                            variantIndex = tooltip.variants.Count - 1;
                        }
                        // The displayed percentage is floored, so 0.999 shows as 99%.
                        text = LocalizationManager.GetUIText(tooltip.variants[variantIndex].key) + " (" + Mathf.Floor(percentage * 100f) + "%)";
                    }
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.ResourceName)
                {
                    // The name branches from here to ProfessionName pass the tooltip's stored
                    // identifier straight to GetDisplayName.
                    text = LocalizationManager.GetDisplayName(tooltip.resourceName);
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.AnimalName)
                {
                    text = LocalizationManager.GetDisplayName(tooltip.animalName);
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.ToolName)
                {
                    text = LocalizationManager.GetDisplayName(tooltip.toolName);
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.SkillName)
                {
                    text = LocalizationManager.GetDisplayName(tooltip.skillName);
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.ProfessionName)
                {
                    text = LocalizationManager.GetDisplayName(tooltip.professionName);
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.WarehouseResourceModeTip)
                {
                    // An interactable button shows the tip for its mode. A disabled button gets an
                    // explanation only for Send; any other mode leaves the text empty.
                    if (tooltip.buttonToTest.interactable)
                    {
                        text = LocalizationManager.GetWarehouseResourceModeTip(tooltip.warehouseResourceMode);
                    }
                    else if (tooltip.warehouseResourceMode == WarehouseResourceMode.Send)
                    {
                        text = LocalizationManager.GetUIText("UI_CantAddToDelivery");
                    }
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.WantsToSellOrBuy)
                {
                    UIWarehouseResourceListItem resourceListItem = tooltip.parentInfoGameObject.GetComponent<UIWarehouseResourceListItem>();
                    if (resourceListItem != null)
                    {
                        // The sign of marketPresence picks the wording and the number is shown as
                        // its magnitude. For example, 12 reads as wants to buy 12, and -12 as
                        // wants to sell 12. Zero leaves the text empty.
                        int mp = resourceListItem.marketPresence;
                        if (mp > 0)
                        {
                            text = LocalizationManager.GetUIText("Tooltip_WantsToBuy") + " " + Mathf.Abs(mp);
                        }
                        else if(mp < 0)
                        {
                            text = LocalizationManager.GetUIText("Tooltip_WantsToSell") + " " + Mathf.Abs(mp);
                        }
                    }
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.Status)
                {
                    UIDebuffCounterDiplay debuffCounterDisplay = tooltip.parentInfoGameObject.GetComponent<UIDebuffCounterDiplay>();
                    if (debuffCounterDisplay.displayedDebuff != null)
                    {
                        text = debuffCounterDisplay.displayedDebuff.GetDisplayName();
                        // Only a non-stacking settlement debuff whose duration is set by code shows a countdown, read
                        // from the first entry of its type in the settlement debuff dictionary; a
                        // missing key or empty list throws.
                        if (debuffCounterDisplay.displayedDebuff.debuffContext == Debuffs.DebuffContext.Settlement && !debuffCounterDisplay.displayedDebuff.stacking && debuffCounterDisplay.displayedDebuff.durationType == Debuffs.DebuffDefinition.DurationType.SetByCode)
                        {
                            // Dividing by 60, 60 and 24 treats the time left as seconds and turns
                            // it into days. For example, 129600 becomes 1.5.
                            float timeLeft = PlayerManager.instance.settlementDebuffModule.GetDebuffDict()[debuffCounterDisplay.displayedDebuff.settlementDebuffType][0].GetTimeLeft() / 60f / 60f / 24f;
                            // F1 here uses the current culture, unlike the en-US formatting in the
                            // AwaitingBaby and AnimalToSell branches.
                            text += $" ({timeLeft.ToString("F1")} {LocalizationManager.GetUIText("UI_DaysUntilExpiration")})";
                        }
                    }
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.NPCStats)
                {
                    if (tooltip.worldNPC != null)
                    {
                        // STR, DEX and INT each get their own line, separated by "\r\n". A null
                        // worldNPC leaves the text empty.
                        text += LocalizationManager.GetUIText("UI_StatsTooltipSTR") + " " + tooltip.worldNPC.baseNPC.STR;
                        text += "\r\n" + LocalizationManager.GetUIText("UI_StatsTooltipDEX") + " " + tooltip.worldNPC.baseNPC.DEX;
                        text += "\r\n" + LocalizationManager.GetUIText("UI_StatsTooltipINT") + " " + tooltip.worldNPC.baseNPC.INT;
                    }
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.ScheduledExecution)
                {
                    // A target that is not interactable shows the missing-master-of-law text.
                    // Otherwise the text shows CriminalityManager's day count, requested with
                    // false.
                    if (!tooltip.TargetIsInteractable())
                    {
                        text = LocalizationManager.GetUIText("UI_MissingMasterOfLaw");
                    }
                    else
                    {
                        text = LocalizationManager.GetUIText("UI_EarliestExecutionIn") + ": " + CriminalityManager.instance.GetDaysUntilNextExecution(false) + " " + LocalizationManager.GetUIText("UI_Days");
                    }
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.ScheduledCelebration)
                {
                    // Treats amountValue as a number of days and adds it to the world time in
                    // seconds before printing the day of the season. For example, 2 adds 2 × 86400
                    // = 172800.
                    text = WorldTime.PrintDayOfSeasonFull(GameManager.instance.GetWorldTime() + (uint)(tooltip.amountValue * 24 * 60 * 60));
                    if (!tooltip.TargetIsInteractable())
                    {
                        // A disabled target adds variants[0]'s localized text on a new line below
                        // the date.
                        text += "\n" + LocalizationManager.GetUIText(tooltip.variants[0].key);
                    }
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.PaidForRestOfSeason)
                {
                    text = Utils.GetMoneyAsString(tooltip.amountValue) + " " + LocalizationManager.GetUIText("UIZoneTenure_feeFarmFlavor1");
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.ProposeMarriage)
                {
                    // Checks in order, and the first check that fails picks the message. First it
                    // checks whether the NPC can be proposed to at all. Next, any remaining
                    // proposal time above zero is shown as HH:MM. Last, it checks whether the
                    // family ruler relationship reaches NPCManager's proposeMarriageRThreshold.
                    // Only when all three pass does the request-marriage text appear. A null
                    // worldNPC leaves the text empty.
                    if(tooltip.worldNPC != null)
                    {
                        if (!tooltip.worldNPC.CanBeProposedMarriage())
                        {
                            text = LocalizationManager.GetUIText("Tooltip_WhoCanBeProposedTo");
                        }
                        else
                        {
                            uint rem = tooltip.worldNPC.GetWorldOrganization().GetRemainingTimeForMarriageProposal();
                            if(rem > 0)
                            {
                                text = LocalizationManager.GetUIText("Tooltip_RemainingTimeForProposal") + " " + WorldTime.PrintTimeHHMM(rem);
                            }
                            else
                            {
                                if(tooltip.worldNPC.GetWorldOrganization().GetFamilyRulerRelationshipStandard() < NPCManager.instance.npcData.proposeMarriageRThreshold)
                                {
                                    text = LocalizationManager.GetUIText("menuButton_proposeNeedsBetterRelationship");
                                }
                                else
                                {
                                    text = LocalizationManager.GetUIText("menuButton_requestMarriage");
                                }
                            }
                        }
                    }
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.MarketActionDataType)
                {
                    text = LocalizationManager.GetDisplayName(tooltip.marketActionDataType);
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.ImportantPersonType)
                {
                    text = LocalizationManager.GetDisplayName(tooltip.importantPersonType);
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.FamilyHighestProfession)
                {
                    text = LocalizationManager.GetUIText("UI_FamilyProfessionHighest") + " (" + LocalizationManager.GetDisplayName(tooltip.professionName) + ")";
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.DebuffDefinition)
                {
                    text = tooltip.debuffDefinition.GetDisplayName();
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.FamilyBookPageType)
                {
                    text = LocalizationManager.GetDisplayName(tooltip.familyBookPageType);
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.EquipmentSlotToggle)
                {
                    RestrictEquipmentSlotToggle slotToggle = tooltip.parentInfoGameObject.GetComponent<RestrictEquipmentSlotToggle>();
                    // Builds the restriction line first. It then adds at most one reason why the
                    // slot cannot be changed, and the template lock takes precedence over the
                    // two-handed link.
                    if (slotToggle != null)
                    {
                       

                        if (slotToggle.assignedEquipment == null)
                        {
                            text += LocalizationManager.GetUIText("UI_NoEquipmentRestriction");
                        }
                        else
                        {
                            text += LocalizationManager.GetDisplayName(slotToggle.assignedEquipment.equipmentName);
                        }

                        if (slotToggle.isFromTemplate)
                        {
                            text += "\r\n" + LocalizationManager.GetUIText("UI_CantModifyEquipmentTemplate");
                        }
                        else if(slotToggle.isTwoHandedLink)
                        {
                            text += "\r\n" + LocalizationManager.GetUIText("UI_CantModifyEquipmentTwoHanded");
                        }
                    }
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.EquipmentSlotDisplay)
                {
                    EquipmentSlotDisplay slotDisplay = tooltip.parentInfoGameObject.GetComponent<EquipmentSlotDisplay>();
                    if (slotDisplay != null)
                    {
                        // The slot name comes first. Next comes either an empty-slot line or the
                        // equipped item's name with its durability.
                        text += LocalizationManager.GetDisplayName(slotDisplay.equipmentSlotName);
                        if (slotDisplay.equippedEquipment == null)
                        {
                            text += "\r\n" + LocalizationManager.GetUIText("UI_EquipmentSlotEmpty");
                        }
                        else
                        {
                            text += "\r\n" + LocalizationManager.GetDisplayName(slotDisplay.equippedEquipment.equipmentDefinition.equipmentName);
                            // Durability is 100 × durability / maxDurability, rounded. For
                            // example, 37 of 50 gives 74%.
                            text += "\r\n" + LocalizationManager.GetUIText("UI_EquipmentDurabilityLeft") + ": " + Mathf.RoundToInt(100 * slotDisplay.equippedEquipment.durability / slotDisplay.equippedEquipment.maxDurability) + "%";
                        }

                       

                        // The prioritized definition is compared with the definition of the
                        // equipped item. If the equipped item is different or missing, the
                        // priority is named. If they match, the text says the priority is already
                        // equipped.
                        if (slotDisplay.prioritizedEquipment != null)
                        {
                            if(slotDisplay.equippedEquipment == null || slotDisplay.prioritizedEquipment != slotDisplay.equippedEquipment.equipmentDefinition)
                            {
                                text += "\r\n" + LocalizationManager.GetUIText("UI_PrioritizedEquipment") + ": " + LocalizationManager.GetDisplayName(slotDisplay.prioritizedEquipment.equipmentName);
                            }
                            else
                            {
                                text += "\r\n" + LocalizationManager.GetUIText("UI_PrioritizedEquipmentEquipped");
                            }
                        }
                    }
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.DelayedEncounter)
                {
                    // An organization shows its name, plus the days to encounter expiration when
                    // it has an active organization. Without an organization, the public hearing
                    // encounter's name and PublicHearingManager's expiration days are shown.
                    if(tooltip.worldOrganization != null)
                    {
                        text = tooltip.worldOrganization.GetOrganizationName();

                        if (tooltip.worldOrganization.activeOrganization != null)
                        {
                            text += ", " + tooltip.worldOrganization.activeOrganization.GetDaysToEncounterExpiration() + " " + LocalizationManager.GetUIText("UI_DaysUntilExpiration");
                        }
                    }
                    else
                    {
                        text = LocalizationManager.GetDisplayName(tooltip.publicHearingEncounterDefinition.encounterName) + ", " + PublicHearingManager.instance.GetDaysUntilExpiration() + " " + LocalizationManager.GetUIText("UI_DaysUntilExpiration");
                    }
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.DayOfSeason)
                {
                    // Prints the full world time, with the raw value added in debug mode. Four
                    // countdown lines follow: public hearing, Sunday service, tax payment and
                    // stewardry payment. A count of 0 switches that line to its today or
                    // in-progress wording. Otherwise, for example, 3 gives "3", then the
                    // DaysUntilDay text, then the day's name.
                    uint wt = GameManager.instance.GetWorldTime();
                    text = WorldTime.PrintFullTime(wt);
                    if (GameManager.instance.IsDebugMode())
                    {
                        text += "| " + wt;
                    }

                    int days = PublicHearingManager.instance.GetDaysUntilPublicHearing();
                    if (days == 0)
                    {
                        text += "\r\n" + LocalizationManager.GetUIText("TodayIsThe") + " " + LocalizationManager.GetUIText("PublicHearingDay");
                    }
                    else
                    {
                        text += "\r\n" + days + " " + LocalizationManager.GetUIText("DaysUntilDay") + " " + LocalizationManager.GetUIText("PublicHearingDay");
                    }

                    days = ClergyManager.instance.GetDaysUntilSundayService();
                    if (days == 0)
                    {
                        text += "\r\n" + LocalizationManager.GetUIText("TodayIsThe") + " " + LocalizationManager.GetUIText("SundayServiceDay");
                    }
                    else
                    {
                        text += "\r\n" + days + " " + LocalizationManager.GetUIText("DaysUntilDay") + " " + LocalizationManager.GetUIText("SundayServiceDay");
                    }

                    days = EconomyManager.instance.GetDaysUntilTaxPayment();
                    if (days == 0)
                    {
                        text += "\r\n" + LocalizationManager.GetUIText("TaxPaymentDays") + " " + LocalizationManager.GetUIText("AreInProgress");
                    }
                    else
                    {
                        text += "\r\n" + days + " " + LocalizationManager.GetUIText("DaysUntilDay") + " " + LocalizationManager.GetUIText("TaxPaymentDays");
                    }

                    days = EconomyManager.instance.GetDaysUntilStewardryPayment();
                    if (days == 0)
                    {
                        text += "\r\n" + LocalizationManager.GetUIText("StewardryPaymentDays") + " " + LocalizationManager.GetUIText("AreInProgress");
                    }
                    else
                    {
                        text += "\r\n" + days + " " + LocalizationManager.GetUIText("DaysUntilDay") + " " + LocalizationManager.GetUIText("StewardryPaymentDays");
                    }
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.AwaitingBaby)
                {
                    // Reads the NPC's active state directly, so worldNPC and its activeNPC must
                    // both be set. Hours are shown as days with one decimal, so 36 hours becomes
                    // 1.5.
                    uint tta = tooltip.worldNPC.activeNPC.hoursTillAdoption;
                    uint ttb = tooltip.worldNPC.activeNPC.hoursTillBirth;
                    bool pr = tooltip.worldNPC.activeNPC.isPregnant;
                    bool ad = tooltip.worldNPC.activeNPC.isAdopting;

                    if (pr)
                    {
                        float days = Mathf.Max(ttb, 0) / 24f;
                        // en-US formatting keeps the decimal separator a dot whatever the system
                        // culture is.
                        text = LocalizationManager.GetUIText("UI_NPCTooltip_Pregnant1") + ": " + days.ToString("F1", CultureInfo.CreateSpecificCulture("en-US")) + " " + LocalizationManager.GetUIText("UI_NPCTooltip_Pregnant2");
                    }

                    // Uses assignment, not appending, so when both pregnancy and adoption apply,
                    // the adoption text replaces the pregnancy text. The adoption counts if either
                    // this NPC or its partner's active NPC is adopting, and this NPC's own hours
                    // are used first.
                    if(ad || (tooltip.worldNPC.GetPartner() != null && tooltip.worldNPC.GetPartner().activeNPC != null && tooltip.worldNPC.GetPartner().activeNPC.isAdopting))
                    {
                        float days = 0;
                        if (ad)
                        {
                            days = Mathf.Max(tta, 0) / 24f;
                        }
                        else
                        {
                            days = Mathf.Max(tooltip.worldNPC.GetPartner().activeNPC.hoursTillAdoption, 0) / 24f;
                        }

                        text = LocalizationManager.GetUIText("UI_NPCTooltip_Adopting1") + ": " + days.ToString("F1", CultureInfo.CreateSpecificCulture("en-US")) + " " + LocalizationManager.GetUIText("UI_NPCTooltip_Adopting2");
                    }
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.AssasinateThreatLevel)
                {
                    if (tooltip.TargetIsInteractable())
                    {
                        // The threat level is read as a fraction and shown as a rounded percent.
                        // For example, 0.347 shows as 35%.
                        text = LocalizationManager.GetUIText("UI_FamilyBook_Assassinate") + " " + Mathf.RoundToInt(MilitaryManager.instance.GetAssasinationThreatLevel() * 100) + "%";
                    }
                    else
                    {
                        text = LocalizationManager.GetUIText("UI_FamilyBook_CantAssassinate");
                    }
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.AnimalToSell)
                {
                    // Male picks the male-animal key, and any other gender value picks the female
                    // key.
                    text = LocalizationManager.GetUIText(tooltip.gender == Gender.Male ? "UI_Gender_MaleAnimal" : "UI_Gender_Female") + ", ";
                    
                    if(tooltip.activeAnimal != null && tooltip.activeAnimal.IsPregnant())
                    {
                        text += LocalizationManager.GetUIText("UI_Warehouse_AnimalPregnant") + ", ";
                    }

                    if (tooltip.activeAnimal != null)
                    {
                        // Age in years is days divided by the year length, with a minimum of 0.1
                        // so a newborn still shows 0.1. For example, 180 days in a 120-day year
                        // gives 1.5. A null activeAnimal shows the dead text instead.
                        float years = Mathf.Max(0.1f, (float)tooltip.activeAnimal.GetAgeInDays() / WorldTime.GetYearLengthInDays());
                        text += years.ToString("F1", CultureInfo.CreateSpecificCulture("en-US")) + " " + LocalizationManager.GetUIText("UI_AgeYears");
                    }
                    else
                    {
                        text += LocalizationManager.GetUIText("UI_AnimalDead");
                    }
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.WildAnimalActionType)
                {
                    if(tooltip.parentInfoGameObject != null)
                    {
                        // Identifies the option by comparing the label's shown text with each
                        // localized option name. A hint appears only on an exact match, and
                        // anything else leaves the text empty.
                        TMP_Text optionText = tooltip.parentInfoGameObject.GetComponent<TMP_Text>();
                        if(optionText != null)
                        {
                            if(optionText.text == LocalizationManager.GetUIText("UI_wildAnimalOption_Ignore"))
                            {
                                text = LocalizationManager.GetUIText("UI_IgnoreAnimalHint");
                            }
                            else if(optionText.text == LocalizationManager.GetUIText("UI_wildAnimalOption_Leash"))
                            {
                                text = LocalizationManager.GetUIText("UI_LeashAnimalHint");
                            }
                            else if(optionText.text == LocalizationManager.GetUIText("UI_wildAnimalOption_Kill"))
                            {
                                text = LocalizationManager.GetUIText("UI_KillAnimalHint");
                            }
                        }
                    }
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.CavalryFlag)
                {
                    // Shows the on or off wording for the toggle's state. If the toggle is not
                    // interactable, a reason is added. A work group that does not support horse
                    // use gives the regiment-type reason, and any other case gives the template
                    // reason.
                    if (tooltip.toggleToTest != null)
                    {
                        if (tooltip.toggleToTest.isOn)
                        {
                            text += LocalizationManager.GetUIText("UI_SetCavalryFlagOn");
                        }
                        else
                        {
                            text += LocalizationManager.GetUIText("UI_SetCavalryFlagOff");
                        }

                        if (!tooltip.toggleToTest.interactable)
                        {
                            if(tooltip.workGroup != null && !tooltip.workGroup.SupportsHorseUse())
                            {
                                text += "\r\n" + LocalizationManager.GetUIText("UI_CantModifyIsCavalryToggleRegimentType");
                            }
                            else
                            {
                                text += "\r\n" + LocalizationManager.GetUIText("UI_CantModifyEquipmentTemplate");
                            }
                        }
                    }
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.GameModuleDescription)
                {
                    text = LocalizationManager.GetGameModuleDescription(tooltip.gameModuleName);
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.DifficultyOptionDescription)
                {
                    text = LocalizationManager.GetDifficultyDescription(tooltip.difficultyOptionName);
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.MaximumAgeInfo)
                {
                    // Scales amountValue by 0.2 and 0.75 and rounds each result. For example, 80
                    // gives 16 and 60 years. The Simple variant below leaves out the opening info
                    // sentence.
                    text = LocalizationManager.GetUIText("mainMenu_lifeLength_info") + " " + LocalizationManager.GetUIText("mainMenu_lifeLength_info2") + " " + Mathf.RoundToInt(tooltip.amountValue * 0.2f) + " " + LocalizationManager.GetUIText("UI_Years") + ". " + LocalizationManager.GetUIText("mainMenu_lifeLength_info3") + " " + Mathf.RoundToInt(tooltip.amountValue * 0.75f) + " " + LocalizationManager.GetUIText("UI_Years") + ".";
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.MaximumAgeInfoSimple)
                {
                    text = LocalizationManager.GetUIText("mainMenu_lifeLength_info2") + " " + Mathf.RoundToInt(tooltip.amountValue * 0.2f) + " " + LocalizationManager.GetUIText("UI_Years") + ". " + LocalizationManager.GetUIText("mainMenu_lifeLength_info3") + " " + Mathf.RoundToInt(tooltip.amountValue * 0.75f) + " " + LocalizationManager.GetUIText("UI_Years") + ".";
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.AccountingTabHelp)
                {
                    text = LocalizationManager.GetAccountingTabHelp(tooltip.accountingTabName);
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.EquipmentName)
                {
                    text = LocalizationManager.GetDisplayName(tooltip.equipmentName);
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.FreeInStock)
                {
                    text = LocalizationManager.GetUIText("UI_FreeInStock") + " " + LocalizationManager.GetDisplayName(tooltip.resourceName) + " " + tooltip.amountValue + "x";
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.SpeedToggle)
                {
                    // A value of 0 means pause. Any other value shows the speed prefix and the
                    // multiplier, for example "2x".
                    if (tooltip.amountValue == 0)
                    {
                        text = LocalizationManager.GetUIText("UI_pauseSpeed");
                    }
                    else
                    {
                        text = LocalizationManager.GetUIText("UI_speedPrefix") + " " + tooltip.amountValue + "x";
                    }
                }
                else if (tooltip.displayType == UIOnHoverTooltipDisplayType.HoldingDelivery)
                {
                    text = LocalizationManager.GetUIText("HoldingDelivery") + " " + tooltip.delivery.deliveryReceiver.GetOrganizationName();
                }

            }
            catch (Exception e)
            {
                // With refreshWithUpdate set, a branch that keeps throwing logs these two errors
                // on every frame.
                Logger.LogAllError("Error rendering tooltip on " + tooltip.gameObject.name);
                Logger.LogAllError(e);
            }

            label.text = Utils.ParseLines(text, 35, 50);
        }
    }
    
    /// <summary>
    /// Converts the panel's world corners to screen pixels through the UI camera. If an edge is off
    /// screen, it moves anchoredPosition by the overflow divided by the UI scale, plus a margin of
    /// 5 × scale. At most one vertical and one horizontal correction apply, and bottom and left
    /// take precedence.
    /// </summary>
    void AdjustPositionToScreenEdge()
    {
        // Objects on layer 7 keep the position they were given.
        if(gameObject.layer == 7)
        {
            return;
        }

        Vector3[] corners = new Vector3[4];
        // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right in that order,
        // so indices 0 and 2 are the opposite corners used below.
        rectTransform.GetWorldCorners(corners);

        Vector3 bottomLeft = CameraManager.instance.UICamera.WorldToScreenPoint(corners[0]);
        Vector3 topRight = CameraManager.instance.UICamera.WorldToScreenPoint(corners[2]);

        float scale = UIManager.instance.GetUIScale();

        
        float offsetX = rectTransform.anchoredPosition.x;
        float offsetY = rectTransform.anchoredPosition.y;

        if (bottomLeft.y < 0)
        {
            // For example, with scale 2 and the bottom at -40 px, offsetY first gains 40 / 2 = 20
            // and then the 10 margin, 30 in total.
            offsetY -= bottomLeft.y / scale;
            offsetY += 5 * scale;
        }
        else if (topRight.y > Screen.height)
        {
            // For example, with the top 30 px above Screen.height and scale 1, offsetY changes by
            // -30 and then +5, a net move of -25.
            offsetY -= (topRight.y - Screen.height) / scale;
            offsetY += 5 * scale;
        }

        if (bottomLeft.x < 0)
        {
            offsetX -= bottomLeft.x / scale;
            offsetX += 5 * scale;
        }
        else if (topRight.x > Screen.width)
        {
            offsetX -= (topRight.x - Screen.width)/ scale;
            offsetX += 5 * scale;
        }

        rectTransform.anchoredPosition = new Vector2(offsetX, offsetY);
    }

    /// <summary>
    /// Lets callers force a rebuild when the tooltip does not set refreshWithUpdate.
    /// </summary>
    public void Refresh()
    {
        RefreshContent();
    }

    public void Update()
    {
        if (tooltip != null && tooltip.refreshWithUpdate)
        {
            RefreshContent();
        }

        // Runs on every frame, even when the content was not refreshed, so the panel follows
        // changes in its own size or position.
        AdjustPositionToScreenEdge();
    }
}

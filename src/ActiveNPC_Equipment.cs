/*
 * Manages an NPC's worn and wielded items, kept in the equipments dictionary that maps each slot
 * to an Equipment or to null. UpdateEquipmentPriority builds grouped purchase and priority entries
 * from the NPC's class, profession and organization. It then flattens them into
 * equipmentPriorities, sorted from the highest priority down, and into a name-to-priority lookup.
 * Time and combat hooks wear items down through PerMinuteUse or Use. When one of those reports an
 * item gone, OnEquipmentLost salvages its resources into the inventory or a trash pile, plays a
 * sound and empties the slot. EquipEquipment fills a slot and frees the other hand when a
 * two-handed item is involved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public partial class ActiveNPC : IAIAgentType, IAITargetable, IGridObject, IAIResourceFlowTarget, INotificationTarget, IDBItem, ISerializable, IResourceReserver, IAIDraggable {

    /// <summary>
    /// The numbers are set explicitly, so each state keeps its int value even if the members are
    /// reordered.
    /// </summary>
    public enum CriminalActState {
        None = 0,
        Executing = 1,
        Returning = 2
    }

    /// <summary>
    /// Rebuilds equipmentPurchaseAndPriorityData, equipmentPriorities and equipmentPrioritiesLookup
    /// from scratch on each call. Collections are appended in a fixed order: body wear, footwear,
    /// cape, then the optional weapon, tool, stone and jewelry groups, and finally any preferred
    /// items.
    /// </summary>
    public void UpdateEquipmentPriority() {
        // The dirty flag is cleared before the organization check, so an NPC without an active
        // organization keeps its previous lists untouched.
        isEquipmentDataDirty = false;
        ActiveOrganization activeOrg = worldNPC.GetActiveOrganization();
        if(activeOrg == null) {
            return;
        }
        
        equipmentPurchaseAndPriorityData = new List<EquipmentPriorityCollection>();
        
        bool isWealthy = activeOrg.IsSubjectivelyWealthy();
        bool isArtisan = worldNPC.baseNPC.IsArtisanClassOutsideClergy();
        bool isPeasant = worldNPC.baseNPC.IsPeasantClassOutsideClergy();
        bool isClergy = activeOrg.IsClergyOrganization();
        bool isHunter = worldNPC.GetWorldOrganization().familyProfession == NPCProfessionName.Hunting;
        bool isMilitary = worldNPC.baseNPC.IsMilitary();
        bool isServant = worldNPC.baseNPC.IsServant();
        bool isImportantFamily = baseNPC.IsImportantPersonWithPrivileges();

        
        // Every collection built below receives 1.2 as its basePercentage and 0 as its
        // autumnExtraPercentage.
        float extraEquipmentGeneralPercent = 1.2f;
        float extraEquipmentAutumnPercent = 0f;
        //Additional priority if this NPC is assigned to a work group and the equipment is included in the work group's list of preferred equipment
        int importantPriority = 100;

        // Hunters get a body collection that also lists the two leather armors at 60 and 50, and
        // it passes false for buyExtraAutumn; everyone else gets clothing only, with true.
        // Clothing ranks the same in both: clergy put Robe at 31 above Clothes at 29, and peasants
        // put Clothes at 31 above FineClothes at 30.
        if (!isHunter) {
            equipmentPurchaseAndPriorityData.Add(new EquipmentPriorityCollection(extraEquipmentGeneralPercent,
                true, extraEquipmentAutumnPercent, new List<EquipmentPriorityData> {
                    new EquipmentPriorityData(EquipmentName.FineClothes, (isPeasant || isArtisan), isArtisan, true, false, 30),
                    new EquipmentPriorityData(EquipmentName.Robe, isClergy, isClergy, false, false, 30 + (isClergy ? 1 : 0)),
                    new EquipmentPriorityData(EquipmentName.Clothes, true, true, false, false, 29 + (isPeasant ? 2 : 0))
                }));
        } else
        {
            equipmentPurchaseAndPriorityData.Add(new EquipmentPriorityCollection(extraEquipmentGeneralPercent,
                false, extraEquipmentAutumnPercent, new List<EquipmentPriorityData> {
                    new EquipmentPriorityData(EquipmentName.HeavyLeatherArmor, true, true, false, false, 60),
                    new EquipmentPriorityData(EquipmentName.LeatherArmor, true, true, false, false, 50),
                    new EquipmentPriorityData(EquipmentName.FineClothes, (isPeasant || isArtisan), isArtisan, true, false, 30),
                    new EquipmentPriorityData(EquipmentName.Robe, isClergy, isClergy, false, false, 30 + (isClergy ? 1 : 0)),
                    new EquipmentPriorityData(EquipmentName.Clothes, true, true, false, false, 29 + (isPeasant ? 2 : 0))
                }));
        }
        // For a wealthy peasant, HighBoots scores 19+4=23, DrawstringBoots 18+4=22, LeatherShoes
        // 17+4=21 and FrontLacedBoots 20, so HighBoots ranks first. For a peasant who is not
        // wealthy, HighBoots stays at 19, the lowest of the four.
        equipmentPurchaseAndPriorityData.Add(new EquipmentPriorityCollection(extraEquipmentGeneralPercent,
            true, extraEquipmentAutumnPercent, new List<EquipmentPriorityData> {
                new EquipmentPriorityData(EquipmentName.FrontLacedBoots, true, isArtisan, true, false, 20),
                new EquipmentPriorityData(EquipmentName.HighBoots, true, (isPeasant || isArtisan), true, isPeasant, 19 + ((isPeasant && isWealthy) ? 4 : 0)),
                new EquipmentPriorityData(EquipmentName.DrawstringBoots, true, true, false, false, 18 + (isPeasant ? 4 : 0)),
                new EquipmentPriorityData(EquipmentName.LeatherShoes, true, true, false, false, 17 + (isPeasant ? 4 : 0))
            }));
        equipmentPurchaseAndPriorityData.Add(new EquipmentPriorityCollection(extraEquipmentGeneralPercent,
            true, extraEquipmentAutumnPercent, new List<EquipmentPriorityData> {
                new EquipmentPriorityData(EquipmentName.Cape, true, true, false, false, 25)
            }));
        // Hunters also rank weapons from Crossbow at 10 down to Sword at 7; Spear and Sword pass
        // false as accountForPurchase, while the two bows pass true.
        if (isHunter) {
            equipmentPurchaseAndPriorityData.Add(new EquipmentPriorityCollection(extraEquipmentGeneralPercent,
                false, extraEquipmentAutumnPercent, new List<EquipmentPriorityData> {
                    new EquipmentPriorityData(EquipmentName.Crossbow, true, true, false, false, 10),
                    new EquipmentPriorityData(EquipmentName.Bow, true, true, false, false, 9),
                    new EquipmentPriorityData(EquipmentName.Spear, false, true, false, false, 8),
                    new EquipmentPriorityData(EquipmentName.Sword, false, true, false, false, 7),
                }));
        }
        // Tools are listed when the work group asks this member to use them, or when a non-clergy
        // organization's family uses tools.
        if (activeOrg.worldOrganization.ShouldMemberUseToolsByWorkGroup(this) || (!activeOrg.IsClergyOrganization() && activeOrg.IsUsingToolsFamily())) {
            equipmentPurchaseAndPriorityData.Add(new EquipmentPriorityCollection(extraEquipmentGeneralPercent,
                false, extraEquipmentAutumnPercent, new List<EquipmentPriorityData> {
                    new EquipmentPriorityData(EquipmentName.Tool, true, true, false, false, 1),
                }));
        }
        // Only artisans who are not Young and have INT above 5 get the philosopher stone; for
        // example INT 6 qualifies and INT 5 does not.
        if(isArtisan && baseNPC.ageGroup != NPCAgeGroup.Young && baseNPC.INT > 5) {
            equipmentPurchaseAndPriorityData.Add(new EquipmentPriorityCollection(extraEquipmentGeneralPercent,
                false, extraEquipmentAutumnPercent, new List<EquipmentPriorityData> {
                new EquipmentPriorityData(EquipmentName.PhilosopherStone, true, true, true, false, 1), }));
        }
        //Artisans and semi-wealthy people wear jewelry despite their class.
        if (isArtisan || (isPeasant && !isServant) || (isImportantFamily && !isMilitary)) {
            // Jewelry is ranked for all these groups, but only artisans pass true for
            // accountForPurchase and purchase; the others get the entries with false.
            equipmentPurchaseAndPriorityData.Add(new EquipmentPriorityCollection(extraEquipmentGeneralPercent,
                false, extraEquipmentAutumnPercent, new List<EquipmentPriorityData> {
                    new EquipmentPriorityData(EquipmentName.GoldenJewelry, isArtisan, isArtisan, true, false, 15),
                    new EquipmentPriorityData(EquipmentName.SilverJewelry, isArtisan, isArtisan, true, false, 14),
                    new EquipmentPriorityData(EquipmentName.BronzeJewelry, isArtisan, isArtisan, true, false, 13),
                }));
        }

        // An important person of a ruling organization who uses their own preferred equipment
        // takes precedence over the work group's preferences. With neither, the dictionary stays
        // empty and the loop below does nothing.
        Dictionary<EquipmentSlot, EquipmentDefinition> preferredEquipments = new Dictionary<EquipmentSlot, EquipmentDefinition>();
        if (activeOrg.IsRulingOrganization() && baseNPC.IsImportantPerson() && worldNPC.IsUsingImportantPersonPreferredEquipments()) {
            preferredEquipments = worldNPC.GetImportantPersonPreferredEquipments();
        } else if (worldNPC.GetAssignedWorkGroup() != null) {
            preferredEquipments = worldNPC.GetAssignedWorkGroup().GetPreferredEquipments();
        }

        // Each preferred item is forced to priority 100 with seasonal requirements ignored. This
        // outranks every fixed entry above, the highest being 60, so preferred items sort first.
        foreach (var kvp in preferredEquipments) {
            if (kvp.Value == null) {
                continue;
            }
            bool found = false;
            // Only the first matching entry is replaced. sub is a struct copy, but its
            // equipmentData field refers to the same List, so writing sub.equipmentData[i] changes
            // the stored collection.
            foreach (var sub in equipmentPurchaseAndPriorityData) {
                for (int i = 0; i < sub.equipmentData.Count; i++) {
                    if (sub.equipmentData[i].equipmentName == kvp.Value.equipmentName) {
                        found = true;
                        sub.equipmentData[i] = new EquipmentPriorityData(kvp.Value.equipmentName, true, true, false, false, importantPriority, true);
                        break;
                    }
                }
                if (found) {
                    break;
                }
            }
            // An item not listed in any collection gets a new collection of its own, so it still
            // reaches the flattened list.
            if (!found) {
                equipmentPurchaseAndPriorityData.Add(new EquipmentPriorityCollection(extraEquipmentGeneralPercent,
                    false, extraEquipmentAutumnPercent, new List<EquipmentPriorityData> {
                        new EquipmentPriorityData(kvp.Value.equipmentName, true, true, false, false, importantPriority, true), }));
            }
        }

        // Flattening drops the grouping and the purchase flags; only the name, the priority and
        // the seasonal flag carry into equipmentPriorities.
        equipmentPriorities = new List<EquipmentPriority>();
        foreach (var sub in equipmentPurchaseAndPriorityData) {
            foreach (var data in sub.equipmentData) {
                equipmentPriorities.Add(new EquipmentPriority(data.equipmentName, data.equipPriority, data.ignoreSeasonalEquipRequirement));
            }
        }
        // Subtracting A's priority from B's sorts in descending order. List.Sort is not stable, so
        // entries with equal priority keep no guaranteed order.
        equipmentPriorities.Sort((itemA, itemB) => itemB.priority - itemA.priority);
        // Dictionary.Add throws on a repeated key, so each equipment name must appear in only one
        // entry across all collections. The preferred step above keeps to this by replacing a
        // match rather than adding a second entry.
        equipmentPrioritiesLookup = new Dictionary<EquipmentName, int>();
        foreach (var item in equipmentPriorities) {
            equipmentPrioritiesLookup.Add(item.equipmentName, item.priority);
        }
    }

    /// <summary>
    /// Sums the current market price of each equipped item's resource; empty slots add nothing, so
    /// an NPC with no equipment gives 0.
    /// </summary>
    private int GetEquipmentValue() {
        int equipmentValue = 0;
        foreach(var equipment in equipments) {
            if(equipment.Value != null) {
                equipmentValue += MarketManager.instance.GetMarketPrice(equipment.Value.equipmentDefinition
                    .resourceConnection.resourceName);
            }
        }

        return equipmentValue;
    }

    /// <summary>
    /// The slot is derived from the item name, so this is true only if that slot is a key in
    /// equipments and currently holds exactly that item.
    /// </summary>
    public bool HasEquipment(EquipmentName equipmentName) {
        EquipmentSlot equipmentSlot = EconomyManager.instance.GetEquipmentSlot(equipmentName);
        if(equipments.TryGetValue(equipmentSlot, out Equipment equipment)
           && equipment != null && equipment.GetEquipmentName() == equipmentName) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Iterates a copy of the keys because OnEquipmentLost writes null into equipments while the
    /// loop runs. When PerMinuteUse returns true, the item is removed and the visuals are
    /// refreshed.
    /// </summary>
    public void EquipmentOnMinuteTick(uint minutes) {
        foreach(EquipmentSlot equipmentSlot in equipments.Keys.ToArray()) {
            Equipment eq = equipments[equipmentSlot];
            if(eq != null) {
                if(eq.PerMinuteUse(minutes)) {
                    //NPC has broken/lost their equipment
                    OnEquipmentLost(equipmentSlot, true);
                }
            }
        }
    }

    /// <summary>
    /// Does nothing unless the named item is currently equipped in its own slot; otherwise it wears
    /// that item by the given percentage.
    /// </summary>
    public void TryUseEquipment(EquipmentName equipmentName, float durabilityLossPercentage) {
        EquipmentSlot equipmentSlot = EconomyManager.instance.GetEquipmentSlot(equipmentName);
        if(equipments.TryGetValue(equipmentSlot, out Equipment equipment)
           && equipment != null && equipment.GetEquipmentName() == equipmentName) {
            if(equipment.Use(durabilityLossPercentage)) {
                //if true, it means it has no durability left (NPC has lost their equipment).
                OnEquipmentLost(equipmentSlot, true);
            }
        }
    }

    /// <summary>
    /// Adds GetWeight of each non-null item, so with nothing equipped the total is 0.
    /// </summary>
    public int GetEquipmentTotalWeight() {
        int total = 0;
        foreach(KeyValuePair<EquipmentSlot, Equipment> kvp in equipments) {
            if(kvp.Value != null) {
                total += kvp.Value.GetWeight();
            }
        }
        return total;
    }

    /// <summary>
    /// Only slots already present as keys in equipments can be filled; an item for any other slot
    /// is ignored. The old item is dropped with updateVisuals false because a single refresh and
    /// NPCChangedEvent follow once the new item is set.
    /// </summary>
    public void EquipEquipment(Equipment newEquipment) {
        EquipmentSlot newEquipmentSlot = newEquipment.equipmentDefinition.equipmentSlot;
        if(equipments.ContainsKey(newEquipmentSlot)) {
            //If the NPC already has something on that equipment slot, remove the old equipment
            if(equipments[newEquipmentSlot] != null) {
                OnEquipmentLost(newEquipmentSlot, false);
            }
            //If the new equipment is being equipped on hand slots, check if it is two-handed - the other hand must drop its old equipment.
            if(newEquipmentSlot == EquipmentSlot.LeftHand || newEquipmentSlot == EquipmentSlot.RightHand) {
                EquipmentSlot oppositeHandSlot = newEquipmentSlot == EquipmentSlot.LeftHand ? EquipmentSlot.RightHand : EquipmentSlot.LeftHand;
                if(equipments.TryGetValue(oppositeHandSlot, out Equipment oppositeHandEquipment)) {
                    if(oppositeHandEquipment != null) {
                        // The other hand is cleared if either item is two-handed; for example,
                        // equipping a one-handed item beside a two-handed one still drops the
                        // two-handed one.
                        if(newEquipment.IsTwoHanded() || oppositeHandEquipment.IsTwoHanded()) {
                            OnEquipmentLost(oppositeHandSlot, false);
                        }
                    }
                }
            }
            //Replace with new equipment
            equipments[newEquipmentSlot] = newEquipment;
            NPCManager.instance.RefreshNPCVisuals(worldNPC, false);
            baseNPC.NPCChangedEvent.Invoke(baseNPC);
        }
    }

    /// <summary>
    /// Each item with a positive melee bonus adds that bonus, plus fightingSkillAttackBonus if the
    /// NPC has the item's associated skill. For example, a bonus of 3 with the skill and a skill
    /// bonus of 2 gives 5.
    /// </summary>
    public float GetEquipmentMeleeDamageBonus() {
        float total = 0f;
        foreach(var eq in equipments) {
            if(eq.Value != null && eq.Value.GetMeleeBonus() > 0f) {
                total += eq.Value.GetMeleeBonus();
                total += worldNPC.HasSkill(eq.Value.GetAssociatedSkill()) ? 
                    AIManager.instance.fightingData.fightingSkillAttackBonus : 0f;
            }
        }
        //if the NPC has no melee weapon equipped, then they are considered to be unarmed.
        if(total == 0f) {
            // The total is also 0 when the only items held have no positive melee bonus, so such
            // an NPC is scored as unarmed too.
            total += worldNPC.HasSkill(Skills.SkillName.FistFighting) ?
                AIManager.instance.fightingData.fightingSkillAttackBonus : 0f;
        }
        return total;
    }

    /// <summary>
    /// Delegates to baseNPC, unlike the melee and ranged bonuses, which are summed here.
    /// </summary>
    public float GetEquipmentDefenceArmorBonus() {
        return baseNPC.GetEquipmentDefenceArmorBonus();
    }

    /// <summary>
    /// Follows the same rule as melee but has no unarmed fallback, so without a ranged-bonus item
    /// the result is 0.
    /// </summary>
    public float GetEquipmentRangedDamageBonus() {
        float total = 0f;
        foreach(var eq in equipments) {
            if(eq.Value != null && eq.Value.GetRangedBonus() > 0f) {
                total += eq.Value.GetRangedBonus();
                total += worldNPC.HasSkill(eq.Value.GetAssociatedSkill()) ?
                     AIManager.instance.fightingData.fightingSkillAttackBonus : 0f;
            }
        }
        return total;
    }

    /// <summary>
    /// These three checks return on the first match; the first two test the definition's
    /// equipmentType, while HasAnyWeaponEquipped relies on IsWeapon.
    /// </summary>
    public bool HasRangedWeaponEquipped() {
        foreach(var eq in equipments) {
            if(eq.Value != null && eq.Value.equipmentDefinition.equipmentType == EquipmentType.RangedWeapon) {
                return true;
            }
        }
        return false;
    }
    public bool HasMeleeWeaponEquipped() {
        foreach(var eq in equipments) {
            if(eq.Value != null && eq.Value.equipmentDefinition.equipmentType == EquipmentType.MeleeWeapon) {
                return true;
            }
        }
        return false;
    }
    public bool HasAnyWeaponEquipped() {
        foreach(var eq in equipments) {
            if(eq.Value != null && eq.Value.IsWeapon()) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Every equipped melee weapon grants progress to its own associated skill, so two melee
    /// weapons advance two skills; FistFighting advances only when no melee weapon is equipped.
    /// </summary>
    public void OnSuccessfulMelee() {
        bool hasMeleeWeapon = false;
        foreach(var eq in equipments) {
            if(eq.Value != null && eq.Value.equipmentDefinition.equipmentType == EquipmentType.MeleeWeapon) {
                hasMeleeWeapon = true;
                worldNPC.AddSkillProgressValue(eq.Value.GetAssociatedSkill(), eq.Value.GetOnHitSkillProgressPercentage());
            }
        }
        if(hasMeleeWeapon == false) {
            worldNPC.AddSkillProgressValue(Skills.SkillName.FistFighting, AIManager.instance.fightingData.fistFightingOnHitSkillProgressPercentage);
        }
    }

    /// <summary>
    /// Unlike melee, no fallback progress is granted when no ranged weapon is equipped.
    /// </summary>
    public void OnSuccessfulRanged() {
        foreach(var eq in equipments) {
            if(eq.Value != null && eq.Value.equipmentDefinition.equipmentType == EquipmentType.RangedWeapon) {
                worldNPC.AddSkillProgressValue(eq.Value.GetAssociatedSkill(), eq.Value.GetOnHitSkillProgressPercentage());
            }
        }
    }

    /// <summary>
    /// Every equipped weapon loses durability on each call. The sound starts as a punch, and each
    /// weapon rolls against its chanceToTriggerSoundOnUse, so a later weapon in key order overrides
    /// an earlier hit. The keys are copied first because a broken weapon's slot is set to null
    /// inside the loop.
    /// </summary>
    public void OnWeaponUsed(bool damageIsDeflected, float durabilityLossPercentage) {
        var keys = equipments.Keys.ToList();
        SFXName sfxName = SFXName.AgentHit_Punch;
        for(int i = 0; i < keys.Count; ++i) {
            EquipmentSlot eqSlotKey = keys[i];
            if(equipments[eqSlotKey] != null && equipments[eqSlotKey].IsWeapon()) {
                // The sound is picked before Use, so a weapon that breaks on this hit can still
                // supply it.
                if(Random.Range(0f, 1f) < equipments[eqSlotKey].equipmentDefinition.chanceToTriggerSoundOnUse
                    && equipments[eqSlotKey].equipmentDefinition.onUseSound != SFXName.Undefined) {
                    sfxName = equipments[eqSlotKey].equipmentDefinition.onUseSound;
                }
                if(equipments[eqSlotKey].Use(durabilityLossPercentage)) {
                    OnEquipmentLost(eqSlotKey, true);
                }
            }
        }
        // Weapon sounds play only when the damage was not deflected, while OnDefenceUsed plays its
        // sound only when it was.
        if(!damageIsDeflected) {
            AIAgent.audioPlayer.PlaySFX(new SFXData(sfxName));
        }
    }

    /// <summary>
    /// Every equipped armor item loses durability, and its sound roll works as in OnWeaponUsed but
    /// starts from a skin sound.
    /// </summary>
    public void OnDefenceUsed(bool damageIsDeflected, float durabilityLossPercentage) {
        var keys = equipments.Keys.ToList();
        SFXName sfxName = SFXName.DamageDeflected_Skin;
        bool useBodySFX = false;
        for (int i = 0; i < keys.Count; ++i) {
            EquipmentSlot eqSlotKey = keys[i];
            if (equipments[eqSlotKey] != null && equipments[eqSlotKey].IsArmor()) {
                if (eqSlotKey == EquipmentSlot.Body) { useBodySFX = true; }
                if (Random.Range(0f, 1f) < equipments[eqSlotKey].equipmentDefinition.chanceToTriggerSoundOnUse
                    && equipments[eqSlotKey].equipmentDefinition.onUseSound != SFXName.Undefined) {
                    sfxName = equipments[eqSlotKey].equipmentDefinition.onUseSound;
                }
                if (equipments[eqSlotKey].Use(durabilityLossPercentage)) {
                    OnEquipmentLost(eqSlotKey, true);
                }
            }
        }
        // If no armor roll succeeded but body armor was seen, the body armor's own sound replaces
        // the skin sound. useBodySFX is tested first, so the Body indexer is reached only when
        // that key exists, and the null check covers body armor that broke in the loop.
        if(sfxName == SFXName.DamageDeflected_Skin && useBodySFX && equipments[EquipmentSlot.Body] != null && equipments[EquipmentSlot.Body].equipmentDefinition.onUseSound != SFXName.Undefined) {
            sfxName = equipments[EquipmentSlot.Body].equipmentDefinition.onUseSound;
        }
        if (damageIsDeflected) {
            AIAgent.audioPlayer.PlaySFX(new SFXData(sfxName));
        }
    }

    /// <summary>
    /// Expects slot to hold an item, since it reads that item's definition first. Salvage entries
    /// with a null resource or a zero amount are skipped. The rest go to the inventory, and if
    /// AddResources returns false they are dropped as a trash pile at the NPC's grid position
    /// instead.
    /// </summary>
    private void OnEquipmentLost(EquipmentSlot slot, bool updateVisuals) {
        List<ResourceLinkWithAmount> yield = equipments[slot].equipmentDefinition.salvagingYield;
        List<ResourceCostTuple> resourcesToDrop = new List<ResourceCostTuple>();
        foreach (var resource in yield) {
            if (resource.resource != null && resource.amount != 0) {
                resourcesToDrop.Add(new ResourceCostTuple(resource.resource.resourceName, resource.amount));
            }
        }
        if(resourcesToDrop.Count != 0) {
            if(!worldNPC.inventory.AddResources(resourcesToDrop)) {
                EconomyManager.instance.DropTrashpile(resourcesToDrop, null, GetPosInGrid(), GetActiveOrganization());
            }
        }

        AIAgent.audioPlayer.PlaySFX(new SFXData(SFXName.EquipmentLost));
        // The slot key stays with a null value, so EquipEquipment can fill it again later.
        equipments[slot] = null;

        if (updateVisuals) {
            NPCManager.instance.RefreshNPCVisuals(worldNPC, false);
        }
    }

    private enum InteractContext
    {
        Default,
        Dating,
        Arguing,
    }

    /// <summary>
    /// One flattened entry of equipmentPriorities, a list that is kept sorted by priority from high
    /// to low.
    /// </summary>
    public struct EquipmentPriority 
    {
        public EquipmentName equipmentName;
        public int priority;
        public bool ignoreSeasonalEquipRequirement;

        public EquipmentPriority(EquipmentName equipmentName, int priority, bool ignoreSeasonalEquipRequirement) {
            this.equipmentName = equipmentName;
            this.priority = priority;
            this.ignoreSeasonalEquipRequirement = ignoreSeasonalEquipRequirement;
        }
    }

    /// <summary>
    /// A group of entries that share the same purchase percentages and autumn flag.
    /// </summary>
    public struct EquipmentPriorityCollection
    {
        public float basePercentage;
        public bool buyExtraAutumn;
        public float autumnExtraPercentage;
        public List<EquipmentPriorityData> equipmentData;

        public int hash;

        public EquipmentPriorityCollection(float basePercentage, bool buyExtraAutumn, float autumnExtraPercentage, List<EquipmentPriorityData> equipmentData) {
            this.basePercentage = basePercentage;
            this.buyExtraAutumn = buyExtraAutumn;
            this.autumnExtraPercentage = autumnExtraPercentage;
            this.equipmentData = equipmentData;

            // The hash is computed once, from the percentages, the autumn flag and each entry's
            // hash with multiplier 31, and int arithmetic wraps in C#'s default unchecked context.
            // Replacing entries in equipmentData later, as UpdateEquipmentPriority does, leaves
            // the hash unchanged. equipmentData must be non-null because its Count is read here.
            hash = basePercentage.GetHashCode();
            hash = (hash * 31) + buyExtraAutumn.GetHashCode();
            hash = (hash * 31) + autumnExtraPercentage.GetHashCode();
            for (int i = 0; i < equipmentData.Count; i++) {
                hash = (hash * 31) + equipmentData[i].GetHashCode();
            }
        }
    }

    /// <summary>
    /// One candidate item with its purchase flags and its equip priority.
    /// </summary>
    public struct EquipmentPriorityData
    {
        public EquipmentName equipmentName;
        public bool accountForPurchase;
        public bool purchase;
        public bool canPayRentRequirement;
        public bool isWealthyRequirement;
        public int equipPriority;

        public int hash;
        public bool ignoreSeasonalEquipRequirement;

        public EquipmentPriorityData(EquipmentName equipmentName, bool accountForPurchase, bool purchase, bool canPayRentRequirement, bool isWealthyRequirement, int equipPriority, bool ignoreSeasonalEquipRequirement = false) {
            this.equipmentName = equipmentName;
            this.accountForPurchase = accountForPurchase;
            this.purchase = purchase;
            this.canPayRentRequirement = canPayRentRequirement;
            this.isWealthyRequirement = isWealthyRequirement;
            this.equipPriority = equipPriority;
            this.ignoreSeasonalEquipRequirement = ignoreSeasonalEquipRequirement;

            // Combines the name and the four flags with multiplier 32. equipPriority and
            // ignoreSeasonalEquipRequirement are not part of the hash, so entries that differ only
            // in those fields get the same hash.
            hash = equipmentName.GetHashCode();
            hash = (hash * 32) + accountForPurchase.GetHashCode();
            hash = (hash * 32) + purchase.GetHashCode();
            hash = (hash * 32) + canPayRentRequirement.GetHashCode();
            hash = (hash * 32) + isWealthyRequirement.GetHashCode();
        }
    }
}

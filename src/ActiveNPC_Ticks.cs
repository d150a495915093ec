/*
 * Advances an NPC's needs, body temperature, debuffs, health, mood and lighting each game minute,
 * runs crime and opposition checks in a later minute pass, and handles hourly pregnancy, adoption,
 * hunger and art-memory timers. The minute tick first changes need values stored in AIAgent.needs
 * and the bodyTemperature in the range -1 to 1. It then turns those values into debuffs on
 * worldNPC.debuffModule, and only after that updates deprivation, health regeneration, mood and
 * notifies listeners. The rest of the class answers the agent, targetable, reserver and draggable
 * interfaces: it keeps facing and walking visuals in sync during normal and dragged movement,
 * registers organization targets with activities, decides when a cart is shown, and resolves
 * incoming hits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using OdinSerializer;
using AgentDebuffType = Debuffs.AgentDebuffType;
using AgentNeedName = Needs.AgentNeedName;
using AgentNeed = Needs.AgentNeed;
using STNeedDefinition = Needs.StableTemperatureAgentNeedDefinition;
using BeautyNeedDefinition = Needs.BeautyNeedDefinition;
using EatNeedNPCDefinition = Needs.EatNeedNPCDefinition;
using ProcreateNeedNPCDefinition = Needs.ProcreateNeedNPCDefinition;
using DebuffManager = Debuffs.DebuffManager;
using StructureBehavior;

public partial class ActiveNPC : IAIAgentType, IAITargetable, IGridObject, IAIResourceFlowTarget, INotificationTarget, IDBItem, ISerializable, IResourceReserver, IAIDraggable
{
    /// <summary>
    /// Called once per minute tick with minutesPassed as the elapsed amount, so every rate below is
    /// a per-minute value multiplied by minutesPassed. Needs are changed before the debuff checks
    /// that read them, and deprivation, regeneration and mood run last so they see this tick's
    /// final values.
    /// </summary>
    public void OnMinuteTick(uint minutes, uint minutesPassed)
    {
        //Talking idle animation
        if (AIAgent.currentGoal != null && UnityEngine.Random.Range(0, 60) == 0)
        {
            // With a 1 in 60 roll per call, the bubble icon is refreshed from the current goal
            // about once per 60 calls.
            SetSpeechBubble(AIAgent.currentGoal.GetSpeechBubbleIcon());
        }
        //End

        //Speech bubble
        if (AIAgent.currentGoal != null && AIAgent.currentGoal.GetSpeechBubbleIcon() != null && UnityEngine.Random.Range(0, 60) == 0)
        {
            // A separate 1 in 60 roll opens the bubble for 1200 time units, only when the goal
            // actually supplies an icon.
            visualNPC.OpenSpeechBubbleForTime(1200f, AIAgent.currentGoal.GetSpeechBubbleIcon());
        }
        //End

        //Eat need
        EatNeedNPCDefinition eatNeedDefinition = (EatNeedNPCDefinition)AIAgent.needs[AgentNeedName.Eat].GetNeedDefinition();
        // Hunger grows only while the need is active, but the Starving debuff check below runs
        // whether or not it is active.
        if (AIAgent.needs[AgentNeedName.Eat].IsActive())
        {
            AIAgent.needs[AgentNeedName.Eat].IncreaseNeedByMinutes(minutesPassed);

            // Starvation damage applies only when the need value equals exactly 1.0. With
            // fullHPStarveDuration of 1440 minutes each minute deals 1/1440, so 10 minutes passed
            // deal 10/1440, and damage totals 1.0 after 1440 minutes at the limit.
            if (AIAgent.needs[AgentNeedName.Eat].GetValue() == 1.0f)
            {
                float singleMinuteDamge = (1.0f / eatNeedDefinition.fullHPStarveDuration.durationMinutes);
                AIAgent.ReceiveDamage(minutesPassed * singleMinuteDamge, AIAgentDamageType.Hunger);
            }
        }
        // Below the notification threshold the persistent Starving debuff is removed; at or above
        // it the debuff is added once, guarded by HasDebuff so repeated ticks do not stack it.
        if (AIAgent.needs[AgentNeedName.Eat].GetValue() < eatNeedDefinition.hungerNotificationThreshold.percentage)
        {
            worldNPC.debuffModule.RemovePresistentDebuff(AgentDebuffType.Starving);
        }
        else
        {
            if (!worldNPC.debuffModule.HasDebuff(AgentDebuffType.Starving))
            {
                worldNPC.debuffModule.AddDebuff(DebuffManager.instance.CreateDebuff(AgentDebuffType.Starving));
            }
        };

        // Sleep only accumulates here; nothing in this method lowers it or reacts to its value.
        if (AIAgent.needs[AgentNeedName.Sleep].IsActive())
        {
            AIAgent.needs[AgentNeedName.Sleep].IncreaseNeedByMinutes(minutesPassed);
        }

        // Only adults gain the procreate need. Each call rolls multiplyProcreateChance once for
        // the whole batch: with moodBufferTime 600 minutes the base gain is 1/600 per minute, and
        // a successful roll with procreateRateVarianceFactor 2 makes it 2/600 per minute for all
        // minutesPassed.
        if (AIAgent.needs[AgentNeedName.Procreate].IsActive() && ageGroup == NPCAgeGroup.Adult)
        {
            ProcreateNeedNPCDefinition procreateNeedDefinition = AIAgent.needs[AgentNeedName.Procreate].GetNeedDefinition() as ProcreateNeedNPCDefinition;
            float singleMinuteGain = 1.0f / procreateNeedDefinition.moodBufferTime.durationMinutes;
            AIAgent.needs[AgentNeedName.Procreate].IncreaseNeed(
                minutesPassed * (MathUtils.RollChance(procreateNeedDefinition.multiplyProcreateChance) ? (singleMinuteGain * procreateNeedDefinition.procreateRateVarianceFactor) : singleMinuteGain));
        }

        // The ruler comfort check sits inside the active test, so while comfort is inactive the
        // RulerLacksComfort debuff is neither added nor removed.
        if (AIAgent.needs[AgentNeedName.Comfort].IsActive())
        {
            AIAgent.needs[AgentNeedName.Comfort].IncreaseNeedByMinutes(minutesPassed);
            // The debuff is added only for a ruling organization whose comfort is exactly 1.0; any
            // other case, including a non-ruling organization, removes it.
            if (activeOrganization.IsRulingOrganization() && AIAgent.needs[AgentNeedName.Comfort].GetValue() == 1.0f)
            {
                if (!worldNPC.debuffModule.HasDebuff(AgentDebuffType.RulerLacksComfort))
                {
                    worldNPC.debuffModule.AddDebuff(DebuffManager.instance.CreateDebuff(AgentDebuffType.RulerLacksComfort));
                }
            } else
            {
                worldNPC.debuffModule.RemovePresistentDebuff(AgentDebuffType.RulerLacksComfort);
            }
        }

        // The definition is read outside the temperature block because the need and debuff logic
        // below it also uses it when outside temperature is ignored.
        STNeedDefinition stableTemperatureDefinition = AIAgent.needs[AgentNeedName.StableTemperature].GetNeedDefinition() as STNeedDefinition;

        // When useOutsideTemperature is false, bodyTemperature is left as it was, though the
        // stable temperature need and the debuffs below still react to it.
        if (useOutsideTemperature)
        {
            //temperatureChange by outside temperature
            float outsideTemperature = WeatherManager.instance.GetTemperatureAtPosition(GetPosInGrid());
            // Tolerance is a (min, max) pair of outside temperatures; equipment and the occupied
            // structure shift both bounds on top of the default.
            Vector2 tempTolerance = NPCManager.instance.npcData.defaultMinMaxTemperatureTolerance + GetTemperatureToleranceChangeByEquipmentAndOccupation();

            DurationMinMax temperatureDurationMinMax = stableTemperatureDefinition.minMaxBodyTemperatureChangeByCurve;
            // Both duration bounds are scaled by the temperature sensitivity difficulty multiplier
            // and rounded, so x = 60 with multiplier 1.5 becomes 90 minutes and the per-minute
            // rate 1/90 is slower.
            Vector2Int temperatureDurationMinMaxSensitive = new Vector2Int(Mathf.RoundToInt(temperatureDurationMinMax.durationMinutes.x * GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.TemperatureSensitivity)), Mathf.RoundToInt(temperatureDurationMinMax.durationMinutes.y * GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.TemperatureSensitivity)));

            float temperatureChange;
            temperatureChange = 0f;

            // Cooling happens only while the body is not already warm (at most 0.01); a warm body
            // in cold air falls to the recovery branch and heads back toward 0 first, and the hot
            // branch mirrors this. Distance is normalized by the range: tolerance min 10, outside
            // 0 and range 20 give 0.5, the curve value at 0.5 picks a rate between 1/x and 1/y,
            // and Mathf.Lerp clamps the curve value to 0..1.
            if (outsideTemperature < tempTolerance.x && AIAgent.bodyTemperature <= 0.01f)
            {
                //Getting cold
                float tempDistance = (tempTolerance.x - outsideTemperature) / NPCManager.instance.npcData.lowerUpperTemperatureRangeForBodyTemperatureChange.x;
                temperatureChange = -minutesPassed * Mathf.Lerp(1.0f / temperatureDurationMinMaxSensitive.x, 1.0f / temperatureDurationMinMaxSensitive.y, NPCManager.instance.npcData.temperatureByDistanceChangeCurve.Evaluate(tempDistance));
            }
            else if (outsideTemperature > tempTolerance.y && AIAgent.bodyTemperature >= -0.01f)
            {
                //Getting hot
                float tempDistance = (outsideTemperature - tempTolerance.y) / NPCManager.instance.npcData.lowerUpperTemperatureRangeForBodyTemperatureChange.y;
                // Same calculation with the sign flipped, normalized by the upper range value.
                temperatureChange = minutesPassed * Mathf.Lerp(1.0f / temperatureDurationMinMaxSensitive.x, 1.0f / temperatureDurationMinMaxSensitive.y, NPCManager.instance.npcData.temperatureByDistanceChangeCurve.Evaluate(tempDistance));
            } else
            {
                //Recovering temperature
                temperatureChange = Mathf.Clamp(-AIAgent.bodyTemperature, -minutesPassed / (float)stableTemperatureDefinition.recoverTimeForBodyTempChange.durationMinutes, minutesPassed / (float)stableTemperatureDefinition.recoverTimeForBodyTempChange.durationMinutes);
            }

            // In the recovery case the change is -bodyTemperature clamped to one step of
            // minutesPassed / recoverTime, so it never overshoots 0: body 0.05, 10 minutes and
            // recoverTime 100 give a step of 0.1, and the clamp yields -0.05, landing exactly on
            // 0.
            AIAgent.bodyTemperature += temperatureChange;
            // The clamp keeps body temperature within -1 to 1, the range the 0.99 limits below are
            // compared against.
            AIAgent.bodyTemperature = Mathf.Clamp(AIAgent.bodyTemperature, -1.0f, 1.0f);

            // Damage starts at 0.99 in place of 1.0 so a value that reaches the clamped limit
            // still counts. Each minute deals 1 / fullHPTemperatureDamageDuration, the same linear
            // scheme as starvation.
            if (AIAgent.bodyTemperature >= 0.99f)
            {
                AIAgent.ReceiveDamage(minutesPassed / (float)stableTemperatureDefinition.fullHPTemperatureDamageDuration.durationMinutes, AIAgentDamageType.Hyperthermia);
            }
            else if (AIAgent.bodyTemperature <= -0.99f)
            {
                AIAgent.ReceiveDamage(minutesPassed / (float)stableTemperatureDefinition.fullHPTemperatureDamageDuration.durationMinutes, AIAgentDamageType.Hypothermia);
            }

        }

        //Stable body temp need
        float bodyTemperatureAbsVal = Mathf.Abs(AIAgent.bodyTemperature);

        // The need rises while the absolute body temperature is at or past the threshold, and
        // otherwise falls at 1 / moodBufferRegenTime per minute, so a body back near neutral
        // slowly calms the need.
        if (AIAgent.needs[AgentNeedName.StableTemperature].IsActive())
        {
            if (bodyTemperatureAbsVal >= stableTemperatureDefinition.bodyTempNeedChangeThreshold)
            {
                AIAgent.needs[AgentNeedName.StableTemperature].IncreaseNeedByMinutes(minutesPassed);
            }
            else
            {
                AIAgent.needs[AgentNeedName.StableTemperature].DecreaseNeed(minutesPassed / (float)stableTemperatureDefinition.moodBufferRegenTime.durationMinutes);
            }
        }

        // Freezing and Overheating depend on the need value, not directly on body temperature, so
        // they persist until the need drops below bodyTempDebuffThreshold. This method sets the
        // noble hosting flag but never resets it.
        if (AIAgent.needs[AgentNeedName.StableTemperature].GetValue() >= stableTemperatureDefinition.bodyTempDebuffThreshold)
        {
            if (worldNPC.baseNPC.IsNobleClass())
            {
                worldNPC.GetWorldOrganization().hostingImpact.badTemperature = true;
            }

            // Sign selects the debuff; a body temperature of exactly 0 falls to the Freezing
            // branch.
            if (AIAgent.bodyTemperature > 0)
            {
                if (!worldNPC.debuffModule.HasDebuff(AgentDebuffType.Overheating))
                {
                    worldNPC.debuffModule.AddDebuff(DebuffManager.instance.CreateDebuff(AgentDebuffType.Overheating));
                }
            }
            else
            {
                if (!worldNPC.debuffModule.HasDebuff(AgentDebuffType.Freezing))
                {
                    worldNPC.debuffModule.AddDebuff(DebuffManager.instance.CreateDebuff(AgentDebuffType.Freezing));
                }
            }
        }
        else
        {
            worldNPC.debuffModule.RemovePresistentDebuff(AgentDebuffType.Freezing);
            worldNPC.debuffModule.RemovePresistentDebuff(AgentDebuffType.Overheating);
        }

        // Hyperthermia and Hypothermia follow body temperature directly, using the same 0.99
        // limits as the damage above, and both are removed once the body is back inside them.
        if (AIAgent.bodyTemperature >= 0.99f)
        {
            if (!worldNPC.debuffModule.HasDebuff(AgentDebuffType.Hyperthermia))
            {
                worldNPC.debuffModule.AddDebuff(DebuffManager.instance.CreateDebuff(AgentDebuffType.Hyperthermia));
            }
        }
        else if (AIAgent.bodyTemperature <= -0.99f)
        {
            if (!worldNPC.debuffModule.HasDebuff(AgentDebuffType.Hypothermia))
            {
                worldNPC.debuffModule.AddDebuff(DebuffManager.instance.CreateDebuff(AgentDebuffType.Hypothermia));
            }
        }
        else
        {
            worldNPC.debuffModule.RemovePresistentDebuff(AgentDebuffType.Hypothermia);
            worldNPC.debuffModule.RemovePresistentDebuff(AgentDebuffType.Hyperthermia);
        }

        //Beauty need
        BeautyNeedDefinition beautyNeedDefinition = AIAgent.needs[AgentNeedName.Beauty].GetNeedDefinition() as BeautyNeedDefinition;

        Vector2 usedBeautyRange;
        // NPCs that apply higher standards compare beauty against a different range from the
        // regular one.
        if (baseNPC.AppliesHigherStandards())
        {
            usedBeautyRange = beautyNeedDefinition.higherStandardBeautyRange;
        } else
        {
            usedBeautyRange = beautyNeedDefinition.regularsBeautyRange;
        }

        // Beauty at the NPC's grid cell is an integer compared with the float bounds of the chosen
        // range.
        int beautyAtPosition = BeautyManager.instance.GetBeautyAtPosition(GetPosInGrid());
        float beautyValueDistance = 0f;
        float beautyChangeMultiplier = 1f;
        float beautyChange = 0f;

        // Below the range the multiplier is positive and the need grows: range min 10, beauty 0
        // and sensitivity range 20 give distance 0.5, and a curve value of 0.4 makes 1.4. Above
        // the range it is -1 minus the curve value, so the need falls faster than inside the
        // range, where it is -1.
        if (beautyAtPosition < usedBeautyRange.x)
        {
            beautyValueDistance = Mathf.Clamp01((usedBeautyRange.x - beautyAtPosition) / beautyNeedDefinition.beautyValueSensitivityRange);
            beautyChangeMultiplier = 1 + beautyNeedDefinition.sensitivityImpactGraph.Evaluate(beautyValueDistance);
        } else if (beautyAtPosition > usedBeautyRange.y)
        {
            beautyValueDistance = Mathf.Clamp01((beautyAtPosition - usedBeautyRange.y) / beautyNeedDefinition.beautyValueSensitivityRange);
            beautyChangeMultiplier = -1 - beautyNeedDefinition.sensitivityImpactGraph.Evaluate(beautyValueDistance);
        } else
        {
            beautyChangeMultiplier = -1;
        }

        //Should use a simple multiplier instaed
        beautyChange = beautyChangeMultiplier * minutesPassed / beautyNeedDefinition.moodBufferRegenTime.durationMinutes;

        // Beauty is changed every tick with no IsActive check, unlike most other needs here.
        AIAgent.needs[AgentNeedName.Beauty].ChangeNeed(beautyChange);

        // Same ruler pattern as comfort: RulerIsDisgusted exists only while a ruling
        // organization's beauty need is exactly 1.0.
        if (activeOrganization.IsRulingOrganization() && AIAgent.needs[AgentNeedName.Beauty].GetValue() == 1.0f)
        {
            if (!worldNPC.debuffModule.HasDebuff(AgentDebuffType.RulerIsDisgusted))
            {
                worldNPC.debuffModule.AddDebuff(DebuffManager.instance.CreateDebuff(AgentDebuffType.RulerIsDisgusted));
            }
        } else
        {
            worldNPC.debuffModule.RemovePresistentDebuff(AgentDebuffType.RulerIsDisgusted);
        }

        //Social need
        if (ageGroup == NPCAgeGroup.Young)
        {
            // Young NPCs have the social need forced to 0 every tick, and the ruler loneliness
            // check is skipped for them.
            AIAgent.needs[AgentNeedName.Social].SetValue(0f);
        } else
        {
            if (AIAgent.needs[AgentNeedName.Social].IsActive())
            {
                AIAgent.needs[AgentNeedName.Social].IncreaseNeedByMinutes(minutesPassed);
            }

            // The RulerIsLonely check runs whether or not the social need is active.
            if (activeOrganization.IsRulingOrganization() && AIAgent.needs[AgentNeedName.Social].GetValue() == 1.0f)
            {
                if (!worldNPC.debuffModule.HasDebuff(AgentDebuffType.RulerIsLonely))
                {
                    worldNPC.debuffModule.AddDebuff(DebuffManager.instance.CreateDebuff(AgentDebuffType.RulerIsLonely));
                }
            }
            else
            {
                worldNPC.debuffModule.RemovePresistentDebuff(AgentDebuffType.RulerIsLonely);
            }
        }
        //End

        //Self-expression need
        if (AIAgent.needs[AgentNeedName.SelfExpression].IsActive())
        {
            // Only growth is gated by IsActive; the RulerIsBored check below always runs.
            AIAgent.needs[AgentNeedName.SelfExpression].IncreaseNeedByMinutes(minutesPassed);
        }

        if (activeOrganization.IsRulingOrganization() && AIAgent.needs[AgentNeedName.SelfExpression].GetValue() == 1.0f)
        {
            if (!worldNPC.debuffModule.HasDebuff(AgentDebuffType.RulerIsBored))
            {
                worldNPC.debuffModule.AddDebuff(DebuffManager.instance.CreateDebuff(AgentDebuffType.RulerIsBored));
            }
        } else
        {
            worldNPC.debuffModule.RemovePresistentDebuff(AgentDebuffType.RulerIsBored);
        }

        //Status need
        uint worldTime = GameManager.instance.GetWorldTime();

        //Hacky patch to fix umbra having status
        if (worldOrganization.IsClergyOrganization())
        {
            // Clergy organizations are held at 0 status need every tick.
            AIAgent.needs[AgentNeedName.Status].SetValue(0f);
        } else
        {
            if (AIAgent.needs[AgentNeedName.Status].IsActive())
            {
                // A positive relative status lowers the need and a negative one raises it: status
                // 0.5, moodBufferTime 600 and 10 minutes give a change of -10 × 0.5 / 600.
                float relativeStatus = activeOrganization.GetRelativeStatus(worldTime);
                AIAgent.needs[AgentNeedName.Status].ChangeNeed(minutesPassed * -relativeStatus / AIAgent.needs[AgentNeedName.Status].GetNeedDefinition().moodBufferTime.durationMinutes);
            }
        }

        // Outside the military work group the fair payment need and its deprivation are zeroed
        // every tick, before the deprivation pass below reads them.
        if (WorkGroupCategory != WorkGroupCategory.Military)
        {
            AIAgent.needs[AgentNeedName.FairPayment].SetValue(0f);
            AIAgent.needs[AgentNeedName.FairPayment].SetNeedDeprevation(0f);
        }

        // Deprivation is updated for every need after all values are final for this tick, each
        // call receiving the agent as well as the elapsed minutes.
        foreach (var need in AIAgent.needs)
        {
            need.Value.UpdateNeedDeprevation(minutesPassed, AIAgent);
        }

        
        // Health regenerates at the per-minute setting times minutesPassed only when HasDebuff
        // returns false for the combined debuff value passed here.
        if (!worldNPC.debuffModule.HasDebuff(AgentDebuffType.Hypothermia | AgentDebuffType.Hyperthermia | AgentDebuffType.Starving)) {
            AIAgent.RegenerateHealth(minutesPassed * GameManager.instance.gameSettings.healthRegenerationPerMinute);
        }
        

        //Calculate mood and Happiness
        CalculateBaseMoodAndHappiness();
        // Light follows the day and night cycle each minute; see SetPersonaLightByDayNight.
        SetPersonaLightByDayNight();

        //Decrease durability
        EquipmentOnMinuteTick(minutesPassed);

        // Interaction grid and criminal minute updates run after needs and mood, and the change
        // event fires last so listeners see the final state of the tick.
        OnMinuteTickInteractionGrid();
        OnMinuteCriminalTick(minutes, minutesPassed);
        baseNPC.NPCChangedEvent.Invoke(baseNPC);

        // The detail text is refreshed only while this NPC is highlighted, to keep the panel
        // current without work for unselected NPCs.
        if (visualNPC.IsHighlighted())
        {
            UIManager.instance.RefreshSelectedItemDetailText();
        }
    }

    //lightmix of day/night
    private void SetPersonaLightByDayNight()
    {
        // Night progress is read from world time; 0 is treated as no night.
        float nightProgress = WorldTime.GetNightProgress(GameManager.instance.GetWorldTime());

        float nightProgressLightModHold0OutOf1 = 0;
        // Intensity factor ramps up over the first 30% of the night, holds at 1 until 70%, then
        // ramps down: progress 0.15 and 0.85 both give 0.5, and progress 1 gives 0.
        if (nightProgress == 0)
        {
            nightProgressLightModHold0OutOf1 = 0;
        } else if (nightProgress < 0.3f)
        {
            nightProgressLightModHold0OutOf1 = nightProgress / 0.3f;
        } else if (nightProgress < 0.7f)
        {
            nightProgressLightModHold0OutOf1 = 1;
        } else
        {
            nightProgressLightModHold0OutOf1 = (1 - nightProgress) / 0.3f;
        }


        // Peak light intensity is 0.25, reached in the middle of the night.
        visualNPC.light2D.intensity = 0.25f * nightProgressLightModHold0OutOf1;
    }

    /// <summary>
    /// Runs after the minute tick. Interaction comes first, then at most one criminal detection
    /// path is chosen, and the opposition event check always runs.
    /// </summary>
    public void OnLateMinuteTick(uint minutes, uint minutesPassed)
    {
        InteractionOnMinuteTick();

        // Military of the demesne detect as guards; NPCs in a player-controlled non-ruling
        // organization, or servants of a ruling organization, use the non-guard detection.
        if (worldNPC.IsMilitaryOfDemesne())
        {
            DetectCriminalByGuardOnMinuteTick(minutes, minutesPassed);
        } else if ((activeOrganization.IsControlledOrOwnedByPlayer() && !activeOrganization.IsRulingOrganization()) || (baseNPC.IsServant() && activeOrganization.IsRulingOrganization()))
        {
            DetectCriminalByNonGuardOnMinuteTick(minutes, minutesPassed);
        }

        OppositionEventInteractionOnMinuteTick(minutes, minutesPassed);
    }

    /// <summary>
    /// Counts down pregnancy and adoption, handles hunger alerts and leaving decisions, forgets art
    /// observed long ago, then rolls for opposition.
    /// </summary>
    public void OnHourTick(uint hours, uint hoursPassed)
    {
        uint worldTime = GameManager.instance.GetWorldTime();

        if (isPregnant)
        {
            // Subtracting min(hoursPassed, hoursTillBirth) stops the unsigned counter at 0 in
            // place of wrapping: 2 hours left with 5 passed gives 0.
            hoursTillBirth -= (uint)Mathf.Min(hoursPassed, hoursTillBirth);
            if (visualNPC.selectionHighlight.IsHighlighted())
            {
                UIManager.instance.RefreshSelectedItemDetailText();
            }
        }

        if (isAdopting)
        {
            hoursTillAdoption -= (uint)Mathf.Min(hoursPassed, hoursTillAdoption);
            if (visualNPC.selectionHighlight.IsHighlighted())
            {
                UIManager.instance.RefreshSelectedItemDetailText();
            }
            // isAdopting is cleared whether or not an entry point is found, so a failed lookup
            // ends the adoption without a spawn.
            if (hoursTillAdoption == 0)
            {
                Vector3Int entryPoint;
                if (WorldManager.instance.GetMapEntryPoint(out entryPoint))
                {
                    // The loop variable below hides the worldNPC field inside the loop. Each
                    // member of the new organization gets 4 good meals, added and then blocked,
                    // before the family is spawned at the border.
                    WorldOrganization newWO = NPCManager.instance.GenerateAdoptedChildWithCaretaker(this);
                    foreach (WorldNPC worldNPC in newWO.GetMembers())
                    {
                        Inventory worldNPCInventory = worldNPC.GetInventory() as Inventory;
                        worldNPCInventory.AddResource(ResourceName.GoodMeal, 4);
                        worldNPCInventory.BlockResources(ResourceName.GoodMeal, 4);
                    }
                    NPCManager.instance.SpawnFamilyAtBorderWithDelay(newWO, entryPoint, false, 0);
                }
                isAdopting = false;
            }
        }

        // Player-controlled organizations get a hunger tutorial tip, rate-limited by
        // notificationRefreshTime through lastHungerNotificationTimestamp.
        if(activeOrganization.IsControlledOrOwnedByPlayer())
        {
            uint worldTimeTimestamp = GameManager.instance.GetWorldTime();

            if(AIAgent.needs[AgentNeedName.Eat].GetValue() >= (AIAgent.needs[AgentNeedName.Eat].GetNeedDefinition() as EatNeedNPCDefinition).hungerNotificationThreshold.percentage &&
                (WorldTime.TimestampIsDeltaTimeAgo(worldTimeTimestamp, lastHungerNotificationTimestamp, GameManager.instance.gameSettings.notificationRefreshTime)))
            {
                NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.HungerDrop);
                lastHungerNotificationTimestamp = worldTimeTimestamp;
            }

        } else if(activeOrganization.GetOrganizationOwner() == OrganizationOwner.Self && AIAgent.needs[AgentNeedName.Eat].GetValue() >= (AIAgent.needs[AgentNeedName.Eat].GetNeedDefinition() as EatNeedNPCDefinition).eatingEmergencyThreshold.percentage && activeOrganization.leaveVillageTimer > 0)
        {
            // A self-owned organization with an NPC past the eating emergency threshold, while its
            // leave timer is positive, is marked to leave the village.
            activeOrganization.decidedToLeaveVillage = true;
        }

        OnHourTickCriminal(hours, hoursPassed);

        // Expired entries are collected first and removed afterwards, because removing from a
        // dictionary while enumerating it throws.
        List<IAITargetable> toRemove = new List<IAITargetable>();
        foreach (var art in recentlyObservedArt) {
            // An art target is forgotten once its stored time is older than the configured hours
            // multiplied by 3600, which frees it as a self-expression target again.
            if (WorldTime.TimestampIsDeltaTimeAgo(worldTime, art.Value, NPCManager.instance.npcData.selfExpressionTargetBlockedTimeInHours * 60u * 60u)) {
                toRemove.Add(art.Key);
            }
        }
        foreach (var art in toRemove) {
            recentlyObservedArt.Remove(art);
        }

        RollForOpposition(hours, hoursPassed);
    }

    /// <summary>
    /// Only one dragger at a time: the NPC can be picked up only while not already dragged.
    /// </summary>
    public bool CanDrag()
    {
        return !dragged;
    }

    public void StartDragging(AIAgent draggingAgent)
    {
        // The agent leaves any occupied targetable before being marked as dragged.
        AIAgent.LeaveTargetable();
        dragged = true;
        this.draggingAgent = draggingAgent;
    }

    public void StopDragging()
    {
        // On release the NPC is placed onto a walkable cell found around its current grid
        // position, unless it occupies a targetable or was not being dragged. The flags are
        // cleared in all cases.
        if(dragged && AIAgent.occupiedTargetable == null)
        {
            Vector3Int npcPos = AIAgent.GetPosInGrid();
            GridObjectUtils.SearchWalkablePositionsInCircle(new Vector2Int(npcPos.x, npcPos.y), (Vector3Int x) =>
            {
                AIAgent.SetPositionByGrid(x);
                return false;
            }, false, 0, 1, false);
        }
        
        dragged = false;
        draggingAgent = null;
    }

    public string GetState() {
        return null;
    }

    public void ToggleReadingBook(bool val) {
        visualNPC.ToggleReadingBook(val, GetRotation());
    }

    /// <summary>
    /// Returns a fresh empty list when family goals are excluded for a prisoner or there is no
    /// organization, so callers never get null here.
    /// </summary>
    public List<AIGoal> GetExternallyOwnedGoals()
    {
        if (excludeFamilyGoalsByPrisoner || activeOrganization == null)
        {
            return new List<AIGoal>();
        }

        return activeOrganization.GetFamilyOwnedGoals();
    }

    public void OnPlanSelected()
    {
        if (visualNPC.selectionHighlight.IsHighlighted())
        {
            UIManager.instance.RefreshSelectedItemDetailText();
        }
    }

    public void SetFacingDirection(Utils.FacingDirection facingDirection)
    {
        this.facingDirection = facingDirection;
        RefreshVisuals();
    }

    public void RotateToPositionIdle(Vector3Int fromPos, List<Vector3Int> toPosList)
    {
        // Nothing to face when the list is empty or holds only the NPC's own cell.
        if (toPosList.Count == 0 || (toPosList.Count == 1 && toPosList[0] == fromPos))
        {
            return;
        }

        // Picks the nearest position; on equal distance the earlier entry is kept. From (0,0) with
        // (3,0) and (0,2) the NPC faces (0,2).
        Vector3 closestToPos = toPosList[0];
        float distance = Vector3Int.Distance(fromPos, toPosList[0]);
        for (int i = 1; i < toPosList.Count; ++i)
        {
            float newDistance = Vector3Int.Distance(fromPos, toPosList[i]);
            if (newDistance < distance)
            {
                distance = newDistance;
                closestToPos = toPosList[i];
            }
        }

        isWalking = false;
        // The current facing is passed along with the offset to CalculateFacingDirection.
        facingDirection = Utils.CalculateFacingDirection(closestToPos - fromPos, facingDirection);

        RefreshVisuals();
    }

    public void RotateToPositionWalking(Vector3 targetPos)
    {
        isWalking = true;
        // Facing uses the world space offset from the transform, unlike the grid-based idle
        // rotation.
        facingDirection = Utils.CalculateFacingDirection(targetPos - transform.position, facingDirection);
        RefreshVisuals();
    }

    /// <summary>
    /// Ignored while dragged; an animating NPC keeps its walking flag, and visuals are refreshed in
    /// both cases.
    /// </summary>
    public void OnNoWalkingUpdate()
    {
        if(!dragged)
        {
            if(!isAnimating)
            {
                isWalking = false;
            }
            RefreshVisuals();
        }
    }

    public void OnDraggedMovement(Vector3 previousPos, Vector3 nextPos)
    {
        // The new position comes from the dragger's previous and next positions with a factor of
        // 0.7, and the NPC turns toward it before moving.
        Vector3 finalPos = Utils.GetDraggablePosOnMovement(0.7f, transform.position, previousPos, nextPos);
        
        RotateToPositionWalking(finalPos);

        transform.position = finalPos;
        // Grid position is recomputed from the new world position with z forced to 0 so it matches
        // the map's 2D indexing.
        AIAgent.posInGrid = WorldManager.instance.worldGrid.WorldToCell(transform.position);
        AIAgent.posInGrid.z = 0;

        //Open doors
        Vector3Int refPos = AIAgent.posInGrid;

        // A door on the dragged NPC's cell is opened so it can pass through.
        if (WorldManager.instance.mapData[refPos.x, refPos.y].structure != null)
        {
            DoorBehavior doorbhv = WorldManager.instance.mapData[refPos.x, refPos.y].structure.GetStructureBehavior() as StructureBehavior.DoorBehavior;
            if (doorbhv != null)
            {
                doorbhv.Open();
            }
        }
    }

    public void OnNoDraggedMovement()
    {
        isWalking = false;
        RefreshVisuals();
    }

    /// <summary>
    /// Leaving a targetable restores shadows, zero rotation, idle state and the default downward
    /// facing.
    /// </summary>
    public void OnLeaveTargetable()
    {
        //Make shadow visisble
        ToggleShadows(true);
        RotateVisuals(Quaternion.Euler(0,0,0));
        isWalking = false;
        facingDirection = Utils.FacingDirection.R0_Down;
        RefreshVisuals();
    }

    public void OnOccupyTargetable(IAITargetable target, bool noShadows)
    {
        //Make shadow visible
        ToggleShadows(!noShadows);
    }

    /// <summary>
    /// Registers every target the organization can use with the new activity: zone targetables with
    /// their zone, and non-zone targetables and shared structures with no zone. Without an
    /// organization nothing is added.
    /// </summary>
    public void OnActivityAdded(AIActivity activity)
    {
        if (activeOrganization != null) {
            foreach (Zone zone in activeOrganization.GetOwnedZones(false)) {
                foreach (IAITargetable targetable in zone.GetTargetables()) {
                    activity.AddTarget(targetable, zone);
                }
            }
            foreach (IAITargetable targetable in activeOrganization.GetNonZoneTargetables()) {
                activity.AddTarget(targetable, null);
            }
            foreach (Structure structure in WorldManager.instance.GetSharedStructures()) {
                activity.AddTarget(structure, null);
            }
        }
    }

    /// <summary>
    /// Mirrors OnActivityAdded pair by pair, so each target is removed with the same zone it was
    /// added with.
    /// </summary>
    public void OnActivityRemoved(AIActivity activity) {
        if (activeOrganization != null)
        {
            foreach (Zone zone in activeOrganization.GetOwnedZones(false))
            {
                foreach (IAITargetable targetable in zone.GetTargetables())
                {
                    activity.RemoveTarget(targetable, zone);
                }
            }
            foreach (IAITargetable targetable in activeOrganization.GetNonZoneTargetables())
            {
                activity.RemoveTarget(targetable, null);
            }
            foreach (Structure structure in WorldManager.instance.GetSharedStructures())
            {
                activity.RemoveTarget(structure, null);
            }
        }
    }

    /// <summary>
    /// NPCs expose no sub-reservers, and GetSubReservers returns null, not an empty list.
    /// </summary>
    public bool HasSubReservers() {
        return false;
    }

    public List<IResourceReserver> GetSubReservers() {
        return null;
    }

    /// <summary>
    /// No cart while the agent drags another object. Any cart-draggable resource with a positive
    /// amount forces a cart; otherwise weight must reach capacity times the threshold, so capacity
    /// 100 and threshold 0.6 need a weight of 60.
    /// </summary>
    public bool ShouldHaveCart()
    {
        if(AIAgent.draggedObject != null)
        {
            return false;
        }

        foreach(var res in AIAgent.GetInventory().GetAllowedResourceContent())
        {
            if (res.Value.GetAmount() > 0 && res.Value.IsCartDraggable())
            {
                return true;
            }
        }

        return AIAgent.GetInventory().GetTotalWeight() >= (AIAgent.GetInventory().GetCapacity() * GameManager.instance.gameSettings.inventoryCartThreshold);
    }

    /// <summary>
    /// Refreshes an existing cart, creates one when there is no secondary object, and removes only
    /// a cart, so a non-cart secondary object is left untouched in either case.
    /// </summary>
    public void TestCartOnInventoryChange()
    {
        if(ShouldHaveCart())
        {
            if(AIAgent.secondaryDraggedVisualObject != null && AIAgent.secondaryDraggedVisualObject is Cart)
            {
                Cart AIAgentDrag = AIAgent.secondaryDraggedVisualObject as Cart;
                AIAgentDrag.TestForResourceSprite();
                AIAgentDrag.RefreshVisuals();
            }
            else if (AIAgent.secondaryDraggedVisualObject == null)
            {
                Vector3Int dragPos = GetPosInGrid();
                // The cart is placed one cell behind the NPC, opposite its facing: facing down
                // puts it at y + 1, facing right at x - 1.
                if (facingDirection == Utils.FacingDirection.R0_Down)
                {
                    dragPos = new Vector3Int(dragPos.x, dragPos.y + 1, dragPos.z);
                } else if(facingDirection == Utils.FacingDirection.R90_Right)
                {
                    dragPos = new Vector3Int(dragPos.x - 1, dragPos.y, dragPos.z);
                } else if (facingDirection == Utils.FacingDirection.R180_Up)
                {
                    dragPos = new Vector3Int(dragPos.x, dragPos.y - 1, dragPos.z);
                } else if (facingDirection == Utils.FacingDirection.R270_Left)
                {
                    dragPos = new Vector3Int(dragPos.x + 1, dragPos.y, dragPos.z);
                }
                AIAgent.StartDraggingSecondaryVisualObject(EconomyManager.instance.CreateCart(this, dragPos));
            }
        } else
        {
            if (AIAgent.secondaryDraggedVisualObject != null && AIAgent.secondaryDraggedVisualObject is Cart)
            {
                AIAgent.StopDraggingSecondaryVisualObject();
            }
        }
    }

    public void ReserveAsPlanTarget(AIAgent agent, ActivityPlanStep planStep)
    {
    }

    public void FreeAsPlanTarget(AIAgent agent, ActivityPlanStep planStep)
    {
    }

    /// <summary>
    /// Reports only whether this NPC itself is reserved; the ignored agent and planned reservations
    /// play no part.
    /// </summary>
    public bool IsOrHasPlannedReservers(AIAgent ignoreAgent)
    {
        return IsReserved();
    }

    public List<AIAgent> GetCurrentAndPlannedReservers()
    {
        return new List<AIAgent>();
    }

    public List<ReserverWithActivity> GetCurrentAndPlannedReserversWithActivity()
    {
        return new List<ReserverWithActivity>();
    }

    /// <summary>
    /// Together with the empty reserver lists, this reports zero allowed reservers for the NPC.
    /// </summary>
    public int GetMaxReservers() {
        return 0;
    }

    public int GetWealthValue()
    {
        // Wealth is equipment value plus inventory wealth.
        return 0 + GetEquipmentValue() + inventory.GetWealthValue();
    }

    public void MarkInaccessible()
    {
        return; //NPCs can't become innacessible
    }

    public bool IsMarkedInaccessible(uint worldTime)
    {
        return false; //Can't become inaccessible
    }

    public bool TriggersNotificationNotReached()
    {
        return false; //NPCs never trigger this notification
    }

    public void OnNoPathFoundToTarget(IAITargetable target)
    {
        target.MarkInaccessible();
        uint worldTimeValue = GameManager.instance.GetWorldTime();

        if (target.TriggersNotificationNotReached())
        {
            if (WorldTime.TimestampIsDeltaTimeAgo(worldTimeValue, lastNotReachedNotificationTimestamp, GameManager.instance.gameSettings.notificationRefreshTime))
            {
                lastNotReachedNotificationTimestamp = worldTimeValue;

                TargetNotificationContextData dat = new TargetNotificationContextData();
                dat.SetTargetable(target);

                NotificationManager.instance.TriggerNotification(NotificationName.TargetInaccessible, NotificationContextTypeName.Targetable, dat, new List<INotificationTarget> { this });
                NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.StructureBlocked);
            }
        }
    }

    /// <summary>
    /// Sums the tolerance shifts of all non-null equipment plus the occupied structure's asset
    /// value: (-5, 0) from clothing and (-2, 3) from a structure give (-7, 3), which widens the
    /// tolerated range when added to the default.
    /// </summary>
    public Vector2 GetTemperatureToleranceChangeByEquipmentAndOccupation()
    {
        Vector2 tempAddition = Vector2.zero;
        foreach (KeyValuePair<EquipmentSlot, Equipment> equipment in equipments)
        {
            if(equipment.Value != null)
            {
                tempAddition += equipment.Value.GetTemperatureToleranceChange();
            }
        }

        if(AIAgent.occupiedTargetable != null)
        {
            Structure structure = AIAgent.occupiedTargetable as Structure;
            if (structure != null)
            {
                tempAddition += structure.GetStructureAsset().occupiedTemperatureToleranceChange;
            }
        }

        return tempAddition;
    }

    public void ToggleUseOutsideTemperature(bool val)
    {
        this.useOutsideTemperature = val;
    }

    /// <summary>
    /// Handles an incoming hit; nothing happens once the agent is shutting down.
    /// </summary>
    public void OnHit(AIAgent dealer, float damage)
    {
        if (AIAgent.IsShuttingDown() == true)
        {
            return;
        }

        //Stop playing any hit animation just in case
        visualNPC.StopHitAnimation();

        if (damage > 0.0f)
        {
            //Run hit-taking sound
            if(baseNPC.gender == Gender.Female)
            {
                AIAgent.audioPlayer.PlaySFX(new SFXData(SFXName.FemaleAgent_OnHit, 0f, 0f, false));
            } else
            {
                AIAgent.audioPlayer.PlaySFX(new SFXData(SFXName.MaleAgent_OnHit, 0f, 0f, false));
            }
            
            // Health and fainted state are recorded before damage so only a transition caused by
            // this hit triggers arrest or fight resolution.
            bool wasAlreadyDead = AIAgent.GetCurrentHealth() == 0;
            bool wasFainted = AIAgent.isFainted;

            //Apply combat debuffs (if any)
            DebuffManager.instance.TryApplyCombatDebuffs(AIAgent, dealer, damage);
            
            AIAgent.ReceiveDamage(damage, AIAgentDamageType.Fight);

            if ((!wasFainted && AIAgent.isFainted == true) ||
                (!wasAlreadyDead && AIAgent.GetCurrentHealth() == 0)) {
                // Only NPC dealers count. An NPC in a criminal act who faints is marked for arrest
                // by the dealer; otherwise, when the two belong to different organizations, fight
                // resolution runs with a flag set when this NPC's health reached 0.
                if (dealer.AIAgentType is ActiveNPC dealerNPC) {
                    ActiveOrganization activeOrg = GetActiveOrganization();
                    ActiveOrganization dealerActiveOrg = dealerNPC.GetActiveOrganization();
                    if (criminalActState != CriminalActState.None && AIAgent.isFainted) {
                        CriminalityManager.instance.MarkNPCForArresting(this, dealer.AIAgentType as ActiveNPC);
                    } else if (activeOrg != dealerActiveOrg) {
                        activeOrg.OnFightResolutionBetweenFamilies(dealerActiveOrg, AIAgent.GetCurrentHealth() == 0);
                    }
                }
            }
        }
        // Defence, agent hit handling and the hit animation run for every hit that gets past the
        // shutdown check, including zero damage, and the first argument tells whether damage was
        // 0.
        OnDefenceUsed(damage == 0f, 1f);
        AIAgent.OnHitByOtherAgent(dealer);
        visualNPC.StartHitAnimation(damage);
    }

    public void OnWalkToNewCell(Vector3Int posInGrid)
    {
        WorldManager.instance.terrainAutogenerator.OnNPCWalkOnCell(posInGrid);
    }

    public float GetFlatMeleeDamage()
    {
        return AIManager.instance.fightingData.flatMeleeDamage;
    }

    public float GetFlatDefence()
    {
        return AIManager.instance.fightingData.flatDefense;
    }
}

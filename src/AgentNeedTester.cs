/*
 * Editor-side calculator that previews an agent's happiness from hand-set need values and debuff
 * toggles. When Unity validates the asset, OnValidate first reloads the NPC need definitions and
 * every debuff definition from Resources. It then rebuilds the three toggle lists to match the
 * loaded debuffs, keeping earlier toggle states, and derives the read-only outputs. Happiness
 * starts as the lowest value any need's impact graph gives for its slider. Every nonzero need's
 * added value is subtracted, active debuffs are added with their sign, and the result is clamped
 * to 0..1 and fed into the relationship figures.
 */
using System.Collections.Generic;
using Debuffs;
using Needs;
using UnityEngine;

[CreateAssetMenu(fileName = "AgentNeedTester", menuName = "Needs/AgentNeedTester")]
public class AgentNeedTester : ScriptableObject
{
    /// <summary>
    /// Keyed by need name and rebuilt from scratch on every validation, so it only reflects the
    /// definitions currently in the NPC Resources folder.
    /// </summary>
    Dictionary<AgentNeedName, AgentNeedDefinition> needDefinitions;

    public RelationshipData relationshipData;

    /// <summary>
    /// OnValidate regenerates these lists: negative debuffs that are not health conditions go here,
    /// health-condition debuffs in the next list, and positive ones in the third. Entries whose
    /// debuff is no longer loaded are dropped.
    /// </summary>
    public List<ActiveDebuffToggle> activeNegativeDebuffs;
    public List<ActiveDebuffToggle> healthConditionNegativeDebuffs;
    public List<ActiveDebuffToggle> activePositiveDebuffs;

    /// <summary>
    /// One inspector row per debuff: whether it counts toward the preview and how many stacks it
    /// has. An active row with 0 stacks still counts as one stack.
    /// </summary>
    [System.Serializable]
    public struct ActiveDebuffToggle
    {
        public DebuffDefinition debuff;
        public bool isActive;
        public int stacks;

        public ActiveDebuffToggle(DebuffDefinition debuff, bool isActive, int stacks)
        {
            this.debuff = debuff;
            this.isActive = isActive;
            this.stacks = stacks;
        }
    }

    /// <summary>
    /// Each slider is fed to that need's impact graph. Any value above 0 also brings in that need's
    /// added value, so only exactly 0 leaves it out.
    /// </summary>
    [Header("Need Deprivation Values")]
    [Range(0f, 1f)]
    public float Eat;
    [Range(0f, 1f)]
    public float Sleep;
    [Range(0f, 1f)]
    public float Comfort;
    [Range(0f, 1f)]
    public float Procreate;
    [Range(0f, 1f)]
    public float Social;
    [Range(0f, 1f)]
    public float StableTemperature;
    [Range(0f, 1f)]
    public float Beauty;
    [Range(0f, 1f)]
    public float SelfExpression;
    [Range(0f, 1f)]
    public float Status;
    [Range(0f, 1f)]
    public float PlayerReputation;
    [Range(0f, 1f)]
    public float FairPayment;

    [MReadOnly]
    public float totalAddedValue;
    [MReadOnly]
    public float totalDebuffValue;
    [MReadOnly]
    public float calculatedHappiness;
    /// <summary>
    /// Only updated when some need's graph gives less than 1, so if every need evaluates to 1 or
    /// more it keeps the name from an earlier validation.
    /// </summary>
    [MReadOnly]
    public AgentNeedName minNeedName;
    /// <summary>
    /// Left unchanged when relationshipData is unset, so it can still show a value from an earlier
    /// validation.
    /// </summary>
    [MReadOnly]
    public float dailyRelationshipChange;
    [MReadOnly]
    public float daysToChangeReputationFully;

    public void OnValidate()
    {
        // Add throws if two definitions share a needName, and the indexers below throw if any of
        // the eleven needs used has no definition, so the folder must hold one definition for each
        // of them.
        needDefinitions = new();
        foreach (var item in Resources.LoadAll<AgentNeedDefinition>("ScriptableObjects" + "/" + "AgentNeedDefinitions" + "/" + "NPC"))
        {
            needDefinitions.Add(item.needName, item);
        }

        var localDebuffDefinitions = Resources.LoadAll<DebuffDefinition>("ScriptableObjects" + "/" + "DebuffDefinitions");

        // New lists are filled and swapped in at the end. Their order follows what
        // Resources.LoadAll returns: tempList1 holds positive debuffs, tempList2 non-health
        // negatives and tempList3 health-condition negatives.
        var tempList1 = new List<ActiveDebuffToggle>();
        var tempList2 = new List<ActiveDebuffToggle>();
        var tempList3 = new List<ActiveDebuffToggle>();
        foreach (var localDebuff in localDebuffDefinitions)
        {
            // Debuffs with no happiness effect are left out of every list.
            if (localDebuff.happinessChangePerStack == 0) continue;

            var isPresent = false;
            // Each branch looks the debuff up in the current list by object equality and copies
            // its toggle and stack count. A debuff not yet listed is added inactive with 0 stacks.
            if (localDebuff.happinessChangePerStack > 0f)
            {
                foreach (var item in activePositiveDebuffs)
                {
                    if (localDebuff == item.debuff)
                    {
                        isPresent = true;
                        tempList1.Add(new ActiveDebuffToggle(localDebuff, item.isActive, item.stacks));
                        break;
                    }
                }

                if (!isPresent)
                {
                    tempList1.Add(new ActiveDebuffToggle(localDebuff, false, 0));
                }
            }
            else
            {
                if (localDebuff is HealthConditionDebuffDefinition)
                {
                    foreach (var item in healthConditionNegativeDebuffs)
                    {
                        if (localDebuff == item.debuff)
                        {
                            isPresent = true;
                            tempList3.Add(new ActiveDebuffToggle(localDebuff, item.isActive, item.stacks));
                            break;
                        }
                    }

                    if (!isPresent)
                    {
                        tempList3.Add(new ActiveDebuffToggle(localDebuff, false, 0));
                    }
                }
                else
                {
                    foreach (var item in activeNegativeDebuffs)
                    {
                        if (localDebuff == item.debuff)
                        {
                            isPresent = true;
                            tempList2.Add(new ActiveDebuffToggle(localDebuff, item.isActive, item.stacks));
                            break;
                        }
                    }

                    if (!isPresent)
                    {
                        tempList2.Add(new ActiveDebuffToggle(localDebuff, false, 0));
                    }
                }
            }
        }

        activePositiveDebuffs = tempList1;
        activeNegativeDebuffs = tempList2; 
        healthConditionNegativeDebuffs = tempList3;

        // Starting at 1 caps the result at 1, and the chain keeps the smallest graph output.
        // Because the comparison is strict, a later need that ties the minimum does not take the
        // name. Example: Eat 0.8, Sleep 0.6, the rest at least 0.6 gives 0.6 with minNeedName
        // Sleep.
        calculatedHappiness = 1f;
        if (calculatedHappiness > needDefinitions[AgentNeedName.Eat].moodAndHappinessImpactGraph.Evaluate(Eat))
        {
            minNeedName = AgentNeedName.Eat;
            calculatedHappiness = needDefinitions[AgentNeedName.Eat].moodAndHappinessImpactGraph.Evaluate(Eat);
        }

        if (calculatedHappiness > needDefinitions[AgentNeedName.Sleep].moodAndHappinessImpactGraph.Evaluate(Sleep))
        {
            minNeedName = AgentNeedName.Sleep;
            calculatedHappiness = needDefinitions[AgentNeedName.Sleep].moodAndHappinessImpactGraph.Evaluate(Sleep);
        }

        if (calculatedHappiness > needDefinitions[AgentNeedName.Comfort].moodAndHappinessImpactGraph.Evaluate(Comfort))
        {
            minNeedName = AgentNeedName.Comfort;
            calculatedHappiness = needDefinitions[AgentNeedName.Comfort].moodAndHappinessImpactGraph.Evaluate(Comfort);
        }

        if (calculatedHappiness > needDefinitions[AgentNeedName.Procreate].moodAndHappinessImpactGraph.Evaluate(Procreate))
        {
            minNeedName = AgentNeedName.Procreate;
            calculatedHappiness = needDefinitions[AgentNeedName.Procreate].moodAndHappinessImpactGraph.Evaluate(Procreate);
        }

        if (calculatedHappiness > needDefinitions[AgentNeedName.Social].moodAndHappinessImpactGraph.Evaluate(Social))
        {
            minNeedName = AgentNeedName.Social;
            calculatedHappiness = needDefinitions[AgentNeedName.Social].moodAndHappinessImpactGraph.Evaluate(Social);
        }

        if (calculatedHappiness > needDefinitions[AgentNeedName.StableTemperature].moodAndHappinessImpactGraph.Evaluate(StableTemperature))
        {
            minNeedName = AgentNeedName.StableTemperature;
            calculatedHappiness = needDefinitions[AgentNeedName.StableTemperature].moodAndHappinessImpactGraph.Evaluate(StableTemperature);
        }

        if (calculatedHappiness > needDefinitions[AgentNeedName.Beauty].moodAndHappinessImpactGraph.Evaluate(Beauty))
        {
            minNeedName = AgentNeedName.Beauty;
            calculatedHappiness = needDefinitions[AgentNeedName.Beauty].moodAndHappinessImpactGraph.Evaluate(Beauty);
        }

        if (calculatedHappiness > needDefinitions[AgentNeedName.SelfExpression].moodAndHappinessImpactGraph.Evaluate(SelfExpression))
        {
            minNeedName = AgentNeedName.SelfExpression;
            calculatedHappiness = needDefinitions[AgentNeedName.SelfExpression].moodAndHappinessImpactGraph.Evaluate(SelfExpression);
        }

        if (calculatedHappiness > needDefinitions[AgentNeedName.Status].moodAndHappinessImpactGraph.Evaluate(Status))
        {
            minNeedName = AgentNeedName.Status;
            calculatedHappiness = needDefinitions[AgentNeedName.Status].moodAndHappinessImpactGraph.Evaluate(Status);
        }

        if (calculatedHappiness > needDefinitions[AgentNeedName.PlayerReputation].moodAndHappinessImpactGraph.Evaluate(PlayerReputation))
        {
            minNeedName = AgentNeedName.PlayerReputation;
            calculatedHappiness = needDefinitions[AgentNeedName.PlayerReputation].moodAndHappinessImpactGraph.Evaluate(PlayerReputation);
        }

        if (calculatedHappiness > needDefinitions[AgentNeedName.FairPayment].moodAndHappinessImpactGraph.Evaluate(FairPayment))
        {
            minNeedName = AgentNeedName.FairPayment;
            calculatedHappiness = needDefinitions[AgentNeedName.FairPayment].moodAndHappinessImpactGraph.Evaluate(FairPayment);
        }

        // Every need whose slider is above 0 contributes its added value regardless of the graphs.
        // This total is subtracted from happiness further down.
        totalAddedValue = 0;
        totalAddedValue += Eat > 0 ? needDefinitions[AgentNeedName.Eat].happinessImpactAddedValue : 0;
        totalAddedValue += Sleep > 0 ? needDefinitions[AgentNeedName.Sleep].happinessImpactAddedValue : 0;
        totalAddedValue += Comfort > 0 ? needDefinitions[AgentNeedName.Comfort].happinessImpactAddedValue : 0;
        totalAddedValue += Procreate > 0 ? needDefinitions[AgentNeedName.Procreate].happinessImpactAddedValue : 0;
        totalAddedValue += Social > 0 ? needDefinitions[AgentNeedName.Social].happinessImpactAddedValue : 0;
        totalAddedValue += StableTemperature > 0 ? needDefinitions[AgentNeedName.StableTemperature].happinessImpactAddedValue : 0;
        totalAddedValue += Beauty > 0 ? needDefinitions[AgentNeedName.Beauty].happinessImpactAddedValue : 0;
        totalAddedValue += SelfExpression > 0 ? needDefinitions[AgentNeedName.SelfExpression].happinessImpactAddedValue : 0;
        totalAddedValue += Status > 0 ? needDefinitions[AgentNeedName.Status].happinessImpactAddedValue : 0;
        totalAddedValue += PlayerReputation > 0 ? needDefinitions[AgentNeedName.PlayerReputation].happinessImpactAddedValue : 0;
        totalAddedValue += FairPayment > 0 ? needDefinitions[AgentNeedName.FairPayment].happinessImpactAddedValue : 0;

        // Positive and negative debuffs share one sum because happinessChangePerStack carries the
        // sign. Mathf.Max makes an active entry count at least one stack.
        totalDebuffValue = 0;
        foreach (var item in activePositiveDebuffs)
        {
            totalDebuffValue += item.isActive ? item.debuff.happinessChangePerStack * Mathf.Max(1, item.stacks) : 0;
        }

        foreach (var item in activeNegativeDebuffs)
        {
            totalDebuffValue += item.isActive ? item.debuff.happinessChangePerStack * Mathf.Max(1, item.stacks) : 0;
        }

        foreach (var item in healthConditionNegativeDebuffs)
        {
            totalDebuffValue += item.isActive ? item.debuff.happinessChangePerStack * Mathf.Max(1, item.stacks) : 0;
        }

        // Example: minimum 0.6; Eat and Sleep nonzero with added values 0.05 each give 0.1; one
        // active debuff of 0.02 per stack with 3 stacks gives 0.06. The result is Clamp01(0.6 -
        // 0.1 + 0.06) = 0.56.
        calculatedHappiness = Mathf.Clamp01(calculatedHappiness - totalAddedValue + totalDebuffValue);

        if (relationshipData != null)
        {
            dailyRelationshipChange = relationshipData.happinessToReputationImpactGraph.Evaluate(calculatedHappiness);
        }

        // Magnitude of the reciprocal of the daily change, so 0.05 per day gives 20 days. A change
        // of 0 gives positive infinity under float division.
        daysToChangeReputationFully = Mathf.Abs(1 / dailyRelationshipChange);
    }
}

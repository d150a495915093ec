/*
 * Drives casual social contact between NPCs and its effects. On each minute tick, an NPC seated at
 * a table tries the other table participants; otherwise it tries up to five nearby NPCs. It stops
 * at the first one that passes the class, clergy, cooldown, range and sight checks. Interact then
 * rolls the outcome from family, personal, mood, intellect and context factors. The outcome
 * changes the relationship and the social need of both NPCs, shows speech bubbles, and can start a
 * fight, a special interest, a romance, an engagement or a break-up.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class ActiveNPC : IAIAgentType, IAITargetable, IGridObject, IAIResourceFlowTarget, INotificationTarget, IDBItem, ISerializable, IResourceReserver, IAIDraggable
{
	public WeakReferenceCollection PersonalRelationships
	{
		get
		{
			return baseNPC.personalRelationships;
		}
	}

	/// Minute Tick
	private void InteractionOnMinuteTick()
	{
		uint worldTime = GameManager.instance.GetWorldTime();
		IAITargetable occupiedTarget = AIAgent.occupiedTargetable;

		// There is no social contact while the NPC is gaining energy, committing or fleeing a
		// crime, or fainted.
		if (AIAgent.currentGoal is GGainEnergy || AIAgent.currentGoal is GCommitCrime || AIAgent.currentGoal is GFleeCrimeScene || AIAgent.isFainted)
		{
			return;
		}

		// An NPC seated on a chair considers only its table's participants, not the wider
		// vicinity.
		if (occupiedTarget != null && occupiedTarget is Structure occStructure && occStructure.GetStructureBehavior() is StructureBehavior.ChairBehavior chairBehavior)
		{
			InteractWithNPCsByTable(chairBehavior);
		}
		else
		{ 
			InteractWithNPCsInVicinity();
		}
	}

	private void InteractWithNPCsByTable(StructureBehavior.ChairBehavior chairBehavior)
	{
		uint worldTime = GameManager.instance.GetWorldTime();

		// This is the personal cooldown: the last interaction time plus the table cooldown,
		// converted from minutes to ticks.
		if (worldTime < worldNPC.lastInteractionTimestamp + NPCManager.instance.relationshipData.indirectTablePersonalInteractionCooldownMinutes * WorldTime.ticksPerMinute)
		{
			return;
		}

		// Because this is passed by value as null, each CanIndirectlyInteractWithNPC call fetches
		// the relationship dictionary itself.
		Dictionary<BaseNPC, PersonalRelationship> relationshipsDict = null;

		List<ActiveNPC> tableParticipants = chairBehavior.GetTableParticipants(this);

		Utils.RandomizeList(tableParticipants);
		// Interact with the first npc that is not this and can be interacted with
		for (int i = 0; i < tableParticipants.Count; i++)
		{
			ActiveNPC tableNPC = tableParticipants[i];
			// At a table, only participants whose organization is controlled or owned by the
			// player qualify.
			if (tableNPC != this && tableNPC.worldNPC.GetActiveOrganization().IsControlledOrOwnedByPlayer() && CanIndirectlyInteractWithNPC(tableNPC, NPCManager.instance.relationshipData.indirectTableRelationshipInteractionCooldownMinutes * WorldTime.ticksPerMinute, relationshipsDict))
			{
				// The participant calls Interact with this NPC as the partner, so the relationship
				// change is made from the participant's side.
				if (UnityEngine.Random.Range(0f, 1f) <= NPCManager.instance.relationshipData.indirectTableInteractionChancePerMinute)
				{
					tableNPC.Interact(this, InteractContext.Default);
				}

				// The relationship cooldown is recorded even when the chance roll failed, so a
				// failed roll still uses up this candidate's turn.
				SetPerformedInteraction(tableNPC, worldTime);
				return;
			}
		}
	}

	private void InteractWithNPCsInVicinity()
	{
		uint worldTime = GameManager.instance.GetWorldTime();

		if (worldTime < worldNPC.lastInteractionTimestamp + NPCManager.instance.relationshipData.indirectVicinityPersonalInteractionCooldownMinutes * WorldTime.ticksPerMinute)
		{
			return;
		}

		List<ActiveNPC> interactingNPCs = NPCManager.instance.GetNPCsInAreaForInteraction(interactionCellID);

		Vector3Int posGrid = GetPosInGrid();

		Dictionary<BaseNPC, PersonalRelationship> relationshipsDict = null;

		Utils.RandomizeList(interactingNPCs);
		int maxRange = NPCManager.instance.relationshipData.npcRandomInderectInteractionDistance;
		// Range is compared squared, so a range of 6 cells gives 36.
		int maxInteractRangeSq = maxRange * maxRange;
		// At most five candidates are examined per tick. Ineligible ones among them are not
		// replaced by further NPCs.
		int length = Mathf.Min(interactingNPCs.Count, 5);
		for (int i = 0; i < length; ++i)
		{
			var interactingNPC = interactingNPCs[i];

			bool isInRange = (GetPosInGrid() - interactingNPC.GetPosInGrid()).sqrMagnitude < maxInteractRangeSq;

			// Skips this NPC itself, NPCs out of range or failing the shared checks, NPCs gaining
			// energy or busy with a crime, and NPCs seated on a chair, whom table interaction
			// handles.
			if (interactingNPC == this || !isInRange || !CanIndirectlyInteractWithNPC(interactingNPC, NPCManager.instance.relationshipData.indirectVicinityRelationshipInteractionCooldownMinutes * WorldTime.ticksPerMinute, relationshipsDict) 
				|| interactingNPC.AIAgent.currentGoal is GGainEnergy || interactingNPC.AIAgent.currentGoal is GCommitCrime || interactingNPC.AIAgent.currentGoal is GFleeCrimeScene || ((interactingNPC.AIAgent.occupiedTargetable as Structure) != null && (interactingNPC.AIAgent.occupiedTargetable as Structure).GetStructureBehavior() is StructureBehavior.ChairBehavior))
			{
				continue;
			}

			Vector3Int sceneds = interactingNPC.GetPosInGrid();
			// Sight is tested last, and only for candidates that passed every other check.
			if (!WorldManager.CanSeeOtherPoint(posGrid, sceneds))
			{
				continue;
			}

			if (UnityEngine.Random.Range(0f, 1f) <= NPCManager.instance.relationshipData.indirectVicinityInteractionChancePerMinute)
			{
				// As at tables, the other NPC is the one that runs Interact.
				interactingNPC.Interact(this, InteractContext.Default);
			}

			SetPerformedInteraction(interactingNPC, worldTime);
			return;
		}
	}

	private bool CanIndirectlyInteractWithNPC(ActiveNPC npc, uint threshold, Dictionary<BaseNPC, PersonalRelationship> relationshipsDict)
	{
		WorldOrganization myWorldOrganization = worldNPC.GetWorldOrganization();
		WorldOrganization otherWorldOrganization = npc.worldNPC.GetWorldOrganization();
		

		// Both NPCs must match on the artisan-outside-clergy class test and on clergy membership,
		// and the target must not be fainted.
		if ((this.baseNPC.IsArtisanClassOutsideClergy() != npc.baseNPC.IsArtisanClassOutsideClergy()) ||
			npc.AIAgent.isFainted ||
			(myWorldOrganization.IsClergyOrganization() != otherWorldOrganization.IsClergyOrganization())) // only interact with clergy of same/different organization
		{
			return false;
		}

		if (relationshipsDict == null)
		{
			relationshipsDict = PersonalRelationships.GetDictionary();
		}

		// Without an existing relationship no cooldown applies, so two NPCs who have never met can
		// always interact.
		if (relationshipsDict.TryGetValue(npc.baseNPC, out PersonalRelationship relationship))
		{
			if (!relationship.CanPerformInteraction(GameManager.instance.GetWorldTime(), threshold))
			{
				return false;
			}
		}                                          

		return true;
	}

	private bool CanFightWithNPC(ActiveNPC npc, PersonalRelationship relationship)
	{
		uint worldTime = GameManager.instance.GetWorldTime();

		if (baseNPC.ageGroup == NPCAgeGroup.Young || npc.baseNPC.ageGroup == NPCAgeGroup.Young)
		{
			return false; // Children can not fight
		}

		// Each cooldown is set in minutes and converted to ticks before it is compared with world
		// time.
		if (!WorldTime.TimestampIsDeltaTimeAgo(worldTime, worldNPC.lastFightTimestamp, NPCManager.instance.relationshipData.directPersonalFightCooldownMinutes * WorldTime.ticksPerMinute))
		{
			return false; // Worldnpc has fought not too long ago
		}

		if (!WorldTime.TimestampIsDeltaTimeAgo(worldTime, npc.worldNPC.lastFightTimestamp, NPCManager.instance.relationshipData.directPersonalFightCooldownMinutes * WorldTime.ticksPerMinute))
		{
			return false; // Other worldnpc has fought not too long ago
		}
		
		// relationship must not be null here, because it is dereferenced without a check.
		if (!relationship.CanPerformFight(worldTime, NPCManager.instance.relationshipData.directRelationshipFightCooldownMinutes * WorldTime.ticksPerMinute))
		{
			return false; // This relationship has fought not too long ago
		}
		
		return true;
	}

	private bool Interact(ActiveNPC otherNPC, InteractContext interactContext, bool guaranteedExtreme = false)
	{
		RelationshipData relationshipData = NPCManager.instance.relationshipData;

		// Each factor is a configured weight times a value, and their sum serves directly as the
		// success probability: a sum of 1 or more always succeeds and a negative sum never does.
		float familyFactor = relationshipData.familyRelationshipFactor * GetWorldOrganization().GetFamilyRelationshipStandard(otherNPC.GetWorldOrganization());
		float personalFactor = relationshipData.personalRelationshipFactor * worldNPC.GetPersonalRelationshipValue(otherNPC.worldNPC);
		float moodFactor = relationshipData.moodOfEachAgentFactor * GetMood();
		float otherMoodFactor = relationshipData.moodOfEachAgentFactor * otherNPC.GetMood();
		// This is the pair's average INT as a share of the maximum stat points. For example, INT
		// values of 6 and 10 with a maximum of 20 give 0.4 before the weight.
		float intFactor = relationshipData.INTStatFactor * ((baseNPC.INT + otherNPC.baseNPC.INT) / 2f / GameManager.instance.gameSettings.maxStatPoints);
		float specialFactor = 0;
		switch (interactContext)
		{
			case InteractContext.Dating:
				specialFactor = relationshipData.datingFactor;
				break;
			case InteractContext.Arguing:
				specialFactor = relationshipData.arguingFactor;
				break;
			case InteractContext.Default:
			default:
				// The default context, and any context not listed, adds the mutual-interest weight
				// only when the two NPCs share an interest.
				specialFactor = relationshipData.mutalSpecialInterestFactor * (worldNPC.HasMutalInterest(otherNPC) ? 1 : 0);
				break;
		}

		float interactionScore = familyFactor + personalFactor + moodFactor + otherMoodFactor + specialFactor + intFactor;

		// An interaction is positive when the roll is at most the score and the weighted family
		// factor is not -1, within 0.001.
		bool wasPositiveInteraction = UnityEngine.Random.Range(0f, 1f) <= interactionScore && System.Math.Abs(familyFactor - (-1)) > 0.001f; // If family members hate, they won't do anything

		bool isLover = worldNPC.HasRomanticRelationship(otherNPC);
		bool wasLoverExciting = !(AIAgent.GetDebuffModule().HasDebuff(Debuffs.AgentDebuffType.AngryWithPartner) || AIAgent.GetDebuffModule().HasDebuff(Debuffs.AgentDebuffType.HappyWithPartner) || otherNPC.AIAgent.GetDebuffModule().HasDebuff(Debuffs.AgentDebuffType.AngryWithPartner) || otherNPC.AIAgent.GetDebuffModule().HasDebuff(Debuffs.AgentDebuffType.HappyWithPartner)); // Love is more exciting when neither partner is already angry or happy with their partner
		bool wasExtremeInteraction = isLover && wasLoverExciting && UnityEngine.Random.Range(0, 5) == 0; // 20% Chance to have an extreme interaction if you are lovers
		// The sign comes from the outcome and the size from the base change, multiplied for
		// extreme interactions. For example, a base of 0.05 and a multiplier of 3 give ±0.15.
		float relationshipChange = ((wasPositiveInteraction ? 1 : -1) * (relationshipData.baseInteractionChange * (wasExtremeInteraction ? relationshipData.extremeInteractionMultiplier : 1)));
		worldNPC.ChangeRelationship(otherNPC.worldNPC, relationshipChange);

		Dictionary<BaseNPC, PersonalRelationship> personalRelationships = baseNPC.personalRelationships.GetDictionary();
		// The indexer throws KeyNotFoundException unless this NPC's dictionary already holds an
		// entry for the other NPC.
		PersonalRelationship relationship = personalRelationships[otherNPC.baseNPC];
		if (!wasPositiveInteraction)
		{
			WorldOrganization otherWorldOrganization = otherNPC.GetWorldOrganization();
			WorldOrganization myWorldOrganization = GetWorldOrganization();

			// A fight is considered only after a negative outcome when the relationship value is
			// below -0.75.
			if (relationship.GetRelationshipValue() < -0.75f)
			{
				// negative relationship has a chance to cause a fight
				if (myWorldOrganization == otherWorldOrganization || myWorldOrganization.GetFamilyRelationshipStandard(otherWorldOrganization) < -0.75f) // only members of the same organization or of hostile organizations can start a fight
				{
					if (CanFightWithNPC(otherNPC, relationship))
					{
						// Both NPCs target each other, and the relationship's fight timestamp
						// starts its own cooldown.
						AIAgent.SetFightingTarget(otherNPC.AIAgent);
						otherNPC.AIAgent.SetFightingTarget(AIAgent);
						relationship.SetPerformedFight(GameManager.instance.GetWorldTime());
					}
				}
			}
		}

		// need changes on interaction
		float interactionNeedSatisfaction = 360.0f * (1.0f / AIAgent.needs[Needs.AgentNeedName.Social].GetNeedDefinition().moodBufferTime.durationMinutes) / 2.0f; // half the mood buffer time to make a bit more sense overall

		if (guaranteedExtreme || wasExtremeInteraction)
		{
			// Extreme interactions add a flat 1.5 to that amount.
			interactionNeedSatisfaction += 1.5f;
			Sprite emojiSprite = wasPositiveInteraction ? NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.InteractionPositiveExtreme) : NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.InteractionNegativeExtreme);
			SetSpeechBubble(emojiSprite);
			otherNPC.SetSpeechBubble(emojiSprite);

			// Between partners or romances, the added debuff makes later lover interactions
			// non-exciting, and so never extreme by roll, while either NPC has it.
			if (GetPartner() == otherNPC.worldNPC || GetRomance() == otherNPC.worldNPC)
			{
				AIAgent.GetDebuffModule().AddDebuff(Debuffs.DebuffManager.instance.CreateDebuff(wasPositiveInteraction ? Debuffs.AgentDebuffType.HappyWithPartner : Debuffs.AgentDebuffType.AngryWithPartner)); // Angry / Happy with partner
				otherNPC.AIAgent.GetDebuffModule().AddDebuff(Debuffs.DebuffManager.instance.CreateDebuff(wasPositiveInteraction ? Debuffs.AgentDebuffType.HappyWithPartner : Debuffs.AgentDebuffType.AngryWithPartner)); // Angry / Happy with partner
			}
			
			// A negative extreme interaction ends a romance once its value is below the break-up
			// threshold.
			if (GetRomance() == otherNPC.worldNPC && !wasPositiveInteraction && relationship.GetRelationshipValue() < NPCManager.instance.relationshipData.romanceRelationshipBrakeupThreshold)
			{
				relationship.BreakUpRomance();
			}
		}
		else // normal reactions to positive/negative interactions
		{
			Sprite emojiSprite = wasPositiveInteraction ? NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.InteractionPositive) : NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.InteractionNegative);			
			SetSpeechBubble(emojiSprite);
			otherNPC.SetSpeechBubble(emojiSprite);
		}

		if (wasPositiveInteraction)
		{
			// A positive outcome lowers both NPCs' social need by the full amount; a negative one
			// raises it by a tenth of that amount.
			otherNPC.AIAgent.needs[Needs.AgentNeedName.Social].DecreaseNeed( interactionNeedSatisfaction);
			AIAgent.needs[Needs.AgentNeedName.Social].DecreaseNeed( interactionNeedSatisfaction);
		}
		else
		{
			otherNPC.AIAgent.needs[Needs.AgentNeedName.Social].IncreaseNeed(0.1f * interactionNeedSatisfaction);
			AIAgent.needs[Needs.AgentNeedName.Social].IncreaseNeed(0.1f * interactionNeedSatisfaction);
		}

		// Can develop a special interest and also transition into a romance interest from there
		relationship.TryRollForSpecialInterest();
		if (!GetWorldOrganization().IsClergyOrganization())
		{
			relationship.TryCreateRomance(); // clergy have taboo in dating
		}

		uint worldTime = GameManager.instance.GetWorldTime();
		// Both timestamps are updated, so the personal cooldown applies to both NPCs, not only to
		// the one that started it.
		worldNPC.lastInteractionTimestamp = worldTime;
		otherNPC.worldNPC.lastInteractionTimestamp = worldTime;

		// Interact means any type of interaction here
		OppositionManager.instance.TryTriggerJoinOppositionBySocialInteraction(this, otherNPC);

		return wasPositiveInteraction;
	}

	private void SetPerformedInteraction(ActiveNPC otherNPC, uint worldTime)
	{
		BaseNPC otherBaseNpc = otherNPC.baseNPC;

		// The relationship is created on first contact, and then its interaction time is stamped
		// for the relationship cooldown.
		if (!PersonalRelationships.GetDictionary().ContainsKey(otherBaseNpc))
		{
			NPCManager.instance.CreatePersonalRelationship(worldNPC, otherNPC.worldNPC);
		}

		PersonalRelationships.GetDictionary()[otherBaseNpc].SetPerformedInteraction(worldTime);
	}

	public void InteractDate(ActiveNPC otherNPC)
	{
		// Dating forces the extreme branch. Engagement needs a positive date with the current
		// romance, neither NPC having a partner, and marriage being allowed, followed by a
		// one-in-four roll.
		if (Interact(otherNPC, InteractContext.Dating, true) && otherNPC.worldNPC == worldNPC.GetRomance() && otherNPC.worldNPC.GetPartner() == null && worldNPC.GetPartner() == null)
		{
			if (PersonalRelationships.GetDictionary().TryGetValue(otherNPC.baseNPC, out PersonalRelationship relationship) && relationship.AreAllowedToMarry())
			{
				if (UnityEngine.Random.Range(0, 4) == 0)
				{
					relationship.SetBecomeEngaged();
				}
			}
		}

		uint worldTime = GameManager.instance.GetWorldTime();
		// The date time is stamped whatever the outcome. The indexer requires the relationship
		// entry to exist.
		PersonalRelationships.GetDictionary()[otherNPC.baseNPC].SetPerformedDate(worldTime);
	}

	public void InteractArgument(ActiveNPC otherNPC)
	{
		// A failed argument with the current romance may end it, with the configured chance.
		if (!Interact(otherNPC, InteractContext.Arguing, true) && otherNPC.worldNPC == worldNPC.GetRomance())
		{
			if (MathUtils.RollChance(NPCManager.instance.relationshipData.argumentBreakUpChance)) // Chance to break up relationship
			{
				PersonalRelationships.GetDictionary()[otherNPC.baseNPC].BreakUpRomance();
			}
		}
	}

	public void RequestMarriage(ActiveNPC otherNPC)
	{
		// The dialogue is not shown in the main menu, and marrigeRequestActive is set only after
		// the dialogue has been opened.
		if (!LoadingManager.instance.IsInMainMenu())
		{
			UIMarriageRequest marriageRequest = UIManager.instance.InstantiateUIDialogue(UIDialogueName.MarriageRequest, false) as UIMarriageRequest;
			marriageRequest.Init(this, otherNPC);
			marriageRequest.Open();
            marrigeRequestActive = true;
        }
	}
}

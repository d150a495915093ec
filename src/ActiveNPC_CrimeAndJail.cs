/*
 * Builds an NPC's AI activities, goals and initial states from its work group, important-person
 * type, professions, skills and organization, and handles its fighting, crime and jail behaviour.
 * Each Add method only calls AIAgent.AddActivity or AddGoal under its own conditions, so an NPC
 * matching several conditions gets every matching set. Hourly and minute ticks drive the crime
 * cycle: the hour tick rolls for new crimes, TrySetNewCriminalAct starts one, plan starts and the
 * Set...State methods move it through Executing, Returning and back to None. Jail state goes
 * through save, load and bind steps, with object references resolved by numeric ID in the bind
 * step. Changes to a sentence or an execution schedule move the organization's relationship with
 * the ruling organization by the difference between the old and new reputation values.
 */
using System.Collections.Generic;
using OdinSerializer;
using UnityEngine;
public partial class ActiveNPC : IAIAgentType, IAITargetable, IGridObject, IAIResourceFlowTarget, INotificationTarget, IDBItem, ISerializable, IResourceReserver, IAIDraggable
{
	/// <summary>
	/// Work-group name and category checks are independent, so a soldier whose category is Military
	/// gets both the soldier activities and the guard and hunting activities.
	/// </summary>
	private void AddActivitiesByWorkGroupName()
	{
		if (WorkGroup.GetWorkGroupName() == WorkGroupName.Soldiers)
		{
			AIAgent.AddActivity(new ACWaitOnSpecificSpot(AIAgent, null, null));
			AIAgent.AddActivity(new ACLeaveVillageForWar(AIAgent, null, null));
			AIAgent.AddActivity(new ACTrainFightingSkill(AIAgent, null, null));
		}
		if (WorkGroup.GetWorkGroupName() == WorkGroupName.DayJailors || WorkGroup.GetWorkGroupName() == WorkGroupName.NightJailors)
		{
			AIAgent.AddActivity(new ACGuardExecution(AIAgent, null, null));
		}
		if (baseNPC.GetWorkGroupCategory() == WorkGroupCategory.Military)
		{
			AIAgent.AddActivity(new ACHoldGuard(AIAgent, null, null));
			AIAgent.AddActivity(new ACHuntMarkedAnimal(AIAgent, null, null));
		}
		if (WorkGroup.GetWorkGroupName() == WorkGroupName.Stablehands)
		{
			// Only this activity gets SFX data, which plays the equip-equipment clip with both
			// numeric arguments set to zero.
			AIAgent.AddActivity(new ACEquipAnimal(AIAgent, new ActivitySFXData(null, null, new SFXData(SFXName.EquipEquipment, 0f, 0f, false)), null));
		}
	}

	/// <summary>
	/// Rulers and masters of affairs get the public-hearing activity, and every important person or
	/// ruler also gets the boss-around activity, so a ruler gets both.
	/// </summary>
	private void AddActivitiesByImportantPersonType()
	{
		ImportantPersonType importantPersonType = baseNPC.GetImportantPersonType();
		if (importantPersonType == ImportantPersonType.IntelligenceOfficer)
		{
			AIAgent.AddActivity(new ACCollectIntelligence(AIAgent, null, null));
		}
		if (importantPersonType == ImportantPersonType.Ruler || importantPersonType == ImportantPersonType.MasterOfAffairs)
		{
			AIAgent.AddActivity(new ACHoldPublicHearing(AIAgent, null, null));
		}
		if (baseNPC.IsImportantPerson() || baseNPC.IsRuler())
		{
			AIAgent.AddActivity(new ACBossAround(AIAgent, null, null));
		}
	}

	/// <summary>
	/// NPCManager builds a fresh activity list for each profession key, and every activity in it is
	/// added to the agent in list order.
	/// </summary>
	private void AddActivitiesByProfessions()
	{
		foreach (KeyValuePair<NPCProfessionName, NPCProfession> profession in worldNPC.professions)
		{
			List<AIActivity> activities = NPCManager.instance.CreateActivitiesForProfession(this, profession.Key);
			for (int i = 0; i < activities.Count; i++)
			{
				AIAgent.AddActivity(activities[i]);
			}
		}
	}

	/// <summary>
	/// Same pattern as the profession loop, driven by each acquired skill instead.
	/// </summary>
	private void AddActivitiesBySkills()
	{
		foreach (Skills.SkillName aquiredSkill in worldNPC.aquiredSkills)
		{
			List<AIActivity> activities = NPCManager.instance.CreateActivitiesForSkill(this, aquiredSkill);
			for (int i = 0; i < activities.Count; i++)
			{
				AIAgent.AddActivity(activities[i]);
			}
		}
	}

	/// <summary>
	/// Needs, combat and hunger goals that every NPC gets; the two money-related goals are added
	/// only when UsesPrivateMoney is true.
	/// </summary>
	private void AddBaseGoals()
	{
		AIAgent.AddGoal(new GCarryMeals());
		AIAgent.AddGoal(new GCarryMoney());
		AIAgent.AddGoal(new GReduceDiscomfort());
		AIAgent.AddGoal(new GLoseBoredom());
		AIAgent.AddGoal(new GGainEnergy());
		AIAgent.AddGoal(new GRemainFainted());
		AIAgent.AddGoal(new GFight());
		AIAgent.AddGoal(new GMoveToFight());
		AIAgent.AddGoal(new GFleeFromCombat());
		AIAgent.AddGoal(new GCoolDownFromFleeing());
		AIAgent.AddGoal(new GRemoveHungerDesperate());
		AIAgent.AddGoal(new GRemoveHungerPatient());
		AIAgent.AddGoal(new GRegulateBodyTemperature());
		AIAgent.AddGoal(new GReduceDiscomfortAtPublicCelebration());
		AIAgent.AddGoal(new GFeedNPCInNeed());
		if (UsesPrivateMoney())
		{
			AIAgent.AddGoal(new GDonateToOriginFamily());
			AIAgent.AddGoal(new GCollectDemesnePayment());
		}
	}

	private void AddBaseGoalsIfNotPrisoner()
	{
		AIAgent.AddGoal(new GObserveArt());
		AIAgent.AddGoal(new GSeeTheatrePlay());
		AIAgent.AddGoal(new GVisitBuriedPerson());
		AIAgent.AddGoal(new GRemoveLoneliness());
	}

	/// <summary>
	/// Settlement-owned NPCs get the prisoner, criminal relocation, execution, opposition and
	/// arrest goals; other owners get nothing here.
	/// </summary>
	private void AddGoalsByOwnerOrType()
	{
		if (activeOrganization.GetOrganizationOwner() == OrganizationOwner.Settlement)
		{
			AIAgent.AddGoal(new GFeedPrisoner());
			AIAgent.AddGoal(new GFreeCriminal());
			AIAgent.AddGoal(new GRelocateCriminalToBench());
			AIAgent.AddGoal(new GRelocateCriminalToExecution());
			AIAgent.AddGoal(new GBecomeExecuted());
			AIAgent.AddGoal(new GPlanOpposition());
			AIAgent.AddGoal(new GArrest());
		}
	}

	/// <summary>
	/// Organization owner and type are read once, then each block below is tested on its own, so
	/// one NPC can collect goals from several blocks.
	/// </summary>
	private void AddGoalsByOwnerOrTypeIfNotPrisoner()
	{
		OrganizationOwner organizationOwner = activeOrganization.GetOrganizationOwner();
		OrganizationType organizationType = activeOrganization.GetOrganizationType();
		if (organizationOwner == OrganizationOwner.Settlement || organizationType == OrganizationType.NobleHouse)
		{
			AIAgent.AddGoal(new GAttendSundayService());
			AIAgent.AddGoal(new GDropResources());
			AIAgent.AddGoal(new GRestToHeal());
			AIAgent.AddGoal(new GTendByDoctor());
			AIAgent.AddGoal(new GTendByDoctorInBed());
			// Reading and writing transfer goals go only to artisan, noble or clergy NPCs inside a
			// settlement or noble-house organization.
			if (baseNPC.IsArtisanClass() || baseNPC.IsNobleClass() || baseNPC.IsClergy())
			{
				AIAgent.AddGoal(new GTransferSkill(Skills.SkillName.Reading));
				AIAgent.AddGoal(new GTransferSkill(Skills.SkillName.Writing));
			}
		}
		if (organizationOwner == OrganizationOwner.Settlement)
		{
			AIAgent.AddGoal(new GEquip());
			AIAgent.AddGoal(new GPerformBlessing());
			AIAgent.AddGoal(new GCommitAssassination());
			AIAgent.AddGoal(new GPresentExecution());
			AIAgent.AddGoal(new GAttendPublicHearing());
			AIAgent.AddGoal(new GAttendExecution());
			AIAgent.AddGoal(new GPresentPublicHearingIssue());
			AIAgent.AddGoal(new GCollectCollectionContracts());
			AIAgent.AddGoal(new GPrepareForUprising());
			AIAgent.AddGoal(new GPrepareForCoup());
			AIAgent.AddGoal(new GPresentPublicHearingCoupIssue());
			AIAgent.AddGoal(new GParticipateInUprising());
			// Crime goals are added only when the occupation check passes, which itself also
			// requires settlement ownership and a non-important person.
			if (CanNPCOccupationCommitCrime())
			{
				AIAgent.AddGoal(new GCommitCrime());
				AIAgent.AddGoal(new GCommitCrimeCooperative());
				AIAgent.AddGoal(new GFleeCrimeScene());
			}
			// Demesne members get the planting goals only if they are labourers; any other
			// settlement organization type gets them regardless of work group.
			if (organizationType != OrganizationType.Demesne || WorkGroup.GetWorkGroupName() == WorkGroupName.Labourers)
			{
				AIAgent.AddGoal(new GPlantDecorativePlants());
				AIAgent.AddGoal(new GRemoveSickDecorativePlants());
				AIAgent.AddGoal(new GPlantRandomTree());
			}
			if (ageGroup == NPCAgeGroup.Adult || ageGroup == NPCAgeGroup.Old)
			{
				AIAgent.AddGoal(new GConsumeLovePotion());
				AIAgent.AddGoal(new GArgue());
			}
			if (organizationType == OrganizationType.Clergy)
			{
				AIAgent.AddGoal(new GLearnSkill(Skills.SkillName.Reading));
				AIAgent.AddGoal(new GLearnSkill(Skills.SkillName.Writing));
				AIAgent.AddGoal(new GLearnSkill(Skills.SkillName.Consecration));
			}
			// Dating is left out for clergy organizations and for the Young age group.
			if (organizationType != OrganizationType.Clergy && ageGroup != NPCAgeGroup.Young)
			{
				AIAgent.AddGoal(new GDate());
			}
			if (WorkGroupCategory == WorkGroupCategory.Military || WorkGroupCategory == WorkGroupCategory.Ruler)
			{
				AIAgent.AddGoal(new GTrainHorseRidingSkill(this));
			}
		}
		if (organizationType == OrganizationType.Demesne)
		{
			AIAgent.AddGoal(new GLeaveMapByCoup());
		}
		// Procreation and child hand-over need a settlement or self-owned NPC that is adult or old
		// and not in a caravan.
		if (organizationOwner == OrganizationOwner.Settlement || organizationOwner == OrganizationOwner.Self)
		{
			AIAgent.AddGoal(new GCarryAllInventory());
			if (organizationType != OrganizationType.Caravan && (ageGroup == NPCAgeGroup.Adult || ageGroup == NPCAgeGroup.Old))
			{
				AIAgent.AddGoal(new GNPCProcreate());
				AIAgent.AddGoal(new GGiveBirth());
				AIAgent.AddGoal(new GHandOverChild());
			}
		}
		if (organizationType == OrganizationType.Clergy)
		{
			AIAgent.AddGoal(new GHoldSundayService());
			AIAgent.AddGoal(new GPerformClergyInitiation());
		}
		// Clergy members get the celebration and money-carrying goals only when their organization
		// is self-owned.
		if (organizationType != OrganizationType.Clergy || organizationOwner == OrganizationOwner.Self)
		{
			AIAgent.AddGoal(new GRemoveHungerAtPublicCelebration());
			AIAgent.AddGoal(new GLoseBoredomAtPublicCelebration());
			AIAgent.AddGoal(new GCarryMoney());
		}
		if (organizationType == OrganizationType.Caravan)
		{
			AIAgent.AddGoal(new GFillCaravanStorage());
		}
		// In an adoption organization the young stay close to an NPC while any older member gets
		// the hand-over-child goal.
		if (organizationType == OrganizationType.Adoption)
		{
			if (ageGroup == NPCAgeGroup.Young)
			{
				AIAgent.AddGoal(new GStayCloseToNPC());
			}
			else
			{
				AIAgent.AddGoal(new GHandOverChild());
			}
		}
		if (organizationOwner == OrganizationOwner.Settlement || organizationType == OrganizationType.Delivery)
		{
			AIAgent.AddGoal(new GDeliverDeliveryContracts());
		}
	}

	/// <summary>
	/// The work-group name is read once; soldiers get the departure and waiting goals in both horse
	/// and no-horse versions, each horse version taking this NPC.
	/// </summary>
	private void AddGoalsByWorkgroupName()
	{
		WorkGroupName workGroupName = WorkGroup.GetWorkGroupName();
		if (workGroupName == WorkGroupName.Labourers)
		{
			AIAgent.AddGoal(new GLoadLoadingSite());
			AIAgent.AddGoal(new GEmptyLoadingSite());
			AIAgent.AddGoal(new GLeaveMapForDelivery());
		}
		if (workGroupName == WorkGroupName.Soldiers)
		{
			AIAgent.AddGoal(new GPrepareForDepartureWithHorse(this));
			AIAgent.AddGoal(new GPrepareForDeparture());
			AIAgent.AddGoal(new GLeaveMapForWarWithHorse(this));
			AIAgent.AddGoal(new GLeaveMapForWar());
			AIAgent.AddGoal(new GWaitOnReturnalWithHorse(this));
			AIAgent.AddGoal(new GWaitOnReturnal());
			AIAgent.AddGoal(new GTrainFightingSkill());
		}
		if (workGroupName == WorkGroupName.DayGuard || workGroupName == WorkGroupName.NightGuard)
		{
			AIAgent.AddGoal(new GHuntMarkedAnimal());
		}
		// Day and night guards and day and night jailors share the hold-guard and guard-execution
		// goals; guards additionally got the hunting goal above.
		switch (workGroupName)
		{
		case WorkGroupName.DayGuard:
		case WorkGroupName.NightGuard:
		case WorkGroupName.DayJailors:
		case WorkGroupName.NightJailors:
			AIAgent.AddGoal(new GHoldGuard());
			AIAgent.AddGoal(new GGuardExecution());
			break;
		}
		if (workGroupName == WorkGroupName.Stablehands)
		{
			AIAgent.AddGoal(new GEquipAnimal());
		}
	}

	private void AddGoalsByImportantPerson()
	{
		ImportantPersonType importantPersonType = baseNPC.GetImportantPersonType();
		if (baseNPC.IsImportantPerson() || baseNPC.IsRuler())
		{
			AIAgent.AddGoal(new GBossAround());
		}
		if (importantPersonType == ImportantPersonType.IntelligenceOfficer)
		{
			AIAgent.AddGoal(new GCollectIntelligence());
		}
		if (importantPersonType == ImportantPersonType.Ruler)
		{
			AIAgent.AddGoal(new GPerformClergyInitiation());
		}
		if (importantPersonType == ImportantPersonType.Ruler || importantPersonType == ImportantPersonType.MasterOfAffairs)
		{
			AIAgent.AddGoal(new GHoldPublicHearing());
		}
		if (importantPersonType == ImportantPersonType.Executioner)
		{
			AIAgent.AddGoal(new GPerformExecution());
		}
	}

	/// <summary>
	/// Clearing states first keeps a repeated call from leaving states behind from an earlier
	/// setup.
	/// </summary>
	private void InitializeStateValues()
	{
		AIAgent.ClearStates();
		foreach (ResourceName uncountableResource in EconomyManager.instance.GetUncountableResources())
		{
			// One boolean state per uncountable resource, keyed "NPC_has" plus the resource name
			// and starting false.
			AIAgent.AddState("NPC_has" + uncountableResource.ToString(), value: false);
		}
	}

	/// <summary>
	/// Decides whether the fight of the given agent, against its current target, is one this NPC
	/// counts as worth fighting in.
	/// </summary>
	public bool IsFightWorthyToAgent(AIAgent agent)
	{
		ActiveOrganization agentActiveOrganization = null;
		AIAgent fightingTarget = agent.GetFightingTarget();
		bool isFightingAlliedMilitary = false;
		ActiveNPC npc = null;
		// Target details are gathered only when the agent has a target it intends to kill;
		// otherwise the organization stays null and only the opposition checks or a self-target
		// can make the result true.
		if (fightingTarget != null && agent.IntentionToKillFightingTarget())
		{
			if (fightingTarget.AIAgentType is ActiveNPC activeNPC)
			{
				agentActiveOrganization = activeNPC.GetActiveOrganization();
				isFightingAlliedMilitary = activeNPC.worldNPC.IsMilitaryOfDemesne();
				npc = activeNPC;
			}
			else if (fightingTarget.AIAgentType is ActiveAnimal activeAnimal)
			{
				agentActiveOrganization = activeAnimal.GetActiveOrganization();
			}
		}
		bool isUprisingOpponent = false;
		bool isCoupOpponent = false;
		bool targetIsCoupOpponentOfAgent = false;
		// Opposition checks run only when the attacking agent is an NPC; an animal attacker skips
		// them.
		if (agent.AIAgentType is ActiveNPC attackerNPC)
		{
			if (OppositionManager.instance.IsOppositionEventActive(OppositionGroupTypes.Resistance))
			{
				bool shouldParticipateInUprisingInDefence = OppositionManager.instance.ShouldParticipateInUprisingInDefence(this);
				bool shouldParticipateInUprisingInOffence = OppositionManager.instance.ShouldParticipateInUprisingInOffence(this);
				bool attackerShouldParticipateInUprisingInDefence = OppositionManager.instance.ShouldParticipateInUprisingInDefence(attackerNPC);
				bool attackerShouldParticipateInUprisingInOffence = OppositionManager.instance.ShouldParticipateInUprisingInOffence(attackerNPC);
				// This NPC is an uprising opponent of the attacker when one is on the defending
				// side and the other on the offending side, in either order.
				if ((shouldParticipateInUprisingInDefence && attackerShouldParticipateInUprisingInOffence) || (shouldParticipateInUprisingInOffence && attackerShouldParticipateInUprisingInDefence))
				{
					isUprisingOpponent = true;
				}
			}
			if (OppositionManager.instance.IsOppositionEventActive(OppositionGroupTypes.Coup))
			{
				bool shouldParticipateInCoupInDefence = OppositionManager.instance.ShouldParticipateInCoupInDefence(this);
				bool shouldParticipateInCoupInOffence = OppositionManager.instance.ShouldParticipateInCoupInOffence(this);
				bool attackerShouldParticipateInCoupInDefence = OppositionManager.instance.ShouldParticipateInCoupInDefence(attackerNPC);
				bool attackerShouldParticipateInCoupInOffence = OppositionManager.instance.ShouldParticipateInCoupInOffence(attackerNPC);
				if ((shouldParticipateInCoupInDefence && attackerShouldParticipateInCoupInOffence) || (shouldParticipateInCoupInOffence && attackerShouldParticipateInCoupInDefence))
				{
					isCoupOpponent = true;
				}
				// Records whether the target and the attacker are on opposite coup sides; that
				// case blocks the organization-based result below.
				if (npc != null)
				{
					bool targetShouldParticipateInCoupInDefence = OppositionManager.instance.ShouldParticipateInCoupInDefence(npc);
					bool targetShouldParticipateInCoupInOffence = OppositionManager.instance.ShouldParticipateInCoupInOffence(npc);
					if ((targetShouldParticipateInCoupInDefence && attackerShouldParticipateInCoupInOffence) || (targetShouldParticipateInCoupInOffence && attackerShouldParticipateInCoupInDefence))
					{
						targetIsCoupOpponentOfAgent = true;
					}
				}
			}
		}
		bool isMilitaryOfDemesne = worldNPC.IsMilitaryOfDemesne();
		// True for opposition opponents, or when the target is this NPC itself, or when both
		// organizations are known, the target is not the attacker's coup opponent, and this NPC is
		// demesne military or the target is a non-military member of this NPC's own organization.
		return isUprisingOpponent || isCoupOpponent || fightingTarget == AIAgent || (activeOrganization != null && agentActiveOrganization != null && !targetIsCoupOpponentOfAgent && (isMilitaryOfDemesne || (!isFightingAlliedMilitary && agentActiveOrganization == activeOrganization)));
	}

	/// <summary>
	/// Same rules as IsFightWorthyToAgent without the uprising and coup opponent shortcuts, so
	/// opposition sides alone never make a fight worth fleeing from.
	/// </summary>
	public bool IsFleeWorthyToAgent(AIAgent agent)
	{
		ActiveOrganization agentActiveOrganization = null;
		AIAgent fightingTarget = agent.GetFightingTarget();
		bool isFightingAlliedMilitary = false;
		ActiveNPC npc = null;
		if (fightingTarget != null && agent.IntentionToKillFightingTarget())
		{
			if (fightingTarget.AIAgentType is ActiveNPC activeNPC)
			{
				agentActiveOrganization = activeNPC.GetActiveOrganization();
				isFightingAlliedMilitary = activeNPC.worldNPC.IsMilitaryOfDemesne();
				npc = activeNPC;
			}
			else if (fightingTarget.AIAgentType is ActiveAnimal activeAnimal)
			{
				agentActiveOrganization = activeAnimal.GetActiveOrganization();
			}
		}
		bool targetIsCoupOpponentOfAgent = false;
		if (agent.AIAgentType is ActiveNPC attackerNPC && OppositionManager.instance.IsOppositionEventActive(OppositionGroupTypes.Coup))
		{
			bool attackerShouldParticipateInCoupInDefence = OppositionManager.instance.ShouldParticipateInCoupInDefence(attackerNPC);
			bool attackerShouldParticipateInCoupInOffence = OppositionManager.instance.ShouldParticipateInCoupInOffence(attackerNPC);
			if (npc != null)
			{
				bool targetShouldParticipateInCoupInDefence = OppositionManager.instance.ShouldParticipateInCoupInDefence(npc);
				bool targetShouldParticipateInCoupInOffence = OppositionManager.instance.ShouldParticipateInCoupInOffence(npc);
				if ((targetShouldParticipateInCoupInDefence && attackerShouldParticipateInCoupInOffence) || (targetShouldParticipateInCoupInOffence && attackerShouldParticipateInCoupInDefence))
				{
					targetIsCoupOpponentOfAgent = true;
				}
			}
		}
		bool isMilitaryOfDemesne = worldNPC.IsMilitaryOfDemesne();
		return fightingTarget == AIAgent || (activeOrganization != null && agentActiveOrganization != null && !targetIsCoupOpponentOfAgent && (isMilitaryOfDemesne || (!isFightingAlliedMilitary && agentActiveOrganization == activeOrganization)));
	}

	/// <summary>
	/// Military NPCs read the military chance from npcData and all others the normal chance; the
	/// same split holds for the damage-taken chance below.
	/// </summary>
	public float GetInitialFightBackOnCombatTriggerChance()
	{
		if (baseNPC.IsMilitary())
		{
			return NPCManager.instance.npcData.militaryInitialFightBackOnCombatTriggerChance;
		}
		return NPCManager.instance.npcData.normalInitialFightBackOnCombatTriggerChance;
	}

	public float GetFightBackOnDamageTakenChance()
	{
		if (baseNPC.IsMilitary())
		{
			return NPCManager.instance.npcData.militaryFightBackOnDamageTakenChance;
		}
		return NPCManager.instance.npcData.normalFightBackOnDamageTakenChance;
	}

	public void FighterFocusUsWasRemoved(AIAgent agent)
	{
	}

	/// <summary>
	/// Enums are stored as ints, and a missing criminal act, jail bench or priority guard is
	/// written as -1; references are saved by numeric ID.
	/// </summary>
	private NPCCriminalSaveData OnSerializeCriminal()
	{
		return new NPCCriminalSaveData
		{
			lastPrisonEnterTimestamp = lastPrisonEnterTimestamp,
			lastPrisonReleaseTimestamp = lastPrisonReleaseTimestamp,
			currentCriminalAct = ((currentCriminalAct != null) ? ((int)currentCriminalAct.criminalActName) : (-1)),
			lastCriminalAct = (int)lastPrisonedCriminalAct,
			criminalActState = (int)criminalActState,
			isPrisoner = isPrisoner,
			excludeFamilyGoalsByPrisoner = excludeFamilyGoalsByPrisoner,
			jailBenchStructureID = ((jailBench != null) ? jailBench.GetStructure().GetNumID() : (-1)),
			notifyNextBenchRelocation = notifyNextBenchRelocation,
			requireJailBenchRelocation = requireJailBenchRelocation,
			priorityGuardLeasherID = (priorityGuardLeasherAndArrester?.GetNumID() ?? (-1)),
			daysLeftInJail = daysLeftInJail,
			daysSpentInJail = daysSpentInJail,
			timesAddedToPrison = timesAddedToPrison
		};
	}

	/// <summary>
	/// Restores plain values only; the jail bench and priority guard are resolved in
	/// OnBindSaveDataCriminal from the same save data.
	/// </summary>
	private void OnLoadSaveDataCriminal(NPCCriminalSaveData saveData)
	{
		lastPrisonEnterTimestamp = saveData.lastPrisonEnterTimestamp;
		lastPrisonReleaseTimestamp = saveData.lastPrisonReleaseTimestamp;
		lastPrisonedCriminalAct = (CriminalActName)saveData.lastCriminalAct;
		// A saved -1 is cast to CriminalActName and passed to GetCriminalAct as it is.
		currentCriminalAct = NPCManager.instance.GetCriminalAct((CriminalActName)saveData.currentCriminalAct);
		criminalActState = (CriminalActState)saveData.criminalActState;
		isPrisoner = saveData.isPrisoner;
		excludeFamilyGoalsByPrisoner = saveData.excludeFamilyGoalsByPrisoner;
		notifyNextBenchRelocation = saveData.notifyNextBenchRelocation;
		requireJailBenchRelocation = saveData.requireJailBenchRelocation;
		daysLeftInJail = saveData.daysLeftInJail;
		daysSpentInJail = saveData.daysSpentInJail;
		timesAddedToPrison = saveData.timesAddedToPrison;
	}

	/// <summary>
	/// Any ID of zero or below gives null; a structure ID that does not resolve, or whose behaviour
	/// is not a ChairBehavior, also leaves the bench null through the null-conditional and the as
	/// cast.
	/// </summary>
	private void OnBindSaveDataCriminal(NPCCriminalSaveData saveData)
	{
		jailBench = ((saveData.jailBenchStructureID <= 0) ? null : (BuildManager.instance.structureDB.GetItemByID(saveData.jailBenchStructureID)?.GetStructureBehavior() as StructureBehavior.ChairBehavior));
		priorityGuardLeasherAndArrester = ((saveData.priorityGuardLeasherID <= 0) ? null : NPCManager.instance.activeNPCDB.GetItemByID(saveData.priorityGuardLeasherID));
	}

	/// <summary>
	/// Prisoners are handed back to CriminalityManager once loading has finished.
	/// </summary>
	private void OnAfterLoadingFinishedCriminal()
	{
		if (isPrisoner)
		{
			CriminalityManager.instance.AddPrisonerFromLoading(this);
		}
	}

	/// <summary>
	/// Crime is possible only for settlement-owned NPCs who are not important persons and whose
	/// assigned work group NPCManager allows to commit crime.
	/// </summary>
	public bool CanNPCOccupationCommitCrime()
	{
		return activeOrganization.GetOrganizationOwner() == OrganizationOwner.Settlement && !baseNPC.IsImportantPerson() && NPCManager.instance.CanWorkGroupMemberCommitCrime(GetAssignedWorkGroupName());
	}

	private void OnHourTickCriminal(uint hours, uint hoursPassed)
	{
		// The tutorial never starts crimes.
		if (GameManager.instance.gameMode == GameMode.Tutorial)
		{
			return;
		}
		uint worldTime = GameManager.instance.GetWorldTime();
		float happiness = GetHappiness();
		bool criminalActsModuleActive = GameManager.instance.IsGameModuleActive(GameModuleName.CriminalActs);
		bool canCommitCrime = CanNPCOccupationCommitCrime();
		// A roll happens only when no crime is in progress, the current goal is not fighting or
		// fleeing, and the cooldown, converted from days to seconds here, has passed since the
		// last criminal act.
		if (canCommitCrime && criminalActState == CriminalActState.None && !AIAgent.IsCurrentGoalFightingOrFleeing() && WorldTime.TimestampIsDeltaTimeAgo(worldTime, lastCriminalActTimestamp, CriminalityManager.instance.criminalityData.criminalActCooldownDays * 24 * 60 * 60))
		{
			List<CriminalActDefinition> succeededRolls = new List<CriminalActDefinition>();
			float happinessThreshold = CriminalityManager.instance.criminalityData.criminalActHappinessThreshold;
			float recidivismCooldownMinutes = CriminalityManager.instance.criminalityData.criminalActRecidivismCooldownLengthMinutes;
			float executionFearBase = CriminalityManager.instance.criminalityData.executionFearBase;
			uint debuffLengthInMinutes = Debuffs.DebuffManager.instance.GetDebuffLengthInMinutes(Debuffs.SettlementDebuffType.ExecutedCriminal);
			uint timeSinceLastExecutionEventInSeconds = CriminalityManager.instance.GetTimeSinceLastExecutionEventInSeconds(worldTime);
			// Every eligible definition is rolled on its own and all successes are collected; the
			// module check is skipped for CoupMurder, which can roll even when the criminal-acts
			// module is off.
			foreach (KeyValuePair<CriminalActName, CriminalActDefinition> criminalActDefinition in NPCManager.instance.criminalActDefinitions)
			{
				if (!criminalActDefinition.Value.hasSpecialTrigger && WorldTime.IsWithinHours(hours, (uint)criminalActDefinition.Value.hoursStartEnd.x, (uint)criminalActDefinition.Value.hoursStartEnd.y) && (criminalActDefinition.Key == CriminalActName.CoupMurder || criminalActsModuleActive))
				{
					// Happiness at or above the threshold gives a ratio of 1, making the chance
					// zero.
					float happinessRatio = Mathf.Clamp01(happiness / happinessThreshold);
					// Example: fear base 0.5 with half the debuff length passed since the last
					// execution gives 1 - 0.5*0.5 = 0.75; happiness 20 against threshold 40 gives
					// 1 - 0.5 = 0.5; a 100-hour rate at multiplier 1 gives 0.75*0.5/100 = 0.00375
					// for this hour.
					float chance = (1f - executionFearBase * (1f - Mathf.Min(1f, (float)timeSinceLastExecutionEventInSeconds / ((float)debuffLengthInMinutes * 60f)))) * (1f - happinessRatio) / ((float)criminalActDefinition.Value.criminalActRateInHours * GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.CriminalityRate));
					if (PlayerManager.instance.settlementDebuffModule.GetDebuffDict().ContainsKey(Debuffs.SettlementDebuffType.CriminalOutrage))
					{
						// During criminal outrage the chance is multiplied by five and clamped to
						// at most 1.
						chance = Mathf.Clamp01(5f * chance);
					}
					// A recorded jailed act lowers the chance for recent releases in proportion to
					// how much of the target sentence was served.
					if (lastPrisonedCriminalAct != 0)
					{
						uint worldTimeInMinutes = WorldTime.GetWorldTimeInMinutes(worldTime - lastPrisonReleaseTimestamp);
						float recidivismCooldownRatio = Mathf.Min(1f, (float)worldTimeInMinutes / recidivismCooldownMinutes);
						float servedSentenceRatio = Mathf.Min(1f, (float)WorldTime.GetWorldTimeInMinutes(lastPrisonReleaseTimestamp - lastPrisonEnterTimestamp) / ((float)NPCManager.instance.criminalActDefinitions[lastPrisonedCriminalAct].targetSentenceLengthInDays * 24f * 60f));
						// Example: released a quarter of the way through the cooldown (0.25) after
						// serving the full target sentence (1) gives chance * (1 - 0.75*1) =
						// chance * 0.25; serving nothing leaves the chance unchanged.
						chance *= 1f - (1f - recidivismCooldownRatio) * servedSentenceRatio;
					}
					if (MathUtils.RollChance(chance))
					{
						succeededRolls.Add(criminalActDefinition.Value);
					}
				}
			}
			TrySetNewCriminalAct(succeededRolls);
		}
	}

	/// <summary>
	/// An empty list leaves everything unchanged; otherwise one successful roll is picked
	/// uniformly, since Random.Range with ints excludes the upper bound.
	/// </summary>
	public void TrySetNewCriminalAct(List<CriminalActDefinition> succeddedRolls)
	{
		if (succeddedRolls.Count > 0)
		{
			CriminalActDefinition criminalActDefinition = succeddedRolls[Random.Range(0, succeddedRolls.Count)];
			criminalActState = CriminalActState.Executing;
			currentCriminalAct = criminalActDefinition;
			lastCriminalActTimestamp = GameManager.instance.GetWorldTime();
			// Goal queue and planning goal are reset after the state changes, so the agent's next
			// planning sees the new Executing state.
			AIAgent.ResetGoalQueue();
			AIAgent.ResetPlanningGoal();
		}
	}

	/// <summary>
	/// Records the act and its time but leaves the act state and goal queue alone; a name with no
	/// definition makes the dictionary indexer throw.
	/// </summary>
	public void SetPerformedSpecialCriminalActWithoutResets(CriminalActName criminalActName)
	{
		currentCriminalAct = NPCManager.instance.criminalActDefinitions[criminalActName];
		lastCriminalActTimestamp = GameManager.instance.GetWorldTime();
	}

	/// <summary>
	/// The priority guard mark is counted down by the elapsed minutes and cleared once it reaches
	/// zero or below.
	/// </summary>
	private void OnMinuteCriminalTick(uint minute, uint deltaMinutes)
	{
		if (priorityGuardLeasherAndArrester != null)
		{
			priorityGuardLeasherMinutesLeft -= (int)deltaMinutes;
			if (priorityGuardLeasherMinutesLeft <= 0)
			{
				priorityGuardLeasherAndArrester = null;
			}
		}
		// After an act ends, it stays recorded until the configured number of hours, converted to
		// seconds, have passed since the last act timestamp, and is then cleared.
		if (currentCriminalAct != null && criminalActState == CriminalActState.None && WorldTime.TimestampIsDeltaTimeAgo(GameManager.instance.GetWorldTime(), lastCriminalActTimestamp, CriminalityManager.instance.criminalityData.criminalActStickForJailingPurposeHours * 60 * 60))
		{
			currentCriminalAct = null;
		}
	}

	/// <summary>
	/// The mark lasts 60 minutes of world time, counted down in OnMinuteCriminalTick.
	/// </summary>
	public void MarkPrioritizedGuardLeasherAndArrester(ActiveNPC guardNPC)
	{
		priorityGuardLeasherAndArrester = guardNPC;
		priorityGuardLeasherMinutesLeft = 60;
	}

	/// <summary>
	/// Returns null once the marked guard no longer exists, even if its 60 minutes have not run
	/// out.
	/// </summary>
	public ActiveNPC GetPrioritizedGuardLeasher()
	{
		if (priorityGuardLeasherAndArrester == null || !priorityGuardLeasherAndArrester.Exists())
		{
			return null;
		}
		return priorityGuardLeasherAndArrester;
	}

	public bool HasJailBench()
	{
		return jailBench != null;
	}

	public StructureBehavior.ChairBehavior GetAssignedJailBench()
	{
		return jailBench;
	}

	public void SetJailBench(StructureBehavior.ChairBehavior chairBehavior)
	{
		jailBench = chairBehavior;
	}

	public bool RequireJailBenchRelocation()
	{
		return requireJailBenchRelocation;
	}

	/// <summary>
	/// The captured notification fires at most once per setting of notifyNextBenchRelocation, while
	/// the relocation requirement is cleared on every call.
	/// </summary>
	public void MarkWasRelocatedToJailBench()
	{
		if (notifyNextBenchRelocation)
		{
			CriminalActNotificationContextData criminalActNotificationContextData = new CriminalActNotificationContextData();
			criminalActNotificationContextData.criminalAct = ((currentCriminalAct == null) ? CriminalActName.Undefined : currentCriminalAct.criminalActName);
			NotificationManager.instance.TriggerNotification(NotificationName.CriminalCaptured, NotificationContextTypeName.Default, criminalActNotificationContextData);
			notifyNextBenchRelocation = false;
		}
		requireJailBenchRelocation = false;
	}

	public void MarkRequireRelocationToJailBench()
	{
		requireJailBenchRelocation = true;
	}

	public CriminalActState GetCriminalActState()
	{
		return criminalActState;
	}

	/// <summary>
	/// Moves the state to Returning; the crime notification is skipped for vandalism, and a success
	/// stinger plays only when the act defines a non-zero one.
	/// </summary>
	public void SetCriminalActStateFleeing()
	{
		criminalActState = CriminalActState.Returning;
		if (currentCriminalAct != null && currentCriminalAct.criminalActName != CriminalActName.Vandalism)
		{
			CriminalActNotificationContextData criminalActNotificationContextData = new CriminalActNotificationContextData();
			criminalActNotificationContextData.criminalAct = ((currentCriminalAct == null) ? CriminalActName.Undefined : currentCriminalAct.criminalActName);
			NotificationManager.instance.TriggerNotification(NotificationName.CriminalActOccured, NotificationContextTypeName.Default, criminalActNotificationContextData, new List<INotificationTarget> { this });
		}
		if (currentCriminalAct != null && currentCriminalAct.stingerOnSuccess != 0)
		{
			SoundManager.instance.sfxSoundGroup.PlayClip(currentCriminalAct.stingerOnSuccess);
		}
	}

	/// <summary>
	/// Returns the state to None and counts an avoided crime on the organization when there is one.
	/// </summary>
	public void SetCriminalActStateFinished()
	{
		criminalActState = CriminalActState.None;
		activeOrganization?.IncrementOrganizationAvoidedCrimes();
	}

	public CriminalActDefinition GetCriminalAct()
	{
		return currentCriminalAct;
	}

	/// <summary>
	/// Runs when a plan starts: nothing happens without an active crime; a fighting or fleeing goal
	/// moves the crime to Returning, and any goal other than committing or fleeing a crime abandons
	/// it and restarts the crime cooldown from now.
	/// </summary>
	private void CriminalOnExecutionPlanStart()
	{
		if (criminalActState == CriminalActState.None)
		{
			return;
		}
		if (AIAgent.IsCurrentGoalFightingOrFleeing())
		{
			criminalActState = CriminalActState.Returning;
		}
		else if (!IsCurrentGoalCommitOrFleeCrime())
		{
			criminalActState = CriminalActState.None;
			lastCriminalActTimestamp = GameManager.instance.GetWorldTime();
		}
	}

	public bool IsInJail()
	{
		return isPrisoner;
	}

	/// <summary>
	/// A scheduled execution always keeps the NPC in jail; otherwise release is due once the days
	/// left reach zero or go below.
	/// </summary>
	public bool ShouldBeReleasedFromJail()
	{
		if (CriminalityManager.instance.IsScheduledForExecution(this))
		{
			return false;
		}
		return daysLeftInJail <= 0;
	}

	/// <summary>
	/// Only organizations that are neither ruling nor clergy get relationship changes from
	/// sentencing.
	/// </summary>
	private bool IsApplicableForReputationChangesForSentence()
	{
		if (!activeOrganization.IsRulingOrganization())
		{
			return !activeOrganization.IsClergyOrganization();
		}
		return false;
	}

	/// <summary>
	/// The old value is computed before the field is overwritten, and only the difference is
	/// applied. Example: going from a short sentence worth +4 to a fitting one worth 0 changes the
	/// relationship by -4.
	/// </summary>
	public void UpdateJailTime(int daysLeftInJail)
	{
		bool isScheduled = CriminalityManager.instance.IsScheduledForExecution(this);
		float previousChange = CalculateReputationChangeByCurrentJailStatus(this.daysLeftInJail, isScheduled);
		float newChange = CalculateReputationChangeByCurrentJailStatus(daysLeftInJail, isScheduled);
		if (IsApplicableForReputationChangesForSentence())
		{
			activeOrganization.worldOrganization.ChangeRelationship(PlayerManager.instance.GetWorldRulingOrganization(), newChange - previousChange);
		}
		this.daysLeftInJail = daysLeftInJail;
	}

	/// <summary>
	/// Days left are raised to at least 1, so an NPC taken off the execution schedule is not
	/// released at once. The previous value assumes the schedule flag was the opposite of the new
	/// one.
	/// </summary>
	public void OnScheduledForExecutionChanged(bool isScheduled)
	{
		if (daysLeftInJail <= 0)
		{
			daysLeftInJail = 1;
		}
		float previousChange = CalculateReputationChangeByCurrentJailStatus(daysLeftInJail, !isScheduled);
		float newChange = CalculateReputationChangeByCurrentJailStatus(daysLeftInJail, isScheduled);
		if (IsApplicableForReputationChangesForSentence())
		{
			activeOrganization.worldOrganization.ChangeRelationship(PlayerManager.instance.GetWorldRulingOrganization(), newChange - previousChange);
		}
	}

	/// <summary>
	/// Scheduled execution gives a flat penalty; otherwise total days (left plus spent) are
	/// compared with the target sentence of the last jailed act, capped at the max ratio.
	/// </summary>
	private float CalculateReputationChangeByCurrentJailStatus(int daysLeftInJail, bool isScheduledForExecution)
	{
		if (isScheduledForExecution)
		{
			return 0f - CriminalityManager.instance.criminalityData.executionReputationPenalty;
		}
		int targetSentenceDays = 0;
		if (lastPrisonedCriminalAct != 0)
		{
			targetSentenceDays = (int)NPCManager.instance.criminalActDefinitions[lastPrisonedCriminalAct].targetSentenceLengthInDays;
		}
		float reputationSentencingMaxRatio = CriminalityManager.instance.criminalityData.reputationSentencingMaxRatio;
		int totalDaysInJail = daysLeftInJail + daysSpentInJail;
		float sentenceRatio = 0f;
		// With no target sentence, zero days counts as a fitting sentence (ratio 1) and any days
		// at all as the maximum ratio.
		if (targetSentenceDays == 0)
		{
			if (totalDaysInJail == 0)
			{
				sentenceRatio = 1f;
			}
			else
			{
				sentenceRatio = reputationSentencingMaxRatio;
			}
		}
		else
		{
			// Example: a target of 10 days with 5 served and left gives 0.5, which returns half
			// the sentencing change as a positive value.
			sentenceRatio = Mathf.Min((float)totalDaysInJail / (float)targetSentenceDays, reputationSentencingMaxRatio);
		}
		if (sentenceRatio < 1f)
		{
			return CriminalityManager.instance.criminalityData.reputationSentencingChange * (1f - sentenceRatio);
		}
		if (sentenceRatio > 1f)
		{
			// Example: a max ratio of 2 and 15 days against a target of 10 gives 1.5, returning
			// -0.5 times the sentencing change; at the cap it reaches the full negative change.
			return (0f - CriminalityManager.instance.criminalityData.reputationSentencingChange) * ((sentenceRatio - 1f) / (reputationSentencingMaxRatio - 1f));
		}
		return 0f;
	}

	/// <summary>
	/// The stored days can be negative, so this getter clamps them to zero for callers.
	/// </summary>
	public int GetDaysLeftInJail()
	{
		return Mathf.Max(0, daysLeftInJail);
	}

	public CriminalActName GetLastPrisonedCriminalAct()
	{
		return lastPrisonedCriminalAct;
	}
}

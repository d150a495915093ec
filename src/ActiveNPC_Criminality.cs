/*
 * Tracks an NPC's imprisonment. MarkAsPrisoner sets or clears the prisoner flag and takes the
 * sentence from the current criminal act, or from a default when there is none. It then adds or
 * removes the Imprisoned debuff, may change the organization's relationship with the ruling
 * organization, and resets the AI's goals. The morning tick counts sentence days down and days
 * served up. The goal checks let detection code tell whether an NPC is in the middle of a crime or
 * fleeing one.
 */
using Achievements;
using UnityEngine;

public partial class ActiveNPC : IAIAgentType, IAITargetable, IGridObject, IAIResourceFlowTarget, INotificationTarget, IDBItem, ISerializable, IResourceReserver, IAIDraggable
{
	public void MarkAsPrisoner(bool value)
	{
		isPrisoner = value;
		// Both relocation flags are raised on release as well as on entry.
		notifyNextBenchRelocation = true;
		requireJailBenchRelocation = true;

		if (isPrisoner)
		{
			if (currentCriminalAct != null)
			{
				// The sentence comes from the act that led to the arrest and is cast to int.
				daysLeftInJail = (int)currentCriminalAct.targetSentenceLengthInDays;
				lastPrisonedCriminalAct = currentCriminalAct.criminalActName;
			}
			else
			{
				daysLeftInJail = CriminalityManager.instance.criminalityData.defaultJailTimeDaysWithoutCrime;
				lastPrisonedCriminalAct = CriminalActName.Undefined;
			}

			lastPrisonEnterTimestamp = GameManager.instance.GetWorldTime();
			worldNPC.debuffModule.AddDebuff(Debuffs.DebuffManager.instance.CreateDebuff(Debuffs.AgentDebuffType.Imprisoned));

			bool scheduledForExecution = CriminalityManager.instance.IsScheduledForExecution(this);
			// The change depends on the days set just above and on any scheduled execution, so it
			// has to come after the sentence is assigned.
			float reputationChangeForAct = CalculateReputationChangeByCurrentJailStatus(daysLeftInJail, scheduledForExecution);
			if (IsApplicableForReputationChangesForSentence())
			{
				activeOrganization.worldOrganization.ChangeRelationship(PlayerManager.instance.GetWorldRulingOrganization(), reputationChangeForAct);
			}
		}
		else
		{
			lastPrisonReleaseTimestamp = GameManager.instance.GetWorldTime();
			worldNPC.debuffModule.RemovePresistentDebuff(Debuffs.AgentDebuffType.Imprisoned);
		}

		// This runs on entry and on release alike, so the AI drops its current goal and plans
		// again under its new status.
		AIAgent.ResetGoalAndActivities();
	}

	/// MorningStartTick
	private void CriminalOnMorningStartTick(uint day, uint deltaDays)
	{
		if (isPrisoner)
		{
			// deltaDays includes any skipped days, so daysLeftInJail can drop below zero. Nothing
			// in this method releases the prisoner.
			daysLeftInJail -= (int)deltaDays;
			daysSpentInJail += (int)deltaDays;
		}
	}

	public uint GetLastPrisonEnterTimestamp()
	{
		return lastPrisonEnterTimestamp;
	}

	public bool IsScheduledForExecutionToday()
	{
		return CriminalityManager.instance.IsScheduledForExecutionToday(this);
	}

	public bool IsScheduledForExecution()
	{
		return CriminalityManager.instance.IsScheduledForExecution(this);
	}

	public bool IsCurrentGoalCommitOrFleeCrime()
	{
		// Committing a crime counts only while the act is in the Executing state. Fleeing counts
		// in any state.
		if (((AIAgent.currentGoal is GCommitCrime) || (AIAgent.currentGoal is GCommitCrimeCooperative)) && criminalActState == CriminalActState.Executing) return true;
		if (AIAgent.currentGoal is GFleeCrimeScene) return true;
		return false;
	}

	private bool IsCurrentGoalCommitOrFleeCrimeAgainstOrganization(ActiveOrganization activeOrganization)
	{
		if (!IsCurrentGoalCommitOrFleeCrime())
		{
			return false;
		}

		// The family check runs first, with a window of 3 * 60 * 60 = 10800 time units. A recent
		// criminal against this family matches whatever the current target is.
		if (activeOrganization.GetLastCrimeAgainstFamilyCriminal() == baseNPC && activeOrganization.HadCrimeAgainstFamilyWithinTime(3u * 60u * 60u))
		{
			return true;
		}

		if (AIAgent.CAPlanStep?.activity is ACCommitCrime)
		{
			// For a crime against a structure, the victim is the owner of the zone that holds it.
			// A structure outside any zone gives null, which does not equal the organization
			// passed in.
			if (AIAgent.GetCurrentActivityTarget() is Structure str)
			{
				return str.GetOwningZone()?.GetZoneOwner() == activeOrganization;
			}
		}

		if (AIAgent.CAPlanStep?.activity is ACCommitMurder)
		{
			// Commited a murder against this organization
			ActiveNPC targetNPC = AIAgent.CAPlanStep.cooperativePartner?.AIAgentType as ActiveNPC;
			if (targetNPC != null && targetNPC.GetActiveOrganization() == activeOrganization)
			{
				return true;
			}
		}

		return false;
	}

	public void MarkWasAddedToPrisonSuccessfully()
	{
		++timesAddedToPrison;
		// From the second successful imprisonment on, the DoubleArrest stat is set to 1 on every
		// call.
		if (timesAddedToPrison >= 2)
			AchievementConnectionManager.instance.SetIntStat(StatAPIName.DoubleArrest, 1);
	}
}

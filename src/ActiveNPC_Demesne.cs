/*
 * Handles an NPC's private demesne pay. On the morning of the payment day it sets the amount owed
 * in proportion to the share of the season since the NPC's work group category was set. Collectors
 * can waive part of that amount or record what they received. On the next day the amount received
 * is turned into a satisfaction distance between -1 and 1, and both counters are cleared. The
 * serialize and load pair stores these three fields; the bind and after-loading hooks do nothing.
 */
using UnityEngine;

public partial class ActiveNPC : IAIAgentType, IAITargetable, IGridObject, IAIResourceFlowTarget, INotificationTarget, IDBItem, ISerializable, IResourceReserver, IAIDraggable
{
    private NPCDemesneSaveData OnSerializeMilitary()
    {
        NPCDemesneSaveData data = new NPCDemesneSaveData();
		data.demesnePaymentToCollect = demesnePaymentToCollect;
		data.demesnePaymentReceived = demesnePaymentReceived;
		data.demesnePayTargetDistance = demesnePayTargetDistance;
		return data;
	}

	private void OnLoadSaveDataMilitary(NPCDemesneSaveData saveData)
	{
		demesnePaymentToCollect = saveData.demesnePaymentToCollect;
		demesnePaymentReceived = saveData.demesnePaymentReceived;
		demesnePayTargetDistance = saveData.demesnePayTargetDistance;
	}

	private void OnBindSaveDataMilitary(NPCDemesneSaveData saveData)
	{
	}

	private void OnAfterLoadingFinishedMilitary()
	{
	}

    public bool UsesPrivateMoney()
    {
		return worldNPC.IsNonRulerOfDemesne();
    }

	/// MorningStartTick
	private void DemesneOnMorningStartTick(uint day, uint deltaDays)
	{
		if (day == DemesneManager.instance.demesneData.demesnePaymentDayIndex)
		{
			// Both times are compared as whole world days.
			uint createdTime = WorldTime.GetWorldTimeInDays(baseNPC.GetWorkGroupCategorySetTime());
			uint currentTime = WorldTime.GetWorldTimeInDays(GameManager.instance.GetWorldTime());

			// A set time later than today would make the unsigned subtraction below wrap around,
			// so the method returns before it.
			if (createdTime > currentTime) // In case we got assigned nigh this day, we shall skip it
			{
				return;
			}

			// This is the share of a season worked, capped at 1. For example, 10 days of a 20-day
			// season give 0.5, so an individual pay of 100 becomes 50 to collect.
			float percentageOfWorkDone = Mathf.Clamp01((currentTime - createdTime) / (float)WorldTime.daysInSeason);
			demesnePaymentToCollect = Mathf.RoundToInt(WorkGroup.GetIndividualPayAmount() * percentageOfWorkDone);
		}
	}

	private void DemesneOnDayTick(uint day, uint deltaDays)
	{
		// This is the day after the payment day, wrapping to day 0 when payment falls on the
		// season's last day.
		if (day == (DemesneManager.instance.demesneData.demesnePaymentDayIndex + 1) % WorldTime.daysInSeason)
		{
			uint createdTime = WorldTime.GetWorldTimeInDays(baseNPC.GetWorkGroupCategorySetTime());
			// The minus one measures work up to the payment day. The cast to long lets a negative
			// result clamp to 0 instead of wrapping as an unsigned value.
			float percentageOfWorkDone = Mathf.Clamp01(((long)WorldTime.GetWorldTimeInDays(GameManager.instance.GetWorldTime()) - 1 - createdTime) / (float)WorldTime.daysInSeason);

			// When no work is counted, the distance is neutral and the returns leave the owed and
			// received counters untouched.
			if (percentageOfWorkDone == 0)
			{
				demesnePayTargetDistance = 0;
				return;
			}

			// High-council pay scales both thresholds by the same multiplier.
			int targetMin = Mathf.RoundToInt(DemesneManager.instance.demesneData.demesnePayHappinessThreshold * (baseNPC.IsPaidByHighCouncil() ? DemesneManager.instance.demesneData.highCouncilPayMultiplier : 1));
			int targetMax = Mathf.RoundToInt(DemesneManager.instance.demesneData.demesnePayMaxHappinessThreshold * (baseNPC.IsPaidByHighCouncil() ? DemesneManager.instance.demesneData.highCouncilPayMultiplier : 1));
			if (demesnePaymentReceived < targetMin * percentageOfWorkDone)
			{
				// Below the minimum, the result runs from -1 (nothing received) up toward 0. For
				// example, a minimum of 40, work of 0.5 and 10 received give 10 / 20 - 1 = -0.5.
				demesnePayTargetDistance = Mathf.Clamp01(demesnePaymentReceived / (float)(targetMin * percentageOfWorkDone)) - 1;
			}
			else
			{
				// At or above the minimum, the result is 0 at the minimum and rises to 1 at the
				// maximum, capped there. For example, a minimum of 40, a maximum of 80, work of
				// 0.5 and 30 received give (30 - 20) / 20 = 0.5.
				demesnePayTargetDistance = Mathf.Clamp01((float)(demesnePaymentReceived - targetMin * percentageOfWorkDone) / (float)((targetMax - targetMin) * percentageOfWorkDone));
			}

			// Both counters restart only after the distance has been read from them.
			demesnePaymentToCollect = 0;
			demesnePaymentReceived = 0;
		}
	}

	public int GetDemesnePrivatePaymentToCollect()
	{
		// This goes negative when more was received than is still owed, for example after a waive
		// lowered the owed amount.
		return demesnePaymentToCollect - demesnePaymentReceived;
	}

	public void WaveDemesnePrivatePayment(int toCollect)
	{
		// The clamp means waiving more than is owed leaves 0 rather than a negative debt.
		demesnePaymentToCollect = Mathf.Max(demesnePaymentToCollect - toCollect, 0);
	}

	public void MarkDemesnePrivatePaymentAsReceived(int amount)
	{
		demesnePaymentReceived += amount;
	}

	public float GetDemesnePrivatePayTargetDistance()
	{
		return demesnePayTargetDistance;
	}

	/// <summary>
	/// Get the organization that will own the money donated to the army.
	/// It's the organization married into if it is active, otherwise the origin organization.
	/// </summary>
	public ActiveOrganization GetArmyDonationOrganization()
	{
		return baseNPC.GetMarriedInOrganization() != null && baseNPC.GetMarriedInOrganization().HasActiveOrganization() ?
			 baseNPC.GetMarriedInOrganization().activeOrganization : baseNPC.GetOriginOrganization()?.activeOrganization;
	}

	public bool NPCStateAllowsToJoinServantOrMilitary()
	{
		return !IsInJail() && !IsPregnantOrAdopting() && baseNPC.IsAdult();
	}
}

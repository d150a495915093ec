/*
 * Runs the public celebration lifecycle: it stores which zone will host the celebration, which
 * organization caters it, and a day countdown. The early-morning tick moves the countdown, and
 * that is when the catering organization gains or loses the zone's registered bars. The bars are
 * kept per zone in publicCelebrationBarsByZone. Saving flattens the references to numeric IDs.
 * Loading restores the plain values first and resolves references in BindSaveData, and only then
 * does AfterLoadingFinished subscribe to the game events. Removing or changing zones,
 * organizations or tenure can clear the selection and cancel a pending or running celebration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZoneBehaviors;

public class PublicCelebrationManager : MonoBehaviour, ISerializable
{
	/// <summary>
	/// Singleton reference, assigned in Awake, that other code uses to reach the manager.
	/// </summary>
	public static PublicCelebrationManager instance;

	public PublicCelebrationData publicCelebrationData;

	private Zone selectedCelebrationZone;

	private ActiveOrganization selectedCateringOrganization;

	/// <summary>
	/// -1 means nothing is scheduled, a positive value counts the days still to wait, and 0 means
	/// today is the celebration day.
	/// </summary>
	private int daysUntilNextCelebration;

	/// <summary>
	/// Day index of the last finished celebration, which CanScheduleAgainstCooldown measures the
	/// cooldown from.
	/// </summary>
	private uint lastPublicCelebrationDayIndex;

	/// <summary>
	/// Every registered celebration bar, grouped by the zone that owned it when it was added or
	/// bound.
	/// </summary>
	public Dictionary<Zone, List<Structure>> publicCelebrationBarsByZone;

	private void Awake()
	{
		instance = this;
		// Starting at -1 means no celebration is scheduled until ScheduleNextCelebration is
		// called.
		daysUntilNextCelebration = -1;
		publicCelebrationBarsByZone = new Dictionary<Zone, List<Structure>>();
	}

	public ISerializableItem Serialize()
	{
		PublicCelebrationManagerSaveData publicCelebrationManagerSaveData = new PublicCelebrationManagerSaveData();
		// A missing zone or organization is saved as ID 0.
		publicCelebrationManagerSaveData.selectedPeasantCelebrationZone = ((selectedCelebrationZone != null) ? selectedCelebrationZone.GetNumID() : 0);
		publicCelebrationManagerSaveData.selectedInnOrganization = ((selectedCateringOrganization != null) ? selectedCateringOrganization.GetNumID() : 0);
		publicCelebrationManagerSaveData.daysUntilNextCelebration = daysUntilNextCelebration;
		publicCelebrationManagerSaveData.lastPublicCelebrationDayIndex = lastPublicCelebrationDayIndex;
		// The bars are written as one flat list with no zone information, and BindSaveData
		// regroups them by each bar's current owning zone.
		publicCelebrationManagerSaveData.publicCelebrationBar = new List<int>();
		foreach (KeyValuePair<Zone, List<Structure>> item in publicCelebrationBarsByZone)
		{
			foreach (Structure bar in item.Value)
			{
				publicCelebrationManagerSaveData.publicCelebrationBar.Add(bar.GetNumID());
			}
		}
		return publicCelebrationManagerSaveData;
	}

	public IEnumerator LoadSaveData(ISerializableItem saveData)
	{
		if (saveData == null)
		{
			yield break;
		}
		PublicCelebrationManagerSaveData publicCelebrationManagerSaveData = (PublicCelebrationManagerSaveData)saveData;
		// Only the countdown and the day of the last celebration are restored here. Zone,
		// organization and bars are references, resolved in BindSaveData once the databases are loaded.
		daysUntilNextCelebration = publicCelebrationManagerSaveData.daysUntilNextCelebration;
		lastPublicCelebrationDayIndex = publicCelebrationManagerSaveData.lastPublicCelebrationDayIndex;
		yield return 0;
	}

	public IEnumerator BindSaveData(ISerializableItem saveData)
	{
		if (saveData == null)
		{
			yield break;
		}
		PublicCelebrationManagerSaveData publicCelebrationManagerSaveData = (PublicCelebrationManagerSaveData)saveData;
		// The zone and organization are looked up by the IDs written in Serialize, so an ID that
		// no longer exists leaves whatever the database lookup returns for it.
		selectedCelebrationZone = BuildManager.instance.zoneDB.GetItemByID(publicCelebrationManagerSaveData.selectedPeasantCelebrationZone);
		selectedCateringOrganization = NPCManager.instance.activeOrganizationDB.GetItemByID(publicCelebrationManagerSaveData.selectedInnOrganization);
		foreach (int item in publicCelebrationManagerSaveData.publicCelebrationBar)
		{
			Structure itemByID = BuildManager.instance.structureDB.GetItemByID(item);
			// IDs that no longer resolve, and bars that have no owning zone, are dropped instead
			// of being registered.
			if (itemByID != null)
			{
				Zone owningZone = itemByID.GetOwningZone();
				if (owningZone != null)
				{
					if (!publicCelebrationBarsByZone.ContainsKey(owningZone))
					{
						publicCelebrationBarsByZone.Add(owningZone, new List<Structure>());
					}
					publicCelebrationBarsByZone[owningZone].Add(itemByID);
				}
			}
		}
		yield return 0;
	}

	public IEnumerator AfterLoadingFinished()
	{
		// The handlers are attached only after binding, so they never run against references that
		// are still unresolved.
		GameManager.instance.onEarlyMorningStartTick.AddListener(OnEarlyMorningTick);
		NPCManager.instance.OnActiveOrganizationRemoved.AddListener(OnActiveOrganizationRemoved);
		NPCManager.instance.OnActiveOrganizationOwnerChanged.AddListener(OnActiveOrganizationChanged);
		BuildManager.instance.zoneRemovedEvent.AddListener(OnZoneRemoved);
		BuildManager.instance.familyLostTenureEvent.AddListener(OnFamilyLostTenure);
		yield return 0;
	}

	public void InitNewGameData()
	{
	}

	private void OnEarlyMorningTick(uint day, uint deltaDays)
	{
		// One step per tick. If scheduled with 2, the countdown goes 1, then 0, which starts the
		// celebration, then -1, which finishes it and records the day.
		if (daysUntilNextCelebration != -1)
		{
			daysUntilNextCelebration--;
			if (daysUntilNextCelebration == 0)
			{
				OnPublicCelebrationStart();
			}
			else if (daysUntilNextCelebration == -1)
			{
				OnPublicCelebrationFinished();
			}
		}
	}

	public bool IsValidCelebrationZone(Zone zone)
	{
		// A zone qualifies only if its behaviour is PublicBehavior and it holds at least one
		// structure whose behaviour is BarStorageStructureBehavior.
		if (zone.GetZoneBehaviour() is PublicBehavior)
		{
			foreach (IAITargetable targetable in zone.GetTargetables())
			{
				if (targetable is Structure structure && structure.GetStructureBehavior() is BarStorageStructureBehavior)
				{
					return true;
				}
			}
		}
		return false;
	}

	public ActiveOrganization GetSelectedCateringOrganization()
	{
		return selectedCateringOrganization;
	}

	public Zone GetSelectedCelebrationZone()
	{
		return selectedCelebrationZone;
	}

	public void ScheduleNextCelebration(Zone selectedCelebrationZone, ActiveOrganization selectedCateringOrganization, uint daysUntilNextCelebration)
	{
		this.selectedCelebrationZone = selectedCelebrationZone;
		this.selectedCateringOrganization = selectedCateringOrganization;
		this.daysUntilNextCelebration = (int)daysUntilNextCelebration;
	}

	public void CancelScheduledCelebration()
	{
		selectedCateringOrganization = null;
		selectedCelebrationZone = null;
		daysUntilNextCelebration = -1;
	}

	public bool CanScheduleAgainstCooldown(uint daysFromNow)
	{
		// daysFromNow is scaled by 24*60*60 before it is added to the world time and converted
		// back to a day index. Example: last celebration on day 10, cooldown 5, today day 12;
		// daysFromNow 4 gives 16-10=6, which passes, and daysFromNow 3 gives 5, which does not,
		// because the test is strict.
		return (long)(ulong)(WorldTime.GetWorldTimeInDays(GameManager.instance.GetWorldTime() + daysFromNow * 24 * 60 * 60) - lastPublicCelebrationDayIndex) > publicCelebrationData.publicCelebrationCooldownDays;
	}

	private void RecordDayOfLastCelebration()
	{
		lastPublicCelebrationDayIndex = WorldTime.GetWorldTimeInDays(GameManager.instance.GetWorldTime());
	}

	public bool CanCancelScheduledCelebration()
	{
		// Cancelling is refused only on the celebration day itself; when nothing is scheduled (-1)
		// it returns true.
		return daysUntilNextCelebration != 0;
	}

	public bool IsPublicCelebrationDay()
	{
		return daysUntilNextCelebration == 0;
	}

	public bool IsPublicCelebrationDaySet()
	{
		return daysUntilNextCelebration >= 0;
	}

	public int GetDaysUntilNextCelebration()
	{
		return daysUntilNextCelebration;
	}

	private bool HasPublicCelebrationZone()
	{
		return selectedCelebrationZone != null;
	}

	public bool ShouldAttendPublicCelebration(ActiveNPC npc)
	{
		uint hourOfDay = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
		// All three conditions must hold: today is the celebration day, the current hour is inside
		// the configured start/end window, and a zone is selected.
		return IsPublicCelebrationDay() && WorldTime.IsWithinHours(hourOfDay, publicCelebrationData.publicCelebrationStartHour, publicCelebrationData.publicCelebrationEndHour) && HasPublicCelebrationZone();
	}

	private void OnPublicCelebrationStart()
	{
		// The bars are handed over only if both selections exist and the zone has registered bars,
		// but the start notification is sent in every case.
		if (selectedCelebrationZone != null && publicCelebrationBarsByZone.ContainsKey(selectedCelebrationZone) && selectedCateringOrganization != null)
		{
			foreach (Structure item in publicCelebrationBarsByZone[selectedCelebrationZone])
			{
				selectedCateringOrganization.AddNonZoneTargetable(item);
			}
		}
		NotificationManager.instance.TriggerNotification(NotificationName.CelebrationStarted, NotificationContextTypeName.Default, null, null);
	}

	private void OnPublicCelebrationFinished()
	{
		// The day is recorded before the bars are released, so the cooldown counts from the day
		// the celebration ended.
		RecordDayOfLastCelebration();
		RemoveOwnershipOfInnBars();
	}

	private void RemoveOwnershipOfInnBars()
	{
		if (selectedCelebrationZone != null && selectedCateringOrganization != null && publicCelebrationBarsByZone.ContainsKey(selectedCelebrationZone))
		{
			foreach (Structure item in publicCelebrationBarsByZone[selectedCelebrationZone])
			{
				selectedCateringOrganization.RemoveNonZoneTargetable(item);
			}
		}
	}

	/// <summary>
	/// Any previous owner of the bar is stripped, and an error is logged, so that only the catering
	/// organization holds it during a celebration. If the bar is added on the celebration day
	/// inside the selected zone, it is handed over at once instead of waiting for the next start.
	/// </summary>
	public void AddCelebrationBar(BarStorageStructureBehavior barStorageStructureBehavior)
	{
		if (barStorageStructureBehavior.HasOwner())
		{
			barStorageStructureBehavior.GetOwner().RemoveNonZoneTargetable(barStorageStructureBehavior.GetStructure());
			Logger.LogAllError("Celebration bar had owner on adding");
		}
		Structure structure = barStorageStructureBehavior.GetStructure();
		Zone owningZone = structure.GetOwningZone();
		if (IsPublicCelebrationDay() && owningZone == selectedCelebrationZone && selectedCateringOrganization != null)
		{
			selectedCateringOrganization.AddNonZoneTargetable(structure);
		}
		if (!publicCelebrationBarsByZone.ContainsKey(owningZone))
		{
			publicCelebrationBarsByZone.Add(owningZone, new List<Structure>());
		}
		publicCelebrationBarsByZone[owningZone].Add(structure);
	}

	/// <summary>
	/// The caller passes the zone the bar was registered under, because that is the key it was
	/// stored with and it can differ from the bar's current zone.
	/// </summary>
	public void RemoveCelebrationBar(BarStorageStructureBehavior barStorageStructureBehavior, Zone oldZone)
	{
		if (barStorageStructureBehavior.HasOwner())
		{
			barStorageStructureBehavior.GetOwner().RemoveNonZoneTargetable(barStorageStructureBehavior.GetStructure());
		}
		if (publicCelebrationBarsByZone.ContainsKey(oldZone))
		{
			publicCelebrationBarsByZone[oldZone].Remove(barStorageStructureBehavior.GetStructure());
		}
	}

	private void OnActiveOrganizationChanged(ActiveOrganization activeOrganization, OrganizationOwner oldOwner, OrganizationOwner newOwner)
	{
		// Any new owner other than the settlement is handled as if the organization had been
		// removed.
		if (newOwner != OrganizationOwner.Settlement)
		{
			OnActiveOrganizationRemoved(activeOrganization);
		}
	}

	private void OnActiveOrganizationRemoved(ActiveOrganization organization)
	{
		// Only a still-pending schedule is cancelled here; on the celebration day itself the
		// countdown stays at 0 with no caterer.
		if (organization == selectedCateringOrganization)
		{
			RemoveOwnershipOfInnBars();
			selectedCateringOrganization = null;
			TryCancelScheduledCelebration();
		}
	}

	private void OnZoneRemoved(Zone zone)
	{
		if (zone == selectedCelebrationZone)
		{
			selectedCelebrationZone = null;
			// Both cancel paths are tried. Since the countdown is either positive or 0, at most
			// one of them acts.
			TryCancelScheduledCelebration();
			TryCancelCelebration();
		}
	}

	private void OnFamilyLostTenure(Zone zone, ActiveOrganization organization)
	{
		if (organization == selectedCateringOrganization)
		{
			bool ownsInn = false;
			// The organization keeps the catering role while it still owns any zone with
			// InnBehavior; it is dropped only once none remain.
			foreach (Zone ownedZone in organization.GetOwnedZones(false))
			{
				if (ownedZone.GetZoneBehaviour() is InnBehavior)
				{
					ownsInn = true;
					break;
				}
			}
			if (!ownsInn)
			{
				RemoveOwnershipOfInnBars();
				selectedCateringOrganization = null;
				TryCancelScheduledCelebration();
				TryCancelCelebration();
			}
		}
	}

	/// <summary>
	/// Covers the waiting period only (countdown above 0). It clears the countdown without
	/// recording a celebration day, so the cooldown is not started.
	/// </summary>
	private void TryCancelScheduledCelebration()
	{
		if (daysUntilNextCelebration > 0)
		{
			RemoveOwnershipOfInnBars();
			daysUntilNextCelebration = -1;
			NotificationManager.instance.TriggerNotification(NotificationName.CelebrationCanceled, NotificationContextTypeName.Default, null, null);
		}
	}

	/// <summary>
	/// Covers the celebration day only (countdown 0). Like the scheduled case, it leaves
	/// lastPublicCelebrationDayIndex unchanged.
	/// </summary>
	private void TryCancelCelebration()
	{
		if (daysUntilNextCelebration == 0)
		{
			RemoveOwnershipOfInnBars();
			daysUntilNextCelebration = -1;
			NotificationManager.instance.TriggerNotification(NotificationName.CelebrationCanceled, NotificationContextTypeName.Default, null, null);
		}
	}

	public bool ValidateIsCelebrationBar(Structure barStructure)
	{
		Zone owningZone = barStructure.GetOwningZone();
		// The null check stops a structure with no zone from matching when no celebration zone is
		// selected.
		return owningZone != null && GetSelectedCelebrationZone() == owningZone;
	}
}

/*
 * Keeps the yearly royal tax demand, the player's standing with the royal family and a shop of
 * families bought with favor points. On the hour tick that crosses noon on a season's first day,
 * OnHourTick scores the last year in autumn, appends a new KingsYearlyTaxData and rebuilds the
 * royal family's delivery quests. Deliveries and sent regiments add to the newest entry. Favor
 * points buy one of three generated family options or a custom family, and OnMinuteTick spawns
 * each one after its delay. Loading runs LoadSaveData, then BindSaveData to resolve organizations
 * by numeric ID, then AfterLoadingFinished, which subscribes the tick handlers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Plain serializable mirror of KingsYearlyTaxData; the resource dictionary becomes
/// ResourceDictSaveData and the equipment set becomes an int array of enum values.
/// </summary>
[System.Serializable]
public class KingsYearlyTaxDataSaveData : ISerializableItem
{
	public int resourceValueRequested;
	public int resourceValueDelivered;
	public ResourceDictSaveData receivedResources;
	public int combatPowerRequested;
	public int combatPowerDelivered;
	public Vector3Int entryPosition;
	public uint year;
	public int pointsGained;
	public float reputationChange;
	public float finalReputation;
	public int[] bonusEquipment;
}

/// <summary>
/// One year's royal demand and what was delivered against it; the last entry in
/// RoyaltyManager.royalTaxData is the year in progress, and earlier entries keep their scored
/// result.
/// </summary>
public class KingsYearlyTaxData : ISerializable
{
	/// <summary>
	/// Requested value in base-price units; 0 when the resources module is off, which EvaluateTaxes
	/// treats as fully met.
	/// </summary>
	public int resourceValueRequested;
	/// <summary>
	/// Sum of scaled values added by ReceiveResources, each call rounded up on its own.
	/// </summary>
	public int resourceValueDelivered;
	public Dictionary<ResourceName, int> receivedResources;
	/// <summary>
	/// 0 means no soldier demand this year.
	/// </summary>
	public int combatPowerRequested;
	/// <summary>
	/// Raised by RoyaltyManager.MarkRegimentAsSentToWar.
	/// </summary>
	public int combatPowerDelivered;
	/// <summary>
	/// Rolled in GenerateNewTaxData and passed to the work group when its delivered combat power is
	/// measured.
	/// </summary>
	public HashSet<EquipmentName> bonusEquipment;
	public Vector3Int entryPosition;
	public uint year;
	/// <summary>
	/// Set by EvaluateTaxes: 100 for a year at or above the favor threshold, otherwise 0.
	/// </summary>
	public int pointsGained;
	/// <summary>
	/// Difference in relationship measured before and after scoring.
	/// </summary>
	public float reputationChange;
	public float finalReputation;

	/// <summary>
	/// Only the collections and the delivered and combat counters are set here; year, requests and
	/// results are filled in by the manager.
	/// </summary>
	public KingsYearlyTaxData()
	{
		receivedResources = new Dictionary<ResourceName, int>();
		combatPowerRequested = combatPowerDelivered = resourceValueDelivered = 0;
		bonusEquipment = new HashSet<EquipmentName>();
	}

	/// <summary>
	/// Adds the amounts to receivedResources and converts them to value: the sum of base price
	/// times amount, multiplied by masterOfCoinBonus when a Master of Coin exists, then rounded up.
	/// Example: 10 units at price 3 and 5 units at price 4 give 50; with a bonus of 1.25 that is
	/// 62.5, so 63 is added.
	/// </summary>
	public void ReceiveResources(Dictionary<ResourceName, int> toAccept)
	{
		bool masterOfCoinExists = ImportantPersonManager.instance.ImportantPersonExists(ImportantPersonType.MasterOfCoin);
		int resourceValue = 0;
		foreach (var pair in toAccept)
		{
			if (!receivedResources.ContainsKey(pair.Key))
			{
				receivedResources.Add(pair.Key, 0);
			}

			receivedResources[pair.Key] += pair.Value;
			resourceValue += EconomyManager.instance.GetResourceBasePrice(pair.Key) * pair.Value;
		}

		// Rounding happens per call, so a delivery split over several calls can add up to one unit
		// more per call than a single call.
		resourceValue = Mathf.CeilToInt(resourceValue * (masterOfCoinExists ? RoyaltyManager.instance.royaltyData.masterOfCoinBonus : 1f));

		resourceValueDelivered += resourceValue;
	}

	public ISerializableItem Serialize()
	{
		KingsYearlyTaxDataSaveData saveData = new KingsYearlyTaxDataSaveData();

		saveData.receivedResources = ResourceDictSaveData.Serialize(receivedResources);
		saveData.resourceValueRequested = resourceValueRequested;
		saveData.resourceValueDelivered = resourceValueDelivered;
		saveData.combatPowerRequested = combatPowerRequested;
		saveData.combatPowerDelivered = combatPowerDelivered;
		saveData.entryPosition = entryPosition;
		saveData.year = year;
		saveData.pointsGained = pointsGained;
		saveData.reputationChange = reputationChange;
		saveData.finalReputation = finalReputation;

		// Enum values are written as ints in the set's enumeration order; LoadSaveData casts them
		// back.
		saveData.bonusEquipment = new int[bonusEquipment.Count];
		int i = 0;
		foreach (EquipmentName equipmentName in bonusEquipment)
		{
			saveData.bonusEquipment[i] = (int)equipmentName;
			i++;
		}

		return saveData;
	}

	public IEnumerator LoadSaveData(ISerializableItem saveData)
	{
		KingsYearlyTaxDataSaveData taxSaveData = (KingsYearlyTaxDataSaveData)saveData;

		// The dictionary is replaced rather than cleared, so reloading into the same object leaves
		// nothing from before.
		receivedResources = new Dictionary<ResourceName, int>();
		if (taxSaveData.receivedResources != null)
		{
			// The loader is an iterator advanced once with MoveNext, so only its code up to the
			// first yield runs here.
			ResourceDictSaveData.LoadSaveData(taxSaveData.receivedResources, receivedResources).MoveNext();
		}
		resourceValueRequested = taxSaveData.resourceValueRequested;
		resourceValueDelivered = taxSaveData.resourceValueDelivered;
		combatPowerRequested = taxSaveData.combatPowerRequested;
		combatPowerDelivered = taxSaveData.combatPowerDelivered;
		entryPosition = taxSaveData.entryPosition;
		year = taxSaveData.year;
		pointsGained = taxSaveData.pointsGained;
		reputationChange = taxSaveData.reputationChange;
		finalReputation = taxSaveData.finalReputation;
		bonusEquipment = new HashSet<EquipmentName>();
		// A save with a null array loads as an empty set.
		if (taxSaveData.bonusEquipment != null)
		{
			foreach (int eqName in taxSaveData.bonusEquipment)
			{
				bonusEquipment.Add((EquipmentName)eqName);
			}
		}
		yield break;
	}

	public IEnumerator BindSaveData(ISerializableItem saveData)
	{
		KingsYearlyTaxDataSaveData taxSaveData = (KingsYearlyTaxDataSaveData)saveData;
		yield break;
	}

	public IEnumerator AfterLoadingFinished()
	{
		yield break;
	}
}

/// <summary>
/// Save form of FamilyOption; familyID is the organization's numeric ID, or -1 when the slot is
/// empty.
/// </summary>
[System.Serializable]
public class FamilyOptionSaveData : ISerializableItem
{
	public int familyID;
	public bool isWaitingForSpawn;
	public uint spawnTimestamp;
	public int price;
	public bool newFamilyOnSpawn;
}

/// <summary>
/// One purchasable family slot: the generated organization, its favor-point price and the pending
/// spawn state.
/// </summary>
public class FamilyOption : ISerializable
{
	public WorldOrganization worldOrganization;
	/// <summary>
	/// True once paid for; OnMinuteTick spawns the family when spawnTimestamp has passed.
	/// </summary>
	public bool isWaitingForSpawn;
	public uint spawnTimestamp;
	public int price;
	/// <summary>
	/// Set by RefreshFamilies on a slot that is waiting to spawn, so OnFamilySpawn generates a
	/// replacement afterwards instead of leaving the slot empty.
	/// </summary>
	public bool newFamilyOnSpawn;

	public ISerializableItem Serialize()
	{
		FamilyOptionSaveData saveData = new FamilyOptionSaveData();

		if (worldOrganization != null)
		{
			saveData.familyID = worldOrganization.GetNumID();
		}
		else
		{
			saveData.familyID = -1;
		}
		saveData.isWaitingForSpawn = isWaitingForSpawn;
		saveData.spawnTimestamp = spawnTimestamp;
		saveData.price = price;
		saveData.newFamilyOnSpawn = newFamilyOnSpawn;

		return saveData;
	}

	/// <summary>
	/// Copies plain values only; the organization reference is resolved in BindSaveData, the later
	/// load phase.
	/// </summary>
	public IEnumerator LoadSaveData(ISerializableItem saveData)
	{
		FamilyOptionSaveData optionSaveData = (FamilyOptionSaveData)saveData;

		isWaitingForSpawn = optionSaveData.isWaitingForSpawn;
		spawnTimestamp = optionSaveData.spawnTimestamp;
		price = optionSaveData.price;
		newFamilyOnSpawn = optionSaveData.newFamilyOnSpawn;
		yield break;
	}

	public IEnumerator BindSaveData(ISerializableItem saveData)
	{
		FamilyOptionSaveData optionSaveData = (FamilyOptionSaveData)saveData;

		// -1 leaves worldOrganization as it is, which is null for a freshly created option.
		if (optionSaveData.familyID != -1)
		{
			worldOrganization = NPCManager.instance.worldOrganizationDB.GetItemByID(optionSaveData.familyID);
		}
		yield break;
	}

	public IEnumerator AfterLoadingFinished()
	{
		yield break;
	}
}

[System.Serializable]
public class RoyaltyManagerSaveData : ISerializableItem
{
	public int royalFamilyID;
	/// <summary>
	/// Years in list order, oldest first.
	/// </summary>
	public List<KingsYearlyTaxDataSaveData> previousTaxData;
	public int relationshipPercentage;
	public int favorPoints;
	public float favoritismBonus;
	public uint familyRefreshTimer;
	public FamilyOptionSaveData[] familyOptions;
	public FamilyOptionSaveData customFamilyOption;
}

/// <summary>
/// Singleton MonoBehaviour; other classes reach it through instance, which Awake sets.
/// </summary>
public class RoyaltyManager : MonoBehaviour, ISerializable
{
	public KingsTaxesToggle kingsReportToggle;

	public WorldOrganization royalFamily;
	/// <summary>
	/// Oldest first; GetCurrentYearKingTaxData reads the last element as the current year.
	/// </summary>
	public List<KingsYearlyTaxData> royalTaxData;

	public static RoyaltyManager instance;

	/// <summary>
	/// Spent by AcceptFamily and GenerateCustomFamily, raised by EvaluateTaxes.
	/// </summary>
	public int favorPoints;
	/// <summary>
	/// World-time second at which RefreshFamilies is next due; 0 forces a refresh on the next
	/// minute tick.
	/// </summary>
	public uint nextFamilyRefreshTimestamp;
	/// <summary>
	/// GenerateFamilyOption picks the profession tier from the slot index.
	/// </summary>
	public FamilyOption[] familyOptions;
	public FamilyOption customFamilyOption;

	public UnityEvent OnFavorFamiliesRefreshed;
	public UnityEvent OnFavorPointsChange;
	public UnityEvent OnTaxDataGenerated;
	public OnResourceChangeDictEvent OnTaxedResourceCollected;

	public RoyaltyData royaltyData;

	private void Awake()
	{
		instance = this;

		royalTaxData = new List<KingsYearlyTaxData>();
		// LoadSaveData writes saved options into these three objects by index.
		familyOptions = new FamilyOption[3];
		for (int i = 0; i < 3; i++)
		{
			familyOptions[i] = new FamilyOption();
		}
		customFamilyOption = new FamilyOption();

		OnFavorFamiliesRefreshed = new UnityEvent();
		OnFavorPointsChange = new UnityEvent();
		OnTaxedResourceCollected = new OnResourceChangeDictEvent();
	}

	public ISerializableItem Serialize()
	{
		RoyaltyManagerSaveData saveData = new RoyaltyManagerSaveData();

		// royalFamily must be set at this point; AfterLoadingFinished generates it when it is
		// missing.
		saveData.royalFamilyID = royalFamily.GetNumID();
		saveData.previousTaxData = new List<KingsYearlyTaxDataSaveData>();
		foreach (KingsYearlyTaxData taxData in royalTaxData)
		{
			saveData.previousTaxData.Add((KingsYearlyTaxDataSaveData)taxData.Serialize());
		}
		saveData.favorPoints = favorPoints;
		saveData.familyRefreshTimer = nextFamilyRefreshTimestamp;

		saveData.familyOptions = new FamilyOptionSaveData[familyOptions.Length];
		for (int i = 0; i < familyOptions.Length; i++)
		{
			saveData.familyOptions[i] = (FamilyOptionSaveData)familyOptions[i].Serialize();
		}
		saveData.customFamilyOption = (FamilyOptionSaveData)customFamilyOption.Serialize();

		return saveData;
	}

	public IEnumerator LoadSaveData(ISerializableItem saveData)
	{
		RoyaltyManagerSaveData saveDataT = (RoyaltyManagerSaveData)saveData;

		// Appends to the list Awake created, keeping the order of previousTaxData so BindSaveData
		// can match entries by index.
		foreach (KingsYearlyTaxDataSaveData taxDataSave in saveDataT.previousTaxData)
		{
			KingsYearlyTaxData taxData = new KingsYearlyTaxData();
			taxData.LoadSaveData(taxDataSave).MoveNext();

			royalTaxData.Add(taxData);
		}
		favorPoints = saveDataT.favorPoints;
		nextFamilyRefreshTimestamp = saveDataT.familyRefreshTimer;

		// Each saved option loads into the existing object at the same index, so the save may hold
		// no more options than Awake made.
		for (int i = 0; i < saveDataT.familyOptions.Length; i++)
		{
			familyOptions[i].LoadSaveData(saveDataT.familyOptions[i]).MoveNext();
		}

		// When the save has no custom option, the fresh one from Awake is kept.
		if (saveDataT.customFamilyOption != null)
		{
			customFamilyOption.LoadSaveData(saveDataT.customFamilyOption).MoveNext();
		}

		yield return 0;
	}

	public IEnumerator BindSaveData(ISerializableItem saveData)
	{
		RoyaltyManagerSaveData saveDataT = (RoyaltyManagerSaveData)saveData;
		// Resolved by numeric ID; if royalFamily is still null afterwards, AfterLoadingFinished
		// generates a new royal family.
		royalFamily = NPCManager.instance.worldOrganizationDB.GetItemByID(saveDataT.royalFamilyID);

		// Each yield splits binding into steps that the caller resumes one at a time.
		yield return 0;

		for (int i = 0; i < saveDataT.previousTaxData.Count; i++)
		{
			// Index i lines up because LoadSaveData appended the entries in save order.
			royalTaxData[i].BindSaveData(saveDataT.previousTaxData[i]).MoveNext();
		}

		yield return 0;

		for (int i = 0; i < saveDataT.familyOptions.Length; i++)
		{
			familyOptions[i].BindSaveData(saveDataT.familyOptions[i]).MoveNext();
		}

		yield return 0;

		if (saveDataT.customFamilyOption != null)
		{
			customFamilyOption.BindSaveData(saveDataT.customFamilyOption).MoveNext();
		}

		yield return 0;
	}

	public IEnumerator AfterLoadingFinished()
	{
		foreach (KingsYearlyTaxData taxData in royalTaxData)
		{
			taxData.AfterLoadingFinished().MoveNext();
		}

		for (int i = 0; i < familyOptions.Length; i++)
		{
			familyOptions[i].AfterLoadingFinished().MoveNext();
		}
		customFamilyOption.AfterLoadingFinished().MoveNext();

		// Listeners are added here rather than in Awake, so no tick reaches the handlers before
		// this method has run.
		GameManager.instance.onHourTick.AddListener(OnHourTick);
		GameManager.instance.onMinuteTick.AddListener(OnMinuteTick);
		GameManager.instance.onMorningStartTick.AddListener(OnMorningStartTick);

		// When royalFamily is null, a family of the selected royalty type is generated and its
		// finishing step is run immediately.
		if (royalFamily == null)
		{
			royalFamily = NPCManager.instance.GenerateRoyalFamily(GameManager.instance.selectedRoyaltyType);
			royalFamily.AfterLoadingFinished().MoveNext();
		}

		// Sets the maxed-relationship stat again for a loaded game that is already at the top.
		if (GetRulerToRoyalRelationship() >= 1f)
		{
			Achievements.AchievementConnectionManager.instance.SetIntStat(Achievements.StatAPIName.RoyalRelationshipMaxed, 1);
		}

		yield return 0;
	}

	/// <summary>
	/// Reads the royal family's relationship entry for the player's ruling organization;
	/// EvaluateTaxes ends the game at -1 or below, and 1 or above counts as maxed.
	/// </summary>
	public float GetRulerToRoyalRelationship()
	{
		return royalFamily.organizationRelationships[PlayerManager.instance.GetWorldRulingOrganization()].GetRelationshipValue();
	}

	/// <summary>
	/// Sets the starting favor points and fills all three family options.
	/// </summary>
	public void InitNewGameData()
	{
		favorPoints = royaltyData.startingFavorPoints;
		RefreshFamilies();
	}

	/// <summary>
	/// Builds next year's demand from population. The multiplier is the taxation difficulty × total
	/// settlement population × a random roll, floored at minPopulationLimit. The resource value is
	/// valuePerPerDayCitizen × daysInYear × multiplier, so settings of 2, 28 and 50 would give
	/// 2800.
	/// </summary>
	public void GenerateNewTaxData()
	{
		float populationMuliplier = GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.TaxationStrength) * NPCManager.instance.GetTotalSettlementPopulation() * MathUtils.RollFromMinMaxVector(royaltyData.minMaxValuePopulationCountMultiplier);
		populationMuliplier = Mathf.Max(royaltyData.minPopulationLimit, populationMuliplier);

		KingsYearlyTaxData taxData = new KingsYearlyTaxData();
		if (GameManager.instance.IsGameModuleActive(GameModuleName.RoyaltyResources))
		{
			taxData.resourceValueRequested = Mathf.RoundToInt(royaltyData.valuePerPerDayCitizen * WorldTime.daysInYear * populationMuliplier);
		}

		// Count is taken before the new entry is appended. With firstYearOfSoldiers set to 3,
		// soldiers are first requested once two years already exist, that is, for the third entry.
		if(royalTaxData.Count >= (royaltyData.firstYearOfSoldiers -1) && GameManager.instance.IsGameModuleActive(GameModuleName.RoyaltySoldiers))
		{
			// The soldier count is rounded before scaling, so requests are whole multiples of
			// combatPowerPerSoldier.
			taxData.combatPowerRequested = Mathf.RoundToInt(royaltyData.soldiersPerCitizen * populationMuliplier) * royaltyData.combatPowerPerSoldier;

			if (taxData.combatPowerRequested > 0)
			{
			
				// Shuffles the valid equipment and adds each item on its own selection chance,
				// stopping as soon as the rolled maximum is reached; one pass may end with fewer
				// items.
				int maxBonusEquipment = MathUtils.RollFromMinMaxVector(royaltyData.minMaxBonusEqiupments);
				List <EquipmentDefinition> neededEquipmentList = EconomyManager.instance.GetListOfValidBonusEquipments();
				Utils.RandomizeList(neededEquipmentList);
				foreach (EquipmentDefinition equipmentDefinition in neededEquipmentList)
				{
					if (MathUtils.RollChance(equipmentDefinition.selectAsBonusEquipmentChance))
					{
						taxData.bonusEquipment.Add(equipmentDefinition.equipmentName);
					}

					if (taxData.bonusEquipment.Count >= maxBonusEquipment)
					{
						break;
					}
				}

				//failsafe
				if (taxData.bonusEquipment.Count == 0)
				{
					// When every chance roll missed, one item is picked uniformly from the list.
					taxData.bonusEquipment.Add(neededEquipmentList[Random.Range(0, neededEquipmentList.Count)].equipmentName);
				}
			}
		}

		// The entry is tagged with next year's number.
		taxData.year = WorldTime.GetWorldYearNumber(GameManager.instance.GetWorldTime()) + 1;
		royalTaxData.Add(taxData);
		NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.KingdomTax);

		OnTaxDataGenerated.Invoke();
	}

	/// <summary>
	/// Records a gain or loss stat by sign (zero records neither), applies the change to the royal
	/// family's relationship with the ruling organization, then checks the maxed stat again.
	/// </summary>
	public void ChangeReputation(float amount)
	{
		if(amount > 0f)
		{
			Achievements.AchievementConnectionManager.instance.SetIntStat(Achievements.StatAPIName.RoyalRelationshipGained, 1);
		}
		else if (amount < 0f)
		{
			Achievements.AchievementConnectionManager.instance.SetIntStat(Achievements.StatAPIName.RoyalRelationshipLost, 1);
		}

		royalFamily.ChangeRelationship(PlayerManager.instance.GetWorldRulingOrganization(), amount);

		if (GetRulerToRoyalRelationship() >= 1f)
		{
			Achievements.AchievementConnectionManager.instance.SetIntStat(Achievements.StatAPIName.RoyalRelationshipMaxed, 1);
		}
	}

	/// <summary>
	/// Scores the current year as a weighted sum of two delivery ratios, each 1 when nothing was
	/// requested. Example: 800 of 1000 resource value and 30 of 60 combat power give ratios of 0.8
	/// and 0.5; with both impacts at 0.5 the score is 0.65.
	/// </summary>
	private void EvaluateTaxes()
	{
		float oldRelationship = GetRulerToRoyalRelationship();
		int pointsGained = 0;
		KingsYearlyTaxData taxData = GetCurrentYearKingTaxData();

		float resourceEvaluationValue = 1f;
		if(taxData.resourceValueRequested > 0)
		{
			resourceEvaluationValue = taxData.resourceValueDelivered / (float)taxData.resourceValueRequested;
		}

		float combatPowerEvaluationValue = 1f;
		if(taxData.combatPowerRequested > 0)
		{
			combatPowerEvaluationValue = taxData.combatPowerDelivered / (float)taxData.combatPowerRequested;
		}

		float taxEvaluation = (royaltyData.resourceDeliveryImpact * resourceEvaluationValue) + (royaltyData.soldiersDeliveryImpact * combatPowerEvaluationValue);

		// Favor does not depend on the tax modules; with nothing requested both ratios are 1, so
		// the score equals the sum of the two impacts.
		if (taxEvaluation >= royaltyData.favorPointThreshold)
		{
			pointsGained += 100; //whole point
			OnFavorPointsChange.Invoke();
		}

		bool taxesActive = GameManager.instance.IsGameModuleActive(GameModuleName.RoyaltyResources) || GameManager.instance.IsGameModuleActive(GameModuleName.RoyaltySoldiers);
		if (taxesActive)
		{
			// A score below the neutral threshold costs 0.25 relationship; at -1 or lower the game
			// ends.
			if (taxEvaluation < royaltyData.neutralReactionThreshold)
			{
				ChangeReputation(-0.25f);
				if (GetRulerToRoyalRelationship() <= -1f)
				{
					GameManager.instance.SetGameOver(GameOverTrigger.RoyalRelationship);
				}
				else
				{
					SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.Notify_KingFailure);
				}
			}
			else if (taxEvaluation - 1f > -0.01f)
			{
				ChangeReputation(0.25f);
				SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.Notify_KingSuccess);
			}
			else
			{
				SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.Notify_KingNeutral);
			}
		}

		favorPoints += pointsGained;
		// Stored after all changes, so it reflects the relationship as actually applied.
		taxData.reputationChange = GetRulerToRoyalRelationship() - oldRelationship;
		taxData.pointsGained = pointsGained;
		taxData.finalReputation = GetRulerToRoyalRelationship();
	}

	/// <summary>
	/// Runs every game minute. It refreshes the offers when the timer is 0 or has passed, then,
	/// unless the game is over, spawns any paid family whose time has come.
	/// </summary>
	private void OnMinuteTick(uint minute, uint deltaMinute)
	{
		if (nextFamilyRefreshTimestamp == 0 || WorldTime.TimestampIsInThePast(GameManager.instance.GetWorldTime(), nextFamilyRefreshTimestamp))
		{
			RefreshFamilies();
		}

		if (!GameManager.instance.IsGameOver())
		{
			for (int i = 0; i < familyOptions.Length; i++)
			{
				if (familyOptions[i].isWaitingForSpawn && WorldTime.TimestampIsInThePast(GameManager.instance.GetWorldTime(), familyOptions[i].spawnTimestamp))
				{
					OnFamilySpawn(i);
				}

				// This check sits inside the slot loop, but the first spawn clears
				// isWaitingForSpawn, so later passes skip it.
				if (customFamilyOption.isWaitingForSpawn && WorldTime.TimestampIsInThePast(GameManager.instance.GetWorldTime(), customFamilyOption.spawnTimestamp))
				{
					OnCustomFamilySpawn();
				}
			}
		}
	}

	private void RefreshFamilies()
	{
		uint currentTimestamp = GameManager.instance.GetWorldTime();
		// Resyncs the timer when it is 0, more than one interval behind, or more than one interval
		// ahead of now; otherwise refreshes keep a fixed cadence from the previous due time.
		// Example: with an interval of 600, now at 5000 and a stored value of 3000, the timer
		// resets to 5000 and the next refresh is due at 5600.
		if (nextFamilyRefreshTimestamp == 0 || (nextFamilyRefreshTimestamp + GameManager.instance.gameSettings.favorFamilyRefreshSeconds < currentTimestamp) || (nextFamilyRefreshTimestamp > currentTimestamp + GameManager.instance.gameSettings.favorFamilyRefreshSeconds))
		{
			//failsafe for saved nort nextFamilyRefreshTimestamp values
			nextFamilyRefreshTimestamp = currentTimestamp;
		}
		nextFamilyRefreshTimestamp += GameManager.instance.gameSettings.favorFamilyRefreshSeconds;

		//choose organizations
		List<NPCProfessionName> includedProfessions = new List<NPCProfessionName>();
		for (int i = 0; i < familyOptions.Length; i++)
		{
			// Paid-for options waiting to spawn are kept and only flagged for replacement after
			// they spawn.
			if(familyOptions[i].worldOrganization != null && familyOptions[i].isWaitingForSpawn)
			{
				familyOptions[i].newFamilyOnSpawn = true;
				continue;
			}

			if (i == 0)
			{
				GenerateFamilyOption(i, ref includedProfessions);
			}
			else if (i == 1)
			{
				GenerateFamilyOption(i, ref includedProfessions);
			}
			else
			{
				GenerateFamilyOption(i, ref includedProfessions);
			}
		}

		OnFavorFamiliesRefreshed.Invoke();
	}

	/// <summary>
	/// Replaces the slot at index with a newly generated family. Slot 0 is Basic tier and slot 1 is
	/// Manufacturing; slot 2 is Crafting or SkilledLabor by chance, or an artisan of any tier when
	/// the noble roll hits. Both rolls happen on every call.
	/// </summary>
	private void GenerateFamilyOption(int index, ref List<NPCProfessionName> includedProfessions)
	{
		NPCProfessionTier tier;
		bool chanceForNobleFamily = MathUtils.RollChance(royaltyData.probabilityForNobleFamilyForFavor);
		bool chanceCraftingFamilyTier = MathUtils.RollChance(royaltyData.probabilityForCarftingProfessionTier);
		if (index == 0) // first option is always the basic profession tier
		{
			tier = NPCProfessionTier.Basic;
		}
		else if (index == 1) // second option is always the manufacturing profession tier
		{
			tier = NPCProfessionTier.Manufacturing;
		}
		else if (chanceCraftingFamilyTier)
		{
			tier = NPCProfessionTier.Crafting;
		}
		else
		{
			tier = NPCProfessionTier.SkilledLabor;
		}

		NPCProfessionName randomProfession = NPCProfessionName.Undefined;
		// Draws at least ten times, and after that keeps drawing until the last draw is defined
		// and not in includedProfessions; only that last draw is used.
		for (int j = 0; randomProfession == NPCProfessionName.Undefined || (includedProfessions.Contains(randomProfession)) || j < 10; j++)
		{
			// The non-short-circuit & evaluates both plain bools and gives the same result as &&.
			if(index == 2 & chanceForNobleFamily)
			{
				randomProfession = NPCManager.instance.GetRandomArtisanProfessionAnyTier(true);
			}
			else
			{
				randomProfession = NPCManager.instance.GetRandomPeasantProfession(tier, true);
			}
		}
		if (randomProfession == NPCProfessionName.Undefined)
		{
			randomProfession = NPCProfessionName.Farming; //should never happen, but just in case
		}
		includedProfessions.Add(randomProfession);

		int familyMembers = NPCManager.instance.npcFactory.GetRandomizedFamilySize();
		if (familyMembers < 3)
		{
			familyMembers++; //increase size for family option
		}

		if (familyOptions[index].worldOrganization != null) //if previous family
		{
			WorldOrganization oldFamily = familyOptions[index].worldOrganization;
			// The replaced family is marked for destruction in the organization database before
			// the slot object is recreated.
			NPCManager.instance.worldOrganizationDB.MarkItemToBeDestroyed(oldFamily);
		}
		familyOptions[index] = new FamilyOption();
		// The profession level is a random 1 to 3, because Random.Range with ints excludes the
		// upper bound 4.
		familyOptions[index].worldOrganization = NPCManager.instance.GenerateFamilyBusinessOption(familyMembers, randomProfession, true, Random.Range(1, 4));
		// The price comes from the generated family, so it reflects the actual member count and
		// best profession level.
		familyOptions[index].price = CalculateFamilyFavorPointPrice(familyOptions[index].worldOrganization);

		foreach (WorldNPC npc in familyOptions[index].worldOrganization.GetMembers())
		{
			// Each member and each animal is advanced once, so the finishing setup runs just as it
			// does after a load.
			npc.AfterLoadingFinished().MoveNext();
		}

		foreach (WorldAnimal animal in familyOptions[index].worldOrganization.GetFamilyAnimals())
		{
			animal.AfterLoadingFinished().MoveNext();
		}
	}

	/// <summary>
	/// Buys a custom family immediately. The price is recomputed from the profession, the level and
	/// the size choice, and the call does nothing if favor points fall short.
	/// </summary>
	public void GenerateCustomFamily(NPCProfessionName professionName, int professionLvl, int size)
	{
		int primeCost = CalculateCustomFamilyFavorPointPrice(professionName, professionLvl, size);
		if(primeCost > favorPoints)
		{
			return;//in case price increased from last visit
		}

		if (customFamilyOption.worldOrganization != null) //if previous family
		{
			WorldOrganization oldFamily = customFamilyOption.worldOrganization;
			NPCManager.instance.worldOrganizationDB.MarkItemToBeDestroyed(oldFamily);
		}
		customFamilyOption = new FamilyOption();
		customFamilyOption.worldOrganization = NPCManager.instance.GenerateFamilyBusinessOption(size, professionName, true, professionLvl);
		customFamilyOption.price = primeCost;

		favorPoints -= customFamilyOption.price;
		customFamilyOption.isWaitingForSpawn = true;
		// The spawn is scheduled one to two in-game days ahead, since Random.Range with floats
		// returns a value between 1 and 2.
		customFamilyOption.spawnTimestamp = (uint)(GameManager.instance.GetWorldTime() + (WorldTime.GetDayLengthInSeconds() * Random.Range(1f, 2f)));
		OnFavorPointsChange.Invoke();
		SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.Notify_GoalComplete);

		foreach (WorldNPC npc in customFamilyOption.worldOrganization.GetMembers())
		{
			npc.AfterLoadingFinished().MoveNext();
		}

		foreach (WorldAnimal animal in customFamilyOption.worldOrganization.GetFamilyAnimals())
		{
			animal.AfterLoadingFinished().MoveNext();
		}
	}

	/// <summary>
	/// Spawns the paid family at the map entry, hands it to the settlement and pans the camera to
	/// it. The slot is emptied whether or not an entry point was found, and is refilled only if
	/// RefreshFamilies flagged it while it waited.
	/// </summary>
	void OnFamilySpawn(int index)
	{
		Vector3Int mapEntryPoint;
		if (WorldManager.instance.GetMapEntryPoint(out mapEntryPoint))
		{
			WorldOrganization activeOrganization = familyOptions[index].worldOrganization;
			ActiveOrganization spawnedOrg = NPCManager.instance.SpawnFamilyAtBorderWithDelay(activeOrganization, mapEntryPoint, activeOrganization.IsPeasantFamilyBusiness(), 0);
			NPCManager.instance.CreateFirstTimeSpawnResourcesForOrganization(activeOrganization);
			activeOrganization.SetOrganizationOwner(OrganizationOwner.Settlement);
			CameraManager.instance.PanToPosition(spawnedOrg.entryPosition);
		}
		familyOptions[index].worldOrganization = null;
		familyOptions[index].isWaitingForSpawn = false;
		OnFavorFamiliesRefreshed.Invoke();
		SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.Notify_Announcement);

		if (familyOptions[index].newFamilyOnSpawn)
		{
			// Excludes the professions of the other occupied slots, so the replacement differs
			// from them.
			List<NPCProfessionName> includedProfessions = new List<NPCProfessionName>();
			for (int i = 0; i < familyOptions.Length; i++)
			{
				if(i != index && familyOptions[i].worldOrganization != null)
				{
					includedProfessions.Add(familyOptions[i].worldOrganization.baseOrganization.GetAssociatedProfession());
				}
			}
			GenerateFamilyOption(index, ref includedProfessions);
		}
	}

	/// <summary>
	/// Same spawn steps for the custom option; it is not regenerated afterwards.
	/// </summary>
	void OnCustomFamilySpawn()
	{
		Vector3Int mapEntryPoint;
		if (WorldManager.instance.GetMapEntryPoint(out mapEntryPoint))
		{
			WorldOrganization activeOrganization = customFamilyOption.worldOrganization;
			ActiveOrganization spawnedOrg = NPCManager.instance.SpawnFamilyAtBorderWithDelay(activeOrganization, mapEntryPoint, activeOrganization.IsPeasantFamilyBusiness(), 0);
			NPCManager.instance.CreateFirstTimeSpawnResourcesForOrganization(activeOrganization);
			activeOrganization.SetOrganizationOwner(OrganizationOwner.Settlement);
			CameraManager.instance.PanToPosition(spawnedOrg.entryPosition);
		}
		customFamilyOption.worldOrganization = null;
		customFamilyOption.isWaitingForSpawn = false;
		SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.Notify_Announcement);
	}

	/// <summary>
	/// Price is 4 per member + tier price + 200 × (level / maxProfessionLevel)². Example: 5
	/// members, Crafting, level 5 of 10 gives 20 + 45 + 50 = 115. A tier not listed adds 0.
	/// </summary>
	private int GetFamilyPrice(int members, NPCProfessionName profession, int professionLevel)
	{
		NPCProfessionTier tier = NPCManager.instance.GetProfessionTier(profession);
		int tierPrice = 0;
		if (tier == NPCProfessionTier.Luxury)
		{
			tierPrice = 60;
		}
		else if (tier == NPCProfessionTier.Crafting)
		{
			tierPrice = 45;
		}
		else if (tier == NPCProfessionTier.SkilledLabor)
		{
			tierPrice = 35;
		}
		else if (tier == NPCProfessionTier.Manufacturing)
		{
			tierPrice = 25;
		}
		else if (tier == NPCProfessionTier.Basic)
		{
			tierPrice = 15;
		}

		float levelFormulaMultiplier = 200f;
		// The cast to float keeps the level ratio from becoming integer division.
		float percentLevel = (float)professionLevel / GameManager.instance.gameSettings.maxProfessionLevel;
		int lvlPrice = Mathf.RoundToInt(levelFormulaMultiplier * Mathf.Pow(percentLevel, 2));
		return (members * 4) + tierPrice + lvlPrice;
	}

	/// <summary>
	/// Maps the size choices 0, 1 and 2, and anything else, to 1, 2, 5 and 8 members and adds 50%.
	/// The 115 above becomes 172.5, which Mathf.RoundToInt turns into 172 because it rounds halves
	/// to the even integer.
	/// </summary>
	public int CalculateCustomFamilyFavorPointPrice(NPCProfessionName profession, int professionLvl, int size)
	{
		int memberCount = 0;
		if(size == 0)
		{
			memberCount = 1;
		}
		else if(size == 1)
		{
			memberCount = 2;
		}
		else if (size == 2)
		{
			memberCount = 5;
		}
		else
		{
			memberCount = 8;
		}

		return Mathf.RoundToInt(GetFamilyPrice(memberCount, profession, professionLvl) * 1.5f);
	}

	/// <summary>
	/// Uses the highest level any member has in the organization's associated profession, or 0 if
	/// no member knows it.
	/// </summary>
	public int CalculateFamilyFavorPointPrice(WorldOrganization activeOrganization)
	{
		NPCProfessionName profession = activeOrganization.baseOrganization.GetAssociatedProfession();
		int professionLvl = 0;
		foreach (WorldNPC npc in activeOrganization.GetMembers())
		{
			if (npc.GetKnownProfessions().Contains(profession))
			{
				int npcProfLvl = npc.professions[profession].GetProfessionLvl();
				if (professionLvl < npcProfLvl)
				{
					professionLvl = npcProfLvl;
				}
			}
		}
		return GetFamilyPrice(activeOrganization.GetMembers().Count, profession, professionLvl);
	}

	/// <summary>
	/// Does nothing for an empty slot or when favor points are short. Otherwise it pays and
	/// schedules the spawn one to two days later, leaving the family in the slot until OnMinuteTick
	/// spawns it.
	/// </summary>
	public void AcceptFamily(int index)
	{
		FamilyOption option = familyOptions[index];
		if(option.worldOrganization != null)
		{
			int price = option.price;
			if(price <= favorPoints)
			{
				favorPoints -= price;

				familyOptions[index].isWaitingForSpawn = true;
				familyOptions[index].spawnTimestamp = (uint)(GameManager.instance.GetWorldTime() + (WorldTime.GetDayLengthInSeconds() * Random.Range(1f, 2f)));
				OnFavorPointsChange.Invoke();
				OnFavorFamiliesRefreshed.Invoke();
				SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.Notify_GoalComplete);
			}
		}
	}

	/// <summary>
	/// Fires the tax-day notice when day is 0, or when deltaDays exceeds day, which means the
	/// counter passed 0 during this tick.
	/// </summary>
	void OnMorningStartTick(uint day, uint deltaDays)
	{
		if (day == 0 || day < deltaDays)
		{
			NotificationManager.instance.TriggerNotification(NotificationName.TaxPaymentDay);
		}
	}

	private void OnHourTick(uint hour, uint deltaHours)
	{
		// No tax cycle runs in the tutorial, in the main menu or after game over.
		if(GameManager.instance.gameMode == GameMode.Tutorial || LoadingManager.instance.IsInMainMenu() || GameManager.instance.IsGameOver())
		{
			return;
		}

		uint currentDay = WorldTime.GetDayOfSeasonIndex(GameManager.instance.GetWorldTime());
		// Fires once, on the hour tick that crosses noon on day 0 of a season. Hour 13 with
		// deltaHours 2 started at 11, so it runs; the next tick starts at 13 and does not.
		if (currentDay == 0 && hour >= 12 && hour - deltaHours < 12) //first day of season change
		{
			// Captured before GenerateNewTaxData appends, so it means no year existed before this
			// tick.
			bool empty = royalTaxData.Count == 0;
			if(GameManager.instance.GetCurrentSeasonName() == SeasonName.Autumn)
			{
				if (!empty)
				{
					EvaluateTaxes(); //evaluate previous year
				}
				GenerateNewTaxData();
			}

			// Quests are rebuilt every season once any tax year exists, not only in autumn.
			if(GetCurrentYearKingTaxData() != null)
			{
				//remove previous requests
				for (int i = royalFamily.availableQuests.Count - 1; i >= 0; i--)
				{
					Quest quest = royalFamily.availableQuests[i];
					// Only removable quest types are marked for destruction; the others stay in
					// availableQuests.
					if (quest.questType.CanBeRemoved())
					{
						NPCManager.instance.questDB.MarkItemToBeDestroyed(quest);
					}
				}

				//Generate Delivery quests for royal fam
				HashSet<ResourceName> usedResources = new HashSet<ResourceName>();
				for (int j = 0; j < 4; j++)//generate quests per difficulty
				{
					// deliveryQuestsPerDifficulty holds one count for each difficulty from 0 to 3;
					// usedResources is shared across the whole batch.
					for (int i = 0; i < royaltyData.deliveryQuestsPerDifficulty[j]; i++)
					{
						GenerateDeliveryQuestForRoyalFamily(j, ref usedResources);
					}
				}

				//notify player, skip if first quest
				if (!empty)
				{
					NotificationManager.instance.TriggerNotification(NotificationName.RoyalRequestsUpdated);
				}
			}
			
			if(GameManager.instance.GetCurrentSeasonName() == SeasonName.Autumn)
			{
				if (GameManager.instance.IsGameModuleActive(GameModuleName.RoyaltyResources) || GameManager.instance.IsGameModuleActive(GameModuleName.RoyaltySoldiers))
				{
					// The report is told whether this is the first year, when there is no earlier
					// year to show.
					kingsReportToggle.TriggerReport(empty);
				}
				else if (!empty)//notify favor given if taxes inactive
				{
					FavorPointsNotificationContextData favorContext = new FavorPointsNotificationContextData();
					// GenerateNewTaxData has already appended the new year, so Count - 2 is the
					// year just scored.
					favorContext.favorPoints = royalTaxData[royalTaxData.Count - 2].pointsGained;
					NotificationManager.instance.TriggerNotification(NotificationName.FavorPointsAdded, NotificationContextTypeName.Default, favorContext);
				}
			}
		}
	}

	/// <summary>
	/// Picks Material, Commodity or Food at random. For difficulty 2 and above there is a 50%
	/// chance to OR in a second type, which may repeat the first. The combined flags and
	/// usedResources go to the quest's Init.
	/// </summary>
	private void GenerateDeliveryQuestForRoyalFamily(int difficulty, ref HashSet<ResourceName> usedResources)
	{
		ResourceType resourceType = ResourceType.Undefined;
		int randomTypeSelection = Random.Range(0, 3);
		if (randomTypeSelection == 0)
		{
			resourceType = ResourceType.Material;
		}
		else if (randomTypeSelection == 1)
		{
			resourceType = ResourceType.Commodity;
		}
		else if (randomTypeSelection == 2)
		{
			resourceType = ResourceType.Food;
		}

		if (difficulty > 1 && MathUtils.RollChance(0.5f))
		{
			randomTypeSelection = Random.Range(0, 3);
			if (randomTypeSelection == 0)
			{
				resourceType |= ResourceType.Material;
			}
			else if (randomTypeSelection == 1)
			{
				resourceType |= ResourceType.Commodity;
			}
			else if (randomTypeSelection == 2)
			{
				resourceType |= ResourceType.Food;
			}
		}

		SeasonName seasonName = GameManager.instance.GetCurrentSeasonName();
		Quest deliveryQuest = NPCManager.instance.questFactory.CreateNewQuest(QuestTypeName.ResourceDelivery);
		deliveryQuest.questGiver = royalFamily;
		((QuestTypeDelivery)deliveryQuest.questType).Init(difficulty, resourceType, seasonName, ref usedResources);
		royalFamily.availableQuests.Add(deliveryQuest);
	}

	/// <summary>
	/// Returns the newest entry, or null before the first autumn.
	/// </summary>
	public KingsYearlyTaxData GetCurrentYearKingTaxData()
	{
		if(royalTaxData.Count == 0)
		{
			return null;
		}
		return royalTaxData[royalTaxData.Count - 1];
	}

	/// <summary>
	/// Returns the live list, not a copy, so changes made by callers affect saving and scoring.
	/// </summary>
	public List<KingsYearlyTaxData> GetAllRoyalTaxData()
	{
		return royalTaxData;
	}

	/// <summary>
	/// Adds the group's combat power, measured against this year's bonus equipment, to the newest
	/// entry; does nothing before the first year.
	/// </summary>
	public void MarkRegimentAsSentToWar(WorkGroup workGroup)
	{
		if(royalTaxData.Count == 0)
		{
			return;
		}

		KingsYearlyTaxData taxData = royalTaxData[royalTaxData.Count - 1];
		taxData.combatPowerDelivered += workGroup.GetCombatPowerOfMembers(taxData.bonusEquipment);
	}
}

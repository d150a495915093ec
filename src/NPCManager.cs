/*
 * Holds the NPC and organization simulation state as a scene singleton, reached by other code
 * through the static instance. Awake creates every database, factory and UnityEvent, and fills
 * lookup dictionaries from ScriptableObjects under Resources. Saving and loading run in three
 * passes that must come in order: LoadSaveData, BindSaveData, then AfterLoadingFinished. Each pass
 * advances one sub-database at a time and yields between steps, handling organizations base,
 * world, active and then NPCs in that same order. Generation methods build unspawned
 * WorldOrganizations through npcFactory from an OrganizationTypeClassification plus an
 * OrganizationTemplateData. Spawn methods turn them into active agents either at once around a
 * cell or through the delayedSpawns queue, which a minute-tick listener drains, and sibling and
 * parent links are kept in step when children are born or adopted.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine.Events;

public class NPCManager : MonoBehaviour, ISerializable {
	[SerializeField]
	public Transform NPCParentTransform;

	public GameObject NPCprefab;
	public GameObject arrowPrefab;
	public NPCData npcData;
	public uint NPCMaxAge;

	public RelationshipData relationshipData;

	public ComputeShader npcVisualShader;

	#region DB
	public BaseNPCDB baseNPCDB;
	public WorldNPCDB worldNPCDB;
	public ActiveNPCDB activeNPCDB;

	public BaseOrganizationDB baseOrganizationDB;
	public WorldOrganizationDB worldOrganizationDB;
	public ActiveOrganizationDB activeOrganizationDB;

	public RelationshipDB relationshipDB;
	public NPCFamilyRelationshipDB organizationRelationshipDB;
	public ArrowDB arrowDB;
	public WorkGroupDB workGroupDB;
	public QuestDB questDB;
	#endregion
	public List<ActiveNPC> activeNPC;


	/// <summary>
	/// Created only in AfterLoadingFinished, so the area queries and the Add/Remove grid methods
	/// need that pass to have run first; before it, they dereference null.
	/// </summary>
	public LowResGridWithTargets<ActiveNPC> interactionNPCGrid;

	/// <summary>
	/// Filled in Awake by CreateSpeechBubbleSpriteLib; the personality icon dictionary below is
	/// filled later, in Start, from the same Textures/Icons folder.
	/// </summary>
	Dictionary<SpeechBubbleIconName, Sprite> speechBubbleSpriteLib;
	/// <summary>
	/// Singleton set in Awake; several methods read fields through instance rather than this, which
	/// is the same object once Awake has run.
	/// </summary>
	public static NPCManager instance;
	Dictionary<NPCPersonalityType, Sprite> NPCPersonalityIconsLib;

	#region Factories
	public NPCProfessionFactory professionFactory;
	public Skills.SkillFactory skillFactory;


	public NPCFactory npcFactory;
	public RelationshipFactory relationshipFactory;
	public ArrowFactory arrowFactory;
	public QuestFactory questFactory;
	public WorkGroupFactory workGroupFactory;
	#endregion

	#region Events
	public OnActiveNPCChangeWithDamage OnActiveNPCDeathWithFamily;
	public OnWorldNPCChangeWithDamage OnWorldNPCDeathWithFamily;
	public OnWorldNPCChangeWithDamage OnWorldNPCDeathWithoutFamily;

	public OnActiveNPCChange OnActiveNPCSpawn;
	public OnActiveNPCChange OnActiveNPCLeftMap;

	public OnWorldNPCChange OnWorldNPCLeftMap;

	public OnWorldNPCChange OnWorldNPCSpawnedOnMap;

	public OnWorldNPCChange OnWorldNPCEngaged;

	public OnWorldOrganizationChange OnNPCMarriedOut;
	public OnWorldOrganizationChange OnNPCMarriedIn;
	public OnWorldOrganizationChange OnNPCBorn;


	public OnActiveOrganizationChange OnActiveOrganizationRemoved;
	public OnActiveOrganizationChange OnActiveOrganizationAdded;

	public OnWorldOrganizationChange OnWorldOrganizationRemoved;
	public OnWorldOrganizationChange OnWorldOrganizationAdded;


	public OnActiveOrganizationWithActiveNPCChange OnActiveOrganizationMemberRemoved;
	public OnActiveOrganizationWithActiveNPCChange OnActiveOrganizationMemberAdded;


	public OnWorldOrganizationWithWorldNPCChange OnWorldOrganizationMemberAdded;

	public OnSkillAddedToNPC onSkillAddedToNPC;

	public OnWorldOrganizationChange OnWorldOrganizationOwnerChanged;
	public OnOrganizationControllerChange OnActiveOrganizationOwnerChanged;
	/// <summary>
	/// Built in Awake from npcData.wealthClassificationsPerPerson; GetWealthClassification indexes
	/// it directly, so a WealthClass missing from npcData throws KeyNotFoundException.
	/// </summary>
	public Dictionary<WealthClass, int> wealthClassificationDict;

	public OnActiveOrganizationChange OnFamilyDecidedToLeave;
	public OnWorldOrganizationChange OnFamilyRelationshipChanged;

	#endregion

	/// <summary>
	/// Only stored and toggled here; readers of the flag are elsewhere.
	/// </summary>
	public bool settlementRequestsPopup = true;
	public void ToggleSettlementRequestsPopup(bool val) {
		settlementRequestsPopup = val;
	}

	/// <summary>
	/// Queue of groups waiting to enter the map one agent at a time. Entries are added by the
	/// border-spawn methods, saved and restored with the manager, and removed by
	/// DelayedSpawnOnMinuteTick once their agent list is empty.
	/// </summary>
	private List<AgentDelayedSpawnData> delayedSpawns;

	/// <summary>
	/// NPCs whose current plan blocks game speedup; AllowedSpeedupByNPCGoals reports true only
	/// while this list is empty.
	/// </summary>
	private List<ActiveNPC> speedupBlockingNPCs;

	/// <summary>
	/// Not created in Awake: InitNewGameData or LoadSaveData must run before any profession pop,
	/// Serialize or AfterLoadingFinished touches these groups.
	/// </summary>
	public ProfessionGroup peasantProfessionGroup;
	public ProfessionGroup artisanProfessionGroup;

	public OnWorkGroupChange onWorkGroupRemoved;
	public OnWorkGroupChange onWorkGroupChanged;

	/// <summary>
	/// Both dictionaries are keyed by the name field of each loaded ScriptableObject;
	/// GetCriminalAct returns null for a name with no definition.
	/// </summary>
	public Dictionary<CriminalActName, CriminalActDefinition> criminalActDefinitions;
	public Dictionary<AgentFilterType, AgentFilterDefinition> agentFilterDefinitions;

	public NPCTextureLibrary npcTextureLibrary;

	/// <summary>
	/// If another NPCManager already holds the singleton, Destroy(instance) removes that earlier
	/// component, not its GameObject, and this one takes over. Every collection and event is then
	/// created fresh here, before any Start runs.
	/// </summary>
	void Awake() {
		if (instance == null) {
			instance = this;
		} else if (instance != this) {
			Destroy(instance);
			instance = this;
		}

		delayedSpawns = new List<AgentDelayedSpawnData>();
		npcFactory = new NPCFactory(NPCprefab, npcVisualShader);
		relationshipFactory = new RelationshipFactory();

		organizationRelationshipDB = new NPCFamilyRelationshipDB();
		baseOrganizationDB = new BaseOrganizationDB();
		worldOrganizationDB = new WorldOrganizationDB();
		activeOrganizationDB = new ActiveOrganizationDB();

		activeNPC = new List<ActiveNPC>();
		baseNPCDB = new BaseNPCDB();
		worldNPCDB = new WorldNPCDB();
		activeNPCDB = new ActiveNPCDB();
		relationshipDB = new RelationshipDB();
		organizationRelationshipDB = new NPCFamilyRelationshipDB();
		arrowDB = new ArrowDB();
		workGroupDB = new WorkGroupDB();
		questDB = new QuestDB();

		// Replaces whatever Transform was assigned in the inspector with a new root GameObject
		// named "NPC".
		NPCParentTransform = new GameObject("NPC").transform;
		professionFactory = new NPCProfessionFactory();
		skillFactory = new Skills.SkillFactory();
		arrowFactory = new ArrowFactory(arrowPrefab);
		speedupBlockingNPCs = new List<ActiveNPC>();
		workGroupFactory = new WorkGroupFactory();

		OnActiveNPCDeathWithFamily = new OnActiveNPCChangeWithDamage();
		OnWorldNPCDeathWithoutFamily = new OnWorldNPCChangeWithDamage();
		OnWorldNPCDeathWithFamily = new OnWorldNPCChangeWithDamage();

		OnActiveNPCSpawn = new OnActiveNPCChange();
		OnActiveNPCLeftMap = new OnActiveNPCChange();
		OnWorldNPCLeftMap = new OnWorldNPCChange();
		OnWorldNPCSpawnedOnMap = new OnWorldNPCChange();
		OnWorldNPCEngaged = new OnWorldNPCChange();

		OnNPCMarriedOut = new OnWorldOrganizationChange();
		OnNPCMarriedIn = new OnWorldOrganizationChange();
		OnNPCBorn = new OnWorldOrganizationChange();

		OnActiveOrganizationRemoved = new OnActiveOrganizationChange();
		OnActiveOrganizationAdded = new OnActiveOrganizationChange();

		OnWorldOrganizationRemoved = new OnWorldOrganizationChange();
		OnWorldOrganizationAdded = new OnWorldOrganizationChange();

		OnActiveOrganizationMemberRemoved = new OnActiveOrganizationWithActiveNPCChange();
		OnActiveOrganizationMemberAdded = new OnActiveOrganizationWithActiveNPCChange();

		OnWorldOrganizationMemberAdded = new OnWorldOrganizationWithWorldNPCChange();

		OnWorldOrganizationOwnerChanged = new OnWorldOrganizationChange();
		OnActiveOrganizationOwnerChanged = new OnOrganizationControllerChange();

		OnFamilyDecidedToLeave = new OnActiveOrganizationChange();
		OnFamilyRelationshipChanged = new OnWorldOrganizationChange();

		onWorkGroupChanged = new OnWorkGroupChange();
		onWorkGroupRemoved = new OnWorkGroupChange();
		npcTextureLibrary = new NPCTextureLibrary();

		onSkillAddedToNPC = new OnSkillAddedToNPC();

		wealthClassificationDict = new Dictionary<WealthClass, int>();
		// Dictionary.Add throws ArgumentException on a duplicate key, so two wealth entries for
		// the same class, or two definitions sharing a name in any of the Resources loops below,
		// abort the rest of Awake.
		foreach (NPCData.WealthClassification item in instance.npcData.wealthClassificationsPerPerson) {
			wealthClassificationDict.Add(item.wealthClass, item.amount);
		}
		Dictionary<QuestTypeName, QuestTypeDefinition> questTypes = new Dictionary<QuestTypeName, QuestTypeDefinition>();
		// Quest type definitions are gathered into a local dictionary keyed by questTypeName and
		// handed to the QuestFactory; the manager keeps no reference of its own.
		foreach (var item in Resources.LoadAll<QuestTypeDefinition>("ScriptableObjects/QuestTypeDefinitions/")) {
			questTypes.Add(item.questTypeName, item);
		}

		questFactory = new QuestFactory(questTypes);


		criminalActDefinitions = new Dictionary<CriminalActName, CriminalActDefinition>();
		foreach (CriminalActDefinition item in Resources.LoadAll<CriminalActDefinition>("ScriptableObjects/CriminalActDefinitions/")) {
			criminalActDefinitions.Add(item.criminalActName, item);
		}

		agentFilterDefinitions = new Dictionary<AgentFilterType, AgentFilterDefinition>();
		foreach (AgentFilterDefinition item in Resources.LoadAll<AgentFilterDefinition>("ScriptableObjects/AgentFilterDefinitions/")) {
			agentFilterDefinitions.Add(item.filterType, item);
		}
		// Speech bubble sprites are mapped here in Awake, so GetSpeechBubbleIcon works before
		// Start, while personality icons wait for Start.
		CreateSpeechBubbleSpriteLib();
	}

	/// <summary>
	/// Maps each NPCPersonalityType to the sprite named "IN_" plus the enum name. The inner loop
	/// keeps scanning after a hit, so if two sprites share a name the last one wins. Types without
	/// a sprite get no entry, and GetNPCPersonalityIcon throws KeyNotFoundException for them.
	/// </summary>
	void Start() {
		NPCPersonalityIconsLib = new Dictionary<NPCPersonalityType, Sprite>();
		Sprite icon;
		string npcPersonalityIconName;
		Sprite[] sprites = Resources.LoadAll<Sprite>("Textures/Icons");
		foreach (NPCPersonalityType type in System.Enum.GetValues(typeof(NPCPersonalityType))) {
			npcPersonalityIconName = "IN_" + type.ToString();
			icon = null;
			for (int i = 0; i < sprites.Length; i++) {
				if (sprites[i].name == npcPersonalityIconName) {
					icon = sprites[i];
				}
			}
			if (icon != null) {
				NPCPersonalityIconsLib.Add(type, icon);
			}

		}

	}

	/// <summary>
	/// Each cast assumes the database's Serialize returns exactly that save type; any other type
	/// throws InvalidCastException. Delayed spawns are stored as ID lists, and the profession
	/// groups store only their stack order and scores.
	/// </summary>
	public ISerializableItem Serialize() {
		NPCManagerSaveData saveData = new NPCManagerSaveData();
		saveData.baseOrganizationDB = (WeakReferenceDBSaveData<BaseOrganizationSaveData>)baseOrganizationDB.Serialize();
		saveData.worldOrganizationDB = (ObjectDBSaveData<WorldOrganizationSaveData>)worldOrganizationDB.Serialize();
		saveData.organizationDB = (ObjectDBSaveData<OrganizationSaveData>)activeOrganizationDB.Serialize();

		saveData.baseNPCDB = (WeakReferenceDBSaveData<BaseNPCSaveData>)baseNPCDB.Serialize();
		saveData.worldNPCDB = (ObjectDBSaveData<WorldNPCSaveData>)worldNPCDB.Serialize();
		saveData.activeNPCDB = (ObjectDBSaveData<ActiveNPCSaveData>)activeNPCDB.Serialize();

		saveData.personalRelationshipDB = (WeakReferenceDBSaveData<PersonalRelationshipSaveData>)relationshipDB.Serialize();
		saveData.organizationRelationshipDB = (ObjectDBSaveData<OrganizationRelationshipSaveData>)organizationRelationshipDB.Serialize();

		saveData.arrowDB = (ObjectDBSaveData<ArrowSaveData>)arrowDB.Serialize();

		saveData.workGroupDB = (ObjectDBSaveData<WorkGroupSaveData>)workGroupDB.Serialize();

		saveData.questDB = (ObjectDBSaveData<QuestSaveData>)questDB.Serialize();

		saveData.delayedSpawns = new List<AgentDelayedSpawnDataSaveData>(delayedSpawns.Count);
		foreach (AgentDelayedSpawnData item in delayedSpawns) {
			saveData.delayedSpawns.Add((AgentDelayedSpawnDataSaveData)item.Serialize());
		}

		// Both profession groups must already exist, through InitNewGameData or LoadSaveData, or
		// this dereferences null.
		saveData.peasantProfessions = (ProfessionSpawningStackSaveData)peasantProfessionGroup.Serialize();
		saveData.artisanProfessions = (ProfessionSpawningStackSaveData)artisanProfessionGroup.Serialize();

		saveData.NPCMaxAge = NPCMaxAge;
		return saveData;
	}

	/// <summary>
	/// First load pass: restores plain values in each database without resolving cross-references,
	/// which BindSaveData does afterwards. The profession groups are rebuilt first with fresh
	/// random scores so the saved scores can be written over them near the end.
	/// </summary>
	public IEnumerator LoadSaveData(ISerializableItem saveData) {
		peasantProfessionGroup = new ProfessionGroup(SocialClassType.Peasant, professionFactory.GetProfessionsOfType(SocialClassType.Peasant, true));
		artisanProfessionGroup = new ProfessionGroup(SocialClassType.Artisan, professionFactory.GetProfessionsOfType(SocialClassType.Artisan, true));
		NPCManagerSaveData saveDataT = (NPCManagerSaveData)saveData;

		// The stored age limit is passed through VersionPatchUtilities rather than used directly.
		NPCMaxAge = VersionPatchUtilities.GetNPCMaxAge(saveDataT.NPCMaxAge);
		if (saveDataT.personalRelationshipDB != null) {
			// MoveNext advances the database's coroutine once, so only the part of its
			// LoadSaveData before its first yield executes. The relationship, arrow, work group
			// and quest databases are optional in the save data and skipped when null.
			relationshipDB.LoadSaveData(saveDataT.personalRelationshipDB).MoveNext();
		}
		// Each yield hands control back to whoever drives this coroutine, splitting the load into
		// steps between databases.
		yield return 0;

		if (saveDataT.organizationRelationshipDB != null) {
			organizationRelationshipDB.LoadSaveData(saveDataT.organizationRelationshipDB).MoveNext();
		}
		yield return 0;
		if (saveDataT.arrowDB != null) {
			arrowDB.LoadSaveData(saveDataT.arrowDB).MoveNext();
		}
		yield return 0;
		if (saveDataT.workGroupDB != null) {
			workGroupDB.LoadSaveData(saveDataT.workGroupDB).MoveNext();
		}
		yield return 0;

		if (saveDataT.questDB != null) {
			questDB.LoadSaveData(saveDataT.questDB).MoveNext();
		}
		yield return 0;

		//LOAD DB HERE, with dependencies
		baseOrganizationDB.LoadSaveData(saveDataT.baseOrganizationDB).MoveNext();
		yield return 0;
		// World organizations load after base organizations and before active ones. The NPC
		// databases then follow the same base, world, active order, and these six are loaded
		// without a null check.
		worldOrganizationDB.LoadSaveData(saveDataT.worldOrganizationDB).MoveNext();
		yield return 0;
		activeOrganizationDB.LoadSaveData(saveDataT.organizationDB).MoveNext();
		yield return 0;

		baseNPCDB.LoadSaveData(saveDataT.baseNPCDB).MoveNext();
		yield return 0;
		worldNPCDB.LoadSaveData(saveDataT.worldNPCDB).MoveNext();
		yield return 0;
		activeNPCDB.LoadSaveData(saveDataT.activeNPCDB).MoveNext();
		yield return 0;

		// One AgentDelayedSpawnData is appended per saved entry to the list that Awake created
		// empty. BindSaveData depends on this one-to-one index match.
		if (saveDataT.delayedSpawns != null) {
			for (int i = 0; i < saveDataT.delayedSpawns.Count; i++) {
				AgentDelayedSpawnData data = new AgentDelayedSpawnData();
				data.LoadSaveData(saveDataT.delayedSpawns[i]).MoveNext();
				this.delayedSpawns.Add(data);
			}

		}
		yield return 0;
		// ProfessionGroup.LoadSaveData writes saved scores onto the stacks just built at the top
		// of this method and re-sorts them; a missing entry leaves the random scores in place.
		if (saveDataT.peasantProfessions != null) {
			peasantProfessionGroup.LoadSaveData(saveDataT.peasantProfessions).MoveNext();
		}
		if (saveDataT.artisanProfessions != null) {
			artisanProfessionGroup.LoadSaveData(saveDataT.artisanProfessions).MoveNext();
		}
		yield return 0;
	}

	/// <summary>
	/// Second load pass: lets each database resolve saved IDs into object references, now that
	/// every object from LoadSaveData exists. It keeps the same order as LoadSaveData.
	/// </summary>
	public IEnumerator BindSaveData(ISerializableItem saveData) {
		NPCManagerSaveData saveDataT = (NPCManagerSaveData)saveData;
		if (saveDataT.personalRelationshipDB != null) {
			relationshipDB.BindSaveData(saveDataT.personalRelationshipDB).MoveNext();
		}
		yield return 0;
		if (saveDataT.organizationRelationshipDB != null) {
			organizationRelationshipDB.BindSaveData(saveDataT.organizationRelationshipDB).MoveNext();
		}
		yield return 0;
		if (saveDataT.arrowDB != null) {
			arrowDB.BindSaveData(saveDataT.arrowDB).MoveNext();
		}
		yield return 0;
		if (saveDataT.workGroupDB != null) {
			workGroupDB.BindSaveData(saveDataT.workGroupDB).MoveNext();
		}
		yield return 0;
		if (saveDataT.questDB != null) {
			questDB.BindSaveData(saveDataT.questDB).MoveNext();
		}
		yield return 0;

		//BIND DB HERE, with dependencies
		baseOrganizationDB.BindSaveData(saveDataT.baseOrganizationDB).MoveNext();
		yield return 0;
		worldOrganizationDB.BindSaveData(saveDataT.worldOrganizationDB).MoveNext();
		yield return 0;
		activeOrganizationDB.BindSaveData(saveDataT.organizationDB).MoveNext();
		yield return 0;

		baseNPCDB.BindSaveData(saveDataT.baseNPCDB).MoveNext();
		yield return 0;
		worldNPCDB.BindSaveData(saveDataT.worldNPCDB).MoveNext();
		yield return 0;
		activeNPCDB.BindSaveData(saveDataT.activeNPCDB).MoveNext();
		yield return 0;

		if (saveDataT.delayedSpawns != null) {
			for (int i = 0; i < saveDataT.delayedSpawns.Count; i++) {
				// delayedSpawns[i] pairs with saved entry i because LoadSaveData appended exactly
				// one item per saved entry, in order. Binding is what fills each entry's
				// remainingAgents.
				delayedSpawns[i].BindSaveData(saveDataT.delayedSpawns[i]).MoveNext();
			}
		}
		yield return 0;
		// No null check here; ProfessionGroup.BindSaveData ignores its argument and does nothing.
		peasantProfessionGroup.BindSaveData(saveDataT.peasantProfessions).MoveNext();
		artisanProfessionGroup.BindSaveData(saveDataT.artisanProfessions).MoveNext();
		yield return 0;
	}

	/// <summary>
	/// New-game counterpart of LoadSaveData: takes the age limit from the last game configuration
	/// and builds both profession groups with random initial scores.
	/// </summary>
	public void InitNewGameData() {
		NPCMaxAge = LoadingManager.instance.lastGameConfig.NPCMaxAge;
		peasantProfessionGroup = new ProfessionGroup(SocialClassType.Peasant, professionFactory.GetProfessionsOfType(SocialClassType.Peasant, true));
		artisanProfessionGroup = new ProfessionGroup(SocialClassType.Artisan, professionFactory.GetProfessionsOfType(SocialClassType.Artisan, true));
	}

	/// <summary>
	/// Replaces only the profession definitions in each group; the existing stacks and their scores
	/// are kept.
	/// </summary>
	public void UpdateProfessionsGroups() {
		peasantProfessionGroup.UpdateProfessions(professionFactory.GetProfessionsOfType(SocialClassType.Peasant, true));
		artisanProfessionGroup.UpdateProfessions(professionFactory.GetProfessionsOfType(SocialClassType.Artisan, true));
	}

	/// <summary>
	/// Third pass, run after every manager has loaded and bound. It builds the interaction grid,
	/// lets each database finish its setup in turn, then starts listening to minute ticks.
	/// </summary>
	public IEnumerator AfterLoadingFinished() {
		interactionNPCGrid = new LowResGridWithTargets<ActiveNPC>();

		// The grid's cell size comes from relationshipData.npcRandomInderectInteractionDistance,
		// so a cell in interactionNPCGrid spans that distance.
		interactionNPCGrid.GenerateGrid(LowResGrid.LowResGridType.Targets, instance.relationshipData.npcRandomInderectInteractionDistance);
		yield return 0;
		questDB.AfterLoadingFinished().MoveNext();
		yield return 0;
		baseOrganizationDB.AfterLoadingFinished().MoveNext();
		yield return 0;
		worldOrganizationDB.AfterLoadingFinished().MoveNext();
		yield return 0;
		activeOrganizationDB.AfterLoadingFinished().MoveNext();
		yield return 0;

		baseNPCDB.AfterLoadingFinished().MoveNext();
		yield return 0;
		worldNPCDB.AfterLoadingFinished().MoveNext();
		yield return 0;
		activeNPCDB.AfterLoadingFinished().MoveNext();
		yield return 0;

		relationshipDB.AfterLoadingFinished().MoveNext();
		yield return 0;
		organizationRelationshipDB.AfterLoadingFinished().MoveNext();
		yield return 0;
		workGroupDB.AfterLoadingFinished().MoveNext();
		yield return 0;

		peasantProfessionGroup.AfterLoadingFinished().MoveNext();
		yield return 0;
		artisanProfessionGroup.AfterLoadingFinished().MoveNext();
		yield return 0;

		npcFactory.AfterLoadingFinished().MoveNext();
		yield return 0;

		// Delayed spawns advance only from here on; entries restored from a save do not tick down
		// until this listener is registered.
		GameManager.instance.onMinuteTick.AddListener(DelayedSpawnOnMinuteTick);

		foreach (AgentDelayedSpawnData item in delayedSpawns) {
			item.AfterLoadingFinished().MoveNext();
		}
		yield return 0;
	}

	#region NPCBase
	public BaseOrganization RestoreBaseOrganization(BaseOrganizationSaveData saveData) {
		return npcFactory.RestoreBaseOrganization(saveData);
	}
	#endregion

	#region World Organization
	public WorldOrganization RestoreWorldOrganization(WorldOrganizationSaveData saveData) {
		return npcFactory.RestoreWorldOrganization(saveData);
	}
	#endregion

	#region Active Organization
	public ActiveOrganization RestoreNPCFamily(OrganizationSaveData saveData) {
		return npcFactory.RestoreActiveOrganization(saveData);
	}
	#endregion

	public BaseNPC RestoreBaseNPC(BaseNPCSaveData saveData) {
		return npcFactory.RestoreBaseNPC(saveData);
	}

	public WorldNPC RestoreWorldNPC(WorldNPCSaveData saveData) {
		return npcFactory.RestoreWorldNPC(saveData);
	}

	public ActiveNPC RestoreActiveNPC(ActiveNPCSaveData saveData) {
		return npcFactory.RestoreActiveNPC(saveData);
	}

	#region Professions

	public SocialClassType GetClassTypeFromFamilyProfession(NPCProfessionName npcProfession) {
		return professionFactory.GetProfessionFamilyType(npcProfession);
	}

	public ProfessionDefinition GetProfessionDefinition(NPCProfessionName npcpRofessionName) {
		return professionFactory.professionDefinitionLib[npcpRofessionName];
	}

	#endregion

	// house AI
	public void OnNPCExecutePlanStart(ActiveNPC npc, AIGoal goal) {
		// Any goal other than managing a heat source, regulating body temperature or gaining
		// energy blocks speedup, but only for NPCs that sleep at night. Adding one refreshes the
		// game speed so the block takes effect immediately.
		if (!(goal is GManageHeatSource) && !(goal is GRegulateBodyTemperature) && !(goal is GGainEnergy)) {
			if (npc.SleepsAtNight()) {
				speedupBlockingNPCs.Add(npc);
				GameManager.instance.RefreshGameSpeed();
			}
		}
	}
	public void OnNPCExecutePlanEnd(ActiveNPC npc, AIGoal goal) {
		// List.Remove returns true only if the NPC was in the list, so ending a plan that never
		// blocked speedup skips the refresh.
		if (speedupBlockingNPCs.Remove(npc)) {
			GameManager.instance.RefreshGameSpeed();
		}
	}
	/// <summary>
	/// Old and Adult map to fractions of NPCMaxAge through the getters below; every other age group
	/// starts at 1.
	/// </summary>
	public uint GetStartingAgeFromAgeGroup(NPCAgeGroup ageGroup) {
		if (ageGroup == NPCAgeGroup.Old) {
			return GetOldStartAge();
		} else if (ageGroup == NPCAgeGroup.Adult) {
			return GetAdulthoodStartAge();
		} else {
			return 1;
		}
	}
	public uint GetAdulthoodStartAge() {
		// Fractions of NPCMaxAge: adult 0.2, old 0.75, elderly 0.9. With NPCMaxAge 70 they give
		// 14, 52 and 63; 52.5 rounds to 52 because Mathf.RoundToInt sends .5 to the even integer.
		return (uint)Mathf.RoundToInt(instance.NPCMaxAge * 0.2f);
	}

	public uint GetOldStartAge() {
		return (uint)Mathf.RoundToInt(instance.NPCMaxAge * 0.75f);
	}
	public uint GetElderlyStartAge() {
		return (uint)Mathf.RoundToInt(instance.NPCMaxAge * 0.9f);
	}

	public bool AllowedSpeedupByNPCGoals() {
		return speedupBlockingNPCs.Count == 0;
	}

	/// <summary>
	/// These two overloads draw from the front of the group's priority stack. The ones below pick
	/// uniformly among definitions of a tier, or of any tier, ignoring the stack.
	/// </summary>
	public NPCProfessionName GetRandomPeasantProfession() {
		return peasantProfessionGroup.Pop();
	}

	public NPCProfessionName GetRandomArtisanProfession() {
		return artisanProfessionGroup.Pop();
	}

	public NPCProfessionName GetRandomPeasantProfession(NPCProfessionTier tier, bool onlySuppliedByFavors = false) {
		return peasantProfessionGroup.GetRandomProfessionOutOfStack(tier, onlySuppliedByFavors);
	}

	public NPCProfessionName GetRandomArtisanProfession(NPCProfessionTier tier, bool onlySuppliedByFavors = false) {
		return artisanProfessionGroup.GetRandomProfessionOutOfStack(tier, onlySuppliedByFavors);
	}

	public NPCProfessionName GetRandomPeasantProfessionAnyTier(bool onlySuppliedByFavors = false) {
		return peasantProfessionGroup.GetRandomProfessionOutOfStackAnyTier(onlySuppliedByFavors);
	}

	public NPCProfessionName GetRandomArtisanProfessionAnyTier(bool onlySuppliedByFavors = false) {
		return artisanProfessionGroup.GetRandomProfessionOutOfStackAnyTier(onlySuppliedByFavors);
	}

	/// <summary>
	/// Looks the tier up in the factory, not in either ProfessionGroup.
	/// </summary>
	public NPCProfessionTier GetProfessionTier(NPCProfessionName profession) {
		return professionFactory.GetProfessionTier(profession);
	}

	#region Family
	private void GenerateSocialAnimalsForFamily(WorldOrganization worldOrganization) {
		// Random.Range(1, 4) on ints yields 1, 2 or 3, so the base count is 1, about 1.41 or about
		// 1.73. With a cat preference of 0.5 and 1.73, cats = round(0.87) = 1 and dogs = 0.73, and
		// the loop below still makes one dog since 0 < 0.73. With a preference of 1 and 1.73, cats
		// = 2 and dogs is negative, so no dog is made.
		float numberOfMembers = Mathf.Sqrt(Random.Range(1, 4));
		int numCats = Mathf.RoundToInt((worldOrganization.petDogCatPercentagePreference) * numberOfMembers);
		float numDogs = numberOfMembers - numCats;

		if (numCats > 0) {
			AnimalName animalName = AnimalName.Cat;
			for (int i = 0; i < numCats; i++) {
				WorldAnimal animal = AnimalManager.instance.GenerateAnimal(animalName, true, false, false);
				worldOrganization.AddAnimalMember(animal);
			}
		}
		if (numDogs > 0) {
			AnimalName animalName = AnimalName.Dog;
			for (int i = 0; i < numDogs; i++) {
				WorldAnimal animal = AnimalManager.instance.GenerateAnimal(animalName, true, false, false);
				worldOrganization.AddAnimalMember(animal);
			}
		}
	}

	/// <summary>
	/// Pet lovers get only cats and dogs and return early. Other families get working animals only
	/// on a one-in-five roll, and only if their profession is farming, butchering or foraging.
	/// </summary>
	private void GenerateAnimalsForFamilyIfApplicable(WorldOrganization worldOrganization) {
		NPCProfessionName profession = worldOrganization.baseOrganization.GetAssociatedProfession();
		if (worldOrganization.isPetLover) {
			GenerateSocialAnimalsForFamily(worldOrganization);
			return;
		}
		if(Random.Range(0, 5) == 0) {
			List<AnimalName> animalTypes = new List<AnimalName>();
			if(profession == NPCProfessionName.Farming) {
				animalTypes = new List<AnimalName>() { AnimalName.Chicken, AnimalName.Cow, AnimalName.Sheep };
			} else if (profession == NPCProfessionName.Butchering) {
				animalTypes = new List<AnimalName>() { AnimalName.Pig};
			} else if(profession == NPCProfessionName.Foraging) {
				animalTypes = new List<AnimalName>() { AnimalName.Pig };
			}
			if(animalTypes.Count > 0) {
				AnimalName animalName = animalTypes[Random.Range(0, animalTypes.Count)];
				// One or two animals of a single type chosen from the profession's list;
				// Random.Range(1, 3) excludes 3.
				int numPurposeAnimals = Random.Range(1, 3);
				for (int i = 0; i < numPurposeAnimals; i++) {
					WorldAnimal animal = AnimalManager.instance.GenerateAnimal(animalName, true, false, false);
					worldOrganization.AddAnimalMember(animal);
				}
			}
		}
	}

	/// <summary>
	/// Same build as GenerateFamilyBusiness but classified through InitForFamilyBusinessOption. The
	/// template is randomized for the given size, and startingProfessionLvl overrides its
	/// profession level.
	/// </summary>
	public WorldOrganization GenerateFamilyBusinessOption(int size, NPCProfessionName profession, bool withAnimals, int startingProfessionLvl) {
		OrganizationTypeClassification organizationTypeClassification = new OrganizationTypeClassification();
		organizationTypeClassification.InitForFamilyBusinessOption(profession);

		OrganizationTemplateData orgTemplateData = new OrganizationTemplateData();
		orgTemplateData.RandomizeDefaultValuesForGenericSpawn(size, false);
		orgTemplateData.startingProfessionLvl = startingProfessionLvl;

		WorldOrganization worldOrganization = npcFactory.GenerateOrganizationFromTemplate(organizationTypeClassification, orgTemplateData);

		if (withAnimals) {
			GenerateAnimalsForFamilyIfApplicable(worldOrganization);
		}
		return worldOrganization;
	}
	/// <summary>
	/// Generates a family that will run a business based on their profession.
	/// </summary>
	/// <param name="size"></param>
	/// <param name="profession"></param>
	/// <param name="startingProfessionLvl"></param>
	/// <returns></returns>
	public WorldOrganization GenerateFamilyBusiness(int size, NPCProfessionName profession, bool withAnimals, int startingProfessionLvl, bool visiting) {
		// The visiting flag picks between the visiting and the regular family-business
		// classification; everything after that is shared.
		OrganizationTypeClassification organizationTypeClassification = new OrganizationTypeClassification();
		if (visiting) {
			organizationTypeClassification.InitForVisitingFamilyBusiness(profession);
		} else {
			organizationTypeClassification.InitForFamilyBusiness(profession);
		}

		OrganizationTemplateData orgTemplateData = new OrganizationTemplateData();
		orgTemplateData.RandomizeDefaultValuesForGenericSpawn(size, false);
		orgTemplateData.startingProfessionLvl = startingProfessionLvl;

		WorldOrganization worldOrganization = npcFactory.GenerateOrganizationFromTemplate(organizationTypeClassification, orgTemplateData);
		if (withAnimals) {
			GenerateAnimalsForFamilyIfApplicable(worldOrganization);
		}
		return worldOrganization;
	}

	/// <summary>
	/// Takes a caller-prepared template instead of randomizing one. Extra skills, when given, are
	/// added to every member after generation and after any animals.
	/// </summary>
	public WorldOrganization GenerateDefinedFamilyBusiness(OrganizationTemplateData organizationTemplateData, NPCProfessionName profession, bool withAnimalsIfApplicable, HashSet<Skills.SkillName> addExtraSkills = null) {
		OrganizationTypeClassification organizationTypeClassification = new OrganizationTypeClassification();
		organizationTypeClassification.InitForFamilyBusiness(profession);

		WorldOrganization worldOrganization = npcFactory.GenerateOrganizationFromTemplate(organizationTypeClassification, organizationTemplateData);
		if (withAnimalsIfApplicable) {
			GenerateAnimalsForFamilyIfApplicable(worldOrganization);
		}
		
		if(addExtraSkills != null) {
			foreach (WorldNPC item in worldOrganization.GetMembers()) {
				item.AddSkills(addExtraSkills);
			}
		}
		return worldOrganization;
	}

	/// <summary>
	/// A caravan always uses a randomized template of size 2 and keeps its default profession
	/// level.
	/// </summary>
	public WorldOrganization GenerateCaravan() {
		OrganizationTypeClassification organizationTypeClassification = new OrganizationTypeClassification();
		organizationTypeClassification.InitForCaravan();

		OrganizationTemplateData orgTemplateData = new OrganizationTemplateData();
		orgTemplateData.RandomizeDefaultValuesForGenericSpawn(2, false);

		WorldOrganization worldOrganization = npcFactory.GenerateOrganizationFromTemplate(organizationTypeClassification, orgTemplateData);
		return worldOrganization;
	}

	public WorldOrganization GenerateRandomNobleHouse(int size, int startingProfessionLvl) {
		OrganizationTypeClassification organizationTypeClassification = new OrganizationTypeClassification();
		organizationTypeClassification.InitForNobleHouse();

		OrganizationTemplateData orgTemplateData = new OrganizationTemplateData();
		orgTemplateData.RandomizeDefaultValuesForGenericSpawn(size, true);
		orgTemplateData.startingProfessionLvl = startingProfessionLvl;
		WorldOrganization worldOrganization = npcFactory.GenerateOrganizationFromTemplate(organizationTypeClassification, orgTemplateData);
		return worldOrganization;
	}

	/// <summary>
	/// Delivery and adoption organizations start from a randomized template of size 0 with
	/// profession level 1; any members come from elsewhere.
	/// </summary>
	public WorldOrganization GenerateIncomingDeliveryOrganization() {
		OrganizationTypeClassification organizationTypeClassification = new OrganizationTypeClassification();
		organizationTypeClassification.InitForIncomingDelivery();

		OrganizationTemplateData orgTemplateData = new OrganizationTemplateData();
		orgTemplateData.RandomizeDefaultValuesForGenericSpawn(0, false);
		orgTemplateData.startingProfessionLvl = 1;

		WorldOrganization worldOrganization = npcFactory.GenerateOrganizationFromTemplate(organizationTypeClassification, orgTemplateData);
		return worldOrganization;
	}

	public WorldOrganization GenerateAdoptionOrganization() {
		OrganizationTypeClassification organizationTypeClassification = new OrganizationTypeClassification();
		organizationTypeClassification.InitForAdoption();

		OrganizationTemplateData orgTemplateData = new OrganizationTemplateData();
		orgTemplateData.RandomizeDefaultValuesForGenericSpawn(0, false);
		orgTemplateData.startingProfessionLvl = 1;

		WorldOrganization worldOrganization = npcFactory.GenerateOrganizationFromTemplate(organizationTypeClassification, orgTemplateData);
		return worldOrganization;
	}

	/// <summary>
	/// Builds the ruling family from the given template. Outside the tutorial it then adds four
	/// single-member groups: two demesne servants and two demesne military.
	/// </summary>
	public WorldOrganization GenerateRulingFamily(OrganizationTemplateData organizationTemplateData) {
		OrganizationTypeClassification organizationTypeClassification = new OrganizationTypeClassification();
		organizationTypeClassification.InitForRulingFamily();
		WorldOrganization worldOrganization = npcFactory.GenerateOrganizationFromTemplate(organizationTypeClassification, organizationTemplateData);

		if(GameManager.instance.gameMode != GameMode.Tutorial) {
			//Deafult starting officials

			OrganizationTypeClassification organizationTypeClassificationServant = new OrganizationTypeClassification();
			// Each official gets a basic-tier peasant profession limited to those that can be
			// supplied in favors. The pick throws if the peasant group has no such profession.
			organizationTypeClassificationServant.InitForDemesneServants(GetRandomPeasantProfession(NPCProfessionTier.Basic, true));
			npcFactory.GenerateAdditionalOrganizationMembers(worldOrganization, organizationTypeClassificationServant, 1);

			organizationTypeClassificationServant = new OrganizationTypeClassification();
			organizationTypeClassificationServant.InitForDemesneServants(GetRandomPeasantProfession(NPCProfessionTier.Basic, true));
			npcFactory.GenerateAdditionalOrganizationMembers(worldOrganization, organizationTypeClassificationServant, 1);

			OrganizationTypeClassification organizationTypeClassificationGuard = new OrganizationTypeClassification();
			organizationTypeClassificationGuard.InitForDemesneMilitary(GetRandomPeasantProfession(NPCProfessionTier.Basic, true));
			npcFactory.GenerateAdditionalOrganizationMembers(worldOrganization, organizationTypeClassificationGuard, 1);

			organizationTypeClassificationGuard = new OrganizationTypeClassification();
			organizationTypeClassificationGuard.InitForDemesneMilitary(GetRandomPeasantProfession(NPCProfessionTier.Basic, true));
			npcFactory.GenerateAdditionalOrganizationMembers(worldOrganization, organizationTypeClassificationGuard, 1);
		}
		return worldOrganization;
	}

	public WorldOrganization GenerateRoyalFamily(RoyaltyType royaltyType) {
		OrganizationTypeClassification organizationTypeClassification = new OrganizationTypeClassification();
		organizationTypeClassification.InitForRoyalFamily();

		OrganizationTemplateData orgTemplateData = new OrganizationTemplateData();
		orgTemplateData.RandomizeDefaultValuesForRoyalty(royaltyType);
		return npcFactory.GenerateOrganizationFromTemplate(organizationTypeClassification, orgTemplateData);

	}

	public WorldOrganization GenerateClergyFamily() {
		OrganizationTypeClassification organizationTypeClassification = new OrganizationTypeClassification();
		organizationTypeClassification.InitForClergy();
		return npcFactory.GenerateEmptyFamily(organizationTypeClassification);
	}

	/// <summary>
	/// Creates the newborns of two world NPCs, links them as siblings and children, and adds them
	/// to parentA's organization. They are not spawned on the map, and each receives the family
	/// profession at level 1.
	/// </summary>
	public void GenerateChildForNobleHouse(WorldNPC parentA, WorldNPC parentB) {
		//no active
		OrganizationTypeClassification organizationTypeClassification = new OrganizationTypeClassification();
		organizationTypeClassification.InitForExistingPerson(parentA);

		// The last argument passes whether both parents share a gender.
		List<WorldNPC> babyNPC = npcFactory.GenerateKidsFromChildbirthNPCs(parentA.baseNPC, parentB.baseNPC, organizationTypeClassification, parentA.baseNPC.gender == parentB.baseNPC.gender);
		List<BaseNPC> momsKids = parentA.baseNPC.children;
		List<BaseNPC> dadsKids = parentB.baseNPC.children;
		NPCProfessionName professionName = parentA.GetWorldOrganization().GetFamilyProfession();

		List<BaseNPC> newChildren = new List<BaseNPC>();
		foreach (WorldNPC child in babyNPC) {
			newChildren.Add(child.baseNPC);
			child.AddProfession(CreateNPCProfession(professionName, 1));
		}
		List<BaseNPC> siblingsProcessed = new List<BaseNPC>();
		// Every existing child of either parent gains each newborn as a sibling. siblingsProcessed
		// keeps a child the parents share from being handled twice, and ends up holding each older
		// sibling once.
		foreach (BaseNPC item in momsKids) {
			siblingsProcessed.Add(item);
			foreach (WorldNPC child in babyNPC) {
				item.siblings.Add(child.baseNPC);
			}
		}
		foreach (BaseNPC item in dadsKids) {
			if (!siblingsProcessed.Contains(item)) {
				siblingsProcessed.Add(item);
				foreach (WorldNPC child in babyNPC) {
					item.siblings.Add(child.baseNPC);
				}
			}
		}
		// The parents' children lists grow only after the sibling loops, so newborns never appear
		// in momsKids or dadsKids while those loops run.
		parentA.baseNPC.children.AddRange(newChildren);
		parentB.baseNPC.children.AddRange(newChildren);

		// Each newborn lists every other newborn, then every older sibling, so twins see each
		// other but not themselves.
		foreach (WorldNPC child in babyNPC) {
			foreach (WorldNPC sibling in babyNPC) {
				if (child != sibling) {
					child.baseNPC.siblings.Add(sibling.baseNPC);
				}
			}
			child.baseNPC.siblings.AddRange(siblingsProcessed);

			parentA.GetWorldOrganization().AddMember(child, true);
			child.baseNPC.SetOriginOrganization(parentA.GetBaseOrganization());

			// Runs the child's post-load setup before family relationships are initialized, since
			// the child was created during play rather than loaded.
			child.AfterLoadingFinished().MoveNext();
			child.InitializeRelationshipWithFamilyMembers();
		}
	}

	/// <summary>
	/// Birth path for a mother already on the map, with the father given as a BaseNPC. Newborns are
	/// linked the same way as in GenerateChildForNobleHouse, then spawned at the mother's grid
	/// cell, announced one by one, and reported once through OnNPCBorn.
	/// </summary>
	public void SpawnChildForParents(ActiveNPC parentWoman, BaseNPC parentMan) {
		//no active
		OrganizationTypeClassification organizationTypeClassification = new OrganizationTypeClassification();
		organizationTypeClassification.InitForExistingPerson(parentWoman.worldNPC);

		List<WorldNPC> babyNPC = npcFactory.GenerateKidsFromChildbirthNPCs(parentWoman.baseNPC, parentMan, organizationTypeClassification, false);
		List<BaseNPC> momsKids = parentWoman.baseNPC.children;
		List<BaseNPC> dadsKids = parentMan.children;
		NPCProfessionName professionName = parentWoman.GetActiveOrganization().GetFamilyProfession();

		WorkGroupCategory category = parentWoman.baseNPC.GetWorkGroupCategory();

		// Children get the family profession at level 1 only when the mother's work group category
		// is Ruler or Worker.
		bool isWorkGroupProfession = category == WorkGroupCategory.Ruler || category == WorkGroupCategory.Worker;

		List<BaseNPC> newChildren = new List<BaseNPC>();
		foreach (WorldNPC child in babyNPC) {
			newChildren.Add(child.baseNPC);
			if (isWorkGroupProfession) {
				child.AddProfession(CreateNPCProfession(professionName, 1));
			}
		}
		List<BaseNPC> siblingsProcessed = new List<BaseNPC>();
		foreach (BaseNPC item in momsKids) {
			siblingsProcessed.Add(item);
			foreach (WorldNPC child in babyNPC) {
				item.siblings.Add(child.baseNPC);
			}
		}
		foreach (BaseNPC item in dadsKids) {
			if (!siblingsProcessed.Contains(item)) {
				siblingsProcessed.Add(item);
				foreach (WorldNPC child in babyNPC) {
					item.siblings.Add(child.baseNPC);
				}
			}
		}
		parentWoman.baseNPC.children.AddRange(newChildren);
		parentMan.children.AddRange(newChildren);

		foreach (WorldNPC child in babyNPC) {
			foreach (WorldNPC sibling in babyNPC) {
				if (child != sibling) {
					child.baseNPC.siblings.Add(sibling.baseNPC);
				}
			}
			child.baseNPC.siblings.AddRange(siblingsProcessed);

			parentWoman.GetWorldOrganization().AddMember(child, true);
			child.baseNPC.SetOriginOrganization(parentWoman.GetBaseOrganization());
			child.AfterLoadingFinished().MoveNext();
			//spawn on map
			ActiveNPC spawnedNPC = instance.SpawnNPCWithMount(child, parentWoman.GetPosInGrid(), true);


			// One VillagerBorn notification per spawned child, targeting that child's ActiveNPC,
			// with the child's world organization as context.
			WorldOrganizationNotificationContextData worldOrganizationNotificationContextData = new WorldOrganizationNotificationContextData();
			worldOrganizationNotificationContextData.SetWorldOrganization(child.GetWorldOrganization());
			NotificationManager.instance.TriggerNotification(NotificationName.VillagerBorn, NotificationContextTypeName.WorldOrganization, worldOrganizationNotificationContextData, new List<INotificationTarget>() { spawnedNPC });
		}

		instance.OnNPCBorn.Invoke(parentWoman.GetWorldOrganization());
	}

	/// <summary>
	/// Builds an adoption organization carrying generated children without parents, aimed at
	/// parentA. The children are added as members but not spawned, and each is told to stay close
	/// to the organization's head.
	/// </summary>
	public WorldOrganization GenerateAdoptedChildWithCaretaker(ActiveNPC parentA) {
		WorldOrganization worldOrganization = GenerateAdoptionOrganization();
		OrganizationTypeClassification organizationTypeClassification = new OrganizationTypeClassification();
		organizationTypeClassification.InitForExistingPerson(parentA.worldNPC);

		// Null parents mean the children have no mom or dad; ConfirmAdoption sets those links
		// later.
		List<WorldNPC> adoptedKids = npcFactory.GenerateKidsFromChildbirthNPCs(null, null, organizationTypeClassification, true);
		worldOrganization.adoptionTargetNPC = parentA;
		// The head is read before any child is added, so it comes from the adoption organization
		// as generated.
		WorldNPC headOfAdopted = worldOrganization.GetHeadOfOrganization();

		bool isWorkGroupProfession = parentA.baseNPC.GetWorkGroupCategory() == WorkGroupCategory.Ruler ||
			   parentA.baseNPC.GetWorkGroupCategory() == WorkGroupCategory.Worker;
		foreach (WorldNPC child in adoptedKids) {
			foreach (WorldNPC sibling in adoptedKids) {
				if (child != sibling) {
					child.baseNPC.siblings.Add(sibling.baseNPC);
				}
			}

			if (isWorkGroupProfession) {
				child.AddProfession(CreateNPCProfession(parentA.GetActiveOrganization().GetFamilyProfession(), 1));
			}
			worldOrganization.AddMember(child, true);
			child.stayCloseToTarget = headOfAdopted;
		}
		//head of adopted will go spawn this npc later
		
		return worldOrganization;
	}

	#endregion

	#region Speech Bubble Sprite Library
	/// <summary>
	/// Maps each SpeechBubbleIconName to the sprite named "SB_" plus the enum name; names without a
	/// sprite get no entry. A later duplicate name overrides an earlier one.
	/// </summary>
	void CreateSpeechBubbleSpriteLib() {
		speechBubbleSpriteLib = new Dictionary<SpeechBubbleIconName, Sprite>();
		Sprite speechBubbleIcon;
		string speechBubbleIconName;
		Sprite[] sprites = Resources.LoadAll<Sprite>("Textures/Icons");
		foreach (SpeechBubbleIconName type in System.Enum.GetValues(typeof(SpeechBubbleIconName))) {
			speechBubbleIconName = "SB_" + type.ToString();
			speechBubbleIcon = null;
			for (int i = 0; i < sprites.Length; i++) {
				if (sprites[i].name == speechBubbleIconName) {
					speechBubbleIcon = sprites[i];
				}
			}
			if (speechBubbleIcon != null) {
				speechBubbleSpriteLib.Add(type, speechBubbleIcon);
			}

		}
	}
	#endregion

	#region Speech Bubble Icons
	/// <summary>
	/// Indexes the dictionary directly, so a type whose icon was not found in Start throws
	/// KeyNotFoundException.
	/// </summary>
	public Sprite GetNPCPersonalityIcon(NPCPersonalityType type) {
		return instance.NPCPersonalityIconsLib[type];
	}
	#endregion

	#region Profession
	public List<AIActivity> CreateActivitiesForProfession(ActiveNPC npc, NPCProfessionName profession) {
		return professionFactory.CreateActivitiesForProfession(npc, profession);
	}
	public List<AIActivity> CreateActivitiesForSkill(ActiveNPC npc, Skills.SkillName skill) {
		return skillFactory.CreateActivitiesForSkill(npc, skill);
	}
	public NPCProfession CreateNPCProfession(NPCProfessionName name, int lvl = 0) {
		return professionFactory.CreateNPCProfession(name, lvl);
	}

	#region save/load
	public NPCProfession RestoreNPCProfesion(NPCProfessionSaveData saveData) {
		return professionFactory.RestoreNPCProfession(saveData);
	}
	#endregion
	public Sprite GetProfessionIcon(NPCProfessionName name) {
		return professionFactory.GetProfessionIcon(name);
	}
	#endregion

	#region Speech Bubble
	/// <summary>
	/// Unlike the personality icon lookup, a missing speech bubble sprite yields null rather than
	/// an exception.
	/// </summary>
	public Sprite GetSpeechBubbleIcon(SpeechBubbleIconName name) {
		Sprite result;
		if (speechBubbleSpriteLib.TryGetValue(name, out result)) {
			return result;
		}
		return null;
	}
	#endregion

	#region Lifespan
	public void UpdateNPCByAge(WorldNPC npc) {
		npcFactory.UpdateNPCByAge(npc);
	}
	#endregion

	public void RefreshNPCVisuals(WorldNPC npc, bool forceAnimalWithoutRefresh) {
		npcFactory.RefreshNPCVisuals(npc, forceAnimalWithoutRefresh);
	}
	/// <summary>
	/// Counts every member of each world organization the player controls or owns, whether or not
	/// it is on the map. GetTotalSettlementPopulation counts only active members.
	/// </summary>
	public int GetNumNPCsControlledByPlayer() {
		List<WorldOrganization> allWorldOrganization = instance.worldOrganizationDB.GetAllItems();
		int numOfNPCs = 0;
		foreach (WorldOrganization worldOrganization in allWorldOrganization) {
			if (worldOrganization.IsControlledOrOwnedByPlayer()) {
				numOfNPCs += worldOrganization.GetMembers().Count;
			}
		}
		return numOfNPCs;
	}

    #region Interaction
    /// <summary>
    /// Gathers the NPCs registered in the 3×3 block of interaction cells around cellID, which is in
    /// interaction-grid coordinates. Bounds are clamped to the grid, so cell (0, 5) on a 10×10 grid
    /// covers x 0 to 1 and y 4 to 6, six cells.
    /// </summary>
    public List<ActiveNPC> GetNPCsInAreaForInteraction(Vector3Int cellID) {
        int maxX = interactionNPCGrid.grid.GetLength(0);
        int maxY = interactionNPCGrid.grid.GetLength(1);

        int x1 = Mathf.Clamp(cellID.x - 1, 0, maxX - 1);
        int x2 = Mathf.Clamp(cellID.x + 1, 0, maxX - 1);
        int y1 = Mathf.Clamp(cellID.y - 1, 0, maxY - 1);
        int y2 = Mathf.Clamp(cellID.y + 1, 0, maxY - 1);
        List<ActiveNPC> npcsInArea = new List<ActiveNPC>();
        for (int x = x1; x <= x2; x++) {
            for (int y = y1; y <= y2; y++) {
                Vector3Int currGridCell = new Vector3Int(x, y, 0);
                npcsInArea.AddRange(interactionNPCGrid.GetTargets(currGridCell));
            }
        }
        return npcsInArea;
    }

	/// <summary>
	/// Get a flat list of npcs in a direct circle radius
	/// </summary>
	/// <param name="cellID"></param>
	/// <param name="radius"></param>
	/// <returns></returns>
	public List<ActiveNPC> GetNPCsInAreaFromInteractionGrid(Vector3Int cellID, int radius) {
		int maxX = interactionNPCGrid.grid.GetLength(0);
		int maxY = interactionNPCGrid.grid.GetLength(1);
		// The radius is converted to grid cells and rounded up: radius 10 with scale 4 gives
		// ceil(2.5) = 3, a 7×7 block. The whole square block is returned with no per-NPC distance
		// check.
		int gridOffset = Mathf.CeilToInt((float)radius / interactionNPCGrid.scale);

		int x1 = Mathf.Clamp(cellID.x - gridOffset, 0, maxX - 1);
		int x2 = Mathf.Clamp(cellID.x + gridOffset, 0, maxX - 1);
		int y1 = Mathf.Clamp(cellID.y - gridOffset, 0, maxY - 1);
		int y2 = Mathf.Clamp(cellID.y + gridOffset, 0, maxY - 1);
		List<ActiveNPC> npcsInArea = new List<ActiveNPC>();
		for (int x = x1; x <= x2; x++) {
			for (int y = y1; y <= y2; y++) {
				Vector3Int currGridCell = new Vector3Int(x, y, 0);
				npcsInArea.AddRange(interactionNPCGrid.GetTargets(currGridCell));
			}
		}
		return npcsInArea;
	}
	#endregion

	#region interaction grid
	public void AddNPCToInteractionGrid(Vector3Int interactionCellID, ActiveNPC npc) {
		interactionNPCGrid.AddToCell(npc, interactionCellID);
	}
	public void RemoveNPCFromInteractionGrid(Vector3Int interactionCellID, ActiveNPC npc) {
		interactionNPCGrid.RemoveFromCell(npc, interactionCellID);
	}
	#endregion


	#region Relationship
	public PersonalRelationship CreatePersonalRelationship(WorldNPC npcA, WorldNPC npcB) {
		return relationshipFactory.CreatePersonalRelationship(npcA, npcB);
	}
	#region save/load
	public PersonalRelationship RestorePresonalRelationship(PersonalRelationshipSaveData personalRelationshipSaveData) {
		return relationshipFactory.RestorePresonalRelationship(personalRelationshipSaveData);
	}
	#endregion
	public OrganizationRelationship CreateOrganizationRelationship(WorldOrganization activeOrganizationA, WorldOrganization activeOrganizationB) {
		return relationshipFactory.CreateOrganizationRelationship(activeOrganizationA, activeOrganizationB);
	}

	public OrganizationRelationship RestoreOrganizationRelationship(OrganizationRelationshipSaveData organizationRelationshipSaveData) {
		return relationshipFactory.RestoreOrganizationRelationship(organizationRelationshipSaveData);
	}

	/// <summary>
	/// Each relationship is removed from the other organization's dictionary, destroyed in two
	/// steps and dropped from the database. The organization's own dictionary is cleared only after
	/// the loop, since removing from it during foreach would throw.
	/// </summary>
	public void RemoveOrganizationRelationship(WorldOrganization worldOrganization) {
		foreach (KeyValuePair<WorldOrganization, OrganizationRelationship> item in worldOrganization.organizationRelationships) {
			item.Key.organizationRelationships.Remove(worldOrganization);
			item.Value.OnPrepareDestroyDBItem();
			item.Value.OnDestroyDBItem();
			organizationRelationshipDB.RemoveFromDB(item.Value.id);
		}
		worldOrganization.organizationRelationships.Clear();
	}
	#endregion
	#region arrow
	public Arrow RestoreArrow(ArrowSaveData arrowSaveData) {
		return arrowFactory.RestoreArrow(arrowSaveData);
	}
	/// <summary>
	/// Arrows are created during play, so their post-load setup runs immediately.
	/// </summary>
	public void CreateArrow(AIAgent owner, IAITargetable target, Vector3 shootPosition, bool hit, float damage) {
		arrowFactory.CreateArrow(owner, target, shootPosition, hit, damage).AfterLoadingFinished().MoveNext();
	}
	#endregion


	#region Adoption
	public void ConfirmAdoption(ActiveOrganization oldActiveOrganization, ActiveNPC parentA, WorldNPC parentB) {

		List<ActiveNPC> kidsToTransfer = new List<ActiveNPC>();
		List<BaseNPC> kidsToLink = new List<BaseNPC>();
		// Only the old organization's active members in the Young age group move; everyone else
		// stays behind.
		foreach (ActiveNPC activeMember in oldActiveOrganization.GetActiveMembers()) {
			if (activeMember.ageGroup == NPCAgeGroup.Young) {
				kidsToTransfer.Add(activeMember);
				kidsToLink.Add(activeMember.baseNPC);
			}
		}

		List<BaseNPC> momsKids = parentA.baseNPC.children;
		List<BaseNPC> dadsKids = parentB.baseNPC.children;
		List<BaseNPC> siblingsProcessed = new List<BaseNPC>();
		foreach (BaseNPC item in momsKids) {
			siblingsProcessed.Add(item);
			foreach (ActiveNPC kid in kidsToTransfer) {
				item.siblings.Add(kid.baseNPC);
			}
		}
		foreach (BaseNPC item in dadsKids) {
			if (!siblingsProcessed.Contains(item)) {
				siblingsProcessed.Add(item);
				foreach (ActiveNPC kid in kidsToTransfer) {
					item.siblings.Add(kid.baseNPC);
				}
			}
		}
		// As with births, the parents' children lists grow only after the sibling loops have run.
		parentA.baseNPC.children.AddRange(kidsToLink);
		parentB.baseNPC.children.AddRange(kidsToLink);

		ActiveOrganization parentOrg = parentA.GetActiveOrganization();
		foreach (ActiveNPC kid in kidsToTransfer) {
			kid.baseNPC.siblings.AddRange(siblingsProcessed);

			// Each kid leaves the old world organization before joining the new one, then gets
			// parentA as mom and parentB as dad and the new base organization as origin.
			oldActiveOrganization.worldOrganization.RemoveMember(kid.worldNPC);
			parentOrg.worldOrganization.AddMember(kid.worldNPC, true);
			kid.baseNPC.mom = parentA.baseNPC;
			kid.baseNPC.dad = parentB.baseNPC;

			kid.baseNPC.SetOriginOrganization(parentOrg.baseOrganization);
			// Ancestry is rebuilt from both adoptive parents' ancestries plus the kid's id.
			kid.baseNPC.ancestry = new Ancestry(parentA.baseNPC.ancestry, parentB.baseNPC.ancestry, kid.id);

			WorldOrganizationNotificationContextData worldOrganizationNotificationContextData = new WorldOrganizationNotificationContextData();
			worldOrganizationNotificationContextData.SetWorldOrganization(kid.GetWorldOrganization());
			NotificationManager.instance.TriggerNotification(NotificationName.ChildAdopted, NotificationContextTypeName.WorldOrganization, worldOrganizationNotificationContextData, new List<INotificationTarget>() { kid });

		}
	}
	#endregion

	public int GetWealthClassification(WealthClass wealthClass) {
		return wealthClassificationDict[wealthClass];
	}

	/// <summary>
	/// Spawns members one per walkable cell around spawnPoint, taking them from the end of the
	/// list. A cell that already holds an agent is passed over with nothing consumed. Items that
	/// are neither WorldNPC nor WorldAnimal are dropped and the loop moves on. The callback returns
	/// false once the list is empty. Spawned NPCs do not run AfterLoadingFinished here.
	/// </summary>
	public static void GenericSpawnImmediate(Vector3Int spawnPoint, List<IDBItem> membersToSpawn) {
		GridObjectUtils.ProcessPosition processTile = (Vector3Int x) => {
			while (membersToSpawn.Count != 0) {
				if (WorldManager.instance.IsAgentAtGridPos(x, null, true, false, false)) {
					return true;
				}
				IDBItem item = membersToSpawn[membersToSpawn.Count - 1];
				membersToSpawn.RemoveAt(membersToSpawn.Count - 1);
				if (item is WorldNPC) {
					WorldNPC npc = (WorldNPC)item;
					instance.SpawnNPCWithMount(npc, x, false);
					return true;
				} else if (item is WorldAnimal) {
					WorldAnimal animal = (WorldAnimal)item;
					AnimalManager.instance.TrySpawnAnimal(animal, x, false);
					return true;
				}
			}
			return false;
		};
		// Random.Range(0, 2) gives 0 or 1, passed as the search's offset argument.
		int searchOffset = Random.Range(0, 2);
		GridObjectUtils.SearchWalkablePositionsInCircle(new Vector2Int(spawnPoint.x, spawnPoint.y), processTile, false, searchOffset, 2, false);

	}
	#region Family Immediate
	/// <summary>
	/// Creates and spawns the active organization at spawnPoint, gives it a random map entry point
	/// as its entry position, then places members and family animals around spawnPoint. Animals
	/// were added last, so they are placed first.
	/// </summary>
	public ActiveOrganization SpawnFamilyImmediate(WorldOrganization worldOrganization, Vector3Int spawnPoint) {

		ActiveOrganization activeOrganization = npcFactory.GenerateActiveOrganization(worldOrganization);
		activeOrganization.Spawn(spawnPoint);

		List<Vector3Int> mapEntryPoints = WorldManager.instance.spawnPoints;
		activeOrganization.entryPosition = mapEntryPoints[Random.Range(0, mapEntryPoints.Count)];

		List<IDBItem> membersToSpawn = new List<IDBItem>();
		membersToSpawn.AddRange(worldOrganization.GetMembers());
		membersToSpawn.AddRange(worldOrganization.GetFamilyAnimals());

		// No AfterLoadingFinished is run on the organization here; SplitOrganization calls it
		// after this returns.
		GenericSpawnImmediate(spawnPoint, membersToSpawn);
		return activeOrganization;
	}
	#endregion
	#region Family with delay
	/// <summary>
	/// Creates the active organization now but queues its members for staggered entry at position.
	/// firstDelay is the number of minutes before the first agent appears.
	/// </summary>
	public ActiveOrganization SpawnFamilyAtBorderWithDelay(WorldOrganization worldOrganization, Vector3Int position, bool canCarryDisease, int firstDelay = 0) {
		
		
		ActiveOrganization activeOrganization = npcFactory.GenerateActiveOrganization(worldOrganization);
		activeOrganization.Spawn(position);
		// Post-load setup runs for the organization here, and for each member below, before any
		// agent is on the map.
		activeOrganization.AfterLoadingFinished().MoveNext();

		AgentDelayedSpawnData data = new AgentDelayedSpawnData();

		data.remainingAgents = new List<IDBItem>();
		// Animals go into the queue before members, and DelayedSpawnOnMinuteTick takes from the
		// front, so animals enter first.
		data.remainingAgents.AddRange(worldOrganization.GetFamilyAnimals());
		data.remainingAgents.AddRange(worldOrganization.GetMembers());

		data.spawnPosition = position;
		data.minuteTimerToNextSpawn = firstDelay;

		foreach (WorldNPC item in worldOrganization.GetMembers()) {
			item.AfterLoadingFinished().MoveNext();
		}
		foreach (WorldNPC item in worldOrganization.GetMembers()) {
			item.SetSpawNotifyPosition(position);
		}
		foreach (WorldAnimal item in worldOrganization.GetFamilyAnimals()) {
			item.SetSpawnNotifyPosition(position);
		}
		// A disease may be applied to the family before any member enters, only when
		// canCarryDisease is set.
		if (canCarryDisease) {
			Debuffs.DebuffManager.instance.TryApplyDiseaseToSpawningFamily(worldOrganization);
		}
		delayedSpawns.Add(data);
		return activeOrganization;
	}
	#endregion

	#region Spawn
	/// <summary>
	/// Turns a world NPC into an active one at pos and also spawns its mount at the same cell if it
	/// is mounting. OnWorldNPCSpawnedOnMap fires for every call.
	/// </summary>
	private ActiveNPC SpawnNPCWithMount(WorldNPC npc, Vector3Int pos, bool callAfterLoadingFinished) {
		ActiveNPC activeNPC = npcFactory.GenerateActiveNPC(npc);
		activeNPC.Spawn(pos);
		if (npc.IsMounting()) {
			AnimalManager.instance.TrySpawnAnimal(npc.GetMount(), pos, true);
		}
		if (callAfterLoadingFinished) {
			activeNPC.AfterLoadingFinished().MoveNext();
		}

		OnWorldNPCSpawnedOnMap.Invoke(npc);
		return activeNPC;
	}

	public int GetTotalSettlementPopulation() {
		int numOfNPCs = 0;
		foreach (ActiveOrganization item in instance.activeOrganizationDB.GetAllItems()) {
			if (item.IsControlledOrOwnedByPlayer()) {
				numOfNPCs += item.GetActiveOrganization().GetActiveMembers().Count;
			}
		}
		return numOfNPCs;
	}

	/// <summary>
	/// Each queue entry counts down by the elapsed minutes and releases one agent each time its
	/// timer reaches zero or below, adding a random delay from npcData after each release. Starting
	/// at 0 with deltaMinutes 10 and a delay of 3, the timer goes to -10, then -7, -4, -1, 2, so
	/// one tick releases four agents if that many remain.
	/// </summary>
	private void DelayedSpawnOnMinuteTick(uint minute, uint deltaMinutes) {
		for (int i = 0; i < delayedSpawns.Count; i++) {
			AgentDelayedSpawnData spawnData = delayedSpawns[i];

			spawnData.minuteTimerToNextSpawn -= (int)deltaMinutes;
			while (spawnData.minuteTimerToNextSpawn <= 0) {
				Vector3Int spawnPos = Vector3Int.zero;
				// The callback records each cell it is given and returns false. spawnPos stays
				// Vector3Int.zero if the search never calls it.
				GridObjectUtils.SearchWalkablePositionsInCircle(new Vector2Int(spawnData.spawnPosition.x, spawnData.spawnPosition.y), (Vector3Int x) => {
					spawnPos = x;
					return false;
				}, false, 0, 1, false);
				IDBItem member = spawnData.remainingAgents[0];
				spawnData.remainingAgents.RemoveAt(0);
				if (member is WorldNPC) {
					WorldNPC npc = (WorldNPC)member;
					SpawnNPCWithMount(npc, spawnPos, true);

				} else if (member is WorldAnimal) {
					WorldAnimal animal = (WorldAnimal)member;
					AnimalManager.instance.TrySpawnAnimal(animal, spawnPos, true);
				}
				// minuteTimerToNextSpawn is an int, so the integer Random.Range applies and its
				// upper bound is excluded.
				spawnData.minuteTimerToNextSpawn += Random.Range(instance.npcData.minMaxRandomDelayBeteweenIndividualSpawn.x, instance.npcData.minMaxRandomDelayBeteweenIndividualSpawn.y);
				// An emptied entry is removed and i steps back so the next entry is not skipped.
				// The break leaves the while loop, which would otherwise read from an empty list.
				if (spawnData.remainingAgents.Count == 0) {
					delayedSpawns.RemoveAt(i);
					i--;
					break;
				}
			}
		}
	}
	/// <summary>
	/// Uses the map entry point WorldManager supplies; without one, only a warning is logged and
	/// nothing is queued.
	/// </summary>
	public void SpawnVillagersAtBorderWithDelay(List<WorldNPC> villagers) {
		Vector3Int position;
		if (WorldManager.instance.GetMapEntryPoint(out position)) {
			SpawnVillagersAtBorderWithDelay(villagers, position);
		} else {
			Logger.LogAllWarning("Could not find valid entry point when spawning villager at border with delay");
		}
	}

	/// <summary>
	/// Queues the villagers at position with no animals. Only villagers that already have an
	/// ActiveNPC get their spawn notify position set.
	/// </summary>
	public void SpawnVillagersAtBorderWithDelay(List<WorldNPC> villagers, Vector3Int position, int firstDelay = 0) {
		AgentDelayedSpawnData data = new AgentDelayedSpawnData();
		data.remainingAgents = new List<IDBItem>();
		data.remainingAgents.AddRange(villagers);
		data.spawnPosition = position;
		data.minuteTimerToNextSpawn = firstDelay;
		this.delayedSpawns.Add(data);

		foreach (WorldNPC item in villagers) {
			if (item.activeNPC != null) {
				item.SetSpawNotifyPosition(position);
			}
		}
	}
	#endregion

	/// <summary>
	/// Gives each member starting money and resources by class, artisan, noble or otherwise, from
	/// the mode's starting conditions, and blocks what it adds. Standard mode uses the normal
	/// conditions; every other mode uses the tutorial ones.
	/// </summary>
	public void CreateFirstTimeSpawnResourcesForOrganization(WorldOrganization worldOrganization) {
		StartingConditionsData startingConditions = null;
		if (GameManager.instance.gameMode == GameMode.Standard) {
			startingConditions = WorldManager.instance.worldGenerator.normalStartingConditions;
		} else {
			startingConditions = WorldManager.instance.worldGenerator.tutorialStartingConditions;
		}
		// Every amount is scaled by the difficulty factor and rounded. A gold roll of 15 with
		// factor 0.5 gives 7.5, which RoundToInt turns into 8.
		float factor = GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.ArrivingFamilySupplies);

		//Member Resources
		foreach (WorldNPC worldNPC in worldOrganization.GetMembers()) {
			Inventory inventory = (Inventory)worldNPC.GetInventory();
			if (worldOrganization.IsArtisanFamilyBusiness()) {
				int moneyAmount = 0;
				moneyAmount += Mathf.RoundToInt(Random.Range(startingConditions.artisanSpawnMinMaxGoldPerPerson.x, startingConditions.artisanSpawnMinMaxGoldPerPerson.y) * factor);
				// Money is added and blocked only when the rounded amount is positive. The
				// resource lists below are added even when their rounded amount is zero.
				if (moneyAmount > 0) {
					inventory.AddResource(ResourceName.Money, moneyAmount);
					inventory.BlockResources(ResourceName.Money, moneyAmount);
				}
				foreach (ResourceLinkWithAmount resourceWithAmount in startingConditions.artisanSpawnResourcesPerPerson) {
					int amount = Mathf.RoundToInt(resourceWithAmount.amount * factor);
					inventory.AddResource(resourceWithAmount.resource.resourceName, amount);
					inventory.BlockResources(resourceWithAmount.resource.resourceName, amount);
				}
			} else if (worldOrganization.IsNobleFamily()) {
				int moneyAmount = 0;
				moneyAmount += Mathf.RoundToInt(Random.Range(startingConditions.nobleSpawnMinMaxGoldPerPerson.x, startingConditions.nobleSpawnMinMaxGoldPerPerson.y) * factor);
				if (moneyAmount > 0) {
					inventory.AddResource(ResourceName.Money, moneyAmount);
					inventory.BlockResources(ResourceName.Money, moneyAmount);
				}
				foreach (ResourceLinkWithAmount resourceWithAmount in startingConditions.nobleSpawnResourcesPerPerson) {
					int amount = Mathf.RoundToInt(resourceWithAmount.amount * factor);
					inventory.AddResource(resourceWithAmount.resource.resourceName, amount);
					inventory.BlockResources(resourceWithAmount.resource.resourceName, amount);
				}
			} else {
				int moneyAmount = 0;
				moneyAmount += Mathf.RoundToInt(Random.Range(startingConditions.peasantSpawnMinMaxGoldPerPerson.x, startingConditions.peasantSpawnMinMaxGoldPerPerson.y) * factor);
				if (moneyAmount > 0) {
					inventory.AddResource(ResourceName.Money, moneyAmount);
					inventory.BlockResources(ResourceName.Money, moneyAmount);
				}
				foreach (ResourceLinkWithAmount resourceWithAmount in startingConditions.peasantSpawnResourcesPerPerson) {
					int amount = Mathf.RoundToInt(resourceWithAmount.amount * factor);
					inventory.AddResource(resourceWithAmount.resource.resourceName, amount);
					inventory.BlockResources(resourceWithAmount.resource.resourceName, amount);
				}
			}
		}

		//Animal Resources
		int numOfFamilyAnimals = worldOrganization.GetFamilyAnimals().Count;
		// Per-animal resources are totaled for the whole family, amount × animals × factor, and
		// then spread over members as far as their free capacity allows.
		if (numOfFamilyAnimals > 0) {
			foreach (ResourceLinkWithAmount resourceLinkWithAmount in startingConditions.spawnResourcePerAnimal) {
				ResourceCostTuple resourceCost = new ResourceCostTuple(resourceLinkWithAmount.resource.resourceName, Mathf.RoundToInt(resourceLinkWithAmount.amount * numOfFamilyAnimals * factor));
				foreach (WorldNPC worldNPC in worldOrganization.GetMembers()) {
					Inventory inventory = (Inventory)worldNPC.GetInventory();
					// With 10 units of a resource of weight 2 and 12 free capacity, the first
					// member takes min(10, 6) = 6 and the next member gets the remaining 4. Zero
					// weight skips the capacity cap. Anything no member can hold is not added.
					int actualAmount = resourceCost.second;
					int resourceWeight = EconomyManager.instance.GetResourceWeight(resourceCost.first);
					if (resourceWeight > 0) {
						actualAmount = Mathf.Min(actualAmount, inventory.GetFreeCapacity() / resourceWeight);
					}
					if (actualAmount > 0) {
						inventory.AddResource(resourceCost.first, actualAmount);
						inventory.BlockResources(resourceCost.first, actualAmount);
						resourceCost.second -= actualAmount;
						// This break leaves the member loop only; the next resource in
						// spawnResourcePerAnimal starts from the first member again.
						if (resourceCost.second == 0) {
							break;
						}
					}
				}
			}
		}
	}
	#region Work groups
	public WorkGroup RestoreWorkGroup(WorkGroupSaveData workGroupSaveData) {
		return workGroupFactory.RestoreWorkGroup(workGroupSaveData);
	}

	/// <summary>
	/// This will remove the npc form all prior organization and likewise remove any prior materials they had from the prior organization. Content will be transfered as a delivery contract, if applicable.
	/// </summary>
	/// <param name="npc"></param>
	/// <param name="newActiveOrganization"></param>
	/// <param name="breakUpPartnerAndRomance"></param>
	public void JoinOrganizationAndLeaveBelongings(ActiveNPC npc, ActiveOrganization newActiveOrganization, WorkGroupCategory newWorkGroupCategory, WorkGroupHierarchyType newWorkGroupHierarchyType, bool breakUpPartnerAndRomance) {
		// Both old organizations are read before RemoveMember changes them.
		ActiveOrganization oldActiveOrganization = npc.GetActiveOrganization();
		WorldOrganization oldWorldOrganization = npc.GetWorldOrganization();
		if (breakUpPartnerAndRomance) {
			npc.worldNPC.TryBreakUpPartnerAndRomance();
		}
		// Important-person status belongs to the old family and is cleared before the move.
		if (npc.baseNPC.IsImportantPerson()) {
			//remove them as important person, since they are no longer with that family.
			ImportantPersonManager.instance.AssignImportantPerson(npc.worldNPC, ImportantPersonType.Undefined, null, true, true);
		}
		oldActiveOrganization.worldOrganization.RemoveMember(npc.worldNPC);
		// Work group category and hierarchy are set before AddMember, so the new organization
		// receives the NPC already classified.
		npc.baseNPC.SetWorkGroupCategory(newWorkGroupCategory);
		npc.baseNPC.SetWorkGroupHierarchyType(newWorkGroupHierarchyType, false);
		newActiveOrganization.worldOrganization.AddMember(npc.worldNPC, true);

		// Belongings are handled only when the organization actually changes; rejoining the same
		// one keeps the inventory as is.
		if (oldActiveOrganization != newActiveOrganization) {
			//Create delivery contract for resources
			Dictionary<ResourceName, int> freeResources = new Dictionary<ResourceName, int>();
			Inventory inventory = (Inventory)npc.GetInventory();
			foreach (KeyValuePair<ResourceName, Resource> item in inventory.GetExistingResourceContent()) {
				// Free and blocked amounts are read before unblocking, so only resources free
				// beforehand go into the contract. The blocked ones are merely released in the
				// NPC's inventory.
				int freeAmount = item.Value.GetFreeAmount();
				int blockAmount = item.Value.GetBlockedAmount();
				if (blockAmount > 0) {
					inventory.UnblockResource(item.Key, blockAmount);
				}
				if (freeAmount > 0) {
					freeResources.Add(item.Key, freeAmount);
				}

			}
			// If the old world organization still has members, the new organization gets a
			// delivery contract with the old one. Otherwise the contract goes to the player's
			// active ruling organization, if one exists and is not the new organization itself;
			// with neither, no contract is made.
			if (freeResources.Count > 0) {
				if (oldWorldOrganization.GetMembers().Count != 0) {
					newActiveOrganization.CreateDeliveryContract(oldActiveOrganization, freeResources, true);
				} else if (PlayerManager.instance.GetActiveRulingOrganization() != null && newActiveOrganization != PlayerManager.instance.GetActiveRulingOrganization()) {
					//If joining a faction, create a deal that transfers their goods without selling to player.
					newActiveOrganization.CreateDeliveryContract(PlayerManager.instance.GetActiveRulingOrganization(), freeResources, false);
				}
			}
		}
		bool changedEquipment = false;
		// Every equipment slot except Body is emptied. A copy of the keys is iterated so that
		// assigning through the indexer does not disturb the enumeration, and visuals refresh only
		// if some slot was changed.
		foreach (EquipmentSlot item in new HashSet<EquipmentSlot>(npc.equipments.Keys)) {
			if (item != EquipmentSlot.Body) {
				npc.equipments[item] = null;
				changedEquipment = true;
			}
		}
		if (changedEquipment) {
			npc.RefreshVisuals();
		}
	}

	/// <summary>
	/// Repoints origin and married-in links only where they still name the old base organization;
	/// other values are left as they are.
	/// </summary>
	private void UpdateOriginAndMarriedInOrganization(WorldNPC npc, BaseOrganization oldBaseOrganization, BaseOrganization newBaseOrganization) {
		if (npc.baseNPC.GetOriginOrganization() == oldBaseOrganization) {
			npc.baseNPC.SetOriginOrganization(newBaseOrganization);
		}
		if (npc.baseNPC.GetMarriedInOrganization() == oldBaseOrganization) {
			npc.baseNPC.SetMarriedInOrganization(newBaseOrganization);
		}
	}
	/// <summary>
	/// Spawns a new family at the specified location (family will not be there), reset so children / partners are  not part of family property, the donateablePercentage money will be donated to the new family, then the family will be created.
	/// </summary>
	/// <param name="oldActiveOrganization"></param>
	/// <param name="newHead"></param>
	/// <param name="transferredMembers"></param>
	public void SplitOrganization(ActiveOrganization oldActiveOrganization, WorldNPC newHead, List<WorldNPC> transferredMembers, float moneyTransferPercentage) {
		// Creates an empty family with the old family's classification, spawns it at a random map
		// spawn point, and moves the transferred members into it. newHead becomes its head only
		// after every member has joined.
		WorldOrganization newWorldOrganization;
		WorldOrganization oldWorldOrganization = oldActiveOrganization.worldOrganization;
		BaseOrganization oldBaseOrganization = oldActiveOrganization.baseOrganization;
		OrganizationTypeClassification organizationTypeClassification = new OrganizationTypeClassification();
		organizationTypeClassification.InitForExistingOrganization(oldWorldOrganization);

		//if already in active map we do not need to spawn them, since they already exist in the world, but we do still need to create the world organization and equip a structure to them.

		newWorldOrganization = npcFactory.GenerateEmptyFamily(organizationTypeClassification);

		// The new family has no members or animals yet, so the immediate spawn creates the active
		// organization without placing any agent.
		List<Vector3Int> mapEntryPoints = WorldManager.instance.spawnPoints;
		ActiveOrganization newActiveOrganization = instance.SpawnFamilyImmediate(newWorldOrganization, mapEntryPoints[UnityEngine.Random.Range(0, mapEntryPoints.Count)]);
		newActiveOrganization.AfterLoadingFinished().MoveNext();

		BaseOrganization newBaseOrganization = newWorldOrganization.baseOrganization;
		//in case these promps aren't agreed upon, we still give them their spawn resources, since its what they would have gotten from starting a new game anyway.
		//if they are joining the village, they will share the new families resources anyway
		int moneyToTransfer = Mathf.RoundToInt(oldActiveOrganization.GetDonateableAmount(ResourceName.Money) * moneyTransferPercentage);

		// The share is applied to the old family's donateable money: 200 at 0.25 moves 50. A share
		// that rounds to zero moves nothing.
		if (moneyToTransfer > 0) {
			oldActiveOrganization.DonateToOtherFamily(ResourceName.Money, moneyToTransfer, newActiveOrganization, true, true);
		}

		// Origin and married-in links are repointed for each transferred member, their partner and
		// their children, whether or not those relatives move too.
		foreach (WorldNPC transferredMember in transferredMembers) {
			UpdateOriginAndMarriedInOrganization(transferredMember, oldBaseOrganization, newBaseOrganization);
			WorldNPC partner = transferredMember.GetPartner();
			if (partner != null) {
				UpdateOriginAndMarriedInOrganization(partner, oldBaseOrganization, newBaseOrganization);
			}
			foreach (BaseNPC child in transferredMember.baseNPC.children) {
				WorldNPC childNPC = child?.worldNPC;
				if (childNPC != null) {
					UpdateOriginAndMarriedInOrganization(childNPC, oldBaseOrganization, newBaseOrganization);
				}
			}
		}



		foreach (WorldNPC member in transferredMembers) {
			// Opposition membership is read before RemoveMember and reapplied after the member
			// joins the new organization.
			bool isMemberOpposing = member.activeNPC != null && (OppositionManager.instance.IsInOpposition(member.activeNPC));
			oldActiveOrganization.worldOrganization.RemoveMember(member);
			newWorldOrganization.AddMember(member, true);
			if (isMemberOpposing) {
				OppositionManager.instance.AddToOpposition(member.activeNPC, false);
			}
		}
		newWorldOrganization.SetHeadOfOrganization(newHead);
	}

	public WorkGroupCategory GetWorkGroupCategory(WorkGroupName workGroupName) {
		return workGroupFactory.GetWorkGroupCategory(workGroupName);
	}

	public bool CanBeCreatedByPlayer(WorkGroupName workGroupName) {
		return workGroupFactory.CanBeCreatedByPlayer(workGroupName);
	}


	/// <summary>
	/// TryGetValue leaves result as null for an unknown name, so callers must handle null.
	/// </summary>
	public CriminalActDefinition GetCriminalAct(CriminalActName criminalActName) {
		criminalActDefinitions.TryGetValue(criminalActName, out CriminalActDefinition result);
		return result;
	}
	#endregion

	#region Timed Updates
	/// <summary>
	/// Destroys items marked for removal, active NPCs first, then world NPCs, active and world
	/// organizations, work groups, arrows and quests. Base and relationship databases are not swept
	/// here.
	/// </summary>
	public void LateUpdateCleanup() {
		//no database reference
		activeNPCDB.DestroyMarkedItems();

		//database reference
		worldNPCDB.DestroyMarkedItems();

		//base reference
		activeOrganizationDB.DestroyMarkedItems();

		//database reference
		worldOrganizationDB.DestroyMarkedItems();

		//No database references
		workGroupDB.DestroyMarkedItems();

		//no database reference
		arrowDB.DestroyMarkedItems();

		questDB.DestroyMarkedItems();
	}
	#endregion

	/// <summary>
	/// Releases factory and texture library resources, then each active NPC's textures; activeNPCDB
	/// is checked for null before iterating.
	/// </summary>
	void OnDestroy() {
		npcFactory.OnDestroy();
		npcTextureLibrary.OnDestroy();

		if (activeNPCDB != null) {
			foreach (ActiveNPC item in activeNPCDB.GetAllItems()) {
				item.DestroyTextures();
			}
		}
	}

	/// <summary>
	/// True while any member of the organization is still waiting in a delayed-spawn queue; agents
	/// are compared by reference.
	/// </summary>
	public bool HasSpawningMembersLeft(ActiveOrganization activeOrganization) {
		HashSet<WorldNPC> members = new HashSet<WorldNPC>(activeOrganization.worldOrganization.GetMembers());
		foreach (AgentDelayedSpawnData item in delayedSpawns) {
			foreach (IDBItem agent in item.remainingAgents) {
				foreach (WorldNPC member in members) {
					if (member == agent) {
						return true;
					}
				}
			}
		}
		return false;
	}

	public bool CanWorkGroupMemberCommitCrime(WorkGroupName workGroupName) {
		return workGroupFactory.GetWorkGroupDefinition(workGroupName).canCommitCrime;
	}

	/// <summary>
	/// Expelling also tries to dismantle any opposition tied to the family and adds to an
	/// achievement stat. The leave debuff is optional and OnFamilyDecidedToLeave is not raised.
	/// </summary>
	public void ExpelFamily(ActiveOrganization expelledActiveOrganization, bool withDebuffs) {
		//opposition
		OppositionManager.instance.TryDismantleOppositionByExpelled(expelledActiveOrganization);
		//ownership
		expelledActiveOrganization.worldOrganization.SetOrganizationOwner(OrganizationOwner.Self);
		//decided to leave
		expelledActiveOrganization.decidedToLeaveVillage = true;
		if (withDebuffs) {
			expelledActiveOrganization.AddFamilyLeftOrExpelledDebuff();
		}

		Achievements.AchievementConnectionManager.instance.ChangeIntStat(Achievements.StatAPIName.HasExiledFamily,1);
	}

	/// <summary>
	/// A noble family that chooses to leave always gets the debuff, and listeners hear of it
	/// through OnFamilyDecidedToLeave before the debuff is added.
	/// </summary>
	public void TriggerNobleFamilyDecideToLeave(ActiveOrganization leavingOrganization) {
		leavingOrganization.worldOrganization.SetOrganizationOwner(OrganizationOwner.Self);
		leavingOrganization.decidedToLeaveVillage = true;
		instance.OnFamilyDecidedToLeave.Invoke(leavingOrganization);
		leavingOrganization.AddFamilyLeftOrExpelledDebuff();
	}

	/// <summary>
	/// The texture library is updated every frame except while loading.
	/// </summary>
	void Update(){
		if (LoadingManager.instance.IsLoading()) {
			return;
		}
		npcTextureLibrary.Update();
	}
}

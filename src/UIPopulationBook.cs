/*
 * Holds the Inspector-wired references and the runtime state of a population book dialogue. It
 * covers family, work group and NPC sections, pooled list items, and the controls for ruling,
 * promotion, sentencing, equipment, celebration and quest actions. Public fields are serialized by
 * Unity and assigned in the Inspector. Private lists, pools and dictionaries keep the spawned
 * items and in-progress choices. The selection fields record which NPC, organization, work group
 * and sub-type tab are current. The two methods satisfy IUIDialogue: one returns the host
 * GameObject, and the other reports the cached flag of the linked book dialogue script.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using TMPro;
using System.Linq;
public partial class UIPopulationBook : MonoBehaviour, IUIDialogue
{
    #region Attributes
    /// <summary>
    /// IsCached reads isCached straight from this script on every call and keeps no copy, so the
    /// field must be assigned for that method to work.
    /// </summary>
    public UIBookDialogue UIBookDialogueScript;
    public UnityEngine.UI.Button closeButton;
    #region Page Controllers
    [Header("Page Controllers")]
    public UIPopulationBookNPCList familyList; //The list of families
    public UIPopulationBookMainTypeToggleGroup familyTypeToggleGroup; //Toggle group controlling subtypes of NPCs
    #endregion
    #region Item Pools
    [Header("Item Pools")]
    public RectTransform familyTreeItemsPoolTransform;
    public GameObject familyTreeItem;
    /// <summary>
    /// Each pool in this region is paired with a prefab GameObject and a RectTransform holder. The
    /// pool fields are private and have no initializer, so they are null until assigned, and any
    /// call on them before that throws a NullReferenceException.
    /// </summary>
    private ObjectPoolTyped<NPCTreeItem> familyTreeItemsPool;
    public RectTransform familyTreeRowsPoolTransform;
    public GameObject familyTreeRow;
    /// <summary>
    /// Rows use the untyped ObjectPool, unlike the typed pools around it, and the row list
    /// NPCTreeRows likewise holds plain GameObjects rather than components.
    /// </summary>
    private ObjectPool familyTreeRowsPool;
    public RectTransform feedbackItemsPoolTransform;
    public GameObject feedbackItem;
    private ObjectPoolTyped<FeedbackItem> feedbackItemsPool;
    public RectTransform relationshipPairItemPoolTransform;
    public GameObject relationshipPairItem;
    private ObjectPoolTyped<UIRelationshipPairItem> relationshipPairItemsPool;
    public RectTransform needItemsPoolTransform;
    public GameObject needItem;
    private ObjectPoolTyped<UINeedItem> needItemsPool;
    #endregion
    #region Content Parents
    [Header("Standard Content ParentObjects")]
    public RectTransform nameAndActionsGO;
    public RectTransform reputationGO;
    public RectTransform populationGO;
    public RectTransform combatPowerGO;
    public RectTransform paymentGO;
    public RectTransform leaderandspecialistGO;
    public RectTransform familyTreeGO;
    public RectTransform regularWorkGroupGO;
    public RectTransform clergyFeedbackGO;
    public RectTransform ownershipGO;
    #endregion
    #region Group Name
    [Header("Group Name")]
    public TMP_InputField familyName;
    #endregion
    #region Family Actions
    [Header("Family Actions")]
    public UnityEngine.UI.Button familyInventoryButton;
    public UnityEngine.UI.Button familyAccountingReportButton;
    public UnityEngine.UI.Button marketPresenceButton;
    public UnityEngine.UI.Button changeFamilyNameButton;
    public UnityEngine.UI.Button changeFamilyNameConfirm;
    public UnityEngine.UI.Button expelFamilyButton;
    public UnityEngine.UI.Button sendToWarButton;
    public UnityEngine.UI.Image isInWarIndicator;
    public UnityEngine.UI.Button disbandGroupButton;
    #endregion
    #region Reputation
    [Header("Reputation Bar")]
    public UIBar reputationBar;
    public TMP_Text reputationLabel;
    public UIOnHoverTooltip reputationTooltip;
    #endregion
    #region Population
    [Header("Population")]
    public TMP_Text populationLabel;
    public TMP_Text populationCounter;
    #endregion
    #region Combat Power
    [Header("Combat Power")]
    public TMP_Text regimentCombatPower;
    #endregion
    #region Payment
    [Header("Seasonal Pay")]
    public TMP_Text seasonalPayGoldAmount;
    public TMP_Text seasonalPaySilverAmount;
    public TMP_Text seasonalPayCopperAmount;
    public TMP_InputField seasonalPayGoldInput;
    public TMP_InputField seasonalPaySilverInput;
    public TMP_InputField seasonalPayCopperInput;
    /// <summary>
    /// Change and confirm are separate buttons, in the same pattern as the family name and person
    /// name change/confirm pairs.
    /// </summary>
    public UnityEngine.UI.Button changeSeasonalPayAmount;
    public UnityEngine.UI.Button confirmSeasonalPayAmount;
    public UIOnHoverTooltip paymentTooltip;
    #endregion
    #region Structural Organization
    [Header("Leader and Specialist")]
    public NPCTreeItem leaderItem;
    public NPCTreeItem specialistItem;
    #endregion
    #region Conditions
    [Header("Organization Conditions")]
    public GameObject organizationConditionWrapper;
    public RectTransform organizationConditionContent;
    /// <summary>
    /// Starts as an empty list rather than null, so it can be iterated or cleared before anything
    /// is added.
    /// </summary>
    private List<ConditionItem> organizationConditionItems = new List<ConditionItem>();
    #endregion
    #region FamilyTree
    [Header("Family Tree Content")]
    public RectTransform familytreeContent;
    private List<NPCTreeItem> NPCTreeItems = new List<NPCTreeItem>();
    private List<GameObject> NPCTreeRows = new List<GameObject>();
    public TMP_Text noFamilyMembersError;
    #region Active Family Members
    /// <summary>
    /// A separate list from NPCTreeItems, so the same NPCTreeItem may appear in both lists.
    /// </summary>
    private List<NPCTreeItem> activeNPCItems = new List<NPCTreeItem>();
    #endregion
    #endregion
    #region Work Group Content
    [Header("Work Group Content")]
    public UIWorkGroupMembersContent regularWorkGroupMembers;
    #endregion
    #region High Councils
    [Header("High Council Content")]
    public RectTransform highCouncilContent;
    /// <summary>
    /// Ten fixed high council slots, each a single NPCTreeItem wired in the Inspector rather than
    /// pooled.
    /// </summary>
    public NPCTreeItem highCouncilRuler;
    public NPCTreeItem highCouncilRulerPartner;
    public NPCTreeItem masterOfCoin;
    public NPCTreeItem masterOfLaw;
    public NPCTreeItem marshal;
    public NPCTreeItem masterOfAffairs;
    public NPCTreeItem highCouncilBishop;
    public NPCTreeItem highCouncilMinister;
    public NPCTreeItem highCouncilExecutioner;
    public NPCTreeItem highCouncilIntelligenceOfficer;
    #endregion
    #region Feedback
    [Header("Feedback Items")]
    public RectTransform feedbackItemsContent;
    /// <summary>
    /// Starts empty; it holds the FeedbackItem components, while the matching typed pool holds the
    /// reusable instances.
    /// </summary>
    private List<FeedbackItem> feedbackItems = new List<FeedbackItem>();
    #endregion
    #region Ownership
    [Header("Ownership List")]
    public GameObject ownsLabel;
    public GameObject ownsNothingLabel;
    /// <summary>
    /// Unity stores Inspector assignments by field name, so renaming a public field like this one
    /// drops its prefab assignment. The exception is when FormerlySerializedAs keeps the old name,
    /// as is done for the celebration dropdowns.
    /// </summary>
    public GameObject ownershpiItemPrefab;
    public Transform ownershipScrollviewContent;
    /// <summary>
    /// Has no access modifier, so it is private and not serialized; it starts as an empty list of
    /// plain GameObjects.
    /// </summary>
    List<GameObject> ownedZoneItems = new List<GameObject>();
    #endregion
    #region NPC Main Content
    [Header("NPC Detail")]
    public GameObject rightPageStandardContent;
    public RectTransform NPCNameAndActions;
    public NPCUIPreview npcPreview; //Preview reflecting the npc's look
    public TMP_InputField villagerName; //villager name
    public UnityEngine.UI.Button selectNPCButton;
    public UnityEngine.UI.Button inventoryButton;
    public UnityEngine.UI.Button changePersonNameButton;
    public UnityEngine.UI.Button changePersonNameConfirm;
    #endregion
    #region NPC Sub-Type Tabs
    [Header("SubType Tabs")]
    public UIPopulationBookSubTypeItem personalitySubType;
    public UIPopulationBookSubTypeItem familyTreeSubType;
    public UIPopulationBookSubTypeItem intelligenceReportSubType;
    public UIPopulationBookSubTypeItem equipmentPreferenceSubType;
    public UIPopulationBookSubTypeItem sentencingSubType;
    public UIPopulationBookSubTypeItem propagandaSubType;
    public UIPopulationBookSubTypeItem publicCelebrationsSubType;
    public UIPopulationBookSubTypeItem questsSubType;
    #endregion
    #region NPC Sub-Type Contents
    public RectTransform personalitySubTypeContent;
    public RectTransform familyTreeSubTypeContent;
    public RectTransform intelligenceReportSubTypeContent;
    public RectTransform equipmentPreferenceSubTypeContent;
    public RectTransform sentencingSubTypeContent;
    public RectTransform propagandaSubTypeContent;
    public RectTransform publicCelebrationsSubTypeContent;
    public RectTransform questsSubTypeContent;
    #endregion
    #region NPC Personality SubType
    [Header("Personality SubType")]
    public GameObject noPersonToDisplayError; //Error shown when no person is selected
    public GameObject selectedPersonContent; //Content shown when there is a selected person
    public TMP_Text genderText; //Gender of the NPC
    public GameObject indirectLabel;
    public TMP_Text ageGroupText; //Age of the NPC
    public UIOnHoverTooltip ageGroupTooltip;
    public TMP_Text moodLabel;
    public TMP_Text happinesLabel;
    public UIBar moodBar; //Bar counting NPC's mood
    public UIBar happinessBar; //Bar counting NPC's happiness
    public StatsBars statsBars; //Bars showing NPC's characteristics
    /// <summary>
    /// Prisoner, baby and delivery markers are Images, not Buttons, so they display state but take
    /// no clicks of their own.
    /// </summary>
    public UnityEngine.UI.Image villagerIsPrisoner;
    public UnityEngine.UI.Image villagerAwaitsBaby;
    public UnityEngine.UI.Image villagerHoldsDelivery;
    public UIOnHoverTooltip villagerHoldsDeliveryTooltip;
    public UnityEngine.UI.Button relationships;
    public UIOnHoverTooltip awaitsBabyHoverTooltip;
    public TMP_Text awayForDelivery;
    public TMP_Text personalCombatPower;
    public GameObject personalCombatPowerGO;

    #endregion
    #region Professions Data
    [Header("Professions")]
    public GameObject noProfessionsLabel;
    public RectTransform professionContent;
    public GameObject professionItem;
    private List<ProfessionItem> professionItems = new List<ProfessionItem>();
    /// <summary>
    /// Professions and skills use ObjectPoolFixedTyped instead of ObjectPoolTyped. Both pool fields
    /// are null until assigned.
    /// </summary>
    private ObjectPoolFixedTyped<ProfessionItem> professionItemsPool;
    #endregion
    #region Skills Data
    [Header("Skills")]
    public GameObject noSkillsLabel;
    public RectTransform skillsContent;
    public GameObject skillItem;
    private List<SkillItem> skillItems = new List<SkillItem>();
    private ObjectPoolFixedTyped<SkillItem> skillItemsPool;
    #endregion
    #region Conditions
    [Header("Conditions")]
    public ConditionItem conditionItemPrefab;
    public RectTransform agentConditionsContent;
    public RectTransform healthConditionPoolHolder;
    public GameObject noHealthConditionsLabel;
    /// <summary>
    /// Separate from organizationConditionItems, even though both lists hold ConditionItem, so NPC
    /// conditions and organization conditions are tracked apart.
    /// </summary>
    List<ConditionItem> agentConditionItems = new List<ConditionItem>();
    private ObjectPoolTyped<ConditionItem> conditionItemsPool;
    #endregion
    #region Equipment Preference
    [Header("Equipment")]
    public List<EquipmentSlotDisplay> equipmentSlotDisplays;
    public GameObject horseSlot;
    public TMP_Text availableHorses;
    public UIOnHoverTooltip availableHorsesTootlip;
    #endregion
    #region Combat and Promote Ruling actions
    [Header("Ruling Actions")]
    public Transform rulingActionsTransform;
    public Button proposeMarriageAction;
    public Button sendToClergyButton;
    public Button forceToServantButton;
    public Button enlistToMilitaryButton;
    public Button sendToPrisonButton;
    public Button sendBackToFamilyButton;
    public Button assassinateButton;
    public Button cancelAssassinationButton;
    public UIOnHoverTooltip proposeMarriageTooltip;

    [Header("Promote Ruling Actions")]
    public RectTransform promoteActionsParent;
    public Button promoteToGeneral;
    public Button promoteToExecutioner;
    public Button promoteToIntelligenceOfficer;
    public Button promoteToMasterOfCoin;
    public Button promoteToMasterOfLaw;
    public Button promoteToMarshal;
    public Button promoteToMasterOfAffairs;
    public Button promoteToBishop;
    public Button promoteToMinister;
    public Button removeImportantRole;
    /// <summary>
    /// Eight glow references match the promote buttons, except promoteToGeneral and
    /// removeImportantRole, which have no glow.
    /// </summary>
    public UITutorialElementGlow promoteToExecutionerGlow;
    public UITutorialElementGlow promoteToIntelligenceOfficerGlow;
    public UITutorialElementGlow promoteToMasterOfCoinGlow;
    public UITutorialElementGlow promoteToMasterOfLawGlow;
    public UITutorialElementGlow promoteToMarshalGlow;
    public UITutorialElementGlow promoteToMasterOfAffairsGlow;
    public UITutorialElementGlow promoteToBishopGlow;
    public UITutorialElementGlow promoteToMinisterGlow;
    public GameObject assignedRoleWrapper;
    public UnityEngine.UI.Image assignedRoleImage;
    public UIOnHoverTooltip assignedRoleTooltip;
    #endregion

    #region Vassal Regiment Types
    [Header("Select Regiment Type")]
    public UnityEngine.UI.Button initiateRegimentCreationButton;
    public GameObject selectRegimentTypeParent;
    public RectTransform regimentTogglesParent;
    public RegimentItemToggle regimentItemToggle; //The toggle to be instantiated
    /// <summary>
    /// Starts empty. regimentItemToggle above is only the template and is not part of this list.
    /// </summary>
    private List<RegimentItemToggle> regimentToggles = new List<RegimentItemToggle>();
    public TMP_InputField regimentNameInputField;
    public TMP_Text regimentNamePlaceholderText; //The text showing what the name would be if the text was left empty.
    public UnityEngine.UI.Button confirmCreation;

    #endregion
    #region Equipment Preference
    [Header("Select Group Equipment")]
    public UnityEngine.UI.Toggle isPersonalEquipmentPreference;
    public UnityEngine.UI.Button confirmEquipmentChanges;
    public UnityEngine.UI.Toggle isCavalryToggle;

    public List<RestrictEquipmentSlotToggle> modifyEquipmentSlotToggles;
    public RectTransform equipmentForSlotContent;
    public EquipmentForSlotToggle equipmentForSlotTogglePrefab;
    public TMP_Text selectedEquipmentForSlotInfo;
    public TMP_Text selectedEquipmentAvailableAmountInfo; //shows how many equipments of this type are available for purchase
    public GameObject selectedEqipmentReciepsLabel;
    public RectTransform selectedEquipmentRecipeContent; //insert the two resoucre choices to pick from here.
    public ResourceListItem selectedEquipmentRecipeItem; //pfrefab for the resource items
    /// <summary>
    /// Starts empty and holds only the recipe items that have been generated, not the
    /// selectedEquipmentRecipeItem template.
    /// </summary>
    private List<ResourceListItem> generatedRecipeItems = new List<ResourceListItem>(); //the generated resource items
    public TMP_Text weightInfo;
    public TMP_Text isTwoHandedLabel;
    public TMP_Text primaryBonus;
    public TMP_Text bonusType;
    public UIOnHoverTooltip cavalryFlagTooltip;
    private EquipmentForSlotToggle noEquipmentToggle;

    /// <summary>
    /// Both dictionaries have no initializer, so they are null until assigned, and a lookup before
    /// then throws.
    /// </summary>
    private Dictionary<EquipmentName, EquipmentForSlotToggle> equipmentForSlotToggles;
    private Dictionary<EquipmentSlot, RestrictEquipmentSlotToggle> modifyEquipmentSlotsDictionary;

    /// <summary>
    /// Starts at the default value of EquipmentSlot. selectedEquipmentTemplate starts null until a
    /// template is chosen.
    /// </summary>
    private EquipmentSlot currentlyModifiedSlot;
    private RegimentEquipmentTemplate selectedEquipmentTemplate;

    #endregion
    #region FamilyTree
    [Header("Family Tree")]
    public NPCTreeItem familyTreeGrandparentDD;
    public NPCTreeItem familyTreeGrandparentDI;
    public NPCTreeItem familyTreeGrandparentID;
    public NPCTreeItem familyTreeGrandparentII;
    public NPCTreeItem familyTreeParentD;
    public NPCTreeItem familyTreeParentI;
    public NPCTreeItem familyTreePartner;
    public RectTransform familyTreeSiblingsContent;
    public RectTransform familyTreeChildrenContent;
    public RectTransform familyTreeGrandchildrenContent;

    /// <summary>
    /// Siblings, children and grandchildren each get a content holder and a list, while ancestors
    /// and the partner use single fixed items.
    /// </summary>
    private List<NPCTreeItem> familyTreeSiblingsItems = new List<NPCTreeItem>();
    private List<NPCTreeItem> familyTreeChildrenItems = new List<NPCTreeItem>();
    private List<NPCTreeItem> familyTreeGrandchildrenItems = new List<NPCTreeItem>();
    #endregion
    #region Intelligence Report
    [Header("Intelligence Report")]
    public TMP_Text reportGeneratedLabel;
    public RectTransform reportContent;
    public TMP_Text averageHappinessLabel;
    public TMP_Text noDeprivedNeedsLabel;
    public TMP_Text noConflictingRelationshipsLabel;
    public TMP_Text noRomanticRelationshipsFoundLabel;
    public RectTransform deprivedNeedsContent;
    public RectTransform conflictFamiliesContent;
    public RectTransform romanticRelationshipsContent;
    /// <summary>
    /// Unlike most lists in this class, these three have no initializer and are null until
    /// assigned.
    /// </summary>
    private List<UIRelationshipPairItem> relationshipPairItems;
    private List<UINeedItem> needItems;
    private List<NPCTreeItem> conflictingFamiliesItems;
    public TMP_Text wealthStatusLabel;
    public TMP_Text crimesAvoidedLabel;
    public TMP_Text sundayServiceLabel;
    public TMP_Text reportInProgressLabel;
    /// <summary>
    /// The two sprites are alternatives for intelligenceReportSubTypeTabIcon, and the same Image
    /// shows one or the other.
    /// </summary>
    public Sprite intelligenceReportNormal;
    public Sprite intelligenceReportOngoing;
    public UnityEngine.UI.Image intelligenceReportSubTypeTabIcon;
    public Button gatherIntelligenceButton;
    public Button interruptGatheringIntelligenceButton;

    public RectTransform oppositionSectionHeader;
    public TMP_Text noOppositionInvolvementFoundLabel;
    public TMP_Text implicatedOrganizationNameLabel;
    public TMP_Text highestDiscoveredOppositionLevelLabel;
    public RectTransform oppositionInvolvementContent;
    /// <summary>
    /// Starts as an empty list, unlike the three uninitialized report lists above.
    /// </summary>
    private List<NPCTreeItem> oppositionInvolvedMembers = new List<NPCTreeItem>();
    #endregion
    #region Propaganda
    [Header("Propaganda")]
    public TMP_Text lastPropagandaOutcomeLabel;
    public TMP_Text riskOfPropagandaFailureLabel;
    public TMP_Text currentClergyRelationshipLabel;
    public TMP_Text ongoingPropagandaLabel;
    public TMP_Text propagandaCostLabel;
    public Button orderNewPropagandaButton;

    public UIBar clergyRelationshipBar;
    public UIBar playerReputationBar;
    #endregion
    #region Prisoner Actions
    [Header("Prisoner Actions")]
    public TMP_Text imprisonedForLabel;
    public TMP_Text willRemainInPrisonLabel;
    /// <summary>
    /// Holds text, so the day count must be parsed from the string; an empty or non-numeric entry
    /// yields no valid number.
    /// </summary>
    public TMP_InputField remianingDays;
    public UnityEngine.UI.Button updateSenteceLenghtButton;
    public UnityEngine.UI.Button releaseFromPrisonNowButton;
    public UnityEngine.UI.Button scheduleForExecutionButton;
    public UnityEngine.UI.Button removeExecutionScheduleButton;
    public RectTransform setSentenceParent; //You should hide or show both the "sendToPrisonButton" and set sentence parent at the same time
    #endregion
    #region Public Celebrations
    [Header("Public Celebrations")]
    [FormerlySerializedAs("celebrationAreaPeasants")]
    public TMP_Dropdown celebrationArea;
    [FormerlySerializedAs("cateringFamilyPeasants")]
    public TMP_Dropdown cateringFamily;
    public TMP_Text celebrationIsScheduledDaysFromNow;
    public Button scheduleCelebrationButton;
    public Button cancelCelebrationButton;
    /// <summary>
    /// Catering families and zones are held in lists; a selected entry from each is stored in the
    /// fields below.
    /// </summary>
    private List<ActiveOrganization> cateringFamilies = new List<ActiveOrganization>();
    private List<Zone> celebratoryZones = new List<Zone>();
    private ActiveOrganization selectedCateringFamily;
    private Zone celebratoryZone;
    /// <summary>
    /// Defaults to 0 until a scheduling choice sets it.
    /// </summary>
    private int celebrationScheduledDaysFromNow;
    public GameObject celebrationSchedulingToggle;
    public Transform celebrationTogglesContent;
    /// <summary>
    /// Starts empty; celebrationSchedulingToggle is the template and celebrationTogglesContent is
    /// the parent the toggles go under.
    /// </summary>
    private List<Toggle> schedulingToggles = new List<Toggle>();

    #endregion
    #region Quests
    [Header("Quests")]
    public TMP_Text questCounter;
    public RectTransform availableQuestsViewContent;

    public RectTransform noQuestsAvailable;
    public QuestDeliveryItem questDeliveryItemPrefab;
    public RectTransform questDeliveryItemPoolHolder;
    public QuestDeliveryResourceItem questDeliveryResourceItemPrefab;
    public RectTransform questDeliveryResourceItemPoolHolder;
    /// <summary>
    /// Both quest pools are null until assigned, while questDeliveryItems below starts as an empty
    /// list.
    /// </summary>
    private ObjectPoolTyped<QuestDeliveryItem> questDeliveryItemsPool;
    private ObjectPoolTyped<QuestDeliveryResourceItem> questDeliveryResourceItemsPool;

    private List<QuestDeliveryItem> questDeliveryItems = new List<QuestDeliveryItem>();
    #endregion
    #region Left Page Errors
    [Header("Left Page Errors")]
    public GameObject leftPageStandardContent;
    public TMP_Text leftPageErrorText; //Error shown on the left page should there be any problems with the title
    #endregion

    #region Selected Items
    [Header("Selected Items")]
    [MReadOnly]
    public NPCTreeItem selectedTreeItem;
    [MReadOnly]
    public WorldNPC selectedNPC;
    [MReadOnly]
    public WorldOrganization selectedWorldOrganization;
    [MReadOnly]
    public WorldOrganization selectedNPCWorldOrganization;
    [MReadOnly]
    public WorkGroup selectedWorkGroup;
    [MReadOnly]
    public WorkGroup selectedNPCAssignedWorkGroup;
    [MReadOnly]
    public UIPopulationBookSubTypeType selectedSubType;
    [MReadOnly]
    public UIPopulationBookSubTypeItem selectedSubTypeItem;
    /// <summary>
    /// The only field in this region without MReadOnly.
    /// </summary>
    public AgentFilterDefinition selectAgentFilter;
    #endregion

    /// <summary>
    /// Public bools are serialized, so a value saved in a scene or prefab overrides the default
    /// false.
    /// </summary>
    public bool prioritizedEquipmentWasModified;
    public bool newSocialGroupMode;
    public WorkGroupName newSocialGroupType;
    /// <summary>
    /// Private floats that start at 0 until set.
    /// </summary>
    private float maxStandardContentSize;
    private float standardContentSpacing;
    #endregion
    /// <summary>
    /// Returns the GameObject this component is attached to, as IUIDialogue requires.
    /// </summary>
    public GameObject GetParentGameObject()
    {
        return this.gameObject;
    }

    /// <summary>
    /// Reads the flag through UIBookDialogueScript on each call, so the result always follows that
    /// script's current state.
    /// </summary>
    public bool IsCached()
    {
        return this.UIBookDialogueScript.isCached;
    }
}

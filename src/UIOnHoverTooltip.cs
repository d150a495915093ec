/*
 * Spawns a tooltip prefab under a chosen RectTransform while the pointer is over this UI element
 * or collider, and destroys it when the pointer leaves or the component is disabled. Entering
 * either spawns at once or, with a positive delayTime, arms a timer that Update advances until it
 * spawns. Leaving cancels the timer and destroys any shown instance. The spawned item receives
 * this component through Spawn and reads its display type, variants and name or object fields,
 * which the setters fill in beforehand. Editor helpers copy variant translations to and from the
 * UI localization files.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIOnHoverTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler // Hover object above Resource icon to display it by name
{
    [Header("General Settings")]
    public GameObject hoverItem; // Hover object
    public Vector2 anchorPosition; // anchor, position & pivot of the hover object (Hover object has to be child of a panel object with "Overflow" property, so the object will be displayed above everything & not moved when near boundaries)
    public RectTransform rectTransform; // displayed RectTransform parent object (child of screen-fitting Canvas for the custom Overflow/AutoFit behaviour)

    public float delayTime; // delay before spawning hoverObject (use 0 for instant spawn)

    [Header("Linked Game Objects")]
    public GameObject parentInfoGameObject; // Instantiated ParentInfoGameObject upon whose destruction is tooltip hover destroyed

    /// <summary>
    /// TargetIsInteractable checks these in the order button, dropdown, toggle, and only the first
    /// non-null one decides.
    /// </summary>
    public Button buttonToTest;
    public Toggle toggleToTest;
    public TMP_Dropdown dropdownToTest;

    [Header("Type")]
    public UIOnHoverTooltipDisplayType displayType;
    public bool refreshWithUpdate;
    public List<UIOnHoverTooltipVariant> variants;

    [Header("Name Values")]
    public ResourceName resourceName;
    public AnimalName animalName;
    public ToolName toolName;
    public Skills.SkillName skillName;
    public EquipmentName equipmentName;
    public NPCProfessionName professionName;
    public MarketActionDataType marketActionDataType;
    public ImportantPersonType importantPersonType;
    public FamilyBookPageType familyBookPageType;
    public Gender gender;
    public GameModuleName gameModuleName;
    public DifficultyOption difficultyOptionName;
    public AccountingReportTabName accountingTabName;
    public WarehouseResourceMode warehouseResourceMode;
    public ActiveOrganization activeOrganization;
    public ActiveAnimal activeAnimal;
    public WorldNPC worldNPC;
    public Debuffs.DebuffDefinition debuffDefinition;
    public PublicHearingEncounterDefinition publicHearingEncounterDefinition;
    public WorldOrganization worldOrganization;
    public WorkGroup workGroup;
    public Blueprint blueprint;
    public IBuildMenuAsset buildMenuAsset;
    public Delivery delivery;
    public int amountValue;

    /// <summary>
    /// When true, the tooltip is suppressed while the tested control is interactable, so it shows
    /// only for an unavailable control.
    /// </summary>
    public bool onlyNegative;

    private bool pointerOn; // Mouse is inside collider area
    private float timer; // Delay timer

    /// <summary>
    /// The spawned tooltip and its IUIHoverItem script. A non-null instance means a tooltip is
    /// shown, and SpawnHover uses this to avoid duplicates.
    /// </summary>
    private GameObject instance;
    private IUIHoverItem instanceScript;


    public void Awake()
    {
        if (toggleToTest != null)
        {
            // Lets a shown toggle tooltip refresh when the toggle value changes.
            toggleToTest.onValueChanged.AddListener(OnToggleToTestChanged);
        }    
    }

    // -Mouse Enter-
    private void OnPointerEnter() // Delay spawning tooltip
    {
        // With a delay, entering only arms the timer, and Update spawns once the timer reaches
        // delayTime.
        if (delayTime > 0)
        {
            timer = 0;
            pointerOn = true;
        }
        else
        {
            SpawnHover();
        }
    }

    /// <summary>
    /// These BaseEventData overloads can be bound from an EventTrigger. They and the interface
    /// methods all route to the same private enter and exit handlers.
    /// </summary>
    public void OnPointerEnter(BaseEventData eventData)
    {
        OnPointerEnter();
    }

    public void OnPointerExit(BaseEventData eventData)
    {
        OnPointerExit();
    }

    // IPointerEnterHandler
    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        OnPointerEnter();
    }

    // IPointerExitHandler
    public void OnPointerExit(PointerEventData pointerEventData)
    {
        OnPointerExit();
    }


    private void OnMouseEnter() // Behaviour for objects with 3D or 2D Collider2D
    {
        OnPointerEnter();
    }

    // -Mouse Exit-
    private void OnPointerExit() // Destroy tooltip
    {
        // Clearing pointerOn cancels a pending delayed spawn. A tooltip that is already shown is
        // destroyed whatever the delay.
        if (delayTime > 0)
        {
            timer = 0;
            pointerOn = false;
        }
        DestroyHover();
    }

    private void OnMouseExit() // Behaviour for objects with 3D or 2D Collider2D
    {
        OnPointerExit();
    }
    private void SpawnHover()
    {
        // Prevent spawning duplicates
        if(this.instance == null)
        {
            // Returns without setting instance, so a later pointer enter tries again.
            if(onlyNegative && TargetIsInteractable())
            {
                return;
            }
        

            // Spawn hover
            GameObject instance = Instantiate(hoverItem, rectTransform, false);


            // Instantiated under rectTransform with worldPositionStays false. The prefab must
            // carry an IUIHoverItem, and its Spawn receives the anchor and this component to read
            // data from.
            IUIHoverItem instanceScript = instance.GetComponent<IUIHoverItem>();
            instanceScript.Spawn(anchorPosition, this);
            this.instance = instance;
            this.instanceScript = instanceScript;
        }
    }

    private void DestroyHover() // Destroys the displayed hoverObject
    {
        if(this.instance != null)
        {
            // Unity destroys the object at the end of the frame, but the references are cleared
            // now, so the next SpawnHover creates a fresh instance.
            Destroy(this.instance);
            this.instance = null;
            this.instanceScript = null;
        }
    }

    public void OnDisable()
    {
        DestroyHover();
    }

    /// <summary>
    /// Returns true when no control is linked, so onlyNegative then always suppresses the tooltip.
    /// </summary>
    public bool TargetIsInteractable()
    {
        if(buttonToTest != null)
        {
            return buttonToTest.interactable;
        }
        else if(dropdownToTest != null)
        {
            return dropdownToTest.interactable;
        }
        else if(toggleToTest != null)
        {
            return toggleToTest.interactable;
        }

        return true;
    }
    public void Update()
    {
        if (pointerOn)
        {
            timer += Time.deltaTime;
            // For example, a delayTime of 0.5 at 60 fps spawns after about 30 frames of hovering.
            if (timer >= delayTime)
            {
                pointerOn = false;
                SpawnHover();
            }
        }
        else
        {
            if(!this.isActiveAndEnabled)
            {
                DestroyHover();
            }
        }
    }

    public void OnToggleToTestChanged(bool val)
    {
        if(instanceScript != null)
        {
            // Only toggle tooltips refresh, and only while one is shown.
            if(this.displayType == UIOnHoverTooltipDisplayType.ToggleTooltip)
            {
                this.instanceScript.Refresh();
            }
        }
    }

    #region Editor Utility
    /// <summary>
    /// For each variant with a key, loads the six language texts of the UI library into its
    /// translation fields. A language whose file lacks the key keeps its previous text.
    /// </summary>
    public void LoadTextFromFile()
    {
        foreach (UIOnHoverTooltipVariant variant in variants)
        {
            if (variant.key != "")
            {
                string keyValue;
                if (LocalizationManager.TryGetValueFromFile(LanguageID.en_US, LocalizationLibraryName.UI.ToString(), variant.key, out keyValue))
                {
                    variant.englishTranslation = keyValue;
                }
                if (LocalizationManager.TryGetValueFromFile(LanguageID.cs_CZ, LocalizationLibraryName.UI.ToString(), variant.key, out keyValue))
                {
                    variant.czechTranslation = keyValue;
                }
                if (LocalizationManager.TryGetValueFromFile(LanguageID.de_DE, LocalizationLibraryName.UI.ToString(), variant.key, out keyValue))
                {
                    variant.germanTranslation = keyValue;
                }
                if (LocalizationManager.TryGetValueFromFile(LanguageID.fr_FR, LocalizationLibraryName.UI.ToString(), variant.key, out keyValue))
                {
                    variant.frenchTranslation = keyValue;
                }
                if (LocalizationManager.TryGetValueFromFile(LanguageID.ru_RU, LocalizationLibraryName.UI.ToString(), variant.key, out keyValue))
                {
                    variant.russianTranslation = keyValue;
                }
                if (LocalizationManager.TryGetValueFromFile(LanguageID.zh_CN, LocalizationLibraryName.UI.ToString(), variant.key, out keyValue))
                {
                    variant.chineseTranslation = keyValue;
                }
            }
        }
    }

    /// <summary>
    /// Writes the six translations of each used, keyed variant back into the UI library, passing
    /// allowCreateNew to every update.
    /// </summary>
    public void TryStoreTexValueToJson(bool allowCreateNew)
    {
        foreach (UIOnHoverTooltipVariant variant in variants)
        {
            if (variant.key != "" && variant.used)
            {
                if (variant.key != "")
                {
                    LocalizationManager.TryUpdateValueInFile(LanguageID.en_US, LocalizationLibraryName.UI.ToString(), variant.key, variant.englishTranslation, allowCreateNew);
                    LocalizationManager.TryUpdateValueInFile(LanguageID.cs_CZ, LocalizationLibraryName.UI.ToString(), variant.key, variant.czechTranslation, allowCreateNew);
                    LocalizationManager.TryUpdateValueInFile(LanguageID.de_DE, LocalizationLibraryName.UI.ToString(), variant.key, variant.germanTranslation, allowCreateNew);
                    LocalizationManager.TryUpdateValueInFile(LanguageID.fr_FR, LocalizationLibraryName.UI.ToString(), variant.key, variant.frenchTranslation, allowCreateNew);
                    LocalizationManager.TryUpdateValueInFile(LanguageID.ru_RU, LocalizationLibraryName.UI.ToString(), variant.key, variant.russianTranslation, allowCreateNew);
                    LocalizationManager.TryUpdateValueInFile(LanguageID.zh_CN, LocalizationLibraryName.UI.ToString(), variant.key, variant.chineseTranslation, allowCreateNew);
                }
            }
        }
    }
    #endregion

    public void OnValidate()
    {
        if (this.hoverItem == null)
        {
            return;
        }

        // Runs when values change in the editor. It switches a text tooltip with no variants to
        // CustomPrefab when the prefab's name does not contain "TooltipHover".
        if (this.displayType == UIOnHoverTooltipDisplayType.TextByKey || this.displayType == UIOnHoverTooltipDisplayType.TextByValue)
        {
            if(this.variants.Count == 0 && this.hoverItem != null && !this.hoverItem.name.Contains("TooltipHover"))
            {
                this.displayType = UIOnHoverTooltipDisplayType.CustomPrefab;
            }
        }
    }

    #region Setters
    /// <summary>
    /// The setters only store values for the spawned tooltip to read, and none of them refresh a
    /// tooltip already shown. The overloads reduce resources, assets, animals, equipment and
    /// professions to their name enums.
    /// </summary>
    public void SetResourceName(Resource resource)
    {
        this.resourceName = resource.GetResourceName();
    }

    public void SetResourceName(ResourceDefinition resourceDefinition)
    {
        this.resourceName = resourceDefinition.resourceName;
    }

    public void SetResourceName(ResourceName resourceName)
    {
        this.resourceName = resourceName;
    }

    public void SetAnimalName(AnimalName animalName)
    {
        this.animalName = animalName;
    }

    public void SetAnimalName(AnimalAsset animalAsset)
    {
        this.animalName = animalAsset.animalName;
    }

    public void SetWorldOrganization(WorldOrganization worldOrganization)
    {
        this.worldOrganization = worldOrganization;
    }

    public void SetAnimalName(ActiveAnimal animal)
    {
        this.animalName = animal.animalAsset.animalName;
    }


    public void SetToolName(ToolAsset toolAsset)
    {
        this.toolName = toolAsset.toolName;
    }

    public void SetWorldNPC(WorldNPC npc)
    {
        this.worldNPC = npc;
    }

    public void SetSkillName(Skills.SkillName skillName)
    {
        this.skillName = skillName;
    }

    public void SetEquipmentName(EquipmentName equipmentName)
    {
        this.equipmentName = equipmentName;
    }

    public void SetEquipmentName(Equipment equipment)
    {
        this.equipmentName = equipment.equipmentDefinition.equipmentName;
    }

    public void SetAmountValue(int value)
    {
        this.amountValue = value;
    }


    public void SetProfessionName(NPCProfessionName professionName)
    {
        this.professionName = professionName;
    }

    public void SetProfessionName(NPCProfession profession)
    {
        this.professionName = profession.GetProfessionName();
    }


    public void SetMarketActionDataType(MarketActionDataType marketActionDataType)
    {
        this.marketActionDataType = marketActionDataType;
    }

    public void SetImportantPersonType(ImportantPersonType importantPersonType)
    {
        this.importantPersonType = importantPersonType;
    }

    public void SetDebuffDefinition(Debuffs.DebuffDefinition debuffDefinition)
    {
        this.debuffDefinition = debuffDefinition;
    }

    public void SetFamilyBookPageType(FamilyBookPageType type)
    {
        this.familyBookPageType = type;
    }

    public void SetPublicHearingEncounterDefinition(PublicHearingEncounterDefinition encounterDefinition)
    {
        this.publicHearingEncounterDefinition = encounterDefinition;
    }


    public void SetGender(Gender gender)
    {
        this.gender = gender;
    }

    public void SetActiveAnimal(ActiveAnimal activeAnimal)
    {
        this.activeAnimal = activeAnimal;
    }

    public void SetWorkGroup(WorkGroup workGroup)
    {
        this.workGroup = workGroup;
    }

    public void SetGameModuleName(GameModuleName gameModuleName)
    {
        this.gameModuleName = gameModuleName;
    }
    #endregion
}

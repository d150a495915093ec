/*
 * Fills a scrolling build-menu list with one BuildMenuItemButton per asset. The assets come either
 * from the building-template manager or from every ScriptableObject in a Resources folder named by
 * contentPath. Setup must run first: it loads the assets and calls RegenerateContentButtons, which
 * rebuilds all buttons, and template lists rebuild again whenever the template set changes. Each
 * frame, and on enable, RefreshActiveElements lets every button show or hide itself by its unlock
 * goals, and hides the category toggle when none is visible. On disable, the list passes tutorial
 * glow state back to its category's build-menu element.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class BuildMenuScrollview : MonoBehaviour, IInitializePotentialDragHandler
{
    /// <summary>
    /// Folder below ScriptableObjects in Resources; OnDisable also compares it against fixed
    /// strings to pick the tutorial glow to set.
    /// </summary>
    public string contentPath;
    public GameObject buttonPrefab;
    public List<ToolButton> toolToggles;
    public Toggle toggleActivator;

    public GameObject noContentLabel;
    
    /// <summary>
    /// Null whenever the asset list is empty, so every loop over it is skipped in that case.
    /// </summary>
    BuildMenuItemButton[] contentButtons;
    
    List<IBuildMenuAsset> contentAssets;

    [Header("Templates Only")]
    public bool isTemplateType;
    public Toggle eraseTemplateTool;
        
    public void Setup()
    {
        if(isTemplateType)
        {
            eraseTemplateTool.onValueChanged.AddListener(OnEraseTemplateChanged);
            contentAssets = new List<IBuildMenuAsset>(BuildingTemplatesManager.instance.GetTemplates());
            BuildingTemplatesManager.instance.onTemplatesChanged.AddListener(OnTemplatesChanged);
        }
        else
        {
            ScriptableObject[] contentArray = Resources.LoadAll<ScriptableObject>("ScriptableObjects/" + contentPath);
            contentAssets = new List<IBuildMenuAsset>();
            for(int i = 0; i < contentArray.Length; i++)
            {
                contentAssets.Add(contentArray[i] as IBuildMenuAsset);
            }
        }

        RegenerateContentButtons();
    }

    void RegenerateContentButtons()
    {
        
        // Old buttons are destroyed before new ones are made; Unity removes them at the end of the
        // frame, not at once.
        if(contentButtons != null)
        {
            foreach(BuildMenuItemButton button in contentButtons)
            {
                Destroy(button.gameObject);
            }
        }

        // An empty template list shows the no-content label and turns the erase tool off, since
        // nothing is left to delete.
        if (isTemplateType)
        {
            noContentLabel.gameObject.SetActive(contentAssets.Count == 0);
            if(contentAssets.Count == 0)
            {
                eraseTemplateTool.isOn = false;
            }
        }

        if (contentAssets.Count > 0)
        {
            RectTransform scrollContentTransform = GetComponent<ScrollRect>().content;

            contentButtons = new BuildMenuItemButton[contentAssets.Count];

            for (int i =  0; i < contentAssets.Count; i++)
            {
                GameObject newObject = Instantiate(buttonPrefab);
                // Passing false keeps the prefab's local layout values instead of preserving its
                // world position under the new parent.
                newObject.transform.SetParent(scrollContentTransform, false);
                contentButtons[i] = newObject.GetComponent<BuildMenuItemButton>();
                contentButtons[i].Setup(contentAssets[i], i, PlayerManager.instance);
                
                // New buttons must take delete mode here, because OnEraseTemplateChanged only
                // reaches buttons that already exist when the toggle changes.
                if(isTemplateType && eraseTemplateTool.isOn)
                {
                    contentButtons[i].ToggleDeleteMode(true);
                }
            }
        }
        else
        {
            contentButtons = null;
        }
    }

    /// <summary>
    /// Undoes the template listener added in Setup; non-template lists never subscribed.
    /// </summary>
    void OnDestroy()
    {
        if(isTemplateType)
        {
            BuildingTemplatesManager.instance.onTemplatesChanged.RemoveListener(OnTemplatesChanged);
        }
    }

    void OnTemplatesChanged()
    {
        // A list of a scene that was unloaded before the list ever woke had no OnDestroy, so its
        // listener is still on the manager, which outlives scenes: it lets go here.
        if (this == null)
        {
            BuildingTemplatesManager.instance.onTemplatesChanged.RemoveListener(OnTemplatesChanged);
            return;
        }
        // The whole list is copied again and every button is rebuilt, rather than single entries
        // being patched.
        contentAssets = new List<IBuildMenuAsset>(BuildingTemplatesManager.instance.GetTemplates());
        RegenerateContentButtons();
    }

    public void OnEraseTemplateChanged(bool val)
    {
        if(contentButtons != null)
        {
            foreach(BuildMenuItemButton button in contentButtons)
            {
                if(button.gameObject != null)
                {
                    button.ToggleDeleteMode(val);
                }
            }
        }
    }

    /// <summary>
    /// Unlock state is polled every frame, so an entry appears as soon as its goals are met while
    /// the list is open.
    /// </summary>
    void Update()
    {
        RefreshActiveElements();
    }

    public void OnEnable()
    {
        RefreshActiveElements();
        // Each time the list is shown, the erase tool is switched off; setting isOn raises
        // onValueChanged, which takes every button out of delete mode.
        if (isTemplateType && eraseTemplateTool.isOn)
        {
            eraseTemplateTool.isOn = false;
        }
    }
    
    public void RefreshActiveElements()
    {
        bool hasAvailableItems = false;
        if(contentButtons != null)
        {
            foreach(BuildMenuItemButton button in contentButtons)
            {
                if(button.gameObject != null)
                {
                    // Every button is refreshed, not just up to the first visible one, because
                    // each call also sets that button's own visibility.
                    if (button.RefreshIsActive())
                    {
                        hasAvailableItems = true;
                    }
                }
            }
        }

        // With no visible entry, or no buttons at all, the category's toggle is hidden.
        if(toggleActivator != null)
        {
            toggleActivator.gameObject.SetActive(hasAvailableItems);
        }
    }

    public void OnDisable()
    {
        // Paths are matched as exact strings, so a list with a new contentPath sets no glow here
        // until that path is added to one of these branches.
        if(contentPath == "Zones/Peasantry" || contentPath == "Zones/Essentials" || contentPath == "Zones/Manor" || contentPath == "Zones/Clergy")
        {
            if( TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.BuildMenuAssetZone) ||
                TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.ZoneCategoryTabPeasants) ||
                TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.ZoneCategoryTabEssentials) ||
                TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.ZoneCategoryTabNobles) ||
                TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.ZoneCategoryTabClergy))
            {
                TutorialSequenceManager.instance.SetGlowElement(GlowElementID.ZoneBuildMenu, GlowSequenceID.BuildZone, false);
            }
        }
        else if (contentPath == "Structures/Production/Peasant" || contentPath == "Structures/Production/Clergy" || contentPath == "Structures/Production/Nobles" || contentPath == "Structures/Production/Essentials")
        {
            // While the item or a production category tab glows, the production menu gets the
            // build sequence; otherwise, if the removal tool glows, it gets the removal sequence.
            if (TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.BuildMenuAsset) || 
                TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.ProductionCategoryTabPeasants) ||
                TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.ProductionCategoryTabEssentials) ||
                TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.ProductionCategoryTabNobles) ||
                TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.ProductionCategoryTabClergy))
            {
                TutorialSequenceManager.instance.SetGlowElement(GlowElementID.ProductionBuildMenu, GlowSequenceID.BuildProductionStructure, false);
            }
            else if (TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.RemoveStructureTool))
            {
                TutorialSequenceManager.instance.SetGlowElement(GlowElementID.ProductionBuildMenu, GlowSequenceID.MarkStructureForRemoval, false);
            }
        }
        else if (contentPath == "Structures/Storage" && TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.BuildMenuAsset))
        {
            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.StoragesBuildMenu, GlowSequenceID.BuildStorageStructure, false);
        }
        else if (contentPath == "Structures/Furniture" && TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.BuildMenuAsset))
        {
            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.FurnitureBuildMenu, GlowSequenceID.BuildFurnitureStructure, false);
        }
        else if (contentPath == "Walls" && TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.BuildMenuAsset))
        {
            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.WallBuildMenu, GlowSequenceID.BuildWallOrDoor, false);
        }
        else if (contentPath == "Decorations" && TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.BuildMenuAsset))
        {
            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.DecorationBuildMenu, GlowSequenceID.BuildDecoration, false);
        }
        else if (contentPath == "Roofs" && TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.BuildMenuAsset))
        {
            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.RoofBuildMenu, GlowSequenceID.BuildRoof, false);
        }
    }
    
    /// <summary>
    /// With the threshold on, the pointer must move past the EventSystem drag threshold before a
    /// drag starts, so a short press on an item can still register as a click.
    /// </summary>
    public void OnInitializePotentialDrag(PointerEventData eventData)
    {
        eventData.useDragThreshold = true;
    }

}

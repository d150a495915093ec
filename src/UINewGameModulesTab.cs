/*
 * Runs the game-module page of the new-game menu. It spawns one toggle per module into economy,
 * world and extras groups and keeps them in a dictionary keyed by module. On every toggle change
 * it enforces the dependencies between modules, ORs the checked modules into one flag mask, and
 * stores the mask. The mask goes to GameManager in single-page mode, followed by an NPC
 * profession-group update, and to lastGameConfig.gameModules otherwise. In single-page mode with
 * game mode 0, every toggle is locked and validation is skipped. Init must run first because it
 * creates the dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UINewGameModulesTab : MonoBehaviour, IUITab
{
    // Fields
    public UIMainMenuNewGame newGameScript;

    /// <summary>
    /// Inactive template toggle; each module gets its own clone.
    /// </summary>
    public UIGameModuleToggle gameModuleToggle;

    public RectTransform economyGameModulesContent;

    public RectTransform worldGameModulesContent;

    public RectTransform extrasGameModulesContent;

    /// <summary>
    /// Validation shows this warning only in single-page mode.
    /// </summary>
    public GameObject activeGameModulesWarning;

    /// <summary>
    /// Filled by SpawnGameModuleToggle with one entry per module. A second spawn of the same module
    /// would throw on Add.
    /// </summary>
    private Dictionary<GameModuleName, UIGameModuleToggle> gameModuleToggles;

    // Methods
    public void Init()
    {
        this.gameObject.SetActive(false);
        this.gameModuleToggles = new Dictionary<GameModuleName, UIGameModuleToggle>();
        // Each clone is appended as the last child of its group, so the call order here is the
        // display order.
        this.SpawnGameModuleToggle(GameModuleName.RoyaltyResources, this.economyGameModulesContent);
        this.SpawnGameModuleToggle(GameModuleName.RoyaltySoldiers, this.economyGameModulesContent);
        this.SpawnGameModuleToggle(GameModuleName.ClergyDonations, this.economyGameModulesContent);
        this.SpawnGameModuleToggle(GameModuleName.MarketVolatility, this.economyGameModulesContent);
        this.SpawnGameModuleToggle(GameModuleName.CriminalActs, this.economyGameModulesContent);
        this.SpawnGameModuleToggle(GameModuleName.Sickness, this.economyGameModulesContent);
        this.SpawnGameModuleToggle(GameModuleName.Oppositions, this.economyGameModulesContent);
        this.SpawnGameModuleToggle(GameModuleName.ConstructionTiers, this.worldGameModulesContent);
        this.SpawnGameModuleToggle(GameModuleName.DynamicTerrain, this.worldGameModulesContent);
        this.SpawnGameModuleToggle(GameModuleName.PermanentPaths, this.worldGameModulesContent);
        this.SpawnGameModuleToggle(GameModuleName.NobleInfluence, this.worldGameModulesContent);
        this.SpawnGameModuleToggle(GameModuleName.AggressiveAnimals, this.worldGameModulesContent);
        this.SpawnGameModuleToggle(GameModuleName.CreativeMode, this.extrasGameModulesContent);
        this.SpawnGameModuleToggle(GameModuleName.Plagues, this.extrasGameModulesContent);
        // Only when single-page mode and game mode 0 coincide are all toggles made
        // non-interactable; every other case returns here.
        if (this.newGameScript.singlePageMode == false || GameManager.instance.gameMode != 0)
        {
            return;
        }

        foreach (KeyValuePair<GameModuleName, UIGameModuleToggle> entry in this.gameModuleToggles)
        {
            entry.Value.toggle.interactable = false;
        }
    }

    public void ValidateGameModuleDependencies()
    {
        // In the locked single-page case the rules below are not enforced and nothing is stored
        // here.
        if (this.newGameScript.singlePageMode && GameManager.instance.gameMode == 0)
        {
            return;
        }

        this.activeGameModulesWarning.SetActive(this.newGameScript.singlePageMode);

        UIGameModuleToggle creativeModeToggle;
        // Creative mode forces construction tiers on and locks that toggle. The forced toggles are
        // indexed directly, so they must have been spawned in Init.
        bool creativeModeOn = this.gameModuleToggles.TryGetValue(GameModuleName.CreativeMode, out creativeModeToggle) && creativeModeToggle.toggle.isOn;
        this.gameModuleToggles[GameModuleName.ConstructionTiers].toggle.interactable = !creativeModeOn;
        if (creativeModeOn)
        {
            // SetIsOnWithoutNotify keeps forced changes from re-entering
            // OnGameModuleToggleChanged.
            this.gameModuleToggles[GameModuleName.ConstructionTiers].toggle.SetIsOnWithoutNotify(true);
        }

        UIGameModuleToggle dynamicTerrainToggle;
        bool dynamicTerrainOn = this.gameModuleToggles.TryGetValue(GameModuleName.DynamicTerrain, out dynamicTerrainToggle) && dynamicTerrainToggle.toggle.isOn;
        // Permanent paths are only available with dynamic terrain and are switched off without it.
        this.gameModuleToggles[GameModuleName.PermanentPaths].toggle.interactable = dynamicTerrainOn;
        if (!dynamicTerrainOn)
        {
            this.gameModuleToggles[GameModuleName.PermanentPaths].toggle.SetIsOnWithoutNotify(false);
        }

        UIGameModuleToggle plaguesToggle;
        bool plaguesOn = this.gameModuleToggles.TryGetValue(GameModuleName.Plagues, out plaguesToggle) && plaguesToggle.toggle.isOn;
        // Plagues forces sickness on and locks that toggle.
        this.gameModuleToggles[GameModuleName.Sickness].toggle.interactable = !plaguesOn;
        if (plaguesOn)
        {
            this.gameModuleToggles[GameModuleName.Sickness].toggle.SetIsOnWithoutNotify(true);
        }

        this.StoreGameModuleMask();
    }

    public void Refresh()
    {
    }

    public bool OnTabClose()
    {
        return this.OnClose();
    }

    public bool OnTabSwitch(IUITabItem toTab)
    {
        return this.OnClose();
    }

    private bool OnClose()
    {
        this.gameObject.SetActive(false);
        return true;
    }

    public void Open()
    {
        this.newGameScript.SetActiveTab(newTab:  this, tabName:  NewGamePageType.GameModuleSettings);
        this.gameObject.SetActive(value:  true);
    }

    /// <summary>
    /// The toggles are set without notification, so no dependency rules run; the mask is stored
    /// explicitly at the end. This combination keeps dynamic terrain on with permanent paths off,
    /// and creative mode and plagues both off.
    /// </summary>
    public void SetTutorialGameModules()
    {
        this.gameModuleToggles[GameModuleName.RoyaltyResources].toggle.SetIsOnWithoutNotify(true);
        this.gameModuleToggles[GameModuleName.RoyaltySoldiers].toggle.SetIsOnWithoutNotify(true);
        this.gameModuleToggles[GameModuleName.ClergyDonations].toggle.SetIsOnWithoutNotify(true);
        this.gameModuleToggles[GameModuleName.MarketVolatility].toggle.SetIsOnWithoutNotify(true);
        this.gameModuleToggles[GameModuleName.CriminalActs].toggle.SetIsOnWithoutNotify(true);
        this.gameModuleToggles[GameModuleName.Sickness].toggle.SetIsOnWithoutNotify(true);
        this.gameModuleToggles[GameModuleName.Oppositions].toggle.SetIsOnWithoutNotify(true);
        this.gameModuleToggles[GameModuleName.ConstructionTiers].toggle.SetIsOnWithoutNotify(true);
        this.gameModuleToggles[GameModuleName.DynamicTerrain].toggle.SetIsOnWithoutNotify(true);
        this.gameModuleToggles[GameModuleName.PermanentPaths].toggle.SetIsOnWithoutNotify(false);
        this.gameModuleToggles[GameModuleName.CreativeMode].toggle.SetIsOnWithoutNotify(false);
        this.gameModuleToggles[GameModuleName.Plagues].toggle.SetIsOnWithoutNotify(false);
        this.gameModuleToggles[GameModuleName.AggressiveAnimals].toggle.SetIsOnWithoutNotify(false);
        this.StoreGameModuleMask();
    }

    public void SpawnGameModuleToggle(GameModuleName gameModule, RectTransform gameModulesContent)
    {
        GameObject toggleObject = UnityEngine.Object.Instantiate<GameObject>(original:  this.gameModuleToggle.gameObject, parent:  gameModulesContent);
        toggleObject.SetActive(true);

        UIGameModuleToggle moduleToggle = toggleObject.GetComponent<UIGameModuleToggle>();
        moduleToggle.SetModule(gameModule);
        if (this.newGameScript.singlePageMode)
        {
            // The initial state is a flag-bit test against the live mask in single-page mode, or
            // the config mask otherwise. Because this runs before the listener is added, spawning
            // triggers no callback.
            moduleToggle.toggle.isOn = (GameManager.instance.activeGameModules & gameModule) != 0;
        }
        else
        {
            moduleToggle.toggle.isOn = (LoadingManager.instance.lastGameConfig.gameModules & gameModule) != 0;
        }

        this.gameModuleToggles.Add(key:  gameModule, value:  moduleToggle);
        moduleToggle.toggle.onValueChanged.AddListener(this.OnGameModuleToggleChanged);
    }

    private void OnGameModuleToggleChanged(bool value)
    {
        this.ValidateGameModuleDependencies();
        // Storing here also covers the locked single-page case, where validation returns before
        // storing.
        this.StoreGameModuleMask();
    }

    private void StoreGameModuleMask()
    {
        // Starts from Undefined and ORs in each checked module. For example, with only Sickness
        // and Plagues checked the mask is Sickness | Plagues.
        GameModuleName mask = GameModuleName.Undefined;
        foreach (KeyValuePair<GameModuleName, UIGameModuleToggle> entry in this.gameModuleToggles)
        {
            if (entry.Value.toggle.isOn)
            {
                mask |= entry.Value.module;
            }
        }

        if (this.newGameScript.singlePageMode)
        {
            // In single-page mode the live game's mask is replaced and the NPC profession groups
            // are recomputed from it.
            GameManager.instance.UpdateGameModuleMask(moduleNameMask:  mask);
            NPCManager.instance.UpdateProfessionsGroups();
            return;
        }

        LoadingManager.instance.lastGameConfig.gameModules = mask;
    }

}

/*
 * Lets the player set up to three starting families for a new game: whether each one is requested,
 * its size and its peasant profession. The chosen values are kept in
 * LoadingManager.instance.lastGameConfig, with startingFamilyChosenSize[i] holding 0 for no family
 * or 1 to 4 for single, partner, children or grandchildren, and startingFamilyChosenProfession[i]
 * being read to preselect a profession. Init must run once before anything else, because it builds
 * the profession toggle lists that every other method walks. After that, the size toggle listeners
 * write the config, and the per-family validate methods keep the toggles' interactable state
 * matched to the request toggle.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UINewGameStartingFamiliesTab : MonoBehaviour, IUITab {
    public UIMainMenuNewGame newGameScript;

    /// <summary>
    /// Template that SpawnProfessionToggle clones once per profession for each family.
    /// </summary>
    public StartingFamilyProfessionToggle professionToggle;
    public Button resetFamilies;

    [Header("Family 1")]
    public Toggle requestFamily1;
    public Toggle familySizeSingle1;
    public Toggle familySizePartner1;
    public Toggle familySizeChildren1;
    public Toggle familySizeGrandchildren1;
    public RectTransform familyProfessionContent1;
    public ToggleGroup familyProfessionsToggleGroup1;
    public ToggleGroup familySizeToggleGroup1;
    /// <summary>
    /// Filled by Init in the order the profession dictionary enumerates; it stays null until Init
    /// runs.
    /// </summary>
    private List<StartingFamilyProfessionToggle> familyProfessionToggles1;

    [Header("Family 2")]
    public Toggle requestFamily2;
    public Toggle familySizeSingle2;
    public Toggle familySizePartner2;
    public Toggle familySizeChildren2;
    public Toggle familySizeGrandchildren2;
    public RectTransform familyProfessionContent2;
    public ToggleGroup familyProfessionsToggleGroup2;
    public ToggleGroup familySizeToggleGroup2;
    private List<StartingFamilyProfessionToggle> familyProfessionToggles2;

    [Header("Family 3")]
    public Toggle requestFamily3;
    public Toggle familySizeSingle3;
    public Toggle familySizePartner3;
    public Toggle familySizeChildren3;
    public Toggle familySizeGrandchildren3;
    public RectTransform familyProfessionContent3;
    public ToggleGroup familyProfessionsToggleGroup3;
    public ToggleGroup familySizeToggleGroup3;
    private List<StartingFamilyProfessionToggle> familyProfessionToggles3;

    /// <summary>
    /// Restores each family from the last config, then wires listeners. The size toggles are set
    /// without notify so restoring does not write back. The request toggle is restored from size
    /// &gt; 0, so a saved size of 0 means "no family". ValidateRequestFamilyState is called last,
    /// so the listeners it triggers by switching sizes off receive false and leave the stored size
    /// untouched.
    /// </summary>
    public void Init() {
        gameObject.SetActive(false);
        resetFamilies.onClick.AddListener(OnResetFamiliesClicked);

        // The same dictionary feeds all three families, so each family gets one toggle per peasant
        // profession.
        Dictionary<NPCProfessionName, ProfessionDefinition> professions = NPCManager.instance.professionFactory.GetProfessionsOfType(global::SocialClassType.Peasant, false);

        // A stored size of 2 turns on only the partner toggle; a size of 0 turns on none of them.
        familySizeSingle1.SetIsOnWithoutNotify(LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[0] == 1);
        familySizePartner1.SetIsOnWithoutNotify(LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[0] == 2);
        familySizeChildren1.SetIsOnWithoutNotify(LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[0] == 3);
        familySizeGrandchildren1.SetIsOnWithoutNotify(LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[0] == 4);
        familySizeSingle1.onValueChanged.AddListener(OnFamilySizeSingleChanged1);
        familySizePartner1.onValueChanged.AddListener(OnFamilySizePartnerChanged1);
        familySizeChildren1.onValueChanged.AddListener(OnFamilySizeChildrenChanged1);
        familySizeGrandchildren1.onValueChanged.AddListener(OnFamilySizeGrandchildrenChanged1);

        familyProfessionToggles1 = new List<StartingFamilyProfessionToggle>();
        foreach (KeyValuePair<NPCProfessionName, ProfessionDefinition> keyValuePair in professions) {
            StartingFamilyProfessionToggle spawnedToggle = SpawnProfessionToggle(keyValuePair.Key, 0, familyProfessionContent1, familyProfessionsToggleGroup1);
            familyProfessionToggles1.Add(spawnedToggle);
            // Setting isOn here notifies normally, unlike the size toggles; the profession toggles
            // are assigned to their group in SpawnProfessionToggle, so only one stays on.
            if (keyValuePair.Key == LoadingManager.instance.lastGameConfig.startingFamilyChosenProfession[0]) {
                spawnedToggle.toggle.isOn = true;
            }
        }

        requestFamily1.SetIsOnWithoutNotify(LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[0] > 0);
        requestFamily1.onValueChanged.AddListener(OnRequestFamilyValueChanged1);
        ValidateRequestFamilyState1();

        familySizeSingle2.SetIsOnWithoutNotify(LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[1] == 1);
        familySizePartner2.SetIsOnWithoutNotify(LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[1] == 2);
        familySizeChildren2.SetIsOnWithoutNotify(LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[1] == 3);
        familySizeGrandchildren2.SetIsOnWithoutNotify(LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[1] == 4);
        familySizeSingle2.onValueChanged.AddListener(OnFamilySizeSingleChanged2);
        familySizePartner2.onValueChanged.AddListener(OnFamilySizePartnerChanged2);
        familySizeChildren2.onValueChanged.AddListener(OnFamilySizeChildrenChanged2);
        familySizeGrandchildren2.onValueChanged.AddListener(OnFamilySizeGrandchildrenChanged2);

        familyProfessionToggles2 = new List<StartingFamilyProfessionToggle>();
        foreach (KeyValuePair<NPCProfessionName, ProfessionDefinition> keyValuePair in professions) {
            StartingFamilyProfessionToggle spawnedToggle = SpawnProfessionToggle(keyValuePair.Key, 1, familyProfessionContent2, familyProfessionsToggleGroup2);
            familyProfessionToggles2.Add(spawnedToggle);
            if (keyValuePair.Key == LoadingManager.instance.lastGameConfig.startingFamilyChosenProfession[1]) {
                spawnedToggle.toggle.isOn = true;
            }
        }

        requestFamily2.SetIsOnWithoutNotify(LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[1] > 0);
        requestFamily2.onValueChanged.AddListener(OnRequestFamilyValueChanged2);
        ValidateRequestFamilyState2();

        familySizeSingle3.SetIsOnWithoutNotify(LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[2] == 1);
        familySizePartner3.SetIsOnWithoutNotify(LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[2] == 2);
        familySizeChildren3.SetIsOnWithoutNotify(LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[2] == 3);
        familySizeGrandchildren3.SetIsOnWithoutNotify(LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[2] == 4);
        familySizeSingle3.onValueChanged.AddListener(OnFamilySizeSingleChanged3);
        familySizePartner3.onValueChanged.AddListener(OnFamilySizePartnerChanged3);
        familySizeChildren3.onValueChanged.AddListener(OnFamilySizeChildrenChanged3);
        familySizeGrandchildren3.onValueChanged.AddListener(OnFamilySizeGrandchildrenChanged3);

        familyProfessionToggles3 = new List<StartingFamilyProfessionToggle>();
        foreach (KeyValuePair<NPCProfessionName, ProfessionDefinition> keyValuePair in professions) {
            StartingFamilyProfessionToggle spawnedToggle = SpawnProfessionToggle(keyValuePair.Key, 2, familyProfessionContent3, familyProfessionsToggleGroup3);
            familyProfessionToggles3.Add(spawnedToggle);
            if (keyValuePair.Key == LoadingManager.instance.lastGameConfig.startingFamilyChosenProfession[2]) {
                spawnedToggle.toggle.isOn = true;
            }
        }

        requestFamily3.SetIsOnWithoutNotify(LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[2] > 0);
        requestFamily3.onValueChanged.AddListener(OnRequestFamilyValueChanged3);
        ValidateRequestFamilyState3();
    }

    /// <summary>
    /// Shows or hides the carpentry option in all three families, depending on whether the
    /// ConstructionTiers module is enabled.
    /// </summary>
    public void ValidateGameModuleDependencies() {
        bool showCarpentingOption = false;
        // In single-page mode, the module flags come from the running game; otherwise they come
        // from the config being edited.
        if(newGameScript.singlePageMode) {
            // Bit-flag test: the result is true when the ConstructionTiers bit is set, whatever
            // other modules are also set.
            showCarpentingOption = (GameManager.instance.activeGameModules & GameModuleName.ConstructionTiers) != 0;
        } else {
            showCarpentingOption = (LoadingManager.instance.lastGameConfig.gameModules & GameModuleName.ConstructionTiers) != 0;
        }
        foreach (StartingFamilyProfessionToggle t in familyProfessionToggles1) {
            // Only the first carpentry toggle in each list is changed, since the loop breaks on
            // it.
            if(t.profession == NPCProfessionName.Carpenting) {
                t.gameObject.SetActive(showCarpentingOption);
                break;
            }
        }
        foreach (StartingFamilyProfessionToggle t in familyProfessionToggles2) {
            if (t.profession == NPCProfessionName.Carpenting) {
                t.gameObject.SetActive(showCarpentingOption);
                break;
            }
        }
        foreach (StartingFamilyProfessionToggle t in familyProfessionToggles3) {
            if (t.profession == NPCProfessionName.Carpenting) {
                t.gameObject.SetActive(showCarpentingOption);
                break;
            }
        }
    }
    public void Refresh() { }
    #region IUITab
    public bool OnTabClose() {
        return OnClose();
    }

    public bool OnTabSwitch(IUITabItem toTab) {
        return OnClose();
    }

    /// <summary>
    /// Always returns true, so closing this tab or switching away from it is never refused.
    /// </summary>
    private bool OnClose() {
        gameObject.SetActive(false);
        return true;
    }
    #endregion

    public void Open() {
        newGameScript.SetActiveTab(this, NewGamePageType.StartingFamilies);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Restores the default families: grandchildren with farming, children with foraging, and
    /// partner with fishing. The request toggle is set before the size for each family. If the
    /// request was off, its handler first selects partner (size 2), and the size set next then
    /// overrides it (family 1 ends at 4). If the request was already on, setting isOn again raises
    /// no event.
    /// </summary>
    public void OnResetFamiliesClicked() {
        requestFamily1.isOn = true;
        familySizeGrandchildren1.isOn = true;
        foreach (StartingFamilyProfessionToggle t in familyProfessionToggles1) {
            if(t.profession == NPCProfessionName.Farming) {
                t.toggle.isOn = true;
                break;
            }
        }
        requestFamily2.isOn = true;
        familySizeChildren2.isOn = true;
        foreach (StartingFamilyProfessionToggle t in familyProfessionToggles2) {
            if(t.profession == NPCProfessionName.Foraging) {
                t.toggle.isOn = true;
                break;
            }
        }
        requestFamily3.isOn = true;
        familySizePartner3.isOn = true;
        foreach (StartingFamilyProfessionToggle t in familyProfessionToggles3) {
            if (t.profession == NPCProfessionName.Fishing) {
                t.toggle.isOn = true;
                break;
            }
        }
    }

    /// <summary>
    /// Clones the template under the family's content area. The clone copies the template's active
    /// state, so it is switched on explicitly. The group is assigned before Init, so the toggle is
    /// already exclusive when Init runs.
    /// </summary>
    private StartingFamilyProfessionToggle SpawnProfessionToggle(NPCProfessionName profession, int familyNumber, RectTransform parent, ToggleGroup toggleGroup) {
        GameObject go = GameObject.Instantiate(professionToggle.gameObject, parent);
        go.gameObject.SetActive(true);
        StartingFamilyProfessionToggle familyProfess = go.GetComponent<StartingFamilyProfessionToggle>();
        familyProfess.toggle.group = toggleGroup;
        familyProfess.Init(familyNumber, profession);
        return familyProfess;
    }

    #region Family 1
    /// <summary>
    /// Keeps family 1's controls consistent with its request toggle. When the family is not
    /// requested, allowSwitchOff is set first, because a Unity ToggleGroup that disallows
    /// switch-off refuses to turn its last toggle off. All sizes can then be cleared. Every size
    /// and profession toggle becomes non-interactive while no family is requested.
    /// </summary>
    public void ValidateRequestFamilyState1() {
        bool requestFamily = requestFamily1.isOn;
        if (!requestFamily) {
            familySizeToggleGroup1.allowSwitchOff = true;
            familySizeSingle1.isOn = false;
            familySizePartner1.isOn = false;
            familySizeChildren1.isOn = false;
            familySizeGrandchildren1.isOn = false;
        } else {
            familySizeToggleGroup1.allowSwitchOff = false;
        }
        familySizeSingle1.interactable = requestFamily;
        familySizePartner1.interactable = requestFamily;
        familySizeChildren1.interactable = requestFamily;
        familySizeGrandchildren1.interactable = requestFamily;

        foreach (StartingFamilyProfessionToggle t in familyProfessionToggles1) {
            t.toggle.interactable = requestFamily;
        }
    }

    /// <summary>
    /// Validation runs first so that, when enabling, allowSwitchOff is already false before partner
    /// is selected as the default size. Selecting partner fires OnFamilySizePartnerChanged1, which
    /// stores 2. When disabling, 0 is stored directly, because the size listeners ignore toggles
    /// being switched off.
    /// </summary>
    public void OnRequestFamilyValueChanged1(bool val) {
        ValidateRequestFamilyState1();
        if (val) {
            familySizePartner1.isOn = true;
        } else {
            LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[0] = 0;
        }
    }

    /// <summary>
    /// Only a toggle turning on writes the size; turning off is ignored, so the value switched to
    /// within the group decides the stored size.
    /// </summary>
    public void OnFamilySizeSingleChanged1(bool val) {
        if (val) {
            LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[0] = 1;
        }
    }

    public void OnFamilySizePartnerChanged1(bool val) {
        if (val) {
            LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[0] = 2;
        }
    }

    public void OnFamilySizeChildrenChanged1(bool val) {
        if (val) {
            LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[0] = 3;
        }
    }

    public void OnFamilySizeGrandchildrenChanged1(bool val) {
        if (val) {
            LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[0] = 4;
        }
    }
    #endregion

    #region Family 2
    /// <summary>
    /// Same rules as ValidateRequestFamilyState1, applied to family 2's toggles.
    /// </summary>
    public void ValidateRequestFamilyState2() {
        bool requestFamily = requestFamily2.isOn;
        if (!requestFamily) {
            familySizeToggleGroup2.allowSwitchOff = true;
            familySizeSingle2.isOn = false;
            familySizePartner2.isOn = false;
            familySizeChildren2.isOn = false;
            familySizeGrandchildren2.isOn = false;
        } else {
            familySizeToggleGroup2.allowSwitchOff = false;
        }
        familySizeSingle2.interactable = requestFamily;
        familySizePartner2.interactable = requestFamily;
        familySizeChildren2.interactable = requestFamily;
        familySizeGrandchildren2.interactable = requestFamily;

        foreach (StartingFamilyProfessionToggle t in familyProfessionToggles2) {
            t.toggle.interactable = requestFamily;
        }
    }

    /// <summary>
    /// Same sequence as family 1, writing index 1 of the stored sizes.
    /// </summary>
    public void OnRequestFamilyValueChanged2(bool val) {
        ValidateRequestFamilyState2();
        if (val) {
            familySizePartner2.isOn = true;
        } else {
            LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[1] = 0;
        }
    }

    public void OnFamilySizeSingleChanged2(bool val) {
        if (val) {
            LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[1] = 1;
        }
    }

    public void OnFamilySizePartnerChanged2(bool val) {
        if (val) {
            LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[1] = 2;
        }
    }

    public void OnFamilySizeChildrenChanged2(bool val) {
        if (val) {
            LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[1] = 3;
        }
    }

    public void OnFamilySizeGrandchildrenChanged2(bool val) {
        if (val) {
            LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[1] = 4;
        }
    }
    #endregion

    #region Family 3
    /// <summary>
    /// Same rules as ValidateRequestFamilyState1, applied to family 3's toggles.
    /// </summary>
    public void ValidateRequestFamilyState3() {
        bool requestFamily = requestFamily3.isOn;
        if (!requestFamily) {
            familySizeToggleGroup3.allowSwitchOff = true;
            familySizeSingle3.isOn = false;
            familySizePartner3.isOn = false;
            familySizeChildren3.isOn = false;
            familySizeGrandchildren3.isOn = false;
        } else {
            familySizeToggleGroup3.allowSwitchOff = false;
        }
        familySizeSingle3.interactable = requestFamily;
        familySizePartner3.interactable = requestFamily;
        familySizeChildren3.interactable = requestFamily;
        familySizeGrandchildren3.interactable = requestFamily;

        foreach (StartingFamilyProfessionToggle t in familyProfessionToggles3) {
            t.toggle.interactable = requestFamily;
        }
    }

    /// <summary>
    /// Same sequence as family 1, writing index 2 of the stored sizes.
    /// </summary>
    public void OnRequestFamilyValueChanged3(bool val) {
        ValidateRequestFamilyState3();
        if (val) {
            familySizePartner3.isOn = true;
        } else {
            LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[2] = 0;
        }
    }

    public void OnFamilySizeSingleChanged3(bool val) {
        if (val) {
            LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[2] = 1;
        }
    }

    public void OnFamilySizePartnerChanged3(bool val) {
        if (val) {
            LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[2] = 2;
        }
    }

    public void OnFamilySizeChildrenChanged3(bool val) {
        if (val) {
            LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[2] = 3;
        }
    }

    public void OnFamilySizeGrandchildrenChanged3(bool val) {
        if (val) {
            LoadingManager.instance.lastGameConfig.startingFamilyChosenSize[2] = 4;
        }
    }
    #endregion
}

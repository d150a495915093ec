/*
 * Lists the rebindable input actions, grouped by action map, with one rebind row per binding. Init
 * wires the buttons and builds the rows once from the player's input actions. Open hooks the
 * scroll reset into the desk screen and renders it, and Close saves the rebinds before starting
 * the closing animation. While the object is enabled, each enabled map other than UI and Debug is
 * disabled and remembered, and OnDisable re-enables exactly those.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;


public class UIMainMenuKeybinding : MonoBehaviour, IUIDialogue {
    public UIDeskScreen UIDeskScreenScript;
    [Header("General")]
    public Button goBackButton;

    [Header("Specific")]
    public GameObject headerTemplate;
    public GameObject groupWrapper;
    public GameObject rebindItemTemplate;
    public GameObject contentTransform;
    public Button resetAllButton;
    public ScrollRect scrollRect;


    /// <summary>
    /// Filled by GenerateContent, so ResetAll needs Init to have run first.
    /// </summary>
    private List<UIMainMenuRebindActionItem> rebinds;
    private List<InputActionMap> enabledMaps;

    public GameObject GetParentGameObject() {
        return gameObject;
    }

    public bool IsCached() {
        return UIDeskScreenScript.isCached;
    }

    public void InitForCache() {
    }

    public UIDialogueName GetName() {
        return UIDialogueName.KeyBindings;
    }

    public void Open() {
        UIDeskScreenScript.onDialogueOpen.AddListener(OnDialogueOpen);
        UIDeskScreenScript.Render();
    }

    public bool Close(bool forceClose) {
        LoadingManager.instance.SaveRebinds();
        UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);
        // Always reports success; forceClose is not consulted.
        return true;
    }

    public void Init() {
        goBackButton.onClick.AddListener(() => UIManager.instance.CloseUIDialogue(this, false));
        resetAllButton.onClick.AddListener(ResetAll);
        GenerateContent();
    }

    void ResetAll() {
        foreach (UIMainMenuRebindActionItem rebindItem in rebinds) {
            rebindItem.ResetToDefault();
        }
    }

    public void OnDialogueOpen() {
        // 1 is the top of a ScrollRect, so each opening starts at the first group.
        scrollRect.verticalNormalizedPosition = 1f;
    }

    void GenerateContent() {
        MainInputActions actionCollection = PlayerManager.instance.mainInputActions;
        rebinds = new List<UIMainMenuRebindActionItem>();

        for(int i = 0; i < actionCollection.asset.actionMaps.Count; i++) {
            // The Options, UI and Debug maps get no header or rows.
            if(actionCollection.asset.actionMaps[i].name == "Options" || actionCollection.asset.actionMaps[i].name.Equals("UI") || actionCollection.asset.actionMaps[i].name.Equals("Debug")) {
                continue;
            }
            GameObject groupHeader = Instantiate(headerTemplate, contentTransform.transform);
            groupHeader.SetActive(true);
            groupHeader.GetComponentInChildren<TMP_Text>().text = $"{LocalizationManager.GetInputActionNameValue(actionCollection.asset.actionMaps[i].name)}";
            var groupWrapperObj = Instantiate(groupWrapper.gameObject, contentTransform.transform);
            groupWrapperObj.gameObject.SetActive(true);
            Transform groupContent = groupWrapperObj.transform;
            foreach (InputAction ia in actionCollection.asset.actionMaps[i]) {
                // Counts binding sets within the action. The first binding starts set 1, and each
                // later composite header or standalone binding starts a new set, while composite
                // parts stay in their header's set. For bindings [E, 2DVector, up, down, left,
                // right], E is set 1 and the four parts are set 2. The flag passed below is true
                // for any set after the first.
                int actionBindingCount = 1;
                for(int j = 0; j < ia.bindings.Count; j++) {
                    InputBinding ib = ia.bindings[j];
                    if (j != 0) {
                        if(ib.isComposite || !ib.isPartOfComposite) {
                            actionBindingCount++;
                        }
                    }
                    // Composite headers get no row of their own; their parts do.
                    if(!ib.isComposite) {
                        // For Vector2 actions only composite parts get rows, so a binding that is
                        // not part of a composite is left out.
                        if (ia.expectedControlType.Equals("Vector2")) {
                            if (ib.isPartOfComposite) {
                                GameObject rebindObj = Instantiate(rebindItemTemplate, groupContent);
                                UIMainMenuRebindActionItem rebindScript = rebindObj.GetComponent<UIMainMenuRebindActionItem>();
                                rebindScript.SetAction(ia, j);
                                rebindScript.SetActionText(LocalizationManager.GetInputActionName(ia, Utils.ConvertBindingNameToEnum(ib.name), actionBindingCount > 1 ? true : false));
                                rebindObj.SetActive(true);
                                rebinds.Add(rebindScript);
                            }
                        } else {
                            GameObject rebindObj = Instantiate(rebindItemTemplate, groupContent);
                            UIMainMenuRebindActionItem rebindScript = rebindObj.GetComponent<UIMainMenuRebindActionItem>();
                            rebindScript.SetAction(ia, j);
                            rebindScript.SetActionText(LocalizationManager.GetInputActionName(ia, Utils.ConvertBindingNameToEnum(ib.name), actionBindingCount > 1 ? true : false));
                            rebindObj.SetActive(true);
                            rebinds.Add(rebindScript);
                        }
                    }
                }

            }
        }
    }

    private void OnEnable() {
        enabledMaps = new List<InputActionMap>();
        MainInputActions actionCollection = PlayerManager.instance.mainInputActions;
        for (int i = 0; i < actionCollection.asset.actionMaps.Count; i++) {
            // Unlike GenerateContent, this does not exclude the Options map, so it is disabled too
            // if it was on.
            if (actionCollection.asset.actionMaps[i].name.Equals("UI") || actionCollection.asset.actionMaps[i].name.Equals("Debug")) {
                continue;
            }
            // Only maps that were on are recorded, so OnDisable does not turn on maps that were
            // already off.
            if (actionCollection.asset.actionMaps[i].enabled) { 
                actionCollection.asset.actionMaps[i].Disable();
                enabledMaps.Add(actionCollection.asset.actionMaps[i]);
            }
        }
    }

    private void OnDisable() {
        if (enabledMaps != null) {
            foreach (InputActionMap map in enabledMaps) {
                map.Enable();
            }
        }
    }
}

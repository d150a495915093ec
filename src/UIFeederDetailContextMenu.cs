/*
 * Builds a dropdown for a feeder that chooses which animal it serves. Index 0 is the automatic
 * choice, followed by every animal type, in enum order, that eats from domestic feeders and is
 * obtainable. Init fills the options and selects the current one. OnValueChanged maps a chosen
 * index back to an animal by repeating the same filtered walk, so both walks must use identical
 * filters. Close keeps the menu open while its dropdown is being dragged or is open, unless the
 * close is forced.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class UIFeederDetailContextMenu : MonoBehaviour, IUIDialogue
{
    public UIContextMenu UIContextMenuScript;
    public TMP_Dropdown dropdown;
    public UIDropdownOpenMonitor dropdownMonitor;
    public TMP_Text feederTitle;
    StructureBehavior.FeederBehavior feederBehavior;

    public GameObject GetParentGameObject()
    {
        return gameObject;
    }

    public bool IsCached()
    {
        return false;
    }

    public void InitForCache()
    {

    }

    public UIDialogueName GetName()
    {
        return UIDialogueName.FeederContextMenu;
    }

    public void Init(Vector3 worldPosition, StructureBehavior.FeederBehavior feederBehavior)
    {
        SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.UI_ButtonClick);

        this.feederBehavior = feederBehavior;
        UIContextMenuScript.Initialize(worldPosition);

        feederTitle.text = LocalizationManager.GetDisplayName(feederBehavior.GetStructure().GetStructureAsset().structureName);

        List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
        options.Add(new TMP_Dropdown.OptionData
        {
            text = LocalizationManager.GetUIText("UI_AutoField"),
            image = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.TameAnimal),
        });
        foreach (AnimalName animal in Enum.GetValues(typeof(AnimalName)))
        {
            if(AnimalManager.instance.AnimalEatsFromDomesticFeeder(animal) && AnimalManager.instance.IsAnimalObtainable(animal))
            {
                options.Add(new TMP_Dropdown.OptionData
                {
                    text = LocalizationManager.GetDisplayName(animal),
                    image = AnimalManager.instance.GetAnimalAsset(animal).animalIcon
                });
            }
        }
        dropdown.options = options;

        if (feederBehavior.autoAssigning)
        {
            dropdown.value = 0;
        } else
        {
            // iter counts the filtered animals up to and including the assigned one, which gives
            // its option index; if it is the second listed animal, iter is 2. If the assigned
            // animal is not listed, iter ends at the last animal's index.
            int iter = 0;
            foreach (AnimalName animal in Enum.GetValues(typeof(AnimalName)))
            {
                if (AnimalManager.instance.AnimalEatsFromDomesticFeeder(animal) && AnimalManager.instance.IsAnimalObtainable(animal))
                {
                    iter++;
                    if (animal == feederBehavior.assignedAnimalName)
                        break;
                }       
            }
            dropdown.value = iter;
        }
        // The listener is added after the initial value is set, so the selection above does not
        // write back to the feeder.
        dropdown.onValueChanged.AddListener(OnValueChanged);
    }

    private void OnValueChanged(int value)
    {
        if(value == 0)
        {
            feederBehavior.SetAutoAssigning(true);
        } else
        {
            AnimalName val = AnimalName.Undefined;
            int iter = 0;
            foreach (AnimalName animal in Enum.GetValues(typeof(AnimalName)))
            {
                if (AnimalManager.instance.AnimalEatsFromDomesticFeeder(animal) && AnimalManager.instance.IsAnimalObtainable(animal))
                {
                    iter++;
                    if (iter == value)
                    {
                        val = animal;
                        break;
                    }
                }
            }
            // The animal is assigned before auto-assigning is switched off; if no filtered animal
            // matches the index, Undefined is assigned.
            feederBehavior.SetAssignedAnimal(val);
            feederBehavior.SetAutoAssigning(false);
        }
    }

    public void Open()
    {
        
    }

    public bool Close(bool forceClose)
    {
        if (dropdownMonitor.isDragged && !forceClose)
        {
            return false;
        }

        // An open list is collapsed first; without forceClose this call stops there, so a later
        // Close destroys the menu.
        if (dropdownMonitor.isOpen)
        {
            dropdown.Hide();
            if(!forceClose)
                return false;
        }

        Destroy(gameObject);
        return true;
    }
}

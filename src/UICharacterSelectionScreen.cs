/*
 * Runs the character-creation dialogue in which the player edits a ruling family before a new game
 * starts. The family is a ruler, an optional partner, and up to the slider's maximum number of
 * children, each with an optional partner; when the Great Houses DLC is active, the player also
 * edits a house sigil. Init loads the last saved family and sigil from the loading manager,
 * fetches appearance libraries from the NPC factory, wires every control and builds one tab per
 * family member. Switching tabs calls SelectNPC, which points the shared
 * currentlyEditedFamilyMember and its partner at records inside the save data; every edit handler
 * changes that record and then calls Refresh to redraw labels and rebuild the preview sprites.
 * Close hands the edited data back to the loading manager and starts the game only after Accept
 * was pressed. Init must run before Open or any handler, because they all read the lists and save
 * data it fills.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;

#region Version 2
/// <summary>
/// Implements IUIDialogue so the UI manager can open and close it, and IUITab so the tab controller
/// can report switches through OnTabSwitch and ask OnTabClose before closing.
/// </summary>
public class UICharacterSelectionScreen : MonoBehaviour, IUIDialogue, IUITab
{
    /// <summary>
    /// Prepares all state the handlers depend on, in this order: hide the extras-only controls,
    /// cache equipment and appearance libraries, register listeners, load saved data, then create
    /// tabs and select the ruler's tab.
    /// </summary>
    public void Init()
    {
        // Forced off here, so the slot-type selectors, the close button and the three extra
        // preview images stay hidden, and UpdateLibrariesAndValidateIndexes counts head style
        // variants for Cape only.
        extrasModeActive = false;

        bodyEquipmentDecrease.transform.parent.gameObject.SetActive( extrasModeActive );
        headEquipmentDecrease.transform.parent.gameObject.SetActive( extrasModeActive );

        closeButton.gameObject.SetActive( extrasModeActive );

        npcImage2.gameObject.SetActive(extrasModeActive);
        npcImage3.gameObject.SetActive(extrasModeActive);
        npcImage4.gameObject.SetActive(extrasModeActive);

        // None is appended after the slot's real equipment, so index 0 is still the first real
        // item, which UpdateLibrariesAndValidateIndexes uses as the body fallback, and None is
        // reachable by cycling past the last entry.
        bodyEquipmentTypes = EconomyManager.instance.GetEquipmentsOfSlot( EquipmentSlot.Body );
        bodyEquipmentTypes.Add(EquipmentName.None);

        headEquipmentTypes = EconomyManager.instance.GetEquipmentsOfSlot( EquipmentSlot.Head );
        headEquipmentTypes.Add(EquipmentName.None);

        // These library arrays are read once; their lengths are the upper bounds the increase and
        // decrease buttons wrap around.
        decorations = NPCManager.instance.npcFactory.baseNpcSubFactory.adultDecorations;

        skinTones = NPCManager.instance.npcFactory.baseNpcSubFactory.skinToneLibrary;

        hairColors = NPCManager.instance.npcFactory.baseNpcSubFactory.hairColorLibrary;

        beardStyles = NPCManager.instance.npcFactory.baseNpcSubFactory.beardLib;

        // The four sigil libraries bound the sigil index cycling in the same way the appearance
        // libraries bound the character options.
        sigilShapes = NPCManager.instance.npcFactory.worldOrganizationSubFactory.sigilShapeLib;
        sigilPatterns = NPCManager.instance.npcFactory.worldOrganizationSubFactory.sigilPatternLib;
        sigilSymbols = NPCManager.instance.npcFactory.worldOrganizationSubFactory.sigilSymbollLib;
        sigilShades = NPCManager.instance.npcFactory.worldOrganizationSubFactory.sigilShadeLib;

        // Toggles pass their new state; the gender and age handlers act only on the toggle being
        // switched on and ignore the matching off event.
        onlyFaceForward.onValueChanged.AddListener(OnlyFaceForwardChanged);
        male.onValueChanged.AddListener(GenderMale);
        female.onValueChanged.AddListener(GenderFemale);

        age1.onValueChanged.AddListener(Age1Toggled);
        age2.onValueChanged.AddListener(Age2Toggled);

        // Every decrease/increase pair calls the same two handlers, with the captured
        // CharacterOption choosing which index is cycled.
        sigilShapeDecrease.onClick.AddListener(() => OnDecreasendexClicked(CharacterOption.SigilShape));
        sigilShapeIncrease.onClick.AddListener(() => OnIncreaseIndexClicked(CharacterOption.SigilShape));

        sigilPatternDecrease.onClick.AddListener(() => OnDecreasendexClicked(CharacterOption.SigilPattern));
        sigilPatternIncrease.onClick.AddListener(() => OnIncreaseIndexClicked(CharacterOption.SigilPattern));

        sigilSymbolDecrease.onClick.AddListener(() => OnDecreasendexClicked(CharacterOption.SigilSymbol));
        sigilSymbolIncrease.onClick.AddListener(() => OnIncreaseIndexClicked(CharacterOption.SigilSymbol));

        sigilShadeDecrease.onClick.AddListener(() => OnDecreasendexClicked(CharacterOption.SigilShade));
        sigilShadeIncrease.onClick.AddListener(() => OnIncreaseIndexClicked(CharacterOption.SigilShade));

        houseMottoInput.onValueChanged.AddListener(OnHouseMottoChanged);


        headEquipmentDecrease.onClick.AddListener(() => OnDecreasendexClicked(CharacterOption.HeadEquipment));
        headEquipmentIncrease.onClick.AddListener(() => OnIncreaseIndexClicked(CharacterOption.HeadEquipment));

        bodyEquipmentDecrease.onClick.AddListener(() => OnDecreasendexClicked(CharacterOption.BodyEquipment));
        bodyEquipmentIncrease.onClick.AddListener(() => OnIncreaseIndexClicked(CharacterOption.BodyEquipment));

        headEquipmentStyleDecrease.onClick.AddListener(() => OnDecreasendexClicked(CharacterOption.HeadEquipmentStyle));
        headEquipmentStyleIncrease.onClick.AddListener(() => OnIncreaseIndexClicked(CharacterOption.HeadEquipmentStyle));

        bodyEquipmentStyleDecrease.onClick.AddListener(() => OnDecreasendexClicked(CharacterOption.BodyEquipmentStyle));
        bodyEquipmentStyleIncrease.onClick.AddListener(() => OnIncreaseIndexClicked(CharacterOption.BodyEquipmentStyle));

        decorationStyleDecrease.onClick.AddListener(() => OnDecreasendexClicked(CharacterOption.Decoration));
        decorationStyleIncrease.onClick.AddListener(() => OnIncreaseIndexClicked(CharacterOption.Decoration));

        skinToneDecrease.onClick.AddListener(() => OnDecreasendexClicked(CharacterOption.SkinTone));
        skinToneIncrease.onClick.AddListener(() => OnIncreaseIndexClicked(CharacterOption.SkinTone));

        hairStyleDecrease.onClick.AddListener(() => OnDecreasendexClicked(CharacterOption.Hairstyle));
        hairStyleIncrease.onClick.AddListener(() => OnIncreaseIndexClicked(CharacterOption.Hairstyle));

        hairColorDecrease.onClick.AddListener(() => OnDecreasendexClicked(CharacterOption.Haircolor));
        hairColorIncrease.onClick.AddListener(() => OnIncreaseIndexClicked(CharacterOption.Haircolor));

        beardStyleDecrease.onClick.AddListener(() => OnDecreasendexClicked(CharacterOption.Beardstyle));
        beardStyleIncrease.onClick.AddListener(() => OnIncreaseIndexClicked(CharacterOption.Beardstyle));

        // All three name fields share one handler that copies every field on each keystroke, so
        // editing any one of them also re-checks whether Accept can be enabled.
        title.onValueChanged.AddListener(ValidateConfirm);
        firstName.onValueChanged.AddListener(ValidateConfirm);
        lastName.onValueChanged.AddListener(ValidateConfirm);

        // Turning this toggle on creates a partner record and tab for the selected member; turning
        // it off deletes them.
        hasPartnerToggle.onValueChanged.AddListener(OnPartnerChange);

        acceptButton.onClick.AddListener(ConfirmPressed);

        // The slider value is the desired child count; ChildrenChange grows or shrinks the
        // parallel family lists to match it.
        numberOfChildrenSlider.onValueChanged.AddListener(ChildrenChange);

        preferMale.onValueChanged.AddListener(PreferMaleChanged);
        preferFemale.onValueChanged.AddListener(PreferFemaleChanged);

        randomizeButton.onClick.AddListener(RandomizeCharacter);

        randomizeSigilButton.onClick.AddListener(RandomizeSigil);

        //get ruler save data
        newRulingFamilySaveData = LoadingManager.instance.GetLastSavedRulingFamilySaveData();

        // The tab controller is prepared before any CreateItem call below.
        tabController.InitForDynamicList(true);

        childrenTabItems = new List<IUITabItem>();
        childrenPartnersTabItems = new List<IUITabItem>();

        // Without the DLC, newHouseSigilData stays null and no sigil tab is created;
        // RandomizeSigil checks for that null.
        if (LoadingManager.instance.IsDLCActive(DLCName.GreatHouses))
        {
            //get house sigil data
            newHouseSigilData = LoadingManager.instance.GetLastSavedHouseSigilData();
            // Called explicitly because SetTextWithoutNotify on the next line does not fire
            // onValueChanged, so the quoted motto preview would otherwise stay stale.
            OnHouseMottoChanged(newHouseSigilData.houseMotto);
            houseMottoInput.SetTextWithoutNotify(newHouseSigilData.houseMotto);

            // The sigil texture must exist before the sigil tab is created, because the tab shows
            // it at once.
            GenerateSigil();

            // CreateItem takes null for a top-level tab; partner tabs pass the tab of the member
            // they belong to.
            createSigilItem = tabController.CreateItem(null, true);
            (createSigilItem as UICharacterSelectionTabItem).SetSigil(sigilTexture);

            // Each picker is seeded with the current colour of its sigil layer, and the chosen
            // colour comes back through the matching Update*Color callback.
            sigilShapeColorPicker.onClick.AddListener(() => SpawnColorPicker(sigilShapeColorPickerParent, ref newHouseSigilData.primaryColor, UpdatePrimaryColor));
            sigilPatternColorPicker.onClick.AddListener(() => SpawnColorPicker(sigilPatternColorPickerParent, ref newHouseSigilData.secondaryColor, UpdateSecondaryColor));
            sigilSymbolColorPicker.onClick.AddListener(() => SpawnColorPicker(sigilSymbolColorPickerParent, ref newHouseSigilData.symbolColor, UpdateSymbolColor));
        }

        //create tabitem for ruler
        rulerTabItem = tabController.CreateItem(null, true);
        (rulerTabItem as UICharacterSelectionTabItem).SetNPC(newRulingFamilySaveData.organizationHeadData, 0, 0, false);

        // A partner tab is created only if the saved ruler already has a partner, and it is nested
        // under the ruler's tab.
        if (newRulingFamilySaveData.organizationHeadPartnerData != null)
        {
            //create tabitem for ruler partner
            rulerPartnerTabItem = tabController.CreateItem(rulerTabItem, true);
            (rulerPartnerTabItem as UICharacterSelectionTabItem).SetNPC(newRulingFamilySaveData.organizationHeadPartnerData, 0, 0, true);
        }

        // Trims saved families larger than the slider allows. For example, with a maximum of 4 and
        // 6 saved children, RemoveRange(4, 2) drops the last two; the partner and grandchild lists
        // are trimmed the same way so all three stay index-aligned.
        if(newRulingFamilySaveData.childrenData.Count > (int)numberOfChildrenSlider.maxValue)
        {
            newRulingFamilySaveData.childrenData.RemoveRange((int)numberOfChildrenSlider.maxValue, (newRulingFamilySaveData.childrenData.Count - (int)numberOfChildrenSlider.maxValue));
        }

        if (newRulingFamilySaveData.childrenPartnerData.Count > (int)numberOfChildrenSlider.maxValue)
        {
            newRulingFamilySaveData.childrenPartnerData.RemoveRange((int)numberOfChildrenSlider.maxValue, (newRulingFamilySaveData.childrenPartnerData.Count - (int)numberOfChildrenSlider.maxValue));
        }

        if (newRulingFamilySaveData.grandchildrenByChild.Count > (int)numberOfChildrenSlider.maxValue)
        {
            newRulingFamilySaveData.grandchildrenByChild.RemoveRange((int)numberOfChildrenSlider.maxValue, (newRulingFamilySaveData.grandchildrenByChild.Count - (int)numberOfChildrenSlider.maxValue));
        }

        //for each child in the family
        if(newRulingFamilySaveData.childrenData.Count > 0)
        {
            // Each child tab gets level 1 and its list index, which SelectNPC later uses to find
            // the child's record in childrenData and childrenPartnerData.
            for (int a = 0; a < newRulingFamilySaveData.childrenData.Count; a++)
            {
                //create tabitem for child
                IUITabItem childTab = tabController.CreateItem(null, true);
                (childTab as UICharacterSelectionTabItem).SetNPC(newRulingFamilySaveData.childrenData[a], 1, a, false);
                // childrenTabItems is kept in the same order as childrenData, so tab position a
                // always refers to child a.
                childrenTabItems.Add(childTab);

                //create tabitem for child partner
                if (newRulingFamilySaveData.childrenPartnerData[a] != null)
                {
                    // The partner tab is nested under its child's tab and carries the same index,
                    // with isPartner set.
                    IUITabItem childPartnerTab = tabController.CreateItem(childTab, true);
                    (childPartnerTab as UICharacterSelectionTabItem).SetNPC(newRulingFamilySaveData.childrenPartnerData[a], 1, a, true);
                    childrenPartnersTabItems.Add(childPartnerTab);
                }
                else
                {
                    // A null placeholder keeps childrenPartnersTabItems the same length as
                    // childrenTabItems, so indexing by child works even for children without
                    // partners.
                    childrenPartnersTabItems.Add(null);
                }
            }
        }

        // Makes the ruler's tab the active one before the dialogue is shown.
        tabController.SwitchTab(rulerTabItem, false);
        tabController.Open();
    }

    /// <summary>
    /// Keeps at most one colour picker: any earlier picker is destroyed before a new one is
    /// instantiated under the clicked layer's parent. The colour is passed to the picker's Init as
    /// its starting value, and the picker reports changes through colorDelegate.
    /// </summary>
    public void SpawnColorPicker(RectTransform parent, ref Color colorToUpdate, UpdateColorDelegate colorDelegate)
    {
        if (existingColorPicker != null)
        {
            Destroy(existingColorPicker);
        }

        existingColorPicker = Instantiate(colorPickerPrefab, parent);
        existingColorPicker.GetComponent<ColorPickerControl>().Init(colorToUpdate, colorDelegate);
        existingColorPicker.gameObject.SetActive(true);
    }

    /// <summary>
    /// Stores the chosen shape colour in the sigil data, updates its swatch, and refreshes so the
    /// sigil texture is regenerated with the new colour.
    /// </summary>
    public void UpdatePrimaryColor(Color color)
    {
        newHouseSigilData.primaryColor = color;
        sigilShapeColor.color = color;

        Refresh();
    }

    /// <summary>
    /// Same as UpdatePrimaryColor, but for the pattern layer's secondary colour.
    /// </summary>
    public void UpdateSecondaryColor(Color color)
    {
        newHouseSigilData.secondaryColor = color;
        sigilPatternColor.color = color;

        Refresh();
    }

    /// <summary>
    /// Same as UpdatePrimaryColor, but for the symbol layer's colour.
    /// </summary>
    public void UpdateSymbolColor(Color color)
    {
        newHouseSigilData.symbolColor = color;
        sigilSymbolColor.color = color;

        Refresh();
    }

    /// <summary>
    /// Maps a tab's (level, index, isPartner) triple to the record being edited and to its partner.
    /// Level 0 is the ruler pair and level 1 is child number index. When a partner tab is chosen,
    /// the "partner" slot holds the member they are married to, so the gender and preference rules
    /// apply in both directions. For example, (1, 2, true) edits childrenPartnerData[2] with
    /// childrenData[2] as its partner. The call at the end re-selects hair libraries and clamps
    /// indexes for the newly chosen member.
    /// </summary>
    public void SelectNPC(int level, int index, bool isPartner)
    {
        selectedLevel = level;
        selectedIndex = index;
        selectedIsPartner = isPartner;

        if (level == 0 && !isPartner)
        {
            currentlyEditedFamilyMember = newRulingFamilySaveData.organizationHeadData;
            currentlyEditedFamilyMemberPartner = newRulingFamilySaveData.organizationHeadPartnerData;
        }
        else if (level == 0 && isPartner)
        {
            currentlyEditedFamilyMember = newRulingFamilySaveData.organizationHeadPartnerData;
            currentlyEditedFamilyMemberPartner = newRulingFamilySaveData.organizationHeadData;
        }
        else if (level == 1 && !isPartner)
        {
            currentlyEditedFamilyMember = newRulingFamilySaveData.childrenData[selectedIndex];
            currentlyEditedFamilyMemberPartner = newRulingFamilySaveData.childrenPartnerData[selectedIndex] != null ? newRulingFamilySaveData.childrenPartnerData[selectedIndex] : null;
        }
        else
        {
            currentlyEditedFamilyMember = newRulingFamilySaveData.childrenPartnerData[selectedIndex];
            currentlyEditedFamilyMemberPartner = newRulingFamilySaveData.childrenData[selectedIndex];
        }

        UpdateLibrariesAndValidateIndexes();
    }

    /// <summary>
    /// Shows the dialogue. The Next input action is subscribed here and unsubscribed in Close, so
    /// the two must stay paired. Focus starts in the title field, which is where
    /// OnContinuePerformed starts its field-to-field chain.
    /// </summary>
    public void Open()
    {
        // Both the close and back buttons dismiss the dialogue without forcing it; Close then
        // decides whether to start the game.
        closeButton.onClick.AddListener( () => UIManager.instance.CloseUIDialogue( this, false ) );
        backButton.onClick.AddListener( () => UIManager.instance.CloseUIDialogue( this, false ) );

        UIDeskScreenScript.Render();

        PlayerManager.instance.GetMainInputActions().UI.Next.performed += OnContinuePerformed;

        title.Select();
        title.ActivateInputField();
    }

    /// <summary>
    /// Records the new tab before calling SelectNPC, because Refresh reads selectedTab to decide
    /// which panel to show. The cast assumes every tab is a UICharacterSelectionTabItem. It always
    /// returns true, accepting the switch.
    /// </summary>
    public bool OnTabSwitch(IUITabItem toTabItem)
    {
        selectedTab = toTabItem;

        UICharacterSelectionTabItem charTab = toTabItem as UICharacterSelectionTabItem;

        SelectNPC(charTab.level, charTab.index, charTab.isPartner);

        return true;
    }

    /// <summary>
    /// Tabs may always be closed.
    /// </summary>
    public bool OnTabClose()
    {
        return true;
    }

    /// <summary>
    /// Rerolls all sigil values through the sigil data itself; without the DLC the data is null and
    /// the button does nothing.
    /// </summary>
    public void RandomizeSigil()
    {
        if (newHouseSigilData != null)
        {
            newHouseSigilData.RandomizeDefaultValues();

            Refresh();
        }
    }

    /// <summary>
    /// Rerolls the edited member's look while keeping them compatible with an existing partner. Sex
    /// is rerolled only when there is no partner or the partner likes both sexes. A preference is
    /// rerolled only when the partner is not of that sex, so someone married to a male keeps
    /// likeMale unchanged. For example, with a female partner who likes only females, sex and
    /// likeFemale stay as they are and only likeMale is rerolled.
    /// </summary>
    public void RandomizeCharacter()
    {
        //randomize all values + refresh

        if (currentlyEditedFamilyMemberPartner == null || (currentlyEditedFamilyMemberPartner.likeFemale && currentlyEditedFamilyMemberPartner.likeMale))
        {
            currentlyEditedFamilyMember.sexID = UnityEngine.Random.Range(0, 2);
        }

        if (currentlyEditedFamilyMemberPartner == null || currentlyEditedFamilyMemberPartner.sexID != (int)Gender.Male)
        {
            currentlyEditedFamilyMember.likeMale = UnityEngine.Random.Range(0, 2) == 0;
        }

        if (currentlyEditedFamilyMemberPartner == null || currentlyEditedFamilyMemberPartner.sexID != (int)Gender.Female)
        {
            currentlyEditedFamilyMember.likeFemale = UnityEngine.Random.Range(0, 2) == 0;
        }

        // Must run after the sex reroll and before the index rolls, because it picks the hair
        // library for the new sex and recomputes the style counts used as the roll bounds below.
        UpdateLibrariesAndValidateIndexes();

        // Random.Range with integer arguments excludes the upper bound, so the decoration roll
        // covers -1 (no decoration) through the last index, and the other rolls cover 0 through
        // Length - 1.
        currentlyEditedFamilyMember.decorationStyleIndex = UnityEngine.Random.Range(-1, decorations.Length);
        currentlyEditedFamilyMember.skinToneIndex = UnityEngine.Random.Range(0, skinTones.Length);
        currentlyEditedFamilyMember.hairStyleIndex = UnityEngine.Random.Range(0, hairStyles.Length);
        currentlyEditedFamilyMember.hairColorIndex = UnityEngine.Random.Range(0, hairColors.Length);
        currentlyEditedFamilyMember.beardStyleIndex = UnityEngine.Random.Range(0, beardStyles.Length);
        currentlyEditedFamilyMember.bodyEquipmentStyleIndex = UnityEngine.Random.Range(0, bodyEquipmentStyleAmount);

        // When RollChance(0.25f) succeeds the head slot is left empty; otherwise a Cape is worn,
        // the only head item offered outside extras mode.
        currentlyEditedFamilyMember.headEquipmentID = MathUtils.RollChance(0.25f) ? ((int)EquipmentName.None) : ((int)EquipmentName.Cape);

        // An empty head slot always has style 0, which the head-style buttons rely on to recognise
        // the None state.
        if(currentlyEditedFamilyMember.headEquipmentID == ((int)EquipmentName.None))
        {
            currentlyEditedFamilyMember.headSlotStyleIndex = 0;
        }
        else
        {
            currentlyEditedFamilyMember.headSlotStyleIndex = UnityEngine.Random.Range(0, headEquipmentStyleAmount);
        }

        // Assigning text, rather than using SetTextWithoutNotify, fires onValueChanged, so
        // ValidateConfirm copies the generated name into the member's forename.
        firstName.text = NPCManager.instance.npcFactory.baseNpcSubFactory.GenerateNPCFirstName( true , (Gender)currentlyEditedFamilyMember.sexID);

        Refresh();
    }

    /// <summary>
    /// Re-derives everything that depends on sex, age or equipment, then forces stored indexes back
    /// into range. Hair uses the boy or girl library for Young and the man or woman library for
    /// every other age, including Old. Unknown equipment ids fall back to the first body item or to
    /// None for the head. Style counts come from the economy manager's texture variance, and any
    /// index at or beyond its new bound is reset. Only upper bounds are checked here.
    /// </summary>
    private void UpdateLibrariesAndValidateIndexes()
    {
        Gender sex = (Gender)currentlyEditedFamilyMember.sexID;
        NPCAgeGroup ageGroup = (NPCAgeGroup)currentlyEditedFamilyMember.ageGroupID;

        // Example: a male adult with hairStyleIndex 7 made Young switches to the boy library, and
        // if that library has 5 entries, the index is reset to 0 further down.
        if (sex == Gender.Male && ageGroup == NPCAgeGroup.Young)
        {
            hairStyles = NPCManager.instance.npcFactory.baseNpcSubFactory.boyHairLib;
        }
        else if (sex == Gender.Female && ageGroup == NPCAgeGroup.Young)
        {
            hairStyles = NPCManager.instance.npcFactory.baseNpcSubFactory.girlHairLib;
        }
        else if (sex == Gender.Male)
        {
            hairStyles = NPCManager.instance.npcFactory.baseNpcSubFactory.manHairLib;
        }
        else
        {
            hairStyles = NPCManager.instance.npcFactory.baseNpcSubFactory.womanHairLib;
        }

        //body/head slot type validation
        if (!bodyEquipmentTypes.Contains((EquipmentName)currentlyEditedFamilyMember.bodyEquipmentID))
        {
            currentlyEditedFamilyMember.bodyEquipmentID = (int)bodyEquipmentTypes[0];
        }

        // A head id not offered for the slot becomes None, which is always in the list because
        // Init appends it.
        if (!headEquipmentTypes.Contains((EquipmentName)currentlyEditedFamilyMember.headEquipmentID))
        {
            currentlyEditedFamilyMember.headEquipmentID = (int)EquipmentName.None;
        }

        bodyEquipmentIndex = bodyEquipmentTypes.IndexOf((EquipmentName)currentlyEditedFamilyMember.bodyEquipmentID);

        headEquipmentIndex = headEquipmentTypes.IndexOf((EquipmentName)currentlyEditedFamilyMember.headEquipmentID);

        //max slot style variations
        bodyEquipmentStyleAmount = EconomyManager.GetEquipmentTextureVariance( bodyEquipmentTypes[bodyEquipmentIndex] , ageGroup, sex);

        // Outside extras mode the head count is always taken for Cape, the only head item the
        // head-style buttons switch to.
        if (extrasModeActive)
        {
            headEquipmentStyleAmount = EconomyManager.GetEquipmentTextureVariance( headEquipmentTypes[headEquipmentIndex] , ageGroup, sex);
        }
        else
        {
            headEquipmentStyleAmount = EconomyManager.GetEquipmentTextureVariance( EquipmentName.Cape , ageGroup, sex);
        }

        //body/headSlot style index validation
        if (currentlyEditedFamilyMember.bodyEquipmentStyleIndex >= bodyEquipmentStyleAmount)
        {
            currentlyEditedFamilyMember.bodyEquipmentStyleIndex = 0;
        }

        if (currentlyEditedFamilyMember.headSlotStyleIndex >= headEquipmentStyleAmount)
        {
            currentlyEditedFamilyMember.headSlotStyleIndex = 0;
        }

        //style outside of range index validation
        if (currentlyEditedFamilyMember.hairStyleIndex >= hairStyles.Length)
        {
            currentlyEditedFamilyMember.hairStyleIndex = 0;
        }

        // Decoration resets to -1, the "no decoration" value, instead of 0, unlike the other
        // appearance indexes.
        if (currentlyEditedFamilyMember.decorationStyleIndex >= decorations.Length)
        {
            currentlyEditedFamilyMember.decorationStyleIndex = -1;
        }

        if (currentlyEditedFamilyMember.skinToneIndex >= skinTones.Length)
        {
            currentlyEditedFamilyMember.skinToneIndex = 0;
        }

        if (currentlyEditedFamilyMember.hairColorIndex >= hairColors.Length)
        {
            currentlyEditedFamilyMember.hairColorIndex = 0;
        }

        if (currentlyEditedFamilyMember.beardStyleIndex >= beardStyles.Length)
        {
            currentlyEditedFamilyMember.beardStyleIndex = 0;
        }
    }

    /// <summary>
    /// Lets the Next input walk focus from title to first name to last name; from the last name
    /// field, or any other focus, it does nothing.
    /// </summary>
    private void OnContinuePerformed(InputAction.CallbackContext context)
    {
        if (title.isFocused)
        {
            firstName.Select();
            firstName.ActivateInputField();
        }
        else if (firstName.isFocused)
        {
            lastName.Select();
            lastName.ActivateInputField();
        }
    }

    /// <summary>
    /// ValidateConfirm runs first, with its argument unused, so the final text in the three name
    /// fields is written into the data before it is handed over. The data is passed to the loading
    /// manager on every close, so edits made before pressing Back are kept for the next visit. The
    /// game starts only when ConfirmPressed set hasConfirmed. It always returns true, allowing the
    /// close.
    /// </summary>
    public bool Close(bool forceClose)
    {
        ValidateConfirm("");

        UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);
        PlayerManager.instance.GetMainInputActions().UI.Next.performed -= OnContinuePerformed;

        LoadingManager.instance.SetRulingFamilyGenerationInputAndHouseSigil(newRulingFamilySaveData, newHouseSigilData);

        if (hasConfirmed)
        {
            LoadingManager.instance.StartNewGame();
        }

        return true;
    }

    /// <summary>
    /// Redraws whichever panel matches the selected tab. It returns early until both a member and a
    /// tab have been chosen, which is the case during Init, because the DLC setup calls into code
    /// paths that end here.
    /// </summary>
    public void Refresh()
    {
        if (currentlyEditedFamilyMember == null)
            return;

        if (selectedTab == null)
            return;

        UICharacterSelectionTabItem charTabItem = selectedTab as UICharacterSelectionTabItem;

        // The character and sigil panels are exclusive: exactly one is active, chosen by the tab's
        // isSigilType.
        characterCreationParent.gameObject.SetActive(!charTabItem.isSigilType);
        sigilCreationParent.gameObject.SetActive(charTabItem.isSigilType);

        if (charTabItem.isSigilType)
        {
            //update labels
            sigilShapeLabel.text = LocalizationManager.GetUIText("UI_sigilShape") + ": " + (newHouseSigilData.sigilShapeIndex + 1);
            sigilPatternLabel.text = LocalizationManager.GetUIText("UI_sigilPattern") + ": " + (newHouseSigilData.sigilPatternIndex + 1);
            sigilSymbolLabel.text = LocalizationManager.GetUIText("UI_sigilSymbol") + ": " + (newHouseSigilData.sigilSymbolIndex + 1);
            sigilShadeLabel.text = LocalizationManager.GetUIText("UI_sigilShade") + ": " + (newHouseSigilData.sigilShadeIndex + 1);

            //update color swatches
            sigilShapeColor.color = newHouseSigilData.primaryColor;
            sigilPatternColor.color = newHouseSigilData.secondaryColor;
            sigilSymbolColor.color = newHouseSigilData.symbolColor;

            // Every sigil refresh rebuilds the texture, then points both the large preview and the
            // sigil tab's icon at the new one.
            GenerateSigil();
            sigilImage.texture = sigilTexture;

            charTabItem.SetSigil(sigilTexture);
        }
        else
        {
            // Leaving the sigil tab destroys any open colour picker, so a picker never lingers
            // over the character panel.
            if(existingColorPicker != null)
            {
                Destroy(existingColorPicker);
            }

            existingColorPicker = null;

            // SetTextWithoutNotify prevents ValidateConfirm from firing here and writing the
            // fields back while they are being loaded.
            title.SetTextWithoutNotify(currentlyEditedFamilyMember.title);
            firstName.SetTextWithoutNotify(currentlyEditedFamilyMember.forename);
            lastName.SetTextWithoutNotify(newRulingFamilySaveData.surname);

            // The "married in" label shows on partner tabs only.
            marriedInLabel.gameObject.SetActive((tabController.activeTabItem as UICharacterSelectionTabItem).isPartner);

            // Only the ruler pair can set the number of children.
            childrenSection.gameObject.SetActive(selectedLevel == 0);

            // Setting the slider without notify avoids re-entering ChildrenChange while
            // refreshing.
            numberOfChildrenSlider.SetValueWithoutNotify(newRulingFamilySaveData.childrenData.Count);
            numberOfChildrenLabel.text = newRulingFamilySaveData.childrenData.Count + "";

            headEquipmentLabel.text = LocalizationManager.GetDisplayName(headEquipmentTypes[headEquipmentIndex]);
            bodyEquipmentLabel.text = LocalizationManager.GetDisplayName(bodyEquipmentTypes[bodyEquipmentIndex]);

            // Decoration -1 shows "None"; other values show 1-based, so index 0 reads 1.
            if (currentlyEditedFamilyMember.decorationStyleIndex == -1)
            {
                decorationStyleLabel.text = LocalizationManager.GetUIText("UI_extrasStyle_label") + ": " + LocalizationManager.GetUIText("NoneLabelNeuter");
            }
            else
            {
                decorationStyleLabel.text = LocalizationManager.GetUIText("UI_extrasStyle_label") + ": " + (currentlyEditedFamilyMember.decorationStyleIndex + 1);
            }

            if (currentlyEditedFamilyMember.headEquipmentID == ((int)EquipmentName.None))
            {
                headEquipmentStyleLabel.text = LocalizationManager.GetUIText("UI_headSlotStyle_label") + ": " + LocalizationManager.GetUIText("NoneLabelFeminine");
            }
            else
            {
                headEquipmentStyleLabel.text = LocalizationManager.GetUIText("UI_headSlotStyle_label") + ": " + (currentlyEditedFamilyMember.headSlotStyleIndex + 1);
            }

            bodyEquipmentStyleLabel.text = LocalizationManager.GetUIText("UI_bodySlotStyle_label") + ": " + (currentlyEditedFamilyMember.bodyEquipmentStyleIndex + 1);

            skinToneLabel.text = LocalizationManager.GetUIText("UI_skinType_label") + ": " + (currentlyEditedFamilyMember.skinToneIndex + 1);

            // Hair index 0 counts as no hair and shows "None"; other indexes show unshifted, so
            // index 1 reads 1. Beard style below works the same way, while skin tone, hair colour
            // and body style are shown 1-based.
            if (currentlyEditedFamilyMember.hairStyleIndex == 0)
            {
                hairStyleLabel.text = LocalizationManager.GetUIText("UI_hairStyle_label") + ": " + LocalizationManager.GetUIText("NoneLabelNeuter");
            }
            else
            {
                hairStyleLabel.text = LocalizationManager.GetUIText("UI_hairStyle_label") + ": " + currentlyEditedFamilyMember.hairStyleIndex;
            }

            hairColorLabel.text = LocalizationManager.GetUIText("UI_hairColor_label") + ": " + (currentlyEditedFamilyMember.hairColorIndex + 1);

            if (currentlyEditedFamilyMember.beardStyleIndex == 0)
            {
                beardStyleLabel.text = LocalizationManager.GetUIText("UI_beardStyle_label") + ": " + LocalizationManager.GetUIText("NoneLabelMasculine");
            }
            else
            {
                beardStyleLabel.text = LocalizationManager.GetUIText("UI_beardStyle_label") + ": " + currentlyEditedFamilyMember.beardStyleIndex;
            }

            bool isMale = currentlyEditedFamilyMember.sexID == (int)Gender.Male;
            bool isYoung = currentlyEditedFamilyMember.ageGroupID == (int)NPCAgeGroup.Young;

            // Beard controls appear only for males who are not Young.
            beardStyleDecrease.gameObject.SetActive(isMale && !isYoung);
            beardStyleIncrease.gameObject.SetActive(isMale && !isYoung);
            beardStyleBackground.gameObject.SetActive(isMale && !isYoung);
            beardStyleLabel.gameObject.SetActive(isMale && !isYoung);


            male.SetIsOnWithoutNotify(currentlyEditedFamilyMember.sexID == (int)Gender.Male);
            female.SetIsOnWithoutNotify(!(currentlyEditedFamilyMember.sexID == (int)Gender.Male));

            // A sex is selectable only if the current partner, when there is one, is attracted to
            // it. For example, with a partner whose likeMale is false, the male toggle is
            // disabled.
            male.interactable = !(currentlyEditedFamilyMemberPartner != null && !currentlyEditedFamilyMemberPartner.likeMale);
            female.interactable = !(currentlyEditedFamilyMemberPartner != null && !currentlyEditedFamilyMemberPartner.likeFemale);

            // A preference cannot be switched off while the partner is of that sex, so the pair
            // always stays mutually compatible.
            preferMale.interactable = (currentlyEditedFamilyMemberPartner != null ? currentlyEditedFamilyMemberPartner.sexID != (int)Gender.Male : true);
            preferFemale.interactable = (currentlyEditedFamilyMemberPartner != null ? !(currentlyEditedFamilyMemberPartner.sexID == (int)Gender.Female) : true);

            preferMale.SetIsOnWithoutNotify(currentlyEditedFamilyMember.likeMale);
            preferFemale.SetIsOnWithoutNotify(currentlyEditedFamilyMember.likeFemale);

            // The two age toggles mean Adult/Old for the ruler pair and Young/Adult for children,
            // and Age1Toggled and Age2Toggled map them the same way.
            if (selectedLevel == 0)
            {
                age1Label.text = LocalizationManager.GetUIText("UI_charSelect_adultAge");
                age2Label.text = LocalizationManager.GetUIText("UI_charSelect_oldAge");

                age1.SetIsOnWithoutNotify(currentlyEditedFamilyMember.ageGroupID == (int)NPCAgeGroup.Adult);
                age2.SetIsOnWithoutNotify(currentlyEditedFamilyMember.ageGroupID == (int)NPCAgeGroup.Old);

                bool hasAdultChild = false;
                foreach(NPCTemplateData childData in newRulingFamilySaveData.childrenData)
                {
                    if(childData.ageGroupID == (int)NPCAgeGroup.Adult)
                    {
                        hasAdultChild = true;
                        break;
                    }
                }

                // A ruler with any adult child must be Old, so Adult is disabled for them; this
                // matches Age2Toggled, which ages the ruler pair when a child becomes Adult.
                age1.interactable = !hasAdultChild;
            }
            else
            {
                age1.interactable = true;

                age1Label.text = LocalizationManager.GetUIText("UI_charSelect_youngAge");
                age2Label.text = LocalizationManager.GetUIText("UI_charSelect_adultAge");

                age1.SetIsOnWithoutNotify(currentlyEditedFamilyMember.ageGroupID == (int)NPCAgeGroup.Young);
                age2.SetIsOnWithoutNotify(currentlyEditedFamilyMember.ageGroupID == (int)NPCAgeGroup.Adult);
            }

            //partner toggle
            hasPartnerToggle.interactable = !selectedIsPartner && (preferMale.isOn || preferFemale.isOn);
            hasPartnerToggle.SetIsOnWithoutNotify(currentlyEditedFamilyMemberPartner != null);

            // Decorations can be changed only with an empty head slot; otherwise their buttons are
            // disabled and the background is dimmed to half grey.
            if (currentlyEditedFamilyMember.headEquipmentID == ((int)EquipmentName.None))
            {
                decorationStyleDecrease.interactable = true;
                decorationStyleIncrease.interactable = true;
                decorationImageBackground.color = new Color(1f, 1f, 1f, 1f);
            }
            else
            {
                decorationStyleDecrease.interactable = false;
                decorationStyleIncrease.interactable = false;
                decorationImageBackground.color = new Color(.5f, .5f, .5f, 1f);
            }


            //hide body style buttons if the body slot has no equipment
            if (bodyEquipmentTypes[bodyEquipmentIndex] == EquipmentName.None)
            {
                bodyEquipmentStyleDecrease.gameObject.SetActive(false);
                bodyEquipmentStyleIncrease.gameObject.SetActive(false);
            }
            else
            {
                bodyEquipmentStyleDecrease.gameObject.SetActive(true);
                bodyEquipmentStyleIncrease.gameObject.SetActive(true);
            }

            // Enabling Accept depends on names across the whole family, not just the member shown.
            acceptButton.interactable = HasEnteredName();

            GenerateVisual();
            charTabItem.UpdateVisual(currentlyEditedFamilyMember);
        }
    }

    /// <summary>
    /// Destroys the previous sigil texture before creating a new one on the GPU, so only one sigil
    /// texture is held at a time. Callers must repoint every image using the old texture
    /// afterwards, as Refresh does.
    /// </summary>
    private void GenerateSigil()
    {
        if (sigilTexture != null)
        {
            Texture2D.Destroy(sigilTexture);
        }

        sigilTexture = NPCManager.instance.npcFactory.worldOrganizationSubFactory.CreateSigilOnGPU(newHouseSigilData);
    }

    /// <summary>
    /// Rebuilds the edited member's sprite sheet, destroying the previous one first, and cuts 16
    /// walk frames from it in four groups of four. Within each group the second argument runs 0, 1,
    /// 0, 2, with the first frame reused as the third. The third argument is fixed per group, in
    /// the order 3, 1, 0, 2. The first group is the only one played while onlyFaceForward is on.
    /// </summary>
    private void GenerateVisual()
    {
        if (npcTexture != null)
        {
            Texture2D.Destroy(npcTexture);
        }

        npcTexture = NPCManager.instance.npcFactory.CreateNPCVisuals(currentlyEditedFamilyMember);

        walkingAnimation = new Sprite[16];

        walkingAnimation[0] = NPCManager.instance.npcFactory.CreateNPCSprite(npcTexture, 0, 3);
        walkingAnimation[1] = NPCManager.instance.npcFactory.CreateNPCSprite(npcTexture, 1, 3);
        walkingAnimation[2] = walkingAnimation[0];
        walkingAnimation[3] = NPCManager.instance.npcFactory.CreateNPCSprite(npcTexture, 2, 3);

        walkingAnimation[4] = NPCManager.instance.npcFactory.CreateNPCSprite(npcTexture, 0, 1);
        walkingAnimation[5] = NPCManager.instance.npcFactory.CreateNPCSprite(npcTexture, 1, 1);
        walkingAnimation[6] = walkingAnimation[4];
        walkingAnimation[7] = NPCManager.instance.npcFactory.CreateNPCSprite(npcTexture, 2, 1);

        walkingAnimation[8] = NPCManager.instance.npcFactory.CreateNPCSprite(npcTexture, 0, 0);
        walkingAnimation[9] = NPCManager.instance.npcFactory.CreateNPCSprite(npcTexture, 1, 0);
        walkingAnimation[10] = walkingAnimation[8];
        walkingAnimation[11] = NPCManager.instance.npcFactory.CreateNPCSprite(npcTexture, 2, 0);

        walkingAnimation[12] = NPCManager.instance.npcFactory.CreateNPCSprite(npcTexture, 0, 2);
        walkingAnimation[13] = NPCManager.instance.npcFactory.CreateNPCSprite(npcTexture, 1, 2);
        walkingAnimation[14] = walkingAnimation[12];
        walkingAnimation[15] = NPCManager.instance.npcFactory.CreateNPCSprite(npcTexture, 2, 2);

        // The current frame is kept so the preview does not jump when the appearance changes
        // mid-animation. The extra images get a copy of this frame, and Update does not animate
        // them.
        npcImage.sprite = walkingAnimation[walkingFrame];

        npcImage2.sprite = npcImage.sprite;
        npcImage3.sprite = npcImage.sprite;
        npcImage4.sprite = npcImage.sprite;
    }

    /// <summary>
    /// The argument is ignored; all three fields are read each time. Title and forename belong to
    /// the edited member, while the surname is shared by the whole family. The selected tab's
    /// caption is updated to the new forename.
    /// </summary>
    private void ValidateConfirm(string newVal)
    {
        currentlyEditedFamilyMember.title = title.text;
        currentlyEditedFamilyMember.forename = firstName.text;
        newRulingFamilySaveData.surname = lastName.text;

        acceptButton.interactable = HasEnteredName();

        if(selectedTab != null)
        {
            (selectedTab as UICharacterSelectionTabItem).UpdateName(currentlyEditedFamilyMember.forename);
        }
    }

    /// <summary>
    /// Returns false at the first missing name anywhere in the family. The ruler and the ruler's
    /// partner need a title and forename, children and their partners need only a forename, and the
    /// family needs a surname.
    /// </summary>
    private bool HasEnteredName()
    {
        if (newRulingFamilySaveData.surname == "")
            return false;

        if (newRulingFamilySaveData.organizationHeadData.title == null || newRulingFamilySaveData.organizationHeadData.title == "")
            return false;
        if (newRulingFamilySaveData.organizationHeadData.forename == null || newRulingFamilySaveData.organizationHeadData.forename == "")
            return false;

        if (newRulingFamilySaveData.organizationHeadPartnerData != null)
        {
            if (newRulingFamilySaveData.organizationHeadPartnerData.title == null || newRulingFamilySaveData.organizationHeadPartnerData.title == "")
                return false;
            if (newRulingFamilySaveData.organizationHeadPartnerData.forename == null || newRulingFamilySaveData.organizationHeadPartnerData.forename == "")
                return false;
        }

        for (int a = 0; a < newRulingFamilySaveData.childrenData.Count; a++)
        {
            if (newRulingFamilySaveData.childrenData[a].forename == null || newRulingFamilySaveData.childrenData[a].forename == "")
                return false;

            if (newRulingFamilySaveData.childrenPartnerData[a] != null)
            {
                if (newRulingFamilySaveData.childrenPartnerData[a].forename == null || newRulingFamilySaveData.childrenPartnerData[a].forename == "")
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Accepts only once: hasGeneratedFamily blocks repeated presses, and hasConfirmed tells Close
    /// to start the game when the dialogue closes.
    /// </summary>
    private void ConfirmPressed()
    {
        if (!HasEnteredName())
            return;

        if (hasGeneratedFamily)
            return;

        hasGeneratedFamily = true;

        hasConfirmed = true;
        UIManager.instance.CloseUIDialogue(this, false);
    }

    #region Sigil
    /// <summary>
    /// Displays the motto wrapped in double quotes; for example, Honor is shown as "Honor".
    /// </summary>
    public void OnHouseMottoChanged(string text)
    {
        houseMottoText.text = "\"" + text + "\"";
    }
    #endregion

    #region Button Events
    /// <summary>
    /// Steps one option down by one with wrap-around, then refreshes. The checks are separate ifs,
    /// but each option matches only one of them. Equipment types cycle an index into the type list
    /// and write the matching enum id back to the member.
    /// </summary>
    public void OnDecreasendexClicked(CharacterOption option)
    {
        if(option == CharacterOption.SigilShape)
        {
            LowerIndex(ref newHouseSigilData.sigilShapeIndex, 0, sigilShapes.Length - 1);
        }
        if(option == CharacterOption.SigilPattern)
        {
            LowerIndex(ref newHouseSigilData.sigilPatternIndex, 0, sigilPatterns.Length - 1);
        }
        if(option == CharacterOption.SigilSymbol)
        {
            LowerIndex(ref newHouseSigilData.sigilSymbolIndex, 0, sigilSymbols.Length - 1);
        }
        if(option == CharacterOption.SigilShade)
        {
            LowerIndex(ref newHouseSigilData.sigilShadeIndex, 0, sigilShades.Length - 1);
        }
        if (option == CharacterOption.Hairstyle)
        {
            LowerIndex(ref currentlyEditedFamilyMember.hairStyleIndex, 0, hairStyles.Length - 1);
        }
        if (option == CharacterOption.Beardstyle)
        {
            LowerIndex(ref currentlyEditedFamilyMember.beardStyleIndex, 0, beardStyles.Length - 1);
        }
        if (option == CharacterOption.Haircolor)
        {
            LowerIndex(ref currentlyEditedFamilyMember.hairColorIndex, 0, hairColors.Length - 1);
        }
        if (option == CharacterOption.Decoration)
        {
            LowerIndex(ref currentlyEditedFamilyMember.decorationStyleIndex, -1, decorations.Length - 1);
        }
        if (option == CharacterOption.BodyEquipment)
        {
            LowerIndex(ref bodyEquipmentIndex, 0, bodyEquipmentTypes.Count - 1);
            currentlyEditedFamilyMember.bodyEquipmentID = (int)bodyEquipmentTypes[bodyEquipmentIndex];
        }
        if (option == CharacterOption.HeadEquipment)
        {
            LowerIndex(ref headEquipmentIndex, 0, headEquipmentTypes.Count - 1);
            currentlyEditedFamilyMember.headEquipmentID = (int)headEquipmentTypes[headEquipmentIndex];
        }
        if (option == CharacterOption.BodyEquipmentStyle)
        {
            LowerIndex(ref currentlyEditedFamilyMember.bodyEquipmentStyleIndex, 0, bodyEquipmentStyleAmount - 1);
        }
        // Head style treats None as one more step in the cycle. With 3 Cape variants, repeated
        // decreases go Cape 1, Cape 0, None, then Cape 2, because switching None to Cape leaves
        // the index at 0 and LowerIndex wraps it to the last variant.
        if (option == CharacterOption.HeadEquipmentStyle)
        {
            //when decreasing the cape style, set to none
            if(currentlyEditedFamilyMember.headSlotStyleIndex == 0 && currentlyEditedFamilyMember.headEquipmentID != (int)EquipmentName.None)
            {
                currentlyEditedFamilyMember.headEquipmentID = (int)EquipmentName.None;
                headEquipmentIndex = headEquipmentTypes.IndexOf((EquipmentName)currentlyEditedFamilyMember.headEquipmentID);
            }
            else
            {
                //when decreasing none, set to cape
                if(currentlyEditedFamilyMember.headSlotStyleIndex == 0 && currentlyEditedFamilyMember.headEquipmentID == (int)EquipmentName.None)
                {
                    currentlyEditedFamilyMember.headEquipmentID = (int)EquipmentName.Cape;
                    headEquipmentIndex = headEquipmentTypes.IndexOf((EquipmentName)currentlyEditedFamilyMember.headEquipmentID);
                }

                LowerIndex(ref currentlyEditedFamilyMember.headSlotStyleIndex, 0, headEquipmentStyleAmount - 1);
            }
        }
        if (option == CharacterOption.SkinTone)
        {
            LowerIndex(ref currentlyEditedFamilyMember.skinToneIndex, 0, skinTones.Length - 1);
        }

        Refresh();
    }

    /// <summary>
    /// Steps one option up by one with wrap-around, then refreshes. It mirrors
    /// OnDecreasendexClicked, except for the head style sequence below.
    /// </summary>
    public void OnIncreaseIndexClicked(CharacterOption option)
    {
        if (option == CharacterOption.SigilShape)
        {
            IncreaseIndex(ref newHouseSigilData.sigilShapeIndex, 0, sigilShapes.Length - 1);
        }
        if (option == CharacterOption.SigilPattern)
        {
            IncreaseIndex(ref newHouseSigilData.sigilPatternIndex, 0, sigilPatterns.Length - 1);
        }
        if (option == CharacterOption.SigilSymbol)
        {
            IncreaseIndex(ref newHouseSigilData.sigilSymbolIndex, 0, sigilSymbols.Length - 1);
        }
        if (option == CharacterOption.SigilShade)
        {
            IncreaseIndex(ref newHouseSigilData.sigilShadeIndex, 0, sigilShades.Length - 1);
        }
        if (option == CharacterOption.Hairstyle)
        {
            IncreaseIndex(ref currentlyEditedFamilyMember.hairStyleIndex, 0, hairStyles.Length - 1);
        }
        if (option == CharacterOption.Beardstyle)
        {
            IncreaseIndex(ref currentlyEditedFamilyMember.beardStyleIndex, 0, beardStyles.Length - 1);
        }
        if (option == CharacterOption.Haircolor)
        {
            IncreaseIndex(ref currentlyEditedFamilyMember.hairColorIndex, 0, hairColors.Length - 1);
        }
        if (option == CharacterOption.Decoration)
        {
            IncreaseIndex(ref currentlyEditedFamilyMember.decorationStyleIndex, -1, decorations.Length - 1);
        }
        if (option == CharacterOption.BodyEquipment)
        {
            IncreaseIndex(ref bodyEquipmentIndex, 0, bodyEquipmentTypes.Count - 1);
            currentlyEditedFamilyMember.bodyEquipmentID = (int)bodyEquipmentTypes[bodyEquipmentIndex];
        }
        if (option == CharacterOption.HeadEquipment)
        {
            IncreaseIndex(ref headEquipmentIndex, 0, headEquipmentTypes.Count - 1);
            currentlyEditedFamilyMember.headEquipmentID = (int)headEquipmentTypes[headEquipmentIndex];
        }
        if (option == CharacterOption.BodyEquipmentStyle)
        {
            IncreaseIndex(ref currentlyEditedFamilyMember.bodyEquipmentStyleIndex, 0, bodyEquipmentStyleAmount - 1);
        }
        // With 3 Cape variants, repeated increases go None, Cape 0, Cape 1, Cape 2, None. From
        // None only the equipment changes; from the last variant the equipment becomes None and
        // IncreaseIndex wraps the style back to 0.
        if (option == CharacterOption.HeadEquipmentStyle)
        {
            //when increasing none, set to cape
            if (currentlyEditedFamilyMember.headSlotStyleIndex == 0 && currentlyEditedFamilyMember.headEquipmentID == (int)EquipmentName.None)
            {
                currentlyEditedFamilyMember.headEquipmentID = (int)EquipmentName.Cape;
                headEquipmentIndex = headEquipmentTypes.IndexOf((EquipmentName)currentlyEditedFamilyMember.headEquipmentID);
            }
            else
            {
                //when increasing style from max, set to none
                if (currentlyEditedFamilyMember.headSlotStyleIndex == (headEquipmentStyleAmount - 1))
                {
                    currentlyEditedFamilyMember.headEquipmentID = (int)EquipmentName.None;
                    headEquipmentIndex = headEquipmentTypes.IndexOf((EquipmentName)currentlyEditedFamilyMember.headEquipmentID);
                }

                IncreaseIndex(ref currentlyEditedFamilyMember.headSlotStyleIndex, 0, headEquipmentStyleAmount - 1);

            }
        }
        if (option == CharacterOption.SkinTone)
        {
            IncreaseIndex(ref currentlyEditedFamilyMember.skinToneIndex, 0, skinTones.Length - 1);
        }

        Refresh();
    }

    /// <summary>
    /// Decrements and wraps to maxIndex below startIndex. For decorations (start -1, max 2), 0 goes
    /// to -1 and then -1 goes to 2. An empty library gives maxIndex -1, so with start 0 the value
    /// ends at -1.
    /// </summary>
    public void LowerIndex(ref int indexVariable, int startIndex, int maxIndex)
    {
        indexVariable--;
        if (indexVariable < startIndex)
        {
            indexVariable = maxIndex;
        }
    }

    /// <summary>
    /// Increments and wraps to startIndex past maxIndex. For decorations (start -1, max 2), 2 wraps
    /// to -1.
    /// </summary>
    public void IncreaseIndex(ref int indexVariable, int startIndex, int maxIndex)
    {
        indexVariable++;
        if (indexVariable > maxIndex)
        {
            indexVariable = startIndex;
        }
    }

    #region Partner
    /// <summary>
    /// Age changes the hair library and equipment variance, so indexes are revalidated before
    /// redrawing.
    /// </summary>
    private void SetAgeGroup(NPCAgeGroup ageGroup)
    {
        currentlyEditedFamilyMember.ageGroupID = (int)ageGroup;

        UpdateLibrariesAndValidateIndexes();

        Refresh();
    }

    /// <summary>
    /// Makes the member Adult on a ruler-pair tab, or Young on a child's tab.
    /// </summary>
    private void Age1Toggled(bool val)
    {
        if (val)
        {
            SetAgeGroup(selectedLevel == 0 ? NPCAgeGroup.Adult : NPCAgeGroup.Young);
        }
    }

    /// <summary>
    /// Makes the member Old on a ruler-pair tab, or Adult on a child's tab. When a child, not a
    /// child's partner, becomes Adult, the ruler and any ruler partner are forced to Old and their
    /// tabs redrawn, keeping the rule that Refresh enforces by disabling Adult for such a ruler.
    /// </summary>
    private void Age2Toggled(bool val)
    {
        if (val)
        {
            SetAgeGroup(selectedLevel == 0 ? NPCAgeGroup.Old : NPCAgeGroup.Adult);

            if (selectedLevel > 0 && !(selectedTab as UICharacterSelectionTabItem).isPartner)
            {
                newRulingFamilySaveData.organizationHeadData.ageGroupID = (int)NPCAgeGroup.Old;
                (rulerTabItem as UICharacterSelectionTabItem).UpdateVisual(newRulingFamilySaveData.organizationHeadData);

                if (newRulingFamilySaveData.organizationHeadPartnerData != null)
                {
                    newRulingFamilySaveData.organizationHeadPartnerData.ageGroupID = (int)NPCAgeGroup.Old;
                    (rulerPartnerTabItem as UICharacterSelectionTabItem).UpdateVisual(newRulingFamilySaveData.organizationHeadPartnerData);
                }
            }
        }
    }

    /// <summary>
    /// Sex changes the hair library and equipment variance, so indexes are revalidated before
    /// redrawing; GenderFemale below does the same for Female.
    /// </summary>
    private void GenderMale(bool val)
    {
        if (val)
        {
            currentlyEditedFamilyMember.sexID = (int)Gender.Male;

            UpdateLibrariesAndValidateIndexes();

            Refresh();
        }
    }

    private void GenderFemale(bool val)
    {
        if (val)
        {
            currentlyEditedFamilyMember.sexID = (int)Gender.Female;

            UpdateLibrariesAndValidateIndexes();

            Refresh();
        }
    }

    /// <summary>
    /// Clearing both preferences switches the partner toggle off. Assigning isOn fires its listener
    /// when the value changes, so OnPartnerChange(false) removes the partner. PreferFemaleChanged
    /// below works the same way.
    /// </summary>
    private void PreferMaleChanged(bool val)
    {
        currentlyEditedFamilyMember.likeMale = val;

        if(!currentlyEditedFamilyMember.likeMale && !currentlyEditedFamilyMember.likeFemale)
        {
            hasPartnerToggle.isOn = false;
        }

        Refresh();
    }

    private void PreferFemaleChanged(bool val)
    {
        currentlyEditedFamilyMember.likeFemale = val;

        if (!currentlyEditedFamilyMember.likeMale && !currentlyEditedFamilyMember.likeFemale)
        {
            hasPartnerToggle.isOn = false;
        }

        Refresh();
    }

    /// <summary>
    /// Creates or removes the selected member's partner record and tab. An existing partner record
    /// is reused unless it is null or its sex no longer matches the member's preferences. A new
    /// partner takes the member's age group, gets a random sex moved toward the member's
    /// preferences, and is always made to like the member's sex. The partner slot is then pointed
    /// at the new record so Refresh's rules apply immediately.
    /// </summary>
    private void OnPartnerChange(bool newVal)
    {
        if (newVal)
        {
            if (selectedLevel == 0)
            {
                rulerPartnerTabItem = tabController.CreateItem(rulerTabItem, false);

                if (newRulingFamilySaveData.organizationHeadPartnerData == null || (newRulingFamilySaveData.organizationHeadPartnerData.sexID == (int)Gender.Male && !newRulingFamilySaveData.organizationHeadData.likeMale) || (newRulingFamilySaveData.organizationHeadPartnerData.sexID == (int)Gender.Female && !newRulingFamilySaveData.organizationHeadData.likeFemale))
                {
                    newRulingFamilySaveData.organizationHeadPartnerData = new NPCTemplateData();

                    // Example of the preference adjustment: for a member who likes only females, a
                    // roll of Male becomes Female; if neither sex is liked, Male becomes Female
                    // and then Male again.
                    Gender partnerSex = (Gender)UnityEngine.Random.Range(0, 2);

                    if(partnerSex == Gender.Male && !newRulingFamilySaveData.organizationHeadData.likeMale)
                    {
                        partnerSex = Gender.Female;
                    }

                    if (partnerSex == Gender.Female && !newRulingFamilySaveData.organizationHeadData.likeFemale)
                    {
                        partnerSex = Gender.Male;
                    }

                    NPCAgeGroup oldAgeGroup = (NPCAgeGroup)newRulingFamilySaveData.organizationHeadData.ageGroupID;

                    newRulingFamilySaveData.organizationHeadPartnerData.RandomizeDefaultValues(oldAgeGroup, partnerSex, newRulingFamilySaveData.organizationHeadData.sexID == (int)Gender.Male, newRulingFamilySaveData.organizationHeadData.sexID == (int)Gender.Female, true, DefaultEquipmentSet.Noble, -1);
                }

                if (newRulingFamilySaveData.organizationHeadData.sexID == (int)Gender.Male)
                {
                    newRulingFamilySaveData.organizationHeadPartnerData.likeMale = true;
                }
                else if (newRulingFamilySaveData.organizationHeadData.sexID == (int)Gender.Female)
                {
                    newRulingFamilySaveData.organizationHeadPartnerData.likeFemale = true;
                }

                (rulerPartnerTabItem as UICharacterSelectionTabItem).SetNPC(newRulingFamilySaveData.organizationHeadPartnerData, 0, 0, true);
                currentlyEditedFamilyMemberPartner = newRulingFamilySaveData.organizationHeadPartnerData;
            }
            else
            {
                // Same steps for a child. The partner tab is stored at the child's index so it
                // stays aligned with childrenTabItems.
                childrenPartnersTabItems[selectedIndex] = tabController.CreateItem(childrenTabItems[selectedIndex], false);

                NPCTemplateData tabChildData = newRulingFamilySaveData.childrenData[selectedIndex];

                if (newRulingFamilySaveData.childrenPartnerData[selectedIndex] == null || (newRulingFamilySaveData.childrenPartnerData[selectedIndex].sexID == (int)Gender.Male && !tabChildData.likeMale) || (newRulingFamilySaveData.childrenPartnerData[selectedIndex].sexID == (int)Gender.Female && !tabChildData.likeFemale))
                {
                    newRulingFamilySaveData.childrenPartnerData[selectedIndex] = new NPCTemplateData();

                    Gender partnerSex = (Gender)UnityEngine.Random.Range(0, 2);

                    if (partnerSex == Gender.Male && !tabChildData.likeMale)
                    {
                        partnerSex = Gender.Female;
                    }

                    if (partnerSex == Gender.Female && !tabChildData.likeFemale)
                    {
                        partnerSex = Gender.Male;
                    }

                    NPCAgeGroup oldAgeGroup = (NPCAgeGroup)tabChildData.ageGroupID;

                    newRulingFamilySaveData.childrenPartnerData[selectedIndex].RandomizeDefaultValues(oldAgeGroup, partnerSex, tabChildData.sexID == (int)Gender.Male, tabChildData.sexID == (int)Gender.Female, true, DefaultEquipmentSet.Noble, -1);
                }

                if (tabChildData.sexID == (int)Gender.Male)
                {
                    newRulingFamilySaveData.childrenPartnerData[selectedIndex].likeMale = true;
                }
                else if (tabChildData.sexID == (int)Gender.Female)
                {
                    newRulingFamilySaveData.childrenPartnerData[selectedIndex].likeFemale = true;
                }

                (childrenPartnersTabItems[selectedIndex] as UICharacterSelectionTabItem).SetNPC(newRulingFamilySaveData.childrenPartnerData[selectedIndex], 1, selectedIndex, true);
                currentlyEditedFamilyMemberPartner = newRulingFamilySaveData.childrenPartnerData[selectedIndex];
            }
        }
        else
        {
            // On removal, child slots are set to null rather than removed, keeping
            // childrenPartnerData and childrenPartnersTabItems aligned with childrenData.
            currentlyEditedFamilyMemberPartner = null;

            if (selectedLevel == 0)
            {
                tabController.RemoveItem(rulerPartnerTabItem);
                rulerPartnerTabItem = null;

                newRulingFamilySaveData.organizationHeadPartnerData = null;
            }
            else
            {
                tabController.RemoveItem(childrenPartnersTabItems[selectedIndex]);
                childrenPartnersTabItems[selectedIndex] = null;
                newRulingFamilySaveData.childrenPartnerData[selectedIndex] = null;
            }
        }

        Refresh();
    }
    #endregion

    /// <summary>
    /// Resizes the family to the slider value. Growing appends Young children of random sex, each
    /// taking the skin tone of one parent at random, and adds a null partner and a zero grandchild
    /// count to keep the parallel lists aligned. For example, going from 1 child to 3 adds indexes
    /// 1 and 2. Shrinking removes entries from the end, together with their tabs; going from 3 to 1
    /// runs twice, removing indexes 2 and then 1.
    /// </summary>
    private void ChildrenChange(float newValue)
    {
        if(newRulingFamilySaveData.childrenData.Count < newValue)
        {
            int lastIndex = newRulingFamilySaveData.childrenData.Count;
            float amountToAdd = newValue - newRulingFamilySaveData.childrenData.Count;

            int skinToneIndex = newRulingFamilySaveData.organizationHeadData.skinToneIndex;
            // Without a ruler partner both candidate tones are the ruler's, so every new child
            // gets the ruler's skin tone.
            int skinToneIndex2 = newRulingFamilySaveData.organizationHeadPartnerData != null ? newRulingFamilySaveData.organizationHeadPartnerData.skinToneIndex : skinToneIndex;

            for (int a = lastIndex; a < lastIndex + amountToAdd; a++)
            {
                NPCTemplateData newChild = new NPCTemplateData();

                newChild.RandomizeDefaultValues(NPCAgeGroup.Young, (Gender)UnityEngine.Random.Range(0, 2), false, false, true, DefaultEquipmentSet.Noble, UnityEngine.Random.Range(0,2) == 0 ? skinToneIndex : skinToneIndex2);

                newRulingFamilySaveData.childrenData.Add(newChild);
                newRulingFamilySaveData.childrenPartnerData.Add(null);
                newRulingFamilySaveData.grandchildrenByChild.Add(0);

                IUITabItem childTab = tabController.CreateItem(null, false);
                (childTab as UICharacterSelectionTabItem).SetNPC(newChild, 1, a, false);
                childrenTabItems.Add(childTab);

                childrenPartnersTabItems.Add(null);
            }
        }
        else
        {
            int lastIndex = newRulingFamilySaveData.childrenData.Count;
            float amountToRemove = lastIndex - newValue;

            for (int a = lastIndex - 1; a > lastIndex - 1 - amountToRemove; a--)
            {
                // Always removes the current last entry, so the loop counter only sets how many
                // removals happen.
                int finalIndex = newRulingFamilySaveData.childrenData.Count - 1;
                newRulingFamilySaveData.childrenData.RemoveAt(finalIndex);
                newRulingFamilySaveData.childrenPartnerData.RemoveAt(finalIndex);
                newRulingFamilySaveData.grandchildrenByChild.RemoveAt(finalIndex);

                tabController.RemoveItem(childrenTabItems[finalIndex]);
                childrenTabItems.RemoveAt(finalIndex);

                tabController.RemoveItem(childrenPartnersTabItems[finalIndex]);
                childrenPartnersTabItems.RemoveAt(finalIndex);
            }
        }

        // The label is set here because the slider, not Refresh, caused this change.
        numberOfChildrenLabel.text = "" + newRulingFamilySaveData.childrenData.Count;

        Refresh();
    }

    private void SelectSkinColorScriptableObject()
    {
    }

    private void SelectHairColorScriptableObject()
    {
    }
    #endregion

    #region Export Functionality
    private void OnExportClick()
    {
        //if nothing to export return
        if (npcTexture != null)
        {
            //this method is because the read/writeable flag stuff no longer works with hight definition sprites
            Texture texture = npcTexture;
            Texture2D tex = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false);

            //create RTex copy of original texture
            RenderTexture initialRendTexture = RenderTexture.active;
            RenderTexture tmpRendTexture = new RenderTexture(texture.width, texture.height, 32);
            Graphics.Blit(texture, tmpRendTexture);

            RenderTexture.active = tmpRendTexture;
            tex.ReadPixels(new Rect(0, 0, tmpRendTexture.width, tmpRendTexture.height), 0, 0);
            tex.Apply();

            //reset RTex
            RenderTexture.active = initialRendTexture;
            tmpRendTexture.Release();

            string path = System.IO.Path.Combine( Application.persistentDataPath , "ExportedCharacter.png" );
            try
            {
                System.IO.File.WriteAllBytes(path, tex.EncodeToPNG());
            }
            catch (Exception)
            {

            }

            //destroy mirror copy instance
            Destroy(tex);
        }
    }
    #endregion

    /// <summary>
    /// Identifies this dialogue to the UI manager.
    /// </summary>
    public UIDialogueName GetName()
    {
        return UIDialogueName.CharacterSelection;
    }

    /// <summary>
    /// Switching to face-forward restarts at frame 0, so a frame from a later group never plays
    /// while Update is limited to the first four frames.
    /// </summary>
    public void OnlyFaceForwardChanged( bool val )
    {
        if ( val)
        {
            walkingFrame = 0;
        }
    }

    /// <summary>
    /// Advances the preview at 0.25 seconds per frame, skipping as many frames as whole intervals
    /// have passed so a slow frame does not slow the walk. For example, a timer of 0.6 skips 2
    /// frames and leaves 0.1. The frame index wraps within 4 frames in face-forward mode and within
    /// all 16 otherwise.
    /// </summary>
    void Update()
    {
        int frames = onlyFaceForward.isOn ? 4 : walkingAnimation.Length;
        float walkingTime = 0.25f;

        walkingTimer += Time.deltaTime;
        if (walkingTimer > walkingTime)
        {
            int framesToSkip = (int)(walkingTimer / walkingTime);
            walkingFrame += framesToSkip;

            if (walkingFrame >= frames)
            {
                walkingFrame %= frames;
            }
            npcImage.sprite = walkingAnimation[walkingFrame];

            //set the time for the next frame
            walkingTimer %= walkingTime;
        }
    }

    /// <summary>
    /// Selects which index the shared increase and decrease handlers cycle. The Sigil values edit
    /// newHouseSigilData; the rest edit the current member or the equipment type indexes.
    /// </summary>
    public enum CharacterOption
    {
        Hairstyle,
        Beardstyle,
        Haircolor,
        Decoration,
        BodyEquipment,
        HeadEquipment,
        BodyEquipmentStyle,
        HeadEquipmentStyle,
        SkinTone,
        SigilShape,
        SigilPattern,
        SigilSymbol,
        SigilShade
    }

    public void InitForCache()
    {
    }

    /// <summary>
    /// Delegates to the desk screen's cached flag.
    /// </summary>
    public bool IsCached()
    {
        return UIDeskScreenScript.isCached;
    }

    public GameObject GetParentGameObject()
    {
        return this.gameObject;
    }

    #region Move
    #region SerializedFields
    [Header("Base dialogue")]
    public UIDeskScreen UIDeskScreenScript;
    public Button closeButton;
    /// <summary>
    /// Holds one tab per family member, nesting partner tabs under their member, plus the sigil tab
    /// when the DLC is active.
    /// </summary>
    public UITabController tabController;
    /// <summary>
    /// Refresh shows exactly one of these two panels, depending on the selected tab's type.
    /// </summary>
    public RectTransform characterCreationParent;
    public RectTransform sigilCreationParent;
    
    [Header("Name")]
    public TMP_InputField title;
    public TMP_InputField firstName;
    public TMP_InputField lastName;
    
    [Header("Display")]
    public Button exportButton;
    /// <summary>
    /// The only preview image animated by Update; the other three are shown only in extras mode.
    /// </summary>
    public Image npcImage;
    public Image npcImage2;
    public Image npcImage3;
    public Image npcImage4;
    
    /// <summary>
    /// Shown only while a partner's tab is selected.
    /// </summary>
    public GameObject marriedInLabel;
    
    [Header("Body Type")]
    public Toggle male;
    public Toggle female;
    
    [Header("Age")]
    public Toggle age1;
    public Toggle age2;
    public TMP_Text age1Label;
    public TMP_Text age2Label;

    [Header("Head slot type")]
    public Button headEquipmentDecrease;
    public Button headEquipmentIncrease;
    public TMP_Text headEquipmentLabel;

    [Header("Body slot tye")]
    public Button bodyEquipmentDecrease;
    public Button bodyEquipmentIncrease;
    public TMP_Text bodyEquipmentLabel;

    [Header("Head slot style")]
    public Button headEquipmentStyleDecrease;
    public Button headEquipmentStyleIncrease;
    public TMP_Text headEquipmentStyleLabel;

    [Header("Body slot style")]
    public Button bodyEquipmentStyleDecrease;
    public Button bodyEquipmentStyleIncrease;
    public TMP_Text bodyEquipmentStyleLabel;
    
    [Header("Skin tone")]
    public Button skinToneDecrease;
    public Button skinToneIncrease;
    public TMP_Text skinToneLabel;
    
    [Header("Decoration Style")]
    public Button decorationStyleDecrease;
    public Button decorationStyleIncrease;
    public TMP_Text decorationStyleLabel;
    public Image decorationImageBackground;
    
    [Header("Hair Style")]
    public Button hairStyleDecrease;
    public Button hairStyleIncrease;
    public TMP_Text hairStyleLabel;
    
    [Header("Hair Color")]
    public Button hairColorDecrease;
    public Button hairColorIncrease;
    public TMP_Text hairColorLabel;
    
    [Header("Beard Style")]
    public Button beardStyleDecrease;
    public Button beardStyleIncrease;
    public Image beardStyleBackground;
    public TMP_Text beardStyleLabel;
    
    [Header("Family Options")]
    public Toggle preferMale;
    public Toggle preferFemale;
    public Toggle hasPartnerToggle;
    /// <summary>
    /// Its maxValue caps the number of children both in Init's trimming and in ChildrenChange.
    /// </summary>
    public Slider numberOfChildrenSlider;
    public TMP_Text numberOfChildrenLabel;
    public GameObject childrenSection;
    public GameObject warningSection;

    [Header("Final")]
    public Toggle onlyFaceForward;

    public Button backButton;
    public Button acceptButton;

    public Button randomizeButton;

    [Header("Sigil Creation")]
    public RawImage sigilImage;
    public TMP_Text houseMottoText;
    public TMP_InputField houseMottoInput;

    /// <summary>
    /// Instantiated by SpawnColorPicker; at most one instance exists at a time.
    /// </summary>
    public GameObject colorPickerPrefab;

    public Button randomizeSigilButton;

    [Header("Sigil Shape")]
    public Button sigilShapeDecrease;
    public Button sigilShapeIncrease;
    public TMP_Text sigilShapeLabel;
    public Image sigilShapeColor;
    public Button sigilShapeColorPicker;
    public RectTransform sigilShapeColorPickerParent;

    [Header("Sigil Pattern")]
    public Button sigilPatternDecrease;
    public Button sigilPatternIncrease;
    public TMP_Text sigilPatternLabel;
    public Image sigilPatternColor;
    public Button sigilPatternColorPicker;
    public RectTransform sigilPatternColorPickerParent;

    [Header("Sigil Symbol")]
    public Button sigilSymbolDecrease;
    public Button sigilSymbolIncrease;
    public TMP_Text sigilSymbolLabel;
    public Image sigilSymbolColor;
    public Button sigilSymbolColorPicker;
    public RectTransform sigilSymbolColorPickerParent;

    [Header("Sigil Shade")]
    public Button sigilShadeDecrease;
    public Button sigilShadeIncrease;
    public TMP_Text sigilShadeLabel;
    
    #endregion
    #region Cache
    /// <summary>
    /// Owned by this dialogue: GenerateSigil destroys it before replacing it, and the preview image
    /// and sigil tab point at the current one.
    /// </summary>
    private Texture2D sigilTexture;

    private Texture2D[] sigilShapes;
    private Texture2D[] sigilPatterns;
    private Texture2D[] sigilSymbols;
    private Texture2D[] sigilShades;

    /// <summary>
    /// The single open colour picker, or null; destroyed on re-spawn or when the character panel
    /// refreshes.
    /// </summary>
    private GameObject existingColorPicker;

    /// <summary>
    /// Position of the edited member's head item in headEquipmentTypes, kept in step with
    /// headEquipmentID by the handlers and by UpdateLibrariesAndValidateIndexes.
    /// </summary>
    private int headEquipmentIndex;
    private int bodyEquipmentIndex;
    /// <summary>
    /// Exclusive upper bounds for the body and head style indexes, recomputed whenever sex, age or
    /// equipment changes.
    /// </summary>
    private int bodyEquipmentStyleAmount;
    private int headEquipmentStyleAmount;

    /// <summary>
    /// The offered equipment per slot, each ending with None.
    /// </summary>
    private List<EquipmentName> bodyEquipmentTypes;
    private List<EquipmentName> headEquipmentTypes;

    /// <summary>
    /// A decorationStyleIndex of -1 means no decoration.
    /// </summary>
    private Texture2D[] decorations;

    private SkinToneDefinition[] skinTones;
    /// <summary>
    /// Chosen by sex and age in UpdateLibrariesAndValidateIndexes; a hair index of 0 is shown as
    /// "None".
    /// </summary>
    private Texture2D[] hairStyles;

    private HairColorDefinition[] hairColors;

    private Texture2D[] beardStyles;

    /// <summary>
    /// The edited member's sprite sheet, rebuilt on every character refresh; the walk frames are
    /// cut from it.
    /// </summary>
    private Texture2D npcTexture;

    /// <summary>
    /// Set only by ConfirmPressed; makes Close start a new game.
    /// </summary>
    private bool hasConfirmed = false;

    /// <summary>
    /// Prevents a second confirm from closing the dialogue again.
    /// </summary>
    private bool hasGeneratedFamily = false;

    /// <summary>
    /// Sixteen walk frames built by GenerateVisual and indexed by walkingFrame.
    /// </summary>
    private Sprite[] walkingAnimation;
    #endregion

    #region Saved Values
    /// <summary>
    /// Stays null when the Great Houses DLC is inactive.
    /// </summary>
    HouseSigilData newHouseSigilData;

    /// <summary>
    /// Edited in place and handed to the loading manager in Close. childrenData,
    /// childrenPartnerData and grandchildrenByChild must stay the same length and order.
    /// </summary>
    OrganizationTemplateData newRulingFamilySaveData;
    #endregion

    #region Variables
    /// <summary>
    /// References into newRulingFamilySaveData, so edits made through them write directly into the
    /// family data; the partner is null when the member has none.
    /// </summary>
    private NPCTemplateData currentlyEditedFamilyMember;
    private NPCTemplateData currentlyEditedFamilyMemberPartner;

    IUITabItem createSigilItem;

    /// <summary>
    /// Kept so Age2Toggled can redraw the ruler pair after aging them; the partner tab is null
    /// without a partner.
    /// </summary>
    IUITabItem rulerTabItem;
    IUITabItem rulerPartnerTabItem;

    /// <summary>
    /// Parallel to childrenData; the partner list holds null for children without a partner.
    /// </summary>
    List<IUITabItem> childrenTabItems;
    List<IUITabItem> childrenPartnersTabItems;

    IUITabItem selectedTab;

    /// <summary>
    /// Set by SelectNPC: level 0 is the ruler pair, level 1 a child pair, with the index counting
    /// children.
    /// </summary>
    private int selectedLevel;
    private int selectedIndex;
    private bool selectedIsPartner;

    /// <summary>
    /// When false, the slot-type selectors are hidden and head styles are counted for Cape only.
    /// </summary>
    private bool extrasModeActive;


    private float timer;
    /// <summary>
    /// Seconds accumulated toward the next frame; Update keeps it below 0.25 after each step.
    /// </summary>
    private float walkingTimer = 0;
    private int walkingFrame = 0;
    #endregion
    #endregion
}
#endregion

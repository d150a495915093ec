/*
 * Drives the dialogue that shows and edits how one zone is held: which player-controlled family
 * owns it, under which tenure type, and at what tax share, fee or salary. Init must run first. It
 * wires the widget listeners and global events, builds the list of allowed tenure types from the
 * zone asset, and seeds a draft ZoneTenureSaveData. Open and Refresh then fill the widgets, either
 * from the zone's existing tenure or from that draft, and each setter writes both the draft and
 * the widget text or slider position. User edits raise the changed flag, which makes Close ask for
 * confirmation; approving builds a new ZoneTenure from the draft and the selected family and hands
 * it to the zone.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class UIZoneTenure : MonoBehaviour, IUIDialogue
{
    public GameObject GetParentGameObject() => gameObject;
    /// <summary>
    /// Not kept in a cache between openings, so InitForCache has nothing to prepare.
    /// </summary>
    public bool IsCached()
    {
        return false;
    }
    public void InitForCache()
    {
    }
    public UIScrollDialogue UIScrollDialogueScript;
    public Button closeScrollButton;
    public TMP_InputField zoneTitleInput;
    public Button startTitleEdit;
    public Button confirmTitleEdit;


    [Header("Ownership")]
    public GameObject ownerShipParentGO;
    public UIZoneTenureFamilyPreview familyPreview;
    public TMP_Dropdown familyDropdown;
    public UIDropdownOpenMonitor familyDropdownMonitor;
    public Button ownerCancelButton;
    public GameObject noFamiliesLabel;

    public GameObject tenureTypeRow;
    [Header("Tenures")]
    public TMP_Dropdown tenureTypeDropdown;
    [Header("Socage")]
    public GameObject socageGO;
    public Slider socageSlider;
    public TMP_Text socageMainLabel;
    public GameObject socageClergySubGO;
    public Slider socageClergySlider;
    public TMP_Text socageClergyMainLabel;
    public TMP_Text noClergyEstablished;

    [Header("Fee Farm")]
    public GameObject feeFarmGO;
    public TMP_InputField feeFarmGoldInput;
    public TMP_InputField feeFarmSilverInput;
    public TMP_InputField feeFarmCopperInput;
    public TMP_Text feeFarmFlavorMain;
    public GameObject clergyTaxHeadline;
    public GameObject feeFarmClergySubGO;
    public TMP_InputField feeFarmClergyGoldInput;
    public TMP_InputField feeFarmClergySilverInput;
    public TMP_InputField feeFarmClergyCopperInput;
    public TMP_Text feeFarmClergyFlavorMain;
    /// <summary>
    /// Tooltips showing how much of the ruler's and the clergy's fee is still due this season.
    /// </summary>
    public UIOnHoverTooltip restOfSeasonRuler;
    public UIOnHoverTooltip restOfSeasonClergy;

    [Header("Stewardry")]
    public GameObject stewardryGO;
    public TMP_InputField stewardryGoldInput;
    public TMP_InputField stewardrySilverInput;
    public TMP_InputField stewardryCopperInput;
    public TMP_Text stewardryFlavorMain;
    public TMP_Text stewardryFlavor1;


    [Header("Frankalmoinage")]
    public GameObject frankalMoinageGO;
    public TMP_Text taxExemptionFlavor;

    [Header("Signature")]
    public TMP_Text playerNameLabel;
    public GameObject agreementClaim;
    public GameObject epilogue;
    public Button approveButton;
    public GameObject sealImage;

    /// <summary>
    /// Draft terms shown while the zone has no tenure. Every Set* method writes into it, and
    /// approval passes it to the new ZoneTenure. Fees and the salary are whole copper amounts, and
    /// the daily values are the seasonal ones divided by the season length.
    /// </summary>
    private ZoneTenureSaveData tenureData;
    private string zoneName;
    /// <summary>
    /// changed is set by TriggerChange and cleared on approval. changesAborted lets Close go
    /// through once after the user confirms discarding edits, and Close resets it.
    /// </summary>
    private bool changed = false;
    private bool changesAborted = false;
    /// <summary>
    /// Shared by all three money input groups. It is set when a field can't be parsed, is negative,
    /// or the total is zero, and it blocks OnApproveButtonClick. The fee and salary setters and any
    /// tenure type switch clear it.
    /// </summary>
    private bool negativeInputDetected = false;
    private Zone contentZone;
    /// <summary>
    /// Worked out once in Init from the tenure the zone had then; TestForTaxExemption uses them to
    /// force the tax-exempt type.
    /// </summary>
    private bool isOwnedByPlayer;
    private bool isOwnedByClergy;

    /// <summary>
    /// Call once, before Open. It registers the widget listeners, plus the global handlers that
    /// OnDestroy removes again.
    /// </summary>
    public void Init(Zone zone)
    {
        contentZone = zone;
        // A zone whose current owner is the ruling organization or the clergy counts as tax
        // exempt; with no tenure both flags are false.
        if (zone.GetZoneTenure() != null && zone.GetZoneTenure().GetOwner().IsRulingOrganization())
        {
            isOwnedByPlayer = true;
        }
        else if (zone.GetZoneTenure() != null && zone.GetZoneTenure().GetOwner().IsClergyOrganization())
        {
            isOwnedByClergy = true;
        }
        else
        {
            isOwnedByClergy = false;
            isOwnedByPlayer = false;
        }

        UIScrollDialogueScript.SetOpenHeight(525f);
        closeScrollButton.onClick.AddListener(() =>
        {
            UIManager.instance.CloseUIDialogue(this);
        });

        startTitleEdit.onClick.AddListener(OnStartTitleEditClick);
        confirmTitleEdit.onClick.AddListener(OnConfirmTitleEditClick);
        familyDropdown.onValueChanged.AddListener(SelectFamilyInDropdown);
        ownerCancelButton.onClick.AddListener(OnOwnerCancelClickAction);

        // tenureTypes and the dropdown options are filled in step, so dropdown index i always
        // stands for tenureTypes[i]. With only fee farm and stewardry allowed, index 0 is fee
        // farm.
        tenureTypes = new();

        tenureTypeDropdown.options = new();

        var asset = zone.GetZoneAsset();

        if (asset.allowSocage)
        {
            tenureTypeDropdown.options.Add(new(LocalizationManager.GetUIText("Tenancy_SC")));
            tenureTypes.Add(ZoneTenure.TenureType.socage);
        }
        if (asset.allowFeefarm)
        {
            tenureTypeDropdown.options.Add(new(LocalizationManager.GetUIText("Tenancy_FF")));
            tenureTypes.Add(ZoneTenure.TenureType.feefarm);
        }
        if (asset.allowStewardry)
        {
            tenureTypeDropdown.options.Add(new(LocalizationManager.GetUIText("Tenancy_ST")));
            tenureTypes.Add(ZoneTenure.TenureType.stewardry);
        }
        if (asset.allowFrankalmoinage)
        {
            tenureTypeDropdown.options.Add(new(LocalizationManager.GetUIText("Tenancy_FR")));
            tenureTypes.Add(ZoneTenure.TenureType.frankalmoinage);
        }

        // The handler reads the dropdown's value instead of the argument; both are the chosen
        // index into tenureTypes.
        tenureTypeDropdown.onValueChanged.AddListener((a) =>
        {
            SetTenureType(tenureTypeDropdown.value, true);
        });

        socageSlider.onValueChanged.AddListener(OnSocageValueChangedAction);
        socageClergySlider.onValueChanged.AddListener(OnSocageClergyValueChangedAction);

        feeFarmGoldInput.onValueChanged.AddListener(OnFeeFarmInputValueChanged);
        feeFarmSilverInput.onValueChanged.AddListener(OnFeeFarmInputValueChanged);
        feeFarmCopperInput.onValueChanged.AddListener(OnFeeFarmInputValueChanged);

        stewardryGoldInput.onValueChanged.AddListener(OnStewardryInputValueChanged);
        stewardrySilverInput.onValueChanged.AddListener(OnStewardryInputValueChanged);
        stewardryCopperInput.onValueChanged.AddListener(OnStewardryInputValueChanged);

        feeFarmClergyGoldInput.onValueChanged.AddListener(OnFeeFarmClergyInputValueChanged);
        feeFarmClergySilverInput.onValueChanged.AddListener(OnFeeFarmClergyInputValueChanged);
        feeFarmClergyCopperInput.onValueChanged.AddListener(OnFeeFarmClergyInputValueChanged);

        feeFarmFlavorMain.text = LocalizationManager.GetUIText("UIZoneTenure_feeFarmMainLabelFlavor");
        feeFarmClergyFlavorMain.text = LocalizationManager.GetUIText("UIZoneTenure_feeFarmClergyMainLabelFlavor");
        stewardryFlavorMain.text = LocalizationManager.GetUIText("UIZoneTenure_stewardryMainLabelFlavor");
        stewardryFlavor1.text = LocalizationManager.GetUIText("UIZoneTenure_stewardryFlavor1");

        approveButton.onClick.AddListener(OnApproveButtonClick);

        // Default draft: 10% socage to the ruler, 10% to the clergy only if the clergy can take a
        // tax, a fee and a salary of 1000 copper, no clergy fee, and type id 0.
        tenureData = new();
        tenureData.socagePercentage = .1f;
        
        if (!ClergyManager.instance.CanPayClergyTax())
        {
            tenureData.socageClergyPercentage = 0;
        }
        else
        {
            tenureData.socageClergyPercentage = .1f;
        }

        tenureData.seasonalSalary = 1000;
        tenureData.seasonalFee = 1000;
        tenureData.seasonalClergyFee = 0;
        // Daily rates spread the seasonal amounts over the season; with a 10-day season, 1000
        // becomes 100 per day.
        tenureData.dailySalary = tenureData.seasonalSalary / (float)WorldTime.GetSeasonLengthInDays();
        tenureData.dailyFee = tenureData.seasonalFee / (float)WorldTime.GetSeasonLengthInDays();
        tenureData.dailyClergyFee = tenureData.seasonalClergyFee / (float)WorldTime.GetSeasonLengthInDays();
        // Must follow the daily rates above, because both predictions multiply those rates by the
        // days left.
        restOfSeasonClergy.SetAmountValue(GetPredictedFeeClergy());
        restOfSeasonRuler.SetAmountValue(GetPredictedFeeRuler());
        tenureData.tenureType = 0;
        tenureData.reassignable = true;

        // Applies the locked state at once if the game has already ended, and again through the
        // event if it ends later.
        if (GameManager.instance.IsGameOver())
        {
            OnGameOver();
        }

        GameManager.instance.OnGameOverTriggered.AddListener(OnGameOver);
        TutorialSequenceManager.instance.OnGlowingChange.AddListener(TestForGlowElement);

        // Focus cycling between money fields; unsubscribed in OnDestroy.
        PlayerManager.instance.GetMainInputActions().UI.Next.performed += OnNextActionPerformed;

        BuildManager.instance.zoneTenureRemovedEvent.AddListener(OnZoneTenureRemoved);
    }

    /// <summary>
    /// Refreshes only when the removed tenure belonged to this dialogue's zone.
    /// </summary>
    public void OnZoneTenureRemoved(Zone zone , ActiveOrganization family)
    {
        if(contentZone == zone)
        {
            Refresh();
        }
    }

    /// <summary>
    /// Locks every editable widget for the rest of the game, then refreshes. TestForTaxExemption
    /// keeps the type dropdown locked afterwards because it checks IsGameOver itself.
    /// </summary>
    private void OnGameOver()
    {
        ownerCancelButton.interactable = false;
        familyDropdown.interactable = false;
        tenureTypeDropdown.interactable = false;

        socageSlider.interactable = false;
        socageClergySlider.interactable = false;

        feeFarmGoldInput.interactable = false;
        feeFarmSilverInput.interactable = false;
        feeFarmCopperInput.interactable = false;

        stewardryGoldInput.interactable = false;
        stewardrySilverInput.interactable = false;
        stewardryCopperInput.interactable = false;

        feeFarmClergyGoldInput.interactable = false;
        feeFarmClergySilverInput.interactable = false;
        feeFarmClergyCopperInput.interactable = false;

        approveButton.interactable = false;

        Refresh();
    }

    /// <summary>
    /// Removes the global handlers added in Init, so a destroyed dialogue is no longer called back.
    /// </summary>
    private void OnDestroy()
    {
        GameManager.instance.OnGameOverTriggered.RemoveListener(OnGameOver);
        TutorialSequenceManager.instance.OnGlowingChange.RemoveListener(TestForGlowElement);
        BuildManager.instance.zoneTenureRemovedEvent.RemoveListener(OnZoneTenureRemoved);

        PlayerManager.instance.GetMainInputActions().UI.Next.performed -= OnNextActionPerformed;
    }

    public UIDialogueName GetName()
    {
        return UIDialogueName.ZoneTenure;
    }
    /// <summary>
    /// Moves focus from gold to silver to copper and then back to gold. This works within the fee
    /// farm ruler fields or within the stewardry fields; with no such field focused it does
    /// nothing.
    /// </summary>
    public void OnNextActionPerformed(InputAction.CallbackContext context)
    {
        if (feeFarmGoldInput.isFocused)
        {
            feeFarmSilverInput.Select();
        }
        else if (feeFarmSilverInput.isFocused)
        {
            feeFarmCopperInput.Select();
        }
        else if (feeFarmCopperInput.isFocused)
        {
            feeFarmGoldInput.Select();
        }
        else if (stewardryGoldInput.isFocused)
        {
            stewardrySilverInput.Select();
        }
        else if (stewardrySilverInput.isFocused)
        {
            stewardryCopperInput.Select();
        }
        else if (stewardryCopperInput.isFocused)
        {
            stewardryGoldInput.Select();
        }
    }

    /// <summary>
    /// owner is the holder of the existing tenure as read in Refresh. selectedActiveOrganization is
    /// the family picked in the dropdown and becomes the owner on approval. Several setters
    /// dereference it, so a family must be selected before they run.
    /// </summary>
    ActiveOrganization owner;
    ActiveOrganization selectedActiveOrganization;
    /// <summary>
    /// Renders the scroll, shows the dialogue and fills it. The NPC listeners added here keep the
    /// family list current and are removed again in Close.
    /// </summary>
    public void Open()
    {
        UIScrollDialogueScript.Render();
        gameObject.SetActive(true);
        Refresh();
        NPCManager.instance.OnWorldNPCDeathWithoutFamily.AddListener(RefreshOnNPCDeath);
        NPCManager.instance.OnActiveNPCSpawn.AddListener(RefreshOnNPCSpawn);
    }
    private void RefreshOnNPCDeath(WorldNPC npc, AIAgentDamageType damageType)
    {
        Refresh();
    }
    private void RefreshOnNPCSpawn(ActiveNPC npc)
    {
        Refresh();
    }
    /// <summary>
    /// Set when Close hides the dialogue, so the dropdown-close handler doesn't reset the preview
    /// while closing.
    /// </summary>
    bool closing;
    /// <summary>
    /// Returns true when the dialogue may hide. With unsaved edits it opens a confirmation instead
    /// and returns false. Confirming calls ClosingUnsavedTenureConfirmed, which sets changesAborted
    /// so the next check passes.
    /// </summary>
    public bool Close(bool forceClose)
    {
        if(!changed || (changed && changesAborted))
        {
            changesAborted = false;
            UIScrollDialogueScript.SetState(UIScrollAnimationState.hidden);
            NPCManager.instance.OnWorldNPCDeathWithoutFamily.RemoveListener(RefreshOnNPCDeath);
            NPCManager.instance.OnActiveNPCSpawn.RemoveListener(RefreshOnNPCSpawn);
            // Closes any open dropdown list along with the scroll.
            familyDropdown.Hide();
            tenureTypeDropdown.Hide();
            // While the AssignFeaf sequence runs, closing hands the glow back to the zone
            // highlight.
            if (TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.AssignFeaf))
            {
                TutorialSequenceManager.instance.SetGlowElement(GlowElementID.ZoneHighlight, GlowSequenceID.AssignFeaf, false);
            }
            closing = true;
            return true;
        }
        else
        {
            var dialogue = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ConfirmMessageDialogue) as UIConfirmMessageDialogue;
            dialogue.InitWithID("UIZoneTenure_ZoneUnsavedErrorLabel", "UIZoneTenure_ZoneUnsavedErrorLabel2",null
                , () =>
            {
                ClosingUnsavedTenureConfirmed();
            }
                , null, false);
            dialogue.Open();
            return false;
        }
    }
    /// <summary>
    /// Parallel to the dropdown options: familiesInDropdown[i] is the family shown at option i.
    /// SelectFamilyInDropdown and the preview handlers index it this way.
    /// </summary>
    List<ActiveOrganization> familiesInDropdown;
    /// <summary>
    /// Rebuilds both lists from scratch on every Refresh. A player-restricted zone lists the ruling
    /// organization first, and a clergy-restricted zone then adds only the clergy family.
    /// Otherwise, player-controlled families are listed if their business matches a class bit in
    /// the zone's requirement: those with the zone's first required profession come first, then the
    /// rest.
    /// </summary>
    void LoadFamilyDropdownOptions()
    {
        familiesInDropdown = new();
        
        familyDropdown.ClearOptions();

        List<TMPro.TMP_Dropdown.OptionData> options = new();

        if(contentZone.GetZoneAsset().isPlayerRestrictedZone)
        {
            var paoGO = PlayerManager.instance.GetActiveRulingOrganization();
            options.Add(new(paoGO.GetOrganizationName(), NPCManager.instance.GetProfessionIcon(paoGO.GetFamilyProfession())));
            familiesInDropdown.Add(paoGO);
        }

        if (contentZone.GetZoneAsset().isClergyRestrictedZone)
        {
            var clergyOI = ClergyManager.instance.GetActiveClergyFamily();
            options.Add(new(clergyOI.GetOrganizationName(), ClergyManager.instance.GetClergyIcon()));
            familiesInDropdown.Add(clergyOI);
        }
        else
        {
            // classTypeRequirement is a flag set, so a zone requiring both Artisan and Peasant
            // bits accepts either kind of family.
            bool requiredArtisanClass = (contentZone.GetZoneAsset().classTypeRequirement & SocialClassType.Artisan) != 0;
            bool requiredPeasantClass = (contentZone.GetZoneAsset().classTypeRequirement & SocialClassType.Peasant) != 0;
            // Only the first required profession gets priority; an artisan family of that
            // profession lands ahead of the other artisans.
            if (contentZone.GetZoneAsset().GetRequiredProfessions().Count > 0)
            {
                var requiredProfession = contentZone.GetZoneAsset().GetRequiredProfessions()[0];
                foreach (var activeOrg in NPCManager.instance.activeOrganizationDB.GetAllItems())
                {
                    if (activeOrg.IsControlledByPlayer())
                    {
                        if ((requiredArtisanClass && activeOrg.worldOrganization.IsArtisanFamilyBusiness())
                            || (requiredPeasantClass && activeOrg.worldOrganization.IsPeasantFamilyBusiness()))
                        {
                            if(activeOrg.GetFamilyProfession() == requiredProfession.professionName)
                            {
                                options.Add(new(activeOrg.GetOrganizationName(), NPCManager.instance.GetProfessionIcon(activeOrg.GetFamilyProfession())));
                                familiesInDropdown.Add(activeOrg);
                            }
                        }
                    }
                }
            }

            foreach (var activeOrg in NPCManager.instance.activeOrganizationDB.GetAllItems())
            {
                // The Contains check keeps families already added by the profession pass from
                // appearing twice.
                if (activeOrg.IsControlledByPlayer() && !familiesInDropdown.Contains(activeOrg))
                {
                    if ((requiredArtisanClass && activeOrg.IsArtisanFamilyBusiness())
                    || (requiredPeasantClass && activeOrg.worldOrganization.IsPeasantFamilyBusiness()))
                    {
                        options.Add(new(activeOrg.GetOrganizationName(), NPCManager.instance.GetProfessionIcon(activeOrg.GetFamilyProfession())));
                        familiesInDropdown.Add(activeOrg);
                    }
                }
            }
        }
        
        familyDropdown.AddOptions(options);
    }

    #region Owner/Manager
    public List<ZoneTenure.TenureType> tenureTypes;

    /// <summary>
    /// optionType is an index into tenureTypes. It may be -1, because IndexOf returns that for a
    /// type the zone doesn't allow, and -1 falls back to the first allowed type. Example: a socage
    /// draft in a zone allowing only fee farm and stewardry gives IndexOf -1, so fee farm is shown
    /// and stored. tenureTypes must hold at least one type.
    /// </summary>
    public void SetTenureType(int optionType, bool triggerChange)
    {
        int typeId = 0;
        if (optionType == -1)
        {
            typeId = (int)tenureTypes[0];
        }
        else
        {
            typeId = (int)tenureTypes[optionType];
        }
        // Compared before tenureData.tenureType is overwritten below, so only a real switch marks
        // the dialogue changed.
        if (!(tenureData.tenureType == typeId) && triggerChange) TriggerChange();

        // Sets the dropdown from the resolved type instead of optionType, so a -1 fallback still
        // shows the right entry. Setting it without notify keeps its listener from calling back in
        // here.
        tenureTypeDropdown.SetValueWithoutNotify(tenureTypes.IndexOf((ZoneTenure.TenureType)typeId));

        // Switching clears pending invalid money input; the fee farm and stewardry branches below
        // rewrite their fields from the stored amounts.
        negativeInputDetected = false;
        socageGO.gameObject.SetActive(false);
        feeFarmGO.gameObject.SetActive(false);
        stewardryGO.gameObject.SetActive(false);
        frankalMoinageGO.gameObject.SetActive(false);
        tenureData.tenureType = typeId;
        // Numeric ids map to panels: 0 socage, 1 fee farm, 2 stewardry, 3 frankalmoinage. The same
        // ids are checked in OnApproveButtonClick and TestForGlowElement.
        switch (typeId)
        {
            case 0:
                socageGO.gameObject.SetActive(true);

                // The no-clergy note shows when the clergy can't take a tax, except for artisan
                // families.
                noClergyEstablished.gameObject.SetActive(!ClergyManager.instance.CanPayClergyTax() && !selectedActiveOrganization.IsArtisanFamilyBusiness());
                break;
            case 1:
                SetFeeFarmFee(tenureData.seasonalFee, false);
                SetFeeFarmClergyFee(tenureData.seasonalClergyFee, false);

                feeFarmGO.gameObject.SetActive(true);
                break;
            case 2:
                SetStewardrySalary(tenureData.seasonalSalary, false);

                stewardryGO.gameObject.SetActive(true);
                break;
            case 3:
                frankalMoinageGO.gameObject.SetActive(true);
                break;
        }

        TestForGlowElement();
    }

    /// <summary>
    /// Tutorial hint for the AssignFeaf sequence, run after every type switch and on the tutorial's
    /// glow change event. It acts only when none of the zone highlight, family dropdown content or
    /// socage glows is on. If the sequence is tied to a profession other than the selected
    /// family's, it points at the family dropdown. Otherwise, with no dropdown glow on, it points
    /// at the type dropdown when socage is allowed but not chosen, or at the confirm button when
    /// socage isn't allowed.
    /// </summary>
    private void TestForGlowElement()
    {
        if (TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.AssignFeaf)
            && !TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.ZoneHighlight)
            && !TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.FeafFamilyDropdownContent)
            && !TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.FeafFealtySocage))
        {
            if(!TutorialSequenceManager.instance.IsCurrentSequenceLinkedWithProfession(NPCProfessionName.Undefined) &&
                !TutorialSequenceManager.instance.IsCurrentSequenceLinkedWithProfession(selectedActiveOrganization.GetFamilyProfession()))
            {
                TutorialSequenceManager.instance.SetGlowElement(GlowElementID.FeafFamilyDropdown, GlowSequenceID.AssignFeaf, false);
            }
            else if(!TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.FeafFamilyDropdownContent) && !TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.FeafFamilyDropdown))
            {
                if (contentZone.GetZoneAsset().allowSocage && tenureData.tenureType != 0)
                {
                    TutorialSequenceManager.instance.SetGlowElement(GlowElementID.FeafFealtyTypeDropdown, GlowSequenceID.AssignFeaf, false);
                }
                else
                {
                    if (!contentZone.GetZoneAsset().allowSocage)
                    {
                        TutorialSequenceManager.instance.SetGlowElement(GlowElementID.FeafConfirm, GlowSequenceID.AssignFeaf, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hover preview of a dropdown entry; ignored unless the family list is open and the index is
    /// in range.
    /// </summary>
    public void SetFamilyPreviewFromDropdown(int value)
    {
        if (!familyDropdownMonitor.isOpen) return; 
        if (value >= 0 && value < familyDropdown.options.Count)
        {
            //Load proper family
            familyPreview.SetFamily(familiesInDropdown[value], contentZone);
        }
    }
    /// <summary>
    /// Restores the preview to the chosen entry once the list closes, except while the dialogue
    /// itself is closing.
    /// </summary>
    public void SetFamilyPreviewOnDropdownClose()
    {
        if (!closing)
        {
            familyPreview.SetFamily(familiesInDropdown[familyDropdown.value], contentZone);
        }
    }

    /// <summary>
    /// Rebuilds every widget from the zone's state. An existing tenure is shown read-only with its
    /// seal. Otherwise the draft in tenureData is shown for the previously selected family if it is
    /// still listed, or else for the first family. All setters run with triggerChange false, so
    /// refreshing never marks the dialogue changed.
    /// </summary>
    public void Refresh()
    {
        // Title editing is switched off on every refresh; OnStartTitleEditClick turns it back on.
        zoneTitleInput.interactable = false;
        zoneName = contentZone.GetZoneName();
        zoneTitleInput.SetTextWithoutNotify(zoneName);

        LoadFamilyDropdownOptions();
        if (contentZone.GetZoneTenure() != null)
        {
            //Already Tenured
            var tenure = contentZone.GetZoneTenure();

            owner = tenure.GetOwner();
            ownerShipParentGO.gameObject.SetActive(true);

            // If the owner isn't in the rebuilt list, the previous selection stays.
            for (int i = 0; i < familiesInDropdown.Count; i++)
            {
                if (familiesInDropdown[i] == owner)
                {
                    SelectFamilyInDropdown(i);
                    break;
                }
            }

            // A non-reassignable tenure offers no cancel button.
            ownerCancelButton.gameObject.SetActive(tenure.IsReassignable());
            familyDropdown.gameObject.SetActive(false);

            // TestForTaxExemption runs after the stored type is applied, so an exempt owner
            // overrides it with frankalmoinage.
            SetTenureType(tenureTypes.IndexOf(tenure.GetTenureType()), false);
            TestForTaxExemption();

            // Every setter writes into tenureData too, so the stored tenure's values replace the
            // draft.
            SetSocageValue(tenure.GetSocagePercentage(), false);
            SetSocageClergyValue(tenure.GetSocageClergyPercentage(), false);

            SetFeeFarmFee(tenure.GetFeefarmSeasonalFee(), false);
            SetFeeFarmClergyFee(tenure.GetFeefarmSeasonalClergyFee(), false);

            SetStewardrySalary(tenure.GetSewardrySeasonalSalary(), false);

            approveButton.gameObject.SetActive(false);

            sealImage.gameObject.SetActive(true);
        }
        else
        {
            //Is not owned yet
            if (familiesInDropdown.Count == 0)
            {
                ToggleZeroFamilyMode(true);
            }
            else
            {
                ToggleZeroFamilyMode(false);
                sealImage.gameObject.SetActive(false);

                // The family is selected before the type and socage setters because those read
                // selectedActiveOrganization.
                if (selectedActiveOrganization != null && familiesInDropdown.Contains(selectedActiveOrganization))
                    SelectFamilyInDropdown(familiesInDropdown.IndexOf(selectedActiveOrganization));
                else
                    SelectFamilyInDropdown(0);



                SetTenureType(tenureTypes.IndexOf((ZoneTenure.TenureType)tenureData.tenureType), false);
                TestForTaxExemption();

                SetSocageValue(tenureData.socagePercentage, false);
                SetSocageClergyValue(tenureData.socageClergyPercentage, false);

                SetFeeFarmFee(tenureData.seasonalFee, false);
                SetFeeFarmClergyFee(tenureData.seasonalClergyFee, false);

                SetStewardrySalary(tenureData.seasonalSalary, false);
            }

        }

        playerNameLabel.text = PlayerManager.instance.GetRulingPlayerFullName();
    }
    /// <summary>
    /// Forces the tax-exempt frankalmoinage type and locks the type dropdown when the zone was
    /// owned by the ruler or the clergy at Init; otherwise it unlocks the dropdown. If the zone
    /// doesn't allow frankalmoinage, IndexOf gives -1 and SetTenureType falls back to the first
    /// allowed type. The game-over check comes last, so it wins over the unlock.
    /// </summary>
    private void TestForTaxExemption()
    {
        if (isOwnedByPlayer)
        {
            SetTenureType(tenureTypes.IndexOf(ZoneTenure.TenureType.frankalmoinage), false);
            tenureTypeDropdown.interactable = false;
            taxExemptionFlavor.text = LocalizationManager.GetUIText("UIZoneTenure_TaxesExemption");
        }
        else if (isOwnedByClergy)
        {
            SetTenureType(tenureTypes.IndexOf(ZoneTenure.TenureType.frankalmoinage), false);
            tenureTypeDropdown.interactable = false;
            taxExemptionFlavor.text = LocalizationManager.GetUIText("UIZoneTenure_TaxesExemptionClergy");
        }
        else
        {
            tenureTypeDropdown.interactable = true;
            taxExemptionFlavor.text = LocalizationManager.GetUIText("UIZoneTenure_frankalmoinageFlavor2");
        }

        if (GameManager.instance.IsGameOver())
        {
            tenureTypeDropdown.interactable = false;
        }
    }
    /// <summary>
    /// value is a fraction, 0.3 for 30%. The slider spans 0 to 75%, so it gets value / 0.75, and
    /// 30% puts it at 0.4. Artisan families pay at least 10%.
    /// </summary>
    private void SetSocageValue(float value, bool triggerChange)
    {
        if (selectedActiveOrganization.IsArtisanFamilyBusiness())
        {
            value = Mathf.Max(value, .1f);
        }
        tenureData.socagePercentage = value;
        int valueAsInt = Mathf.RoundToInt(tenureData.socagePercentage * 100);
        socageSlider.SetValueWithoutNotify(value / .75f);
        socageMainLabel.text = valueAsInt.ToString() + " " + LocalizationManager.GetUIText("UIZoneTenure_socageMainLabelFlavor");
        // On a user edit, the clergy share is pulled into range so ruler plus clergy stays between
        // 10 and 75 percent. Example: ruler 60 with clergy 30 moves clergy to 15, and ruler 5 with
        // clergy 0 moves clergy to 5. The nested call passes false, so the two setters don't
        // bounce between each other.
        if (triggerChange)
        {
            var clergyValue = Mathf.RoundToInt(socageClergySlider.value * 75);
            if (clergyValue > 75 - valueAsInt)
            {
                SetSocageClergyValue((75 - valueAsInt) / 100f, false);
            }
            else if (clergyValue < 10 - valueAsInt)
            {
                SetSocageClergyValue((10 - valueAsInt) / 100f, false);
            }
            TriggerChange();
        }
    }
    /// <summary>
    /// Mirror of SetSocageValue for the clergy share, without the artisan floor. On a user edit it
    /// moves the ruler share to keep the total within 10 to 75 percent.
    /// </summary>
    private void SetSocageClergyValue(float value, bool triggerChange)
    {
        tenureData.socageClergyPercentage = value;
        int valueAsInt = Mathf.RoundToInt(tenureData.socageClergyPercentage * 100);
        socageClergySlider.SetValueWithoutNotify(value / .75f);
        socageClergyMainLabel.text = valueAsInt.ToString() + " " + LocalizationManager.GetUIText("UIZoneTenure_socageClergyMainLabelFlavor");
        if (triggerChange)
        {
            var regularValue = Mathf.RoundToInt(socageSlider.value * 75);
            if (regularValue > 75 - valueAsInt)
            {
                SetSocageValue((75 - valueAsInt) / 100f, false);
            }
            else if (regularValue < 10 - valueAsInt)
            {
                SetSocageValue((10 - valueAsInt) / 100f, false);
            }
            TriggerChange();
        }
    }

    /// <summary>
    /// Fee still due this season: the daily fee times the remaining days, rounded and clamped to
    /// 0..seasonalFee. With 1000 per season over 10 days and 4 days left, the result is 400.
    /// </summary>
    public int GetPredictedFeeRuler()
    {
        return Mathf.Clamp(Mathf.RoundToInt(tenureData.dailyFee * WorldTime.GetRemainingDaysOfSeason(GameManager.instance.GetWorldTime())), 0, tenureData.seasonalFee);
    }
    /// <summary>
    /// Same calculation for the clergy fee.
    /// </summary>
    public int GetPredictedFeeClergy()
    {
        return Mathf.Clamp(Mathf.RoundToInt(tenureData.dailyClergyFee * WorldTime.GetRemainingDaysOfSeason(GameManager.instance.GetWorldTime())), 0, tenureData.seasonalClergyFee);
    }

    /// <summary>
    /// fee is a copper total, and GetMoneyDistribution splits it into the gold, silver and copper
    /// fields. The fields are written without notify so the input listeners don't reparse the text
    /// just set. The rest-of-season tooltip is updated from the new daily rate.
    /// </summary>
    private void SetFeeFarmFee(int fee, bool triggerChange)
    {
        negativeInputDetected = false;
        var money = Utils.GetMoneyDistribution(fee);
        tenureData.seasonalFee = fee;
        tenureData.dailyFee = fee / (float)WorldTime.GetSeasonLengthInDays();
        feeFarmGoldInput.SetTextWithoutNotify(money.gold.ToString());
        feeFarmSilverInput.SetTextWithoutNotify(money.silver.ToString());
        feeFarmCopperInput.SetTextWithoutNotify(money.copper.ToString());
        restOfSeasonRuler.SetAmountValue(GetPredictedFeeRuler());
        if (triggerChange) TriggerChange();
    }
    private void SetFeeFarmClergyFee(int fee, bool triggerChange)
    {
        negativeInputDetected = false;
        var money = Utils.GetMoneyDistribution(fee);
        tenureData.seasonalClergyFee = fee;
        tenureData.dailyClergyFee = fee / (float)WorldTime.GetSeasonLengthInDays();
        feeFarmClergyGoldInput.SetTextWithoutNotify(money.gold.ToString());
        feeFarmClergySilverInput.SetTextWithoutNotify(money.silver.ToString());
        feeFarmClergyCopperInput.SetTextWithoutNotify(money.copper.ToString());
        restOfSeasonClergy.SetAmountValue(GetPredictedFeeClergy());
        if (triggerChange) TriggerChange();
    }
    /// <summary>
    /// Same as SetFeeFarmFee, but for the stewardry salary, which has no rest-of-season tooltip.
    /// </summary>
    private void SetStewardrySalary(int salary, bool triggerChange)
    {
        negativeInputDetected = false;
        var money = Utils.GetMoneyDistribution(salary);
        tenureData.seasonalSalary = salary;
        tenureData.dailySalary = salary / (float)WorldTime.GetSeasonLengthInDays();
        stewardryGoldInput.SetTextWithoutNotify(money.gold.ToString());
        stewardrySilverInput.SetTextWithoutNotify(money.silver.ToString());
        stewardryCopperInput.SetTextWithoutNotify(money.copper.ToString());
        if (triggerChange) TriggerChange();
    }
    #endregion
    #region OnClicks
    /// <summary>
    /// Unlocks the title field and swaps the edit button for the confirm button.
    /// </summary>
    public void OnStartTitleEditClick()
    {
        zoneTitleInput.interactable = true;
        zoneTitleInput.Select();
        startTitleEdit.gameObject.SetActive(false);
        confirmTitleEdit.gameObject.SetActive(true);
    }
    /// <summary>
    /// Renames the zone at once; the rename doesn't go through approval or the changed flag.
    /// </summary>
    public void OnConfirmTitleEditClick()
    {
        zoneName = zoneTitleInput.text;
        zoneTitleInput.interactable = false;
        startTitleEdit.gameObject.SetActive(true);
        confirmTitleEdit.gameObject.SetActive(false);
        contentZone.SetName(zoneName);
    }

    /// <summary>
    /// Both familyDropdown's value listener and Refresh land here, and option must be a valid index
    /// into familiesInDropdown. SetValueWithoutNotify keeps the call from re-entering through the
    /// listener. The closing tax-exemption check may force and lock the type.
    /// </summary>
    public void SelectFamilyInDropdown(int option)
    {
        selectedActiveOrganization = familiesInDropdown[option];
        familyDropdown.SetValueWithoutNotify(option);
        familyPreview.SetFamily(selectedActiveOrganization, contentZone);

        socageClergySubGO.gameObject.SetActive(true);
        feeFarmClergySubGO.gameObject.SetActive(true);
        clergyTaxHeadline.gameObject.SetActive(true);

        TestForTaxExemption();
    }

    /// <summary>
    /// Snaps the slider to whole percents: position 0.4 gives 30, stored as 0.30.
    /// </summary>
    public void OnSocageValueChangedAction(float val)
    {
        int valueAsInt = Mathf.RoundToInt((val * 75));
        SetSocageValue(valueAsInt / 100f, true);
    }
    public void OnSocageClergyValueChangedAction(float val)
    {
        int valueAsInt = Mathf.RoundToInt((val * 75));
        SetSocageClergyValue(valueAsInt / 100f, true);
    }

    /// <summary>
    /// Shared by all three fee farm fields; it reads all three texts, not just val. An empty,
    /// unparsable or negative gold or silver field focuses that field, sets the flag and returns,
    /// leaving the stored fee unchanged.
    /// </summary>
    public void OnFeeFarmInputValueChanged(string val)
    {
        string goldStr = feeFarmGoldInput.text;
        string silverStr = feeFarmSilverInput.text;
        string copperStr = feeFarmCopperInput.text;
        int gold = 0;
        int silver = 0;
        int copper = 0;

        if (!int.TryParse(goldStr, out gold) || gold < 0)
        {
            feeFarmGoldInput.Select();
            negativeInputDetected = true;
            return;
        }
        if (!int.TryParse(silverStr, out silver) || silver < 0)
        {
            feeFarmSilverInput.Select();
            negativeInputDetected = true;
            return;
        }
        // An unparsable or negative copper field, or an all-zero amount, stores a fee of 0. The flag
        // stays set so that zero can't be approved.
        if (!int.TryParse(copperStr, out copper) || copper < 0 || (gold <= 0 && silver <= 0 && copper <= 0))
        {
            feeFarmCopperInput.Select();
            SetFeeFarmFee(0, true);
            // Set after SetFeeFarmFee, which clears the flag, so the zero fee stays unapprovable.
            negativeInputDetected = true;
            return;
        }

        // Totals over the limit are replaced by 99999 gold with no silver or copper.
        if (Utils.GetGoldAsCopperUnsigned(gold) + Utils.GetSilverAsCopper(silver) + copper > 999990000)
        {
            gold = 99999;
            silver = 0;
            copper = 0;
        }
        negativeInputDetected = false;

        SetFeeFarmFee(Utils.GetGoldAsCopper(gold) + Utils.GetSilverAsCopper(silver) + copper, true);
    }

    /// <summary>
    /// Same checks, zero handling and cap as OnFeeFarmInputValueChanged, applied to the clergy fee
    /// fields.
    /// </summary>
    public void OnFeeFarmClergyInputValueChanged(string val)
    {
        string goldStr = feeFarmClergyGoldInput.text;
        string silverStr = feeFarmClergySilverInput.text;
        string copperStr = feeFarmClergyCopperInput.text;
        int gold = 0;
        int silver = 0;
        int copper = 0;

        if (!int.TryParse(goldStr, out gold) || gold < 0)
        {
            feeFarmClergyGoldInput.Select();
            negativeInputDetected = true;
            return;
        }
        if (!int.TryParse(silverStr, out silver) || silver < 0)
        {
            feeFarmClergySilverInput.Select();
            negativeInputDetected = true;
            return;
        }
        if (!int.TryParse(copperStr, out copper) || copper < 0 || (gold <= 0 && silver <= 0 && copper <= 0))
        {
            feeFarmClergyCopperInput.Select();
            SetFeeFarmClergyFee(0, true);
            negativeInputDetected = true;
            return;
        }

        if (Utils.GetGoldAsCopperUnsigned(gold) + Utils.GetSilverAsCopper(silver) + copper > 999990000)
        {
            gold = 99999;
            silver = 0;
            copper = 0;
        }
        negativeInputDetected = false;

        SetFeeFarmClergyFee(Utils.GetGoldAsCopper(gold) + Utils.GetSilverAsCopper(silver) + copper, true);
    }

    /// <summary>
    /// Same checks, zero handling and cap as the fee farm handler, applied to the stewardry salary.
    /// </summary>
    public void OnStewardryInputValueChanged(string val)
    {
        string goldStr = stewardryGoldInput.text;
        string silverStr = stewardrySilverInput.text;
        string copperStr = stewardryCopperInput.text;
        int gold = 0;
        int silver = 0;
        int copper = 0;

        if (!int.TryParse(goldStr, out gold) || gold < 0)
        {
            stewardryGoldInput.Select();
            negativeInputDetected = true;
            return;
        }
        if (!int.TryParse(silverStr, out silver) || silver < 0)
        {
            stewardrySilverInput.Select();
            negativeInputDetected = true;
            return;
        }
        if (!int.TryParse(copperStr, out copper) || copper < 0 || (gold <= 0 && silver <= 0 && copper <= 0))
        {
            stewardryCopperInput.Select();
            SetStewardrySalary(0, true);
            negativeInputDetected = true;
            return;
        }

        if (Utils.GetGoldAsCopperUnsigned(gold) + Utils.GetSilverAsCopper(silver) + copper > 999990000)
        {
            gold = 99999;
            silver = 0;
            copper = 0;
        }

        negativeInputDetected = false;

        SetStewardrySalary(Utils.GetGoldAsCopper(gold) + Utils.GetSilverAsCopper(silver) + copper, true);
    }

    /// <summary>
    /// true hides the ownership, terms and signature widgets and shows the no-families label. false
    /// shows every tenure panel again, so SetTenureType must run afterwards to leave only the
    /// chosen type's panel visible, as Refresh does.
    /// </summary>
    public void ToggleZeroFamilyMode(bool hideContent)
    {
        noFamiliesLabel.gameObject.SetActive(hideContent);
        ownerShipParentGO.SetActive(!hideContent);
        tenureTypeRow.SetActive(!hideContent);
        socageGO.SetActive(!hideContent);
        feeFarmGO.SetActive(!hideContent);
        stewardryGO.SetActive(!hideContent);
        frankalMoinageGO.SetActive(!hideContent);

        agreementClaim.SetActive(!hideContent);
        epilogue.SetActive(!hideContent);
        playerNameLabel.gameObject.SetActive(!hideContent);
        approveButton.gameObject.SetActive(!hideContent);
        sealImage.gameObject.SetActive(!hideContent);
    }

    /// <summary>
    /// Removes the zone's tenure right away and reopens the family dropdown and approve button. It
    /// doesn't set changed, so closing right after needs no confirmation. The draft tenureData
    /// still holds the values last loaded into the widgets.
    /// </summary>
    public void OnOwnerCancelClickAction()
    {
        contentZone.SetTenure(null);
        sealImage.SetActive(false);
        approveButton.gameObject.SetActive(true);
        ownerCancelButton.gameObject.SetActive(false);
        familyDropdown.gameObject.SetActive(true);
        familyPreview.SetFamily(selectedActiveOrganization, contentZone);
    }
    #endregion



    /// <summary>
    /// Marks unsaved edits: hides the seal and shows approve until OnApproveButtonClick clears the
    /// flag.
    /// </summary>
    private void TriggerChange()
    {
        changed = true;
        sealImage.SetActive(false);
        approveButton.gameObject.SetActive(true);
    }
    /// <summary>
    /// Blocked while a money field is invalid; it then focuses the copper field of the active fee
    /// farm or stewardry panel. Otherwise it builds a ZoneTenure from the draft and the selected
    /// family, hands it to the zone, and shows the sealed, read-only state.
    /// </summary>
    public void OnApproveButtonClick()
    {
        if (negativeInputDetected)
        {
            if (tenureData.tenureType == 1)
            {
                feeFarmCopperInput.Select();
            }
            else if (tenureData.tenureType == 2)
            {
                stewardryCopperInput.Select();
            }
            return;
        }
        
        changed = false;

        SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.Notify_TenureConfirmed);
        contentZone.SetTenure(new ZoneTenure(tenureData, selectedActiveOrganization));

        sealImage.SetActive(true);
        ownerCancelButton.gameObject.SetActive(true);
        familyDropdown.gameObject.SetActive(false);
        approveButton.gameObject.SetActive(false);
        familyPreview.SetFamily(selectedActiveOrganization, contentZone);

        // Ends the tutorial glow once a tenure is assigned during AssignFeaf.
        if(TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.AssignFeaf))
        {
            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.Undefined, GlowSequenceID.Undefined, false);
        }

        // The FeafsAssigned stat counts each zone once, however often the zone is reassigned.
        if (!contentZone.hasBeenAssignedOnce)
        {
            contentZone.hasBeenAssignedOnce = true;
            Achievements.AchievementConnectionManager.instance.ChangeIntStat(Achievements.StatAPIName.FeafsAssigned);
        }
    }

    /// <summary>
    /// Target of the unsaved-changes confirmation. It sets changesAborted so Close accepts, then
    /// asks the UI manager to close this dialogue.
    /// </summary>
    public void ClosingUnsavedTenureConfirmed()
    {
        changesAborted = true;
        UIManager.instance.CloseUIDialogue(this);
    }

    public Zone GetZone()
    {
        return contentZone;
    }
}

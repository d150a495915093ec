/*
 * Presents one ActiveNPC on screen through its child components: the sprite animation, shadow,
 * speech bubble, reading book, hit flash and selection highlight. It also builds the multi-line
 * hover tooltip from the NPC's organization, skills, age, pregnancy or adoption countdowns and
 * current AI activity. The visual offset is the sum of a riding offset and a combat-animation
 * offset, and each setter reapplies both. On destruction it clears the player's highlight if that
 * highlight points at this object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class VisualNPC : MonoBehaviour, ISelectable
{
    public ActiveNPC activeNPC;

    public SelectionHighlight selectionHighlight;
    public BoxCollider2D boxCollider;
    public NPCShadow npcShadow;
    public SpeechBubble speechBubble;
    public Light2D light2D;
    public ReadingBook readingBook;

    [SerializeField] public SpritesheetAnimator npcAnimator;

    public DebugGUI debugGUI;
    [SerializeField] public Transform npcTranslationTransform;
    public AudioPlayer audioPlayer;
    public ProgressBar progressBar;

    /// <summary>
    /// Handle of the latest hit coroutine, kept so StopHitAnimation can cancel it.
    /// </summary>
    Coroutine hitAnimation;
    /// <summary>
    /// Both offsets start at zero and are added together in UpdateVisualPosition.
    /// </summary>
    Vector3 mountedOffset = new Vector3();
    Vector3 combatAnimationTransformOffest = new Vector3();

    /// <summary>
    /// Body and book share sorting order 13 while the shadow uses 12, so the shadow draws beneath
    /// the NPC's sprites.
    /// </summary>
    void Awake()
    {
        npcAnimator.spriteRenderer.sortingOrder = 13;
        readingBook.spriteRenderer.sortingOrder = 13;
        npcShadow.spriteRenderer.sortingOrder = 12;
    }

    private void Start()
    {
        selectionHighlight.SetTargetSize(new Vector2(1, 1));
        speechBubble.SetupSpeechBubble();
    }

    /// <summary>
    /// Lines are joined with \r\n in a fixed order: the titled full name, organization details when
    /// there is an active organization, age group, the pregnancy and adoption countdowns, and
    /// finally the current activity. It reads activeNPC.worldNPC without a null check, so it needs
    /// a world-linked NPC.
    /// </summary>
    public string GetUIDetailText()
    {
        string UIDetailText = "";

        ActiveOrganization activeOrganization = activeNPC.GetActiveOrganization();

        NPCAgeGroup npcAge = activeNPC.baseNPC.ageGroup;
        bool isPregnant = activeNPC.isPregnant;
        bool isAdopting = activeNPC.isAdopting;
        uint adoptionTimeLeft = activeNPC.hoursTillAdoption;
        uint birthTimeLeft = activeNPC.hoursTillBirth;
        WorldNPC npcPartner = activeNPC.worldNPC.GetPartner();
        AIAgent AIAgent = activeNPC.AIAgent;

        UIDetailText += activeNPC.baseNPC.GetFullNameWithTitle();

        if (activeOrganization != null)
        {
            OrganizationType organizationType = activeOrganization.GetOrganizationType();
            OrganizationOwner organizationOwner = activeOrganization.GetOrganizationOwner();

            UIDetailText += "\r\n" + LocalizationManager.GetDisplayName(organizationType);

            if (organizationType == OrganizationType.Clergy)
            {
                WorkGroupHierarchyType clergyHierarchy = activeNPC.baseNPC.GetWorkGroupHierarchyType();

                UIDetailText += "\r\n" + LocalizationManager.GetDisplayName(clergyHierarchy);

                if (clergyHierarchy == WorkGroupHierarchyType.Novice)
                {
                    // An acquired skill shows 100 %; otherwise the progress value is multiplied by
                    // 100 and rounded, so progress of 0.456 shows as 46 %.
                    int readingMasteryPercentage = Mathf.RoundToInt(100 * (activeNPC.worldNPC.aquiredSkills.Contains(Skills.SkillName.Reading) ? 1f : activeNPC.worldNPC.GetSkillProgressValue(Skills.SkillName.Reading)));
                    int writingMasteryPercentage = Mathf.RoundToInt(100 * (activeNPC.worldNPC.aquiredSkills.Contains(Skills.SkillName.Writing) ? 1f : activeNPC.worldNPC.GetSkillProgressValue(Skills.SkillName.Writing)));
                    int consecrationMasteryPercentage = Mathf.RoundToInt(100 * (activeNPC.worldNPC.aquiredSkills.Contains(Skills.SkillName.Consecration) ? 1f : activeNPC.worldNPC.GetSkillProgressValue(Skills.SkillName.Consecration)));

                    UIDetailText += "\r\n" + LocalizationManager.GetDisplayName(Skills.SkillName.Reading) + " " + readingMasteryPercentage.ToString() + "%";
                    UIDetailText += "\r\n" + LocalizationManager.GetDisplayName(Skills.SkillName.Writing) + " " + writingMasteryPercentage.ToString() + "%";
                    UIDetailText += "\r\n" + LocalizationManager.GetDisplayName(Skills.SkillName.Consecration) + " " + consecrationMasteryPercentage.ToString() + "%";
                }
            }

            if (organizationType == OrganizationType.Demesne && activeNPC.GetAssignedWorkGroupName() == WorkGroupName.Soldiers)
            {
                // Soldiers show mastery of the skill tied to the item in the right hand,
                // defaulting to FistFighting when that slot is empty.
                Skills.SkillName securityKeySkill = Skills.SkillName.FistFighting;
                if (activeNPC.baseNPC.equipments.TryGetValue(EquipmentSlot.RightHand, out Equipment equipment))
                {
                    if (equipment != null)
                    {
                        securityKeySkill = equipment.GetAssociatedSkill();
                    }
                }

                int masteryPercentage = Mathf.RoundToInt(100 * (activeNPC.worldNPC.aquiredSkills.Contains(securityKeySkill) ? 1f : activeNPC.worldNPC.GetSkillProgressValue(securityKeySkill)));
                UIDetailText += "\r\n" + LocalizationManager.GetDisplayName(securityKeySkill) + " " + masteryPercentage.ToString() + "%";
            }

            if (organizationOwner == OrganizationOwner.Self)
            {
                UIDetailText += "\r\n" + LocalizationManager.GetUIText("UI_Visitor");
            }

            if (activeNPC.GetAssignedWorkGroup() != null)
            {
                // Only the Military and Servant categories add a line with the category name.
                if (activeNPC.GetAssignedWorkGroup().GetWorkGroupCategory() == WorkGroupCategory.Military || activeNPC.GetAssignedWorkGroup().GetWorkGroupCategory() == WorkGroupCategory.Servant)
                {
                    UIDetailText += "\r\n" + LocalizationManager.GetDisplayName(activeNPC.GetAssignedWorkGroup().GetWorkGroupCategory());
                }
            }

            if (organizationType == OrganizationType.FamilyBusiness)
            {
                if (activeOrganization.GetFamilyProfession() != NPCProfessionName.Undefined)
                {
                    UIDetailText += "\r\n" + LocalizationManager.GetUIText("UI_NPCTooltip_profession") + ": " + LocalizationManager.GetDisplayName(activeOrganization.GetFamilyProfession());
                }

                // The zone count is shown only for non-clergy family businesses owned by the
                // settlement.
                if (!activeOrganization.baseOrganization.IsClergyOrganization() && activeOrganization.organizationOwner == OrganizationOwner.Settlement)
                {
                    UIDetailText += "\r\n" + LocalizationManager.GetUIText("UI_NPCTooltip_AssignedZones") + ": " + activeOrganization.GetOwnedZones().Count.ToString();
                }
            }
            else if (organizationType == OrganizationType.NobleHouse)
            {
                List<Zone> ownedZones = activeOrganization.GetOwnedZones();
                // Only the first owned zone is named.
                if (ownedZones.Count > 0)
                {
                    UIDetailText += "\r\n" + LocalizationManager.GetUIText("UI_currentlyHosted") + ": " + ownedZones[0].GetZoneName();
                }
            }
            else if (organizationType == OrganizationType.Clergy || organizationType == OrganizationType.Demesne)
            {
                UIDetailText += "\r\n" + LocalizationManager.GetDisplayName(activeNPC.GetAssignedWorkGroupName());
            }

            if (activeNPC.baseNPC.IsImportantPerson() && activeNPC.baseNPC.GetImportantPersonType() != ImportantPersonType.Ruler)
            {
                UIDetailText += "\r\n" + LocalizationManager.GetDisplayName(activeNPC.baseNPC.GetImportantPersonType());
            }
        }

        UIDetailText += "\r\n" + LocalizationManager.GetDisplayName(npcAge);

        if (isPregnant)
        {
            // Hours are divided by 24 and formatted with one decimal under en-US culture, so 36
            // hours shows as 1.5 with a dot regardless of the player's locale.
            UIDetailText += "\r\n" + LocalizationManager.GetUIText("UI_NPCTooltip_Pregnant1") + ": " + ((float)Mathf.Max(birthTimeLeft, 0) / 24f).ToString("F1", CultureInfo.CreateSpecificCulture("en-US")) 
                + " " + LocalizationManager.GetUIText("UI_NPCTooltip_Pregnant2");
        }

        // The countdown appears when either this NPC or its partner is adopting; this NPC's own
        // timer is used whenever it is adopting itself.
        if (isAdopting || (npcPartner != null && npcPartner.activeNPC != null && npcPartner.activeNPC.isAdopting))
        {
            float numDays = 0;

            if(isAdopting)
            {
                numDays = (float)Mathf.Max(adoptionTimeLeft, 0) / 24f;
            }
            else
            {
                numDays = (float)Mathf.Max(npcPartner.activeNPC.hoursTillAdoption, 0) / 24f;
            }
            UIDetailText += "\r\n" + LocalizationManager.GetUIText("UI_NPCTooltip_Adopting1") + ": " + numDays.ToString("F1", CultureInfo.CreateSpecificCulture("en-US"))
                + " " + LocalizationManager.GetUIText("UI_NPCTooltip_Adopting2");
        }

        // A null plan step shows the AC_NULL gerund; a plan step without an activity adds no line.
        if (AIAgent.CAPlanStep == null)
        {
            UIDetailText += "\r\n" + LocalizationManager.GetActivityGerund("AC_NULL");
        }
        else if (AIAgent.CAPlanStep.activity != null)
        {
            UIDetailText += "\r\n" + AIAgent.CAPlanStep.activity.GetActivityGerund();
        }

        return UIDetailText;
    }

    public void ToggleHighlight(bool val)
    {
        if (val && !IsHighlighted())
        {
            selectionHighlight.HighlightOn(false);
        }
        else
        {
            selectionHighlight.HighlightOff();
        }
    }

    public bool IsHighlighted()
    {
        return selectionHighlight.IsHighlighted();
    }

    public void SetAnimationClips(Dictionary<string, SpritesheetAnimation> animationClips, int orderInLayer)
    {
        npcAnimator.SetAnimationClips(animationClips, orderInLayer);
    }

    public void ToggleShadows(bool val)
    {
        npcShadow.gameObject.SetActive(val);
    }

    public void RotateVisuals(Quaternion quaternion)
    {
        npcAnimator.transform.rotation = quaternion;
    }

    public void SetSpeechBubble(Sprite icon)
    {
        // Passes a fixed duration of 20 × 60 = 1200 to OpenForATime.
        speechBubble.OpenForATime(20f * 60, icon);
    }

    public void OpenSpeechBubbleForTime()
    {
    }

    public void OpenSpeechBubbleForTime(float time, Sprite icon)
    {
        speechBubble.OpenForATime(time, icon);
    }

    public void ToggleReadingBook(bool val, int rotation)
    {
        // The rotation is used only when switching the book on.
        if (val)
        {
            readingBook.ToggleOnReading(rotation);
        }
        else
        {
            readingBook.ToggleOffReading();
        }
    }

    public void StopHitAnimation()
    {
        
        if (hitAnimation != null)
        {
            StopCoroutine(hitAnimation);
        }
    }

    public void StartHitAnimation(float damage)
    {
        
        // Skipped on an inactive GameObject because Unity cannot start coroutines there. A new
        // call overwrites the stored handle, so StopHitAnimation can stop only the latest one. The
        // boolean argument tells the animation whether the hit did zero damage.
        if (gameObject.activeSelf)
        {
            hitAnimation = StartCoroutine(VisualUtils.HitAnimation(damage == 0, npcAnimator.spriteRenderer));
        }
    }

    private void OnDestroy()
    {
        // Clears PlayerManager's highlighted object only when it is still this NPC, so the player
        // is not left holding a destroyed selectable.
        if (PlayerManager.instance.GetHighlightedObject() == (ISelectable)this)
        {
            PlayerManager.instance.SetHighlightedObject(null);
        }
    }

    /// <summary>
    /// Pixel constants are divided by 32 to get world units, so an 8-pixel offset becomes 0.25.
    /// Facing right shifts x negative, facing left shifts it positive, and any other direction
    /// keeps x at zero.
    /// </summary>
    public void SetMountedPositionOffset(Utils.FacingDirection facingDirection)
    {
        float xOffset = 0;
        if (facingDirection == Utils.FacingDirection.R90_Right)
        {
            xOffset = -BaseAnimalSubFactory.riderSidewaysXOffsetInPixels / 32f;
        }
        else if (facingDirection == Utils.FacingDirection.R270_Left)
        {
            xOffset = BaseAnimalSubFactory.riderSidewaysXOffsetInPixels / 32f;
        }

        mountedOffset = new Vector3(xOffset, BaseAnimalSubFactory.riderYOffsetInPixels / 32f, -0.001f);
        UpdateVisualPosition();
    }

    public void SetNormalPositionOffset()
    {
        mountedOffset = Vector3.zero;
        UpdateVisualPosition();
    }

    private void UpdateVisualPosition()
    {
        // The mounted and combat offsets add, so a combat offset applied while riding sits on top
        // of the riding offset.
        npcTranslationTransform.transform.localPosition = mountedOffset + combatAnimationTransformOffest;
    }

    public void SetStateWithFrameAndCounter(string stateName, int keyFrame, float frameTimeCounter)
    {
        npcAnimator.SetStateWithFrameAndCounter(stateName, keyFrame, frameTimeCounter);
    }

    public void SetTransformCombatAnimationOffset(Vector3 offset)
    {
        combatAnimationTransformOffest = offset;
        UpdateVisualPosition();
    }
}

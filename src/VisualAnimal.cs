/*
 * Presents one ActiveAnimal in the scene: selection highlight, tooltip text, speech bubble,
 * sounds, and hit and jump effects that run as coroutines. Movement effects do not touch the root
 * transform. Instead they write offsets that UpdateVisualPosition adds onto
 * animalTranslationTransform's local position, so a combat offset and a jump offset can act at the
 * same time. Awake fixes the draw order and the default highlight size, and UpdateHighlightSize
 * can later set the size from the animal's asset.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class VisualAnimal : MonoBehaviour, ISelectable
{
    public ActiveAnimal activeAnimal;
    [SerializeField] public SpeechBubble speechBubble;
    [SerializeField] public SpritesheetAnimator animator;
    public SelectionHighlight selectionHighlight;
    public AnimalShadow shadow;
    public DebugGUI debugGUI;

    public AudioPlayer audioPlayer;

    [SerializeField] public Transform animalTranslationTransform;
    private Coroutine hitAnimation;
    private Coroutine jumpRoutine;

    private Vector3 combatAnimationTransformOffset, jumpAnimationTransformOffset, jumpAnimationScale;

    private void Awake()
    {
        // The shadow gets a lower sortingOrder than the body sprite, so where the two share a
        // sorting layer the shadow draws underneath.
        animator.spriteRenderer.sortingOrder = 13;
        shadow.spriteRenderer.sortingOrder = 12;
        selectionHighlight.SetTargetSize(new Vector2(1f, 1f)); // IT IS NOT SOME RANDOM NUMBER. IT HAS TO BE FIXED TO (1,1) WITH THE CURRENT AVAILABLE ASSETS.
    }

    private void Start()
    {
        speechBubble.SetupSpeechBubble();
    }

    public void ToggleHighlight(bool val)
    {
        // The bubble and sound fire only when the highlight goes from off to on, so repeated calls
        // do not replay them.
        if (val && !IsHighlighted())
        {
            if (this.activeAnimal.GetAnimalAsset().isPet)
            {
                speechBubble.OpenForATime(1200, NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.InteractionPositiveExtreme));
            }
            this.selectionHighlight.HighlightOn(false);

            SoundManager.instance.sfxSoundGroup.PlayClip(activeAnimal.GetAnimalAsset().randomSound, null);
        }
        else
        {
            this.selectionHighlight.HighlightOff();
        }
    }

    public string GetUIDetailText()
    {
        // Builds a multi-line tooltip joined with \r\n: name, gender and age band, then owner and
        // pregnancy lines when an organization owns the animal.
        string result = LocalizationManager.GetDisplayName(this.activeAnimal.animalName);
        
        if(this.activeAnimal.baseAnimal.gender == Gender.Female)
        {
            result += "\r\n" + LocalizationManager.GetUIText("UI_Gender_FemaleAnimal");
        }
        else if(this.activeAnimal.baseAnimal.gender == Gender.Male)
        {
            result += "\r\n" + LocalizationManager.GetUIText("UI_Gender_MaleAnimal");
        }

        // Age bands: below ageAdultThresholdInSeasons is young, below
        // ageOnlySoldForButcheringInSeasons is adult, and anything older is old. With thresholds 4
        // and 12, an animal of 6 seasons shows as adult.
        if(this.activeAnimal.GetAgeInSeasons() < this.activeAnimal.GetAnimalAsset().ageAdultThresholdInSeasons)
        {
            result += "\r\n" + LocalizationManager.GetUIText("UI_AgeGroup_YoungAnimal");
        }
        else if(this.activeAnimal.GetAgeInSeasons() < this.activeAnimal.GetAnimalAsset().ageOnlySoldForButcheringInSeasons)
        {
            result += "\r\n" + LocalizationManager.GetUIText("UI_AgeGroup_AdultAnimal");
        }
        else
        {
            result += "\r\n" + LocalizationManager.GetUIText("UI_AgeGroup_OldAnimal");
        }

        if (this.activeAnimal.ActiveOrganization != null)
        {
            result += "\r\n" + LocalizationManager.GetUIText("UI_Tooltip_Family_Owner") + " " + this.activeAnimal.ActiveOrganization.GetOrganizationName();

            // Egg layers get no birth countdown.
            if(this.activeAnimal.IsPregnant() && !this.activeAnimal.GetAnimalAsset().layEggs)
            {
                // Hours are clamped at 0 and shown as days with one decimal, formatted in en-US so
                // the separator is a dot; 36 hours reads as 1.5.
                float daysUntilBirth = Mathf.Max(this.activeAnimal.hoursTillBirth, 0f) / 24f;
                result += "\r\n" + LocalizationManager.GetUIText("UI_NPCTooltip_Pregnant1") + ": " + daysUntilBirth.ToString("F1", System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) + " " + LocalizationManager.GetUIText("UI_NPCTooltip_Pregnant2");
            }
        }

        return result;
    }

    public bool IsHighlighted()
    {
        return this.selectionHighlight.IsHighlighted();
    }

    public void StopHitAnimation()
    {
        if (this.hitAnimation != null)
        {
            StopCoroutine(this.hitAnimation);
        }
    }

    public void StartHitAnimation(float damage)
    {
        // StartCoroutine cannot run on an inactive GameObject, so the effect is skipped in that
        // case. A damage of exactly 0 is passed to VisualUtils.HitAnimation as a flag.
        if (this.gameObject.activeSelf)
        {
            this.hitAnimation = StartCoroutine(VisualUtils.HitAnimation(damage == 0f, this.animator.spriteRenderer));
        }
    }

    public void StopJumpAnimation()
    {
        if (this.jumpRoutine != null)
        {
            StopCoroutine(this.jumpRoutine);
        }
    }

    public void StartJumpAnimation()
    {
        if (this.gameObject.activeSelf)
        {
            // The routine receives this component, whose public setters below change the jump
            // offset and scale.
            this.jumpRoutine = StartCoroutine(VisualUtils.JumpAnimation(this));
        }
    }

    public void SetAnimationClips(Dictionary<string, SpritesheetAnimation> animations, int layerID)
    {
        this.animator.SetAnimationClips(animations, layerID);
    }

    public void UpdateHighlightSize()
    {
        // Divides the asset's texture grid resolution by 32 on each axis, so a 64 by 32 grid gives
        // a 2 by 1 highlight. This replaces the (1, 1) size set in Awake.
        this.selectionHighlight.SetTargetSize(new Vector2(this.activeAnimal.animalAsset.textureGridResolution.x / 32f, this.activeAnimal.animalAsset.textureGridResolution.y / 32f));
    }

    // Any method that want to change the position of the visual animal should internally call this method to update the transform accordingly and add the necessary value into the required offset variable
    private void UpdateVisualPosition()
    {
        // Adding the offsets keeps the two sources independent: combat (0.1, 0, 0) plus jump (0,
        // 0.3, 0) places the sprite at (0.1, 0.3, 0).
        this.animalTranslationTransform.localPosition = this.combatAnimationTransformOffset + this.jumpAnimationTransformOffset;
    }

    private void OnDestroy()
    {
        // Clears the player's highlight so it does not keep pointing at a destroyed component.
        if (PlayerManager.instance.GetHighlightedObject() == this)
            PlayerManager.instance.SetHighlightedObject(null);
    }

    #region Visual Animal Animator Properties
    public void SetTransformCombatAnimationOffset(Vector3 offset)
    {
        this.combatAnimationTransformOffset = offset;
        this.UpdateVisualPosition();
    }

    public void SetTransformJumpAnimationOffset(Vector3 offset)
    {
        this.jumpAnimationTransformOffset = offset;
        this.UpdateVisualPosition();
    }

    public void SetTransformJumpScale(Vector3 scale)
    {
        this.jumpAnimationScale = scale;
        // The scale is set outright and is not combined with any other scale source.
        this.animalTranslationTransform.localScale = this.jumpAnimationScale;
    }

    public void SetSpeechBubble(Sprite icon)
    {
        speechBubble.OpenForATime(1200, icon); // 1.2s
    }
    #endregion
}

/*
 * Shows one animal type's head count against its limit in a zone as a row of the accounting
 * report, and lets the player raise or lower that limit. SetZoneAnimalItemData looks up the zone's
 * data using the `animal` key that Init sets. It takes a snapshot of the totals and subscribes to
 * the data's change event, and OnCurrentAnimalValueChanged then keeps those totals current.
 * IncreaseMax and DecreaseMax change the limit, recompute the female and male targets and push the
 * limit back to the zone data. Every path ends in UpdateValueText, which writes the "count/limit"
 * labels and colours any that are over their limit.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;
using ZoneBehaviors;

public class UIAccountingReportAnimalPriorityItem : MonoBehaviour
{
    /// <summary>
    /// Replaced in Init by the label's own colour, so UpdateValueText can switch back from
    /// overLimitColor.
    /// </summary>
    [SerializeField] private Color normalColor;
    [SerializeField] public Color overLimitColor;

    [SerializeField] public Image animalIcon; 
    [SerializeField] public TMP_Text animalName;   
    [SerializeField] public TMP_Text currentValue;   
    [SerializeField] public TMP_Text maleCount;
    [SerializeField] public TMP_Text femaleCount;
    [SerializeField] public TMP_Text butcherableCount;
    [SerializeField] public Button increaseButton;
    [SerializeField] public Button decreaseButton;
    [SerializeField] public UITutorialElementGlow increaseButtonGlow;

    private int currVal;
    private int currMaleVal;
    private int currFemaleVal;
    private int currButcherableVal;
    /// <summary>
    /// The limit and its female and male split are cached here so the labels can be redrawn without
    /// querying the zone data again.
    /// </summary>
    private int currMax;
    private int currMaleMax;
    private int currFemaleMax;
    
    private ZoneAnimalItemData animalZoneItemData;
    public AnimalName animal;

    public void SetZoneAnimalItemData(AnimalZone animalZone)
    {
        // Drops the listener from any previously bound zone data, so a row rebound to another zone
        // stops getting that zone's updates.
        if (animalZoneItemData != null)
        {
            animalZoneItemData.OnCurrentValueChanged.RemoveListener(OnCurrentAnimalValueChanged);        
        }
        // Left null when the zone is null, so OnDestroy and later rebinds see no subscription.
        animalZoneItemData = null;
            
        if (animalZone != null)
        {
            if (animalZone.zoneAnimalData.TryGetValue(animal, out animalZoneItemData))
            {
                // Rows for animals that are absent or not prioritized are hidden and get no
                // listener; their cached counts keep older values.
                if (animalZoneItemData.prioritized)
                {
                    currVal = animalZoneItemData.animals.Count;
                    currMax = animalZoneItemData.maxAnimalsInZone;

                    AnimalUtils.GetAnimalMaleFemaleList(animalZoneItemData.animals, out var males, out var females);
                    currMaleVal = males.Count;
                    currFemaleVal = females.Count;

                    // The target split is derived from the total limit: x becomes the female limit
                    // and y the male limit.
                    var femaleToMaleDistribution = animalZoneItemData.animalAsset.GetTargetFemaleToMaleDistribution(currMax);
                    currFemaleMax = femaleToMaleDistribution.x;
                    currMaleMax = femaleToMaleDistribution.y;
                    currButcherableVal = AnimalUtils.CalculateAmountOfButcherableAnimals(animalZoneItemData.animals);
                    
                    animalZoneItemData.OnCurrentValueChanged.AddListener(OnCurrentAnimalValueChanged);
                    
                    gameObject.SetActive(true);
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }
            else
            {
                gameObject.SetActive(false);                    
            }
        }
        else
        {
            gameObject.SetActive(false);
        }

        // Evaluated even for hidden rows, so the glow state always matches the current tutorial
        // step.
        var shouldGlow = TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.AdjustAnimalLimits) &&
                         TutorialSequenceManager.instance.IsCurrentSequenceLinkedWithAnimal(animal);
        increaseButtonGlow.ToggleActivated(shouldGlow);
        UpdateValueText();
    }

    public void Init(AnimalName animal)
    {
        this.animal = animal;
        animalIcon.sprite = AnimalManager.instance.GetAnimalAsset(animal).animalIcon;
        animalName.text = LocalizationManager.GetDisplayName(animal);
        increaseButton.onClick.AddListener(IncreaseMax);
        decreaseButton.onClick.AddListener(DecreaseMax);
        // Captures the label colour set on the prefab as the colour for values within their
        // limits.
        normalColor = currentValue.color;
        UpdateValueText();
    }

    private void OnDestroy()
    {
        if (animalZoneItemData != null)
        {
            animalZoneItemData.OnCurrentValueChanged.RemoveListener(OnCurrentAnimalValueChanged);        
        }
    }

    public void IncreaseMax()
    {
        // Upper clamp, so pressing at 99 leaves the limit at 99.
        currMax = Mathf.Min(currMax + 1, 99);
        
        var femaleToMaleDistribution = animalZoneItemData.animalAsset.GetTargetFemaleToMaleDistribution(currMax);
        currFemaleMax = femaleToMaleDistribution.x;
        currMaleMax = femaleToMaleDistribution.y;
        // The labels are refreshed before the new limit is stored in the zone data.
        UpdateValueText();
        if (animalZoneItemData != null)
        {
            animalZoneItemData.SetMaxAnimalsInZone(currMax);            
        }
    }

    public void DecreaseMax()
    {
        // Lower clamp, so pressing at 0 leaves the limit at 0.
        currMax = Mathf.Max(currMax - 1, 0);
        
        var femaleToMaleDistribution = animalZoneItemData.animalAsset.GetTargetFemaleToMaleDistribution(currMax);
        currFemaleMax = femaleToMaleDistribution.x;
        currMaleMax = femaleToMaleDistribution.y;
        UpdateValueText();
        if (animalZoneItemData != null)
        {
            animalZoneItemData.SetMaxAnimalsInZone(currMax);            
        }
    }

    public void UpdateValueText()
    {
        currentValue.text = currVal + "/" + currMax;
        // Only a strictly greater count is flagged: 5/4 uses overLimitColor, while 4/4 keeps
        // normalColor.
        currentValue.color = (currVal > currMax) ? overLimitColor : normalColor;
        maleCount.text = currMaleVal + "/" + currMaleMax;
        maleCount.color = (currMaleVal > currMaleMax) ? overLimitColor : normalColor;
        femaleCount.text = currFemaleVal + "/" + currFemaleMax;
        femaleCount.color = (currFemaleVal > currFemaleMax) ? overLimitColor : normalColor;
        // The butcherable count is shown without a limit.
        butcherableCount.text = currButcherableVal.ToString();
    }

    /// <summary>
    /// Called by the zone data's change event. Only the counts are replaced, so the limits keep
    /// their last computed values.
    /// </summary>
    public void OnCurrentAnimalValueChanged(int newValue, int males, int females, int butcherable)
    {
        currVal = newValue;
        currMaleVal = males;
        currFemaleVal = females;
        currButcherableVal = butcherable;
        UpdateValueText(); 
    }
}

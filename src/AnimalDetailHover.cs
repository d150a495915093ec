/*
 * Builds a tooltip describing one animal type. The animal is read from the
 * UIAccountingReportAnimalPriorityItem two levels up the hierarchy, and its AnimalAsset is looked
 * up through AnimalManager. Spawn fills every label in a single pass: ages, sex ratio, butchery
 * yields, food consumption and one species-specific production line. Rows are clones of the
 * resourceTouple template, placed in leftColumn and rightColumn, and the panel height is grown to
 * fit the consumption list. Refresh does nothing, so the content is fixed once Spawn returns.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AnimalDetailHover : MonoBehaviour, IUIHoverItem
{
    public TMP_Text label;
    public Image icon;

    public UIIconWithLabelItem resourceTouple;

    [Space(15)]
    public TMP_Text maximumAge;
    public TMP_Text adultAge;
    public TMP_Text ageToButcher;
    public TMP_Text animalSpecific;

    [Space(15)]
    public TMP_Text yieldsFromButchering;
    public TMP_Text maleToFemaleRatio;

    [Space(15)]
    public TMP_Text consumes;

    [Space(15)]
    public RectTransform rectTransform;
    public RectTransform leftColumn;
    public RectTransform rightColumn;

    public void Spawn(Vector2 offset, UIOnHoverTooltip onHoverTooltip)
    {
        rectTransform.anchoredPosition = offset;

        // The tooltip must sit exactly two levels below the priority item. Otherwise GetComponent
        // returns null and reading .animal on the next line throws.
        UIAccountingReportAnimalPriorityItem uiAccountingReportAnimalPriorityItem = transform.parent.parent.GetComponent<UIAccountingReportAnimalPriorityItem>();
        AnimalName animalName = uiAccountingReportAnimalPriorityItem.animal;
        AnimalAsset animalAsset = AnimalManager.instance.GetAnimalAsset(animalName);

        icon.sprite = uiAccountingReportAnimalPriorityItem.animalIcon.sprite;
        label.text = LocalizationManager.GetDisplayName(animalName);

        // Info
        maleToFemaleRatio.text = LocalizationManager.GetUIText("UI_MaleToFemaleRatio") + ": 1:" + animalAsset.GetFemaleToMaleRatio().ToString("F1");
        maximumAge.text = LocalizationManager.GetUIText("UI_MaximumAge") + " " + animalAsset.maxAge.ToString();
        // Divides the season count by 4 and prints it with two decimals, so 6 seasons shows as
        // 1.50. The en-US culture keeps the decimal separator a dot whatever the player's locale
        // is.
        adultAge.text = LocalizationManager.GetUIText("UI_AdultAge") + " " + (animalAsset.ageAdultThresholdInSeasons / 4f).ToString("F2", CultureInfo.CreateSpecificCulture("en-US"));
        ageToButcher.text = LocalizationManager.GetUIText("UI_AgeToButcher") + " " + (animalAsset.ageOnlySoldForButcheringInSeasons / 4f).ToString("F2", CultureInfo.CreateSpecificCulture("en-US"));

        // Yields from butchering
        yieldsFromButchering.text = LocalizationManager.GetUIText("UI_YieldsFromButchering");
        // Each butchery product becomes one active clone of the template under leftColumn, showing
        // the resource and its amount.
        foreach (ResourceLinkWithAmount rltuple in animalAsset.butcheryProductionLinked)
        {
            GameObject resourceListItem = GameObject.Instantiate(resourceTouple.gameObject, leftColumn);
            resourceListItem.GetComponent<UIIconWithLabelItem>().Setup(rltuple.resource.resourceName, rltuple.amount);
            resourceListItem.SetActive(true);
        }

        // Height starts at the consumes label's height and adds the item height plus 2 for each
        // food. Only the right column is counted. For example, a label of 30, items of 24 and
        // three foods give 30 + 3 × 26 = 108.
        float currentHeight = consumes.rectTransform.sizeDelta.y;
        float itemHeight = resourceTouple.GetComponent<RectTransform>().sizeDelta.y;

        consumes.text = LocalizationManager.GetUIText("ConsumesLabel") + ":";

        foreach (ResourceName food in animalAsset.feederFillConsumption)
        {
            GameObject resourceListItem = GameObject.Instantiate(resourceTouple.gameObject, rightColumn);
            resourceListItem.GetComponent<UIIconWithLabelItem>().Setup(food);
            resourceListItem.SetActive(true);

            currentHeight += 2f + itemHeight;
        }

        // Adds 60 units of padding and only ever grows the panel. With a computed 108 the panel
        // becomes 168 tall if it was shorter, and is left unchanged otherwise.
        if (currentHeight + 60f > rectTransform.sizeDelta.y)
        {
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, currentHeight + 60f);
        }

        // Cow and sheep convert production minutes to days, so 2880 minutes shows as 2.00. Chicken
        // divides the upper bound of its hours-to-give-birth range by 24. Pig shows a fixed text,
        // and any other animal hides the line entirely.
        switch (animalName)
        {
            case AnimalName.Cow:
                animalSpecific.text = "1 " + LocalizationManager.GetDisplayName(ResourceName.Milk) + " / " + (animalAsset.minutesToProduceMilk / 60f / 24f).ToString("F2", CultureInfo.CreateSpecificCulture("en-US")) + " " + LocalizationManager.GetUIText("UI_Days");
                break;
            case AnimalName.Sheep:
                animalSpecific.text = "1 " + LocalizationManager.GetDisplayName(ResourceName.Wool) + " / " + (animalAsset.minutesToProduceWool / 60f / 24f).ToString("F2", CultureInfo.CreateSpecificCulture("en-US")) + " " + LocalizationManager.GetUIText("UI_Days");
                break;
            case AnimalName.Chicken:
                animalSpecific.text = "1 " + LocalizationManager.GetDisplayName(ResourceName.Egg) + " / " + (animalAsset.minMaxHoursToGiveBirth.y / 24f).ToString("F2", CultureInfo.CreateSpecificCulture("en-US")) + " " + LocalizationManager.GetUIText("UI_Days");
                break;
            case AnimalName.Pig:
                animalSpecific.text = LocalizationManager.GetUIText("UI_KeptForMeat");
                break;
            default:
                animalSpecific.gameObject.SetActive(false);
                break;
        }

        // Forces the tooltip's canvas onto the "UI" sorting layer and resets its scale after it
        // has been placed.
        GetComponent<Canvas>().sortingLayerName = "UI";
        rectTransform.localScale = Vector3.one;
    }
    public void Refresh() { }
}

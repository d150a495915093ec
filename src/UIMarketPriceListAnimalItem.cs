/*
 * Fills one animal row of the price list with its live offspring price, its butchering price and
 * how much each has changed. Animals hunted by hunters cannot be sold alive. For them the live
 * price and its change indicator are hidden, a cannot-be-sold marker is shown, and only the
 * butchering side is filled. Each change is shown as an absolute value, with the direction carried
 * by the tooltip's sprite and localized text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class UIMarketPriceListAnimalItem : MonoBehaviour {
    [Header("Animal Type")]
    public Image icon;
    public TMP_Text animalName;

    [Header("Alive Tender")]
    public UIMarketPriceListPriceItem aliveTenderPrice;
    public GameObject aliveTenderPriceDiffTooltip;
    public UIMarketPriceListPriceItem aliveTenderPriceDiff;
    public GameObject cantBeSold;

    [Header("Butchering")]
    public UIMarketPriceListPriceItem butcherPrice;
    public GameObject butcherPriceDiffTooltip;
    public UIMarketPriceListPriceItem butcherPriceDiff;

    [Header("Sprites")]
    public Sprite priceIncreases;
    public Sprite priceDecreases;
    public Sprite priceStays;
    public void SetItem(AnimalName animal) {
        icon.sprite = AnimalManager.instance.GetAnimalAsset(animal).animalIcon;
        animalName.text = LocalizationManager.GetDisplayName(animal);

        bool isHunted = AnimalManager.instance.GetAnimalAsset(animal).isHuntedByHunters;

        cantBeSold.SetActive(isHunted);
        aliveTenderPrice.gameObject.SetActive(!isHunted);
        aliveTenderPriceDiff.gameObject.SetActive(!isHunted);
        aliveTenderPriceDiffTooltip.gameObject.SetActive(!isHunted);

        if(!isHunted) {
            aliveTenderPrice.SetItem(MarketManager.instance.GetOffspringMarketPrice(animal));
        }
        butcherPrice.SetItem(MarketManager.instance.GetButcherableMarketPrice(animal));

        int aliveTenderChange = MarketManager.instance.GetNormalAnimalPriceChange(animal);

        int butcherPriceChange = MarketManager.instance.GetButcherAnimalPriceChange(animal);

        if (!isHunted) {
            // A change of -3 shows as 3. The direction comes from the sprite and text chosen
            // below.
            aliveTenderPriceDiff.SetItem(Mathf.Abs(aliveTenderChange));
        }
        butcherPriceDiff.SetItem(Mathf.Abs(butcherPriceChange));

        string text = "";
        if (!isHunted) {
            // Zero picks the unchanged sprite and text, a positive change the increase pair, and a
            // negative change the decrease pair.
            if (aliveTenderChange == 0) {
                aliveTenderPriceDiffTooltip.GetComponent<Image>().sprite = priceStays;
                text += LocalizationManager.GetUIText("UI_priceStayed");
            } else if (aliveTenderChange > 0) {
                aliveTenderPriceDiffTooltip.GetComponent<Image>().sprite = priceIncreases;
                text += LocalizationManager.GetUIText("UI_priceIncreased");
            } else {
                aliveTenderPriceDiffTooltip.GetComponent<Image>().sprite = priceDecreases;
                text += LocalizationManager.GetUIText("UI_priceDecreased");
            }
            // The text is written into the tooltip's first variant.
            aliveTenderPriceDiffTooltip.GetComponent<UIOnHoverTooltip>().variants[0].value = text;

        }
        // Cleared so the butchering tooltip does not start with the alive-tender text.
        text = "";

        if (butcherPriceChange == 0) {
            butcherPriceDiffTooltip.GetComponent<Image>().sprite = priceStays;
            text += LocalizationManager.GetUIText("UI_priceStayed");
        } else if (butcherPriceChange > 0) {
            butcherPriceDiffTooltip.GetComponent<Image>().sprite = priceIncreases;
            text += LocalizationManager.GetUIText("UI_priceIncreased");
        } else {
            butcherPriceDiffTooltip.GetComponent<Image>().sprite = priceDecreases;
            text += LocalizationManager.GetUIText("UI_priceDecreased");
        }
        butcherPriceDiffTooltip.GetComponent<UIOnHoverTooltip>().variants[0].value = text;
    }
}

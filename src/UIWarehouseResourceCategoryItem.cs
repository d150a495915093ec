/*
 * Shows one collapsible warehouse category: a header button plus one row per resource, or per
 * animal for animal and animal-corpse categories. Resource rows are instantiated under this
 * object. Animal rows come from a pool and are parented beside the header, in its parent.
 * SetResourceAmount, AddResourceAmount and RemoveResourceAmount keep nonZeroItems in step with
 * rows holding stored or contracted amounts, then reapply row and category visibility. Init must
 * run first, since it creates both dictionaries and the pool.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIWarehouseResourceCategoryItem : MonoBehaviour
{
    public GameObject resourceItemPrefab;
    public Button categoryButton;
    public TMP_Text categoryNameLabel;
    public Image categoryButtonIndicator;
    public GameObject categoryGlow;
    public Sprite categoryOpenSprite;
    public Sprite categoryClosedSprite;
    /// <summary>
    /// Whether the category is expanded; Init sets it true and each header click flips it.
    /// </summary>
    public bool isOpen;

    ResourceType type;
    private bool isAnimalType;
    /// <summary>
    /// Count of resource rows whose stored or contracted amount is nonzero; HasActiveItems reads it
    /// to decide whether the category shows.
    /// </summary>
    private int nonZeroItems;
    /// <summary>
    /// Set by ToggleVisibility; while true, every row visibility check hides the row.
    /// </summary>
    private bool isInvisible;
    /// <summary>
    /// Applied to all rows by SetResourceMode, and to each animal row as CreateAnimal adds it.
    /// </summary>
    public WarehouseResourceMode resourceMode;
    public Dictionary<ResourceName, UIWarehouseResourceListItem> categoryResourceItems;
    public Dictionary<BaseAnimal, UIWarehouseResourceListItem> categoryAnimalItems;
    public RectTransform resourceItemPoolTransform;
    /// <summary>
    /// Only animal categories create this pool, so the animal methods rely on the category being an
    /// animal one.
    /// </summary>
    private ObjectPoolTyped<UIWarehouseResourceListItem> resourceItemPool;
    /// <summary>
    /// Sets up an open category with the open sprite, and subscribes EvaluateGlow to tutorial glow
    /// changes so the header glow follows the tutorial.
    /// </summary>
    public void Init(ResourceType type)
    {
        isAnimalType = false;
        if (type == ResourceType.Animal || type == ResourceType.AnimalCorpse)
        {
            isAnimalType = true;
            resourceItemPool = new ObjectPoolTyped<UIWarehouseResourceListItem>(5, 1, resourceItemPrefab, resourceItemPoolTransform);
        }

        nonZeroItems = 0;

        categoryNameLabel.text = LocalizationManager.GetDisplayName(type);

        this.type = type;

        categoryButton.onClick.AddListener(OnButtonClicked);

        categoryResourceItems = new Dictionary<ResourceName, UIWarehouseResourceListItem>();
        categoryAnimalItems = new Dictionary<BaseAnimal, UIWarehouseResourceListItem>();
        categoryButtonIndicator.sprite = categoryOpenSprite;
        isOpen = true;

        TutorialSequenceManager.instance.OnGlowingChange.AddListener(EvaluateGlow);
    }

    /// <summary>
    /// Changes only the rows' action buttons; row visibility is left alone.
    /// </summary>
    public void ToggleInteractibility(bool val)
    {
        foreach (KeyValuePair<BaseAnimal, UIWarehouseResourceListItem> item in categoryAnimalItems)
        {
            item.Value.actionButton.interactable = val;
        }

        foreach(KeyValuePair<ResourceName, UIWarehouseResourceListItem> item in categoryResourceItems)
        {
            item.Value.actionButton.interactable = val;
        }
    }

    /// <summary>
    /// Stores the hidden flag, shows the category only if it is not hidden and has active items,
    /// then reapplies each row's visibility through the overload for the category kind.
    /// </summary>
    public void ToggleVisibility(bool val)
    {
        isInvisible = !val;
        gameObject.SetActive(!isInvisible && HasActiveItems());

        if (isAnimalType)
        {
            foreach (KeyValuePair<BaseAnimal, UIWarehouseResourceListItem> item in categoryAnimalItems)
            {
                ValidateItemVisibility(item.Key);
            }
        }
        else
        {
            foreach (KeyValuePair<ResourceName, UIWarehouseResourceListItem> item in categoryResourceItems)
            {
                ValidateItemVisibility(item.Key);
            }
        }
    }

    public Dictionary<ResourceName, UIWarehouseResourceListItem> GetCategoryResourceItems()
    {
        return categoryResourceItems;
    }

    public Dictionary<BaseAnimal, UIWarehouseResourceListItem> GetAnimalItems()
    {
        return categoryAnimalItems;
    }

    public Transform GetTransform()
    {
        return transform;
    }

    /// <summary>
    /// An animal category is active once it holds any animal row; other categories need a counted
    /// resource row, or for Money a positive copper total.
    /// </summary>
    public bool HasActiveItems()
    {
        if (isAnimalType && categoryAnimalItems.Count > 0) return true;
        if (nonZeroItems > 0) return true;
        if (type == ResourceType.Money && GetTotalMoneyAmount() > 0) return true;
        return false;
    }

    /// <summary>
    /// Returns -1 when no row exists, so callers can tell an absent row from an empty one.
    /// </summary>
    public int GetResourceAmount(ResourceName res)
    {
        if (categoryResourceItems.ContainsKey(res))
        {
            return categoryResourceItems[res].resAmount;
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// Skips undefined animals and ones already listed; the pooled row becomes the last child of
    /// the header's parent and takes the current resourceMode.
    /// </summary>
    public void CreateAnimal(BaseAnimal animal)
    {
        if (animal.animalName == AnimalName.Undefined) return;
        if (categoryAnimalItems.ContainsKey(animal)) return;
        UIWarehouseResourceListItem item= resourceItemPool.GetPooledObject();
        item.gameObject.transform.SetParent(gameObject.transform.parent, false);
        item.gameObject.transform.SetAsLastSibling();
        item.Init(animal, this);
        item.SetResourceItemMode(resourceMode);
        categoryAnimalItems.Add(animal, item);

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Dictionary.Add throws on a repeated resource, so each resource row is created once; new rows
    /// start at 0 and are not counted.
    /// </summary>
    public void CreateResource(ResourceName resName)
    {
        if (resName == ResourceName.Undefined) return;
        Sprite icon = EconomyManager.instance.GetResourceIcon(resName);

        GameObject resItem = Instantiate(resourceItemPrefab, gameObject.transform);
        UIWarehouseResourceListItem listItem = resItem.GetComponent<UIWarehouseResourceListItem>();
        listItem.Init(icon, resName, 0, this);
        categoryResourceItems.Add(listItem.resName, listItem);
    }

    /// <summary>
    /// All three coin rows share one test on the money totals, so a zero gold row still shows
    /// beside copper coins; other rows test their own amounts.
    /// </summary>
    private void ValidateItemVisibility(ResourceName res)
    {
        bool hasAmountInStorage;

        if (res == ResourceName.CopperCoins || res == ResourceName.SilverCoins || res == ResourceName.GoldCoins)
        {
            hasAmountInStorage = GetTotalMoneyAmount() > 0 || GetTotalMoneyContractedAmount() > 0;
        }
        else
        {
            hasAmountInStorage = (categoryResourceItems[res].resAmount > 0 || categoryResourceItems[res].contractedAmount > 0);
        }

        categoryResourceItems[res].gameObject.SetActive(isOpen && !isInvisible && hasAmountInStorage);
    }

    /// <summary>
    /// Animal rows have no amount test and follow only the open and hidden flags.
    /// </summary>
    private void ValidateItemVisibility(BaseAnimal animal)
    {
        categoryAnimalItems[animal].gameObject.SetActive(isOpen && !isInvisible);
    }

    /// <summary>
    /// Replaces the stored amount, or the contracted amount when isContracted is set; negative
    /// values pass only for contracted amounts.
    /// </summary>
    public void SetResourceAmount(ResourceName res, int amount, bool isContracted = false)
    {
        if (isAnimalType) return;
        if (amount < 0 && !isContracted) return;
        if (res == ResourceName.Undefined) return;
        if (res == ResourceName.Money && type != ResourceType.Money) return;
        if (res == ResourceName.Money)
        {
            // Money is split into coin counts and each coin row is set by recursion, so Money
            // itself needs no row.
            MoneyDistribution dist = Utils.GetMoneyDistribution(amount);
            SetResourceAmount(ResourceName.GoldCoins, dist.gold, isContracted);
            SetResourceAmount(ResourceName.SilverCoins, dist.silver, isContracted);
            SetResourceAmount(ResourceName.CopperCoins, dist.copper, isContracted);
            gameObject.SetActive(!isInvisible && HasActiveItems());
        }
        else if (categoryResourceItems.ContainsKey(res))
        {
            // Compares old amounts with the new one before the row changes. Example: a row at 0/0
            // set to 5 increments the count. Setting it back to 0 with stored 5 and contracted 0
            // decrements it. A row with both amounts nonzero keeps its count when one is zeroed.
            if (categoryResourceItems[res].resAmount == 0 && categoryResourceItems[res].contractedAmount == 0 && amount != 0)
            {
                nonZeroItems++;
            }
            else if (amount == 0 && isContracted == true && categoryResourceItems[res].resAmount == 0 && categoryResourceItems[res].contractedAmount > 0)
            {
                nonZeroItems--;
            }
            else if (amount == 0 && !isContracted && categoryResourceItems[res].resAmount > 0 && categoryResourceItems[res].contractedAmount == 0)
            {
                nonZeroItems--;
            }

            gameObject.SetActive(!isInvisible && HasActiveItems());

            if (isContracted)
            {
                // The magnitude is stored, with amount > 0 as a sign flag, so a contracted 0
                // passes false.
                categoryResourceItems[res].SetContractedAmount(Mathf.Abs(amount), amount > 0);
            }
            else
            {
                categoryResourceItems[res].SetAmount(amount);
            }

            ValidateItemVisibility(res);
        }
    }

    /// <summary>
    /// Converts silver and gold to copper and sums all three coins; returns -1 outside the Money
    /// category. All three coin rows must exist, or the dictionary indexer throws.
    /// </summary>
    public int GetTotalMoneyAmount()
    {
        if (isAnimalType || type != ResourceType.Money) return -1;

        return categoryResourceItems[ResourceName.CopperCoins].resAmount + Utils.GetSilverAsCopper(categoryResourceItems[ResourceName.SilverCoins].resAmount)
            + Utils.GetGoldAsCopper(categoryResourceItems[ResourceName.GoldCoins].resAmount);
    }

    public int GetTotalMoneyContractedAmount()
    {
        if (isAnimalType || type != ResourceType.Money) return -1;

        return categoryResourceItems[ResourceName.CopperCoins].contractedAmount
            + Utils.GetSilverAsCopper(categoryResourceItems[ResourceName.SilverCoins].contractedAmount)
            + Utils.GetGoldAsCopper(categoryResourceItems[ResourceName.GoldCoins].contractedAmount);
    }

    /// <summary>
    /// Money is added to the copper total and redistributed, e.g. a total of 150 plus 50 is set as
    /// 200 and split again.
    /// </summary>
    public void AddResourceAmount(ResourceName res, int amount)
    {
        if (isAnimalType) return;
        if (amount <= 0) return;
        if (res == ResourceName.Undefined) return;
        if (res == ResourceName.Money && type != ResourceType.Money) return;
        if (res == ResourceName.Money)
        {
            int totalAmount = GetTotalMoneyAmount();
            SetResourceAmount(ResourceName.Money, totalAmount + amount, false);
        }
        else if (categoryResourceItems.ContainsKey(res))
        {
            // The row goes from empty to holding something, so the category can show at once
            // unless hidden.
            if (categoryResourceItems[res].resAmount == 0 && categoryResourceItems[res].contractedAmount == 0)
            {
                nonZeroItems++;
                gameObject.SetActive(!isInvisible);
            }

            categoryResourceItems[res].AddAmount(amount);
            ValidateItemVisibility(res);
        }
    }

    /// <summary>
    /// Removes at most what is stored. Example: removing 200 from a Money total of 120 clamps to
    /// 120 and sets 0. In a non-Money category the total is -1, so the clamped amount is negative
    /// and the call returns.
    /// </summary>
    public void RemoveResourceAmount(ResourceName res, int amount)
    {
        if (isAnimalType) return;
        if (res == ResourceName.Undefined) return;
        if (res == ResourceName.Money)
        {
            int totalAmount = GetTotalMoneyAmount();
            amount = Mathf.Min(amount, totalAmount);

            if (amount <= 0) return;
            SetResourceAmount(ResourceName.Money, totalAmount - amount, false);
        }
        else if (categoryResourceItems.ContainsKey(res))
        {
            amount = Mathf.Min(amount, categoryResourceItems[res].resAmount);
            if (amount <= 0) return;
            categoryResourceItems[res].RemoveAmount(amount);

            // The row stops counting only when both its stored and contracted amounts are zero.
            if (categoryResourceItems[res].resAmount == 0 && categoryResourceItems[res].contractedAmount == 0)
            {
                nonZeroItems--;
                gameObject.SetActive(!isInvisible && HasActiveItems());
            }

            ValidateItemVisibility(res);
        }
    }


    public void RemoveAnimal(BaseAnimal animal)
    {
        if (!isAnimalType) return;
        if (!categoryAnimalItems.ContainsKey(animal)) return;

        resourceItemPool.StorePooledObject(categoryAnimalItems[animal], categoryAnimalItems[animal].gameObject);
        categoryAnimalItems.Remove(animal);
        // The category stays active only while animal rows remain.
        gameObject.SetActive(categoryAnimalItems.Count > 0);
    }

    public void ToggleResourceTutorialGlow(ResourceName res, bool val)
    {
        if (categoryResourceItems.ContainsKey(res))
        {
            categoryResourceItems[res].ToggleTutorialGlow(val);
        }
    }

    /// <summary>
    /// Stores the mode for animal rows added later, and applies it to every existing row.
    /// </summary>
    public void SetResourceMode(WarehouseResourceMode mode)
    {
        resourceMode = mode;
        foreach(KeyValuePair<ResourceName, UIWarehouseResourceListItem> item in categoryResourceItems)
        {
            item.Value.SetResourceItemMode(mode);
        }

        foreach (KeyValuePair<BaseAnimal, UIWarehouseResourceListItem> item in categoryAnimalItems)
        {
            item.Value.SetResourceItemMode(mode);
        }
    }

    public void OnButtonClicked()
    {
        isOpen = !isOpen;
        if(isOpen)
        {
            categoryButtonIndicator.sprite = categoryOpenSprite;
        }
        else
        {
            categoryButtonIndicator.sprite = categoryClosedSprite;
        }

        foreach (KeyValuePair<ResourceName, UIWarehouseResourceListItem> item in categoryResourceItems)
        {
            ValidateItemVisibility(item.Key);
        }

        foreach (KeyValuePair<BaseAnimal, UIWarehouseResourceListItem> item in categoryAnimalItems)
        {
            ValidateItemVisibility(item.Key);
        }

        // The glow depends on isOpen, so it is reevaluated after the toggle.
        EvaluateGlow();
    }

    /// <summary>
    /// Glows only on a collapsed category while the tutorial sequence is linked to this type and
    /// the amount-input glow is active.
    /// </summary>
    public void EvaluateGlow()
    {
        if(categoryGlow != null)
        {
            if (!isOpen && TutorialSequenceManager.instance.IsCurrentSequenceLinkedWithResourceType(type) &&
                TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.WarehouseResourceItemAmountInput))
            {
                categoryGlow.SetActive(true);
            }
            else
            {
                categoryGlow.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Zeroes stored amounts, then contracted amounts, through SetResourceAmount so row updates
    /// run; animal rows return to the pool before the dictionary is replaced.
    /// </summary>
    public void ResetCategoryContent()
    {
        foreach (KeyValuePair<ResourceName, UIWarehouseResourceListItem> item in categoryResourceItems)
        {
            SetResourceAmount(item.Key, 0, false);
        }

        foreach (KeyValuePair<ResourceName, UIWarehouseResourceListItem> item in categoryResourceItems)
        {
            SetResourceAmount(item.Key, 0, true);
        }

        foreach (BaseAnimal animal in categoryAnimalItems.Keys.ToList())
        {
            resourceItemPool.StorePooledObject(categoryAnimalItems[animal], categoryAnimalItems[animal].gameObject);
        }

        categoryAnimalItems = new Dictionary<BaseAnimal, UIWarehouseResourceListItem>();
        // Forced to 0 so the final activity check sees no counted rows.
        nonZeroItems = 0;

        gameObject.SetActive(!isInvisible && HasActiveItems());
    }
}

/*
 * Holds one season's money and wealth figures, plus per-resource totals of money spent on
 * resources and made from them. The two setters add each transaction into the matching dictionary.
 * The save data mirrors every field, with the dictionaries converted through ResourceDictSaveData.
 */
using System.Collections;
using System.Collections.Generic;

public class SeasonFinanceDataSaveData : ISerializableItem
{
    public int wealth;
    public int money;
    public int moneyAtStart;
    public int wealthAtStart;
    public ResourceDictSaveData moneySpentOnResources;
    public ResourceDictSaveData moneyMadeOnResources;
}

public class SeasonFinanceData : ISerializable
{
    public int wealth;
    public int money;
    /// <summary>
    /// Both start at -1 until assigned or loaded.
    /// </summary>
    public int moneyAtStart = -1;
    public int wealthAtStart = -1;
    public Dictionary<ResourceName, int> moneySpentOnResources;
    public Dictionary<ResourceName, int> moneyMadeOnResources;

    public SeasonFinanceData()
    {
        moneySpentOnResources = new Dictionary<ResourceName, int>();
        moneyMadeOnResources = new Dictionary<ResourceName, int>();
    }

    public ISerializableItem Serialize()
    {
        return new SeasonFinanceDataSaveData()
        {
            wealth = wealth,
            money = money,
            moneyAtStart = moneyAtStart,
            wealthAtStart = wealthAtStart,
            moneySpentOnResources = ResourceDictSaveData.Serialize(moneySpentOnResources),
            moneyMadeOnResources = ResourceDictSaveData.Serialize(moneyMadeOnResources)
        };
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        var castedSaveData = (SeasonFinanceDataSaveData)saveData;
        wealth = castedSaveData.wealth;
        money = castedSaveData.money;
        wealthAtStart = castedSaveData.wealthAtStart;
        moneyAtStart = castedSaveData.moneyAtStart;
        // The helper returns an enumerator; one MoveNext call runs it up to its first yield here
        // instead of yielding it to the caller.
        ResourceDictSaveData.LoadSaveData(castedSaveData.moneySpentOnResources, moneySpentOnResources).MoveNext();
        ResourceDictSaveData.LoadSaveData(castedSaveData.moneyMadeOnResources, moneyMadeOnResources).MoveNext();
        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        yield break;
    }

    public IEnumerator AfterLoadingFinished() { yield break; }

    #region Getters
    #endregion //Getters
    #region Setters
    public void OnResourceSold(ResourceName resourceName, int value)
    {
        // Zero-value sales are skipped, so no new entry holding only 0 is created.
        if (value == 0)
        {
            return;
        }

        // Adds to the running total or starts it, e.g. sales worth 30 then 20 leave 50.
        if (moneyMadeOnResources.ContainsKey(resourceName))
        {
            moneyMadeOnResources[resourceName] += value;
        }
        else
        {
            moneyMadeOnResources.Add(resourceName, value);
        }
    }

    public void OnResourcePurchased(ResourceName resourceName, int value)
    {
        // Same rule as sales: zero is ignored and values accumulate per resource.
        if (value == 0)
        {
            return;
        }

        if (moneySpentOnResources.ContainsKey(resourceName))
        {
            moneySpentOnResources[resourceName] += value;
        }
        else
        {
            moneySpentOnResources.Add(resourceName, value);
        }
    }

    #endregion //Setters
}

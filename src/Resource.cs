/*
 * Tracks a stack of one resource type as three counts (a total amount, a reserved part and a
 * blocked part), and reads definition data through to callers. The free amount is amount minus
 * reserved and gates Reserve; the unblocked amount is amount minus blocked and gates Block. Spend
 * consumes only reserved units, while Remove takes from the amount alone. Saving stores the
 * resource as its enum integer, and loading looks the definition back up through the economy's
 * resource factory.
 */
using System;
using System.Collections;
using UnityEngine;
using static Logger;

[Serializable]
public class ResourceSaveData : ISerializableItem
{
    /// <summary>
    /// ResourceName enum value stored as an integer.
    /// </summary>
    public int resourceName;
    public int amount;
    public int reserved;
    public int blocked;
}

public class Resource : ISerializable
{
    private ResourceDefinition resourceDefinition;
    private int amount;
    private int reserved;
    private int blocked;

    public Resource() { }

    public Resource(ResourceDefinition resourceDefinition, int amount = 0, int reserved = 0, int blocked = 0)
    {
        this.resourceDefinition = resourceDefinition;
        this.amount = amount;
        this.reserved = reserved;
        this.blocked = blocked;
    }

    public Resource(Resource resourceIn)
    {
        resourceDefinition = resourceIn.resourceDefinition;
        amount = resourceIn.amount;
        reserved = resourceIn.reserved;
        blocked = resourceIn.blocked;
    }

    /// <summary>
    /// Adds the second operand's counts into the first operand itself and returns that same
    /// instance, so the left side is changed rather than copied.
    /// </summary>
    public static Resource operator+(Resource first, Resource second)
    {
        first.amount += second.amount;
        first.reserved += second.reserved;
        first.blocked += second.blocked;
        return first;
    }

    public ISerializableItem Serialize()
    {
        return new ResourceSaveData() { resourceName = (int)resourceDefinition.resourceName, 
            amount = amount, reserved = reserved, blocked = blocked };
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        var convertedSaveData = (ResourceSaveData)saveData;
        resourceDefinition = EconomyManager.instance.resourceFactory.GetResourceDefinition((ResourceName)convertedSaveData.resourceName);
        amount = convertedSaveData.amount;
        reserved = convertedSaveData.reserved;
        blocked = convertedSaveData.blocked;
        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        yield break;
    }

    public IEnumerator AfterLoadingFinished() { yield break; }

    #region Getters

    public ResourceName GetResourceName()
    {
        return resourceDefinition.resourceName;
    }

    public ResourceType GetResourceType()
    {
        return resourceDefinition.resourceType;
    }

    public Sprite GetResourceIcon()
    {
        return resourceDefinition.mainIcon;
    }

    public int GetWeightPerUnit()
    {
        return resourceDefinition.weightPerUnit;
    }

    public int GetTotalWeight()
    {
        // Weight counts every unit, reserved or not; GetTotalFreeWeight below leaves out reserved
        // units. For example, 10 units with 4 reserved at weight 2 give 20 and 12.
        return amount * resourceDefinition.weightPerUnit;
    }

    public int GetTotalFreeWeight()
    {
        return (amount - reserved) * resourceDefinition.weightPerUnit;
    }

    public int GetAmount()
    {
        return amount;
    }

    public int GetReservedAmount()
    {
        return reserved;
    }

    public int GetFreeAmount()
    {
        return amount - reserved;
    }

    public int GetUnblockedAmount()
    {
        return amount - blocked;
    }

    #endregion //Getters

    #region Main methods

    public bool Gain(int toGain)
    {
        // No bounds check; always reports success.
        amount += toGain;
        return true;
    }

    public bool Spend(int toSpend)
    {
        // Spending needs the units to be both present and reserved, and both counts drop together.
        if (reserved >= toSpend && amount >= toSpend)
        {
            amount -= toSpend;
            reserved -= toSpend;
            // Keeps blocked no larger than what remains, e.g. amount 5 and blocked 5, after
            // spending 3, leave blocked 2.
            blocked = Mathf.Min(blocked, amount);

            return true;
        }

        // The log tells missing stock apart from a missing reservation; nothing changes in either
        // case.
        if (amount < toSpend) Logger.LogAllError($"Something tried to spend resources that do not exist: {resourceDefinition.resourceName.ToString()} {toSpend.ToString()} / {amount.ToString()} ({reserved.ToString()} reserved, {blocked.ToString()} blocked)");
        else Logger.LogAllError($"Something tried to spend resources without reservation: {resourceDefinition.resourceName.ToString()} {toSpend.ToString()} / {amount.ToString()} ({reserved.ToString()} reserved, {blocked.ToString()} blocked)");
        return false;
    }

    /// <summary>
    /// Takes units from the amount without touching the reservation or the block.
    /// </summary>
    public bool Remove(int toSpend)
    {
        if (amount >= toSpend)
        {
            amount -= toSpend;
            return true;
        }
        else
        {
            Logger.LogAllError($"Something tried to remove resources that do not exist: {resourceDefinition.resourceName.ToString()} {toSpend.ToString()} / {amount.ToString()} ({reserved.ToString()} reserved, {blocked.ToString()} blocked)");
            // On a shortfall the stack is emptied rather than left unchanged.
            amount = 0;
            return false;
        }
    }

    public bool Reserve(int toReserve)
    {
        // Only units not already reserved can be reserved.
        if (GetFreeAmount() >= toReserve)
        {
            reserved += toReserve;
            return true;
        }
        return false;
    }

    public bool Free(int toFree)
    {
        if (reserved >= toFree)
        {
            reserved -= toFree;
            return true;
        }
        return false;
    }

    public bool Block(int toBlock)
    {
        if (GetUnblockedAmount() >= toBlock)
        {
            blocked += toBlock;
            return true;
        }
        return false;
    }

    public void FreeBlock(int toFree)
    {
        // Clamped so that blocked never drops below zero.
        blocked -= Mathf.Min(toFree, blocked);
    }
    #endregion //Main methods

    #region Ground methods
    public bool IsGround()
    {
        return resourceDefinition.groundSprites.Length > 0;
    }

    public Sprite[] GetGroundSprites()
    {
        return resourceDefinition.groundSprites;
    }

    /// <summary>
    /// Maps a 0..1 ratio to a ground sprite index. Negative values become 0, and 1 or more picks
    /// the last sprite. With 4 sprites, r 0.6 gives index 2 (0.6 × 4 = 2.4, truncated).
    /// </summary>
    public Sprite GetGroundSpriteToRatio(float r)
    {
        if (r < 0)
        {
            r = 0;
        }

        if (r >= 1f)
        {
            return resourceDefinition.groundSprites[resourceDefinition.groundSprites.Length - 1];
        }
        return resourceDefinition.groundSprites[(int)(r * resourceDefinition.groundSprites.Length)];
    }
    #endregion //Ground methods

    #region Carts methods

    public int GetBlockedAmount()
    {
        return blocked;
    }

    public bool IsCartDraggable()
    {
        return resourceDefinition.isCartDraggable;
    }

    public bool BrakesCartDraggable()
    {
        return resourceDefinition.brakesCartDraggable;
    }

    #endregion //Carts methods

    #region Cooking methods

    public bool IsIngredient()
    {
        // Undefined means the resource is not used in cooking.
        return resourceDefinition.cookingIngredient != CookingIngredient.Undefined;
    }

    public bool IsIngredientOfType(CookingIngredient type)
    {
        return resourceDefinition.cookingIngredient == type;
    }

    public CookingIngredient GetIngredientType()
    {
        return resourceDefinition.cookingIngredient;
    }
    #endregion //Cooking methods
}

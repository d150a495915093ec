/*
 * Previews in the Unity inspector how a money multiplier changes prices: OnValidate copies a
 * reference resource's starting price into basePrice and shows the scaled result. The private
 * helpers apply the same multiplierToUse to money amounts in a StartingConditionsData asset,
 * rewriting its lists and gold ranges in place. Each helper logs the before and after value.
 * Because the scaled values are written back into the given data, calling the helpers twice on the
 * same data compounds the multiplier.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PriceModifier", menuName = "Data/PriceModifier")]
public class PriceModifier : ScriptableObject {
    public float multiplierToUse;
    public ResourceDefinition referenceResource;

    #region Assets
    public AnimalAsset animalAssets;
    public StartingConditionsData normalStartingConditions;
    public StartingConditionsData tutorialStartingConditions;
    public CaravanData caravanData;
    public ClergyData clergyData;
    public NPCData npcData;
    public RelationshipData relationshipData;
    public TheatreData theatreData;
    public VisitorData visitorData;

    /// <summary>
    /// Both read-only fields are filled only by OnValidate.
    /// </summary>
    [MReadOnly]
    public int basePrice;
    [MReadOnly]
    public int priceAfterModification;

    #endregion

    #region Private Methods

    /// <summary>
    /// Walks the three warehouse lists and swaps each Money entry for a new one with the scaled
    /// amount. RemoveAt followed by Insert at the same index keeps list order and length, so the
    /// loop index stays valid. Entries for other resources are left alone.
    /// </summary>
    private void MultiplyStartingConditionsData(StartingConditionsData data, string conditionTypeName) {
        for (int i = 0; i < data.startingWarehouseResources.Count; i++) {
            if (data.startingWarehouseResources[i].resource.resourceName == ResourceName.Money) {
                int moneyValue = data.startingWarehouseResources[i].amount;
                ResourceDefinition resource = data.startingWarehouseResources[i].resource;
                data.startingWarehouseResources.RemoveAt(i);
                data.startingWarehouseResources.Insert(i, new ResourceLinkWithAmount(resource, MultiplyValueInt(moneyValue, conditionTypeName + " starting warehouse money")));
            }
        }

        for (int i = 0; i < data.startingWarehouseResourcesPerPerson.Count; i++) {
            if (data.startingWarehouseResourcesPerPerson[i].resource.resourceName == ResourceName.Money) {
                int moneyValue = data.startingWarehouseResourcesPerPerson[i].amount;
                ResourceDefinition resource = data.startingWarehouseResourcesPerPerson[i].resource;
                data.startingWarehouseResourcesPerPerson.RemoveAt(i);
                data.startingWarehouseResourcesPerPerson.Insert(i, new ResourceLinkWithAmount(resource, MultiplyValueInt(moneyValue, conditionTypeName + " starting warehouse money per person")));
            }
        }

        for (int i = 0; i < data.startingWarehouseResourcesPerFamily.Count; i++) {
            if (data.startingWarehouseResourcesPerFamily[i].resource.resourceName == ResourceName.Money) {
                int moneyValue = data.startingWarehouseResourcesPerFamily[i].amount;
                ResourceDefinition resource = data.startingWarehouseResourcesPerFamily[i].resource;
                data.startingWarehouseResourcesPerFamily.RemoveAt(i);
                data.startingWarehouseResourcesPerFamily.Insert(i, new ResourceLinkWithAmount(resource, MultiplyValueInt(moneyValue, conditionTypeName + " starting warehouse money per family")));
            }
        }

        // Both ends of each gold range are scaled separately, e.g. (10, 20) with multiplier 1.5
        // becomes (15, 30).
        data.peasantSpawnMinMaxGoldPerPerson = MultiplyVector2Int(data.peasantSpawnMinMaxGoldPerPerson, conditionTypeName + " peasant spawn min max gold per person");
        data.artisanSpawnMinMaxGoldPerPerson = MultiplyVector2Int(data.artisanSpawnMinMaxGoldPerPerson, conditionTypeName + " noble spawn min max gold per person");
    }

    private Vector2Int MultiplyVector2Int(Vector2Int vector, string name) {
        Vector2Int modifiedVector = new Vector2Int(Mathf.RoundToInt(vector.x * multiplierToUse),
            Mathf.RoundToInt(vector.y * multiplierToUse));

        Debug.Log("Modified " + name + " from: " + "x." + vector.x.ToString() + " " + "y." + vector.y.ToString() + " to: " + "x." + modifiedVector.x.ToString() + " " + "y." + modifiedVector.y.ToString());

        return modifiedVector;
    }

    private int MultiplyValueInt(int value, string name) {
        // Mathf.RoundToInt rounds halves to the even integer, so 5 with multiplier 0.5 gives 2,
        // while 7 with 0.5 gives 4.
        int modifiedValue = Mathf.RoundToInt(value * multiplierToUse);
        Debug.Log("Modified " + name + " from: " + value.ToString() + " to: " + modifiedValue.ToString());
        return modifiedValue;
    }

    private float MultiplyValueFloat(float value, string name) {
        int modifiedValue = Mathf.RoundToInt(value * multiplierToUse);
        Debug.Log("Modified " + name + " from: " + value.ToString() + " to: " + modifiedValue.ToString());
        return modifiedValue;
    }
    #endregion

    public void OnValidate() {
        if (this.referenceResource != null) {
            this.basePrice = this.referenceResource.startingPrice;
            // A multiplier of zero or below leaves priceAfterModification at its previous value; a
            // missing reference resource leaves both fields unchanged.
            if (this.multiplierToUse > 0f) {
                // Truncates instead of rounding as the helpers do: base 15 with multiplier 1.5
                // gives 22.5, stored as 22.
                this.priceAfterModification = (int)(this.basePrice * this.multiplierToUse);
            }
        }
    }
}

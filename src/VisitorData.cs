/*
 * Holds visitor tuning as an asset: drinking cooldown ranges, bar opening hours, alcohol and meal
 * stock, profit per glass and the inn bed price.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "VisitorData", menuName = "Data/VisitorData")]
public class VisitorData : ScriptableObject{
    /// <summary>
    /// Runs on Inspector edits and lets each DurationMinMax range check itself.
    /// </summary>
    private void OnValidate() {
        drinkAlcoholNormalCooldown.OnValidate();
        drinkAlcoholCelebrationCooldown.OnValidate();
    }
    public DurationMinMax drinkAlcoholNormalCooldown;
    public DurationMinMax drinkAlcoholCelebrationCooldown;

    [Header("Alcolhol")]
    public int barOpenHour = 19;
    public int barCloseHour = 22;
    public int alcoholStackSize = 30;
    public int alcoholProfitPerGlass = 5;
    public int alcoholInBarStock = 30;

    [Header("Sleep")]
    public int innBedPrice = 10;

    public int mealsInBarStock = 30;
}

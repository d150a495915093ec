/*
 * Holds copper, silver and gold counts as plain integers; the constructor only assigns them.
 */
using UnityEngine;

public struct MoneyDistribution
{
    public int copper;
    public int silver;
    public int gold;

    public MoneyDistribution(int copper, int silver, int gold)
    {
        this.copper = copper;
        this.silver = silver;
        this.gold = gold;
    }
}

/*
 * Ingredient categories as bits starting at 1<<1, so several can share one value; Undefined (0)
 * means none is set.
 */
using System;

[Flags]
public enum CookingIngredient
{
    Undefined = 0,

    Meat = 1 << 1,
    MadeProduct = 1 << 2,
    AnimalProduct = 1 << 3,
    Grain = 1 << 4,
    Vegetable = 1 << 5,
    Fruit = 1 << 6
}

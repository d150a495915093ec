/*
 * Keeps carts in an ObjectDB, rebuilding each saved cart through EconomyManager.
 */
using UnityEngine;

public class CartDB : ObjectDB<Cart, CartSaveData>
{
    protected override Cart RestoreObject(CartSaveData saveData)
    {
        return EconomyManager.instance.RestoreCart(saveData);
    }
}

/*
 * Exposes an owner's read-only inventory view, icon and display name.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IHasInventory
{
    IInventoryView GetInventory();
    Sprite GetInventoryIcon();
    string GetInventoryOwnerName();
}

/*
 * Spawns Trashpile GameObjects under the economy manager's trashpile transform. Each gets a new
 * Inventory: DeliveryCart for a cart trashpile and Trashpile otherwise. Creation fills that
 * inventory up to its maximum, registers a new ID, and then runs Construct, Init and one step of
 * AfterLoadingFinished. Restoring runs Construct with the saved ID and position, and leaves the
 * remaining state to LoadSaveData.
 */
using UnityEngine;
using System.Collections.Generic;
public class TrashpileFactory{
    private GameObject trashpilePrefab;
    public TrashpileFactory(GameObject trashpilePrefab){
        this.trashpilePrefab = trashpilePrefab;
    }

    public Trashpile CreateTrashpile(Vector3Int pos, ActiveOrganization owner, List<ResourceCostTuple> resourcesToDrop, List<Equipment> equipmentToDrop, bool isCart){
        GameObject trashpile = GameObject.Instantiate(trashpilePrefab);
        // The Trashpile component is fetched first because it is passed as the owner of the
        // inventory made below.
        Trashpile newTrashpile = trashpile.GetComponent<Trashpile>();
        trashpile.transform.parent = EconomyManager.instance.trashpilesTransform;

        Inventory newInventory = null;
        if (isCart) {
            newInventory = EconomyManager.instance.CreateInventory(InventoryType.DeliveryCart, newTrashpile);
        } else {
            newInventory = EconomyManager.instance.CreateInventory(InventoryType.Trashpile, newTrashpile);
        }

        // A null or empty list skips the add, so a trashpile can start with an empty inventory.
        if (resourcesToDrop != null && resourcesToDrop.Count > 0) {
            resourcesToDrop = newInventory.AddResourcesToMax(resourcesToDrop);
        }
        if (equipmentToDrop != null && equipmentToDrop.Count > 0) {
            equipmentToDrop = newInventory.AddEquipmentToMax(equipmentToDrop);
        }
            // The ID is taken and registered in trashpileDB before Construct, which receives it
            // along with the position and inventory.
            int trashpileID = EconomyManager.instance.trashpileDB.GetNewID();
            EconomyManager.instance.trashpileDB.AddToDB(trashpileID, newTrashpile);
            newTrashpile.Construct(trashpileID, pos, newInventory, isCart);
            // Init with the owner runs after Construct, and AfterLoadingFinished after both.
            newTrashpile.Init(owner);
            newTrashpile.AfterLoadingFinished().MoveNext();
            return newTrashpile;
    }
    public Trashpile RestoreTrashpile(TrashpileSaveData saveData) {
        GameObject trashpile = GameObject.Instantiate(trashpilePrefab);
        Trashpile newTrashpile = trashpile.GetComponent<Trashpile>();
        trashpile.transform.parent = EconomyManager.instance.trashpilesTransform;

        Inventory newInventory = null;
        if (saveData.isCartTrashpile) {
            newInventory = EconomyManager.instance.CreateInventory(InventoryType.DeliveryCart, newTrashpile);
        } else {
            newInventory = EconomyManager.instance.CreateInventory(InventoryType.Trashpile, newTrashpile);
        }
        // The saved ID is used as it is and is not registered in trashpileDB here. Construct must
        // come before LoadSaveData, so the load runs on an object that already has its inventory.
        newTrashpile.Construct(saveData.trashpileID, saveData.posIngrid, newInventory, saveData.isCartTrashpile);
        newTrashpile.LoadSaveData(saveData).MoveNext();
        return newTrashpile;
    }
}

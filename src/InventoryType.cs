/*
 * Kinds of inventory holder, from NPCs and the player to storage furniture, workstations, carts
 * and caravans.
 */
using UnityEngine;

public enum InventoryType
{
    /// <summary>
    /// Values are implicit ordinals, so inserting an entry shifts the number of every later one.
    /// </summary>
    None,
    NPC,
    Chest,
    Regal,
    Cabinet,
    Barrel,
    BarrelRails,
    Silo,    
    GroundStorage,
    MeatHooks,
    Bookcase,
    Player,
    Feeder,
    Blueprint,
    Trashpile,
    WorkStation,
    WeaponRack,
    Store,
    StorageBox,
    Collector,
    Bar,
    Caravan,
    CaravanStorage,
    ForestFeeder,
    DeliveryCart,
    Altar,
    SmallBarrel,
    RustyBookcase, 
    SmallShelves,
    GroundDepository, 
    Drawers,
    Mineshaft,
    LoadingSite,    
}

/*
 * Anything that exposes an inventory view for resources to flow to or from.
 */
using UnityEngine;


    public interface IAIResourceFlowTarget
{
    IInventoryView GetInventory();
 }

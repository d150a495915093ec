/*
 * Registers the zone as a warehouse with WorldManager when the behavior is built. Store structures
 * entering or leaving the zone are reported to MarketManager as warehouse stores. The behavior
 * also listens for resources added to the zone's storage inventory.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using static Logger;

namespace ZoneBehaviors {
    public class WarehouseBehavior : ZoneBehavior {
        public WarehouseBehavior(Zone parent) {
            this.parent = parent;
            goals = new List<AIGoal>();
            WorldManager.instance.RegisterWarehouseAdded(parent);
        }

        public override void TargetableAddedToZone(IAITargetable targetable) {
            Structure structure = targetable as Structure;
            if (structure != null) {
                StructureBehavior.StoreBehavior store = structure.GetStructureBehavior() as StructureBehavior.StoreBehavior;
                if (store != null) {
                    MarketManager.instance.OnStoreAddedToWarehouse(store);
                }
            }
        }

        public override void TargetableRemovedFromZone(IAITargetable targetable) {
            Structure structure = targetable as Structure;
            if (structure != null) {
                StructureBehavior.StoreBehavior store = structure.GetStructureBehavior() as StructureBehavior.StoreBehavior;
                if (store != null) {
                    MarketManager.instance.OnStoreRemovedFromWarehouse(store);
                }
            }
        }

        public override void OnZoneDeleted() {
            WorldManager.instance.RegisterWarehouseRemoved(parent);
            // RemoveListener is given the same method as AddListener in OnAfterLoadingFinished, so
            // the handler attached there is the one removed; WorldManager is told first.
            parent.storageCollection.GetInventory().GetOnResourcesAddedEvent().RemoveListener(OnResourcesAdded);
        }

        public override void OnAfterLoadingFinished() {
            // The listener is attached here rather than in the constructor, and OnResourcesAdded
            // has an empty body.
            parent.storageCollection.GetInventory().GetOnResourcesAddedEvent().AddListener(OnResourcesAdded);
        }

        public void OnResourcesAdded(List<ResourceCostTuple> resources) {
        }

    }
}

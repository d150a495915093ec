/*
 * Links a caravan marketplace zone to MarketManager. Structures entering or leaving the zone are
 * reported as caravan stores or as caravan storage, depending on their structure behavior. The
 * zone has no AI goals of its own.
 */
using System.Collections.Generic;
namespace ZoneBehaviors {
    public class CaravanMarketplaceBehavior : ZoneBehavior {
        public CaravanMarketplaceBehavior(Zone parent) {
            this.parent = parent;
            goals = new List<AIGoal>();
        }

        public override void TargetableAddedToZone(IAITargetable targetable) {
            Structure structure = targetable as Structure;
            if (structure != null) {
                // A structure whose behavior is a StoreBehavior is reported only as a store; the
                // storage check runs only when it is not one.
                StructureBehavior.StoreBehavior store = structure.GetStructureBehavior() as StructureBehavior.StoreBehavior;
                if (store != null) {
                    MarketManager.instance.OnCaravanStoreAddedToMarket(parent, store);
                } else {
                    StructureBehavior.CaravanStorageBehavior storage = structure.GetStructureBehavior() as StructureBehavior.CaravanStorageBehavior;
                    if (storage != null) {
                        MarketManager.instance.OnCaravanStorageAddedToMarket(parent, storage);
                    }
                }
            }
        }

        public override void TargetableRemovedFromZone(IAITargetable targetable) {
            Structure structure = targetable as Structure;
            if (structure != null) {
                // Uses the same order as the add path, so each structure is reported the same way
                // on the way in and on the way out.
                StructureBehavior.StoreBehavior store = structure.GetStructureBehavior() as StructureBehavior.StoreBehavior;
                if (store != null) {
                    MarketManager.instance.OnCaravanStoreRemovedFromMarket(parent, store);
                } else {
                    StructureBehavior.CaravanStorageBehavior storage = structure.GetStructureBehavior() as StructureBehavior.CaravanStorageBehavior;
                    if (storage != null) {
                        MarketManager.instance.OnCaravanStorageRemovedFromMarket(parent, storage);
                    }
                }
            }
        }
    }
}

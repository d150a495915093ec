/*
 * Reports each structure with a StoreBehavior that enters or leaves the zone to MarketManager,
 * together with this zone. The zone has no goals.
 */
using System.Collections.Generic;
namespace ZoneBehaviors {
    public class MarketplaceBehavior : ZoneBehavior {
        public MarketplaceBehavior(Zone parent) {
            this.parent = parent;
            goals = new List<AIGoal>();
        }

        public override void TargetableAddedToZone(IAITargetable targetable) {
            // The as-cast gives null for targetables that are not structures, and those fall
            // through without any call.
            Structure structure = targetable as Structure;
            if(structure != null) {
                StructureBehavior.StoreBehavior store = structure.GetStructureBehavior() as StructureBehavior.StoreBehavior;
                if (store != null) {
                    MarketManager.instance.OnStoreAddedToMarket(parent, store);
                }
            }
        }

        public override void TargetableRemovedFromZone(IAITargetable targetable) {
            Structure structure = targetable as Structure;
            if (structure != null) {
                StructureBehavior.StoreBehavior store = structure.GetStructureBehavior() as StructureBehavior.StoreBehavior;
                if (store != null) {
                    MarketManager.instance.OnStoreRemovedFromMarket(parent, store);
                }
            }
        }
    }
}

/*
 * A zone behavior with no goals whose hooks all have empty bodies. Its OnZoneDeleted and
 * OnAfterLoadingFinished overrides do not call the base versions, so nothing runs for these
 * events, and OnResourcesAdded also does nothing.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using static Logger;

namespace ZoneBehaviors {
    public class PublicBehavior : ZoneBehavior {
        public PublicBehavior(Zone parent) {
            this.parent = parent;
            goals = new List<AIGoal>();
        }

        public override void TargetableAddedToZone(IAITargetable targetable) {
        }

        public override void TargetableRemovedFromZone(IAITargetable targetable) {
        }

        public override void OnZoneDeleted() {
        }

        public override void OnAfterLoadingFinished() {
        }

        public void OnResourcesAdded(List<ResourceCostTuple> resources) {
        }

    }
}

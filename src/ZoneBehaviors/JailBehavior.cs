/*
 * Registers the zone as a jail with CriminalityManager as soon as the behavior is built. It
 * unregisters the zone on deletion, after the base deletion step has run. There are no goals, and
 * targetables are ignored.
 */
using System.Collections.Generic;
using static Logger;

namespace ZoneBehaviors {
    public class JailBehavior : ZoneBehavior {
        public JailBehavior(Zone parent) {
            this.parent = parent;
            goals = new List<AIGoal>();
            CriminalityManager.instance.AddJailZone(parent);
        }
        public override void TargetableAddedToZone(IAITargetable targetable) {
        }
        public override void TargetableRemovedFromZone(IAITargetable targetable) {
        }
        public override void OnZoneDeleted() {
            base.OnZoneDeleted();
            CriminalityManager.instance.RemoveJailZone(parent);
        }
    }
}

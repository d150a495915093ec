/*
 * Registers the zone with TheatreManager when the behavior is built and unregisters it on
 * deletion, after the base deletion step. Its two goals play at the theatre and empty it, and
 * targetables entering or leaving are ignored.
 */
using System.Collections.Generic;

namespace ZoneBehaviors {
    public class TheatreBehavior : ZoneBehavior {
        public TheatreBehavior(Zone parent) {
            this.parent = parent;
            this.goals = new List<AIGoal>() {
                new GPlayAtTheatre(parent),
                new GEmptyTheatre(parent)
            };

            TheatreManager.instance.RegisterTheatreAdded(parent);
        }

        public override void OnZoneDeleted() {
            base.OnZoneDeleted();
            TheatreManager.instance.RegisterTheatreRemoved(parent);
        }

        public override void TargetableAddedToZone(IAITargetable targetable) {
        }

        public override void TargetableRemovedFromZone(IAITargetable targetable) {
        }
    }
}

/*
 * Sets up a hospital zone with an empty goal list, no production tracker and no save data;
 * structures entering or leaving the zone are ignored.
 */
using System.Collections.Generic;

namespace ZoneBehaviors
{
    public class HospitalBehavior : ZoneBehavior
    {
        public HospitalBehavior(Zone parent)
        {
            this.parent = parent;
            this.goals = new List<AIGoal>
            {
            };
        }

        public override void TargetableAddedToZone(IAITargetable targetable)
        {
        }

        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {
        }
    }
}

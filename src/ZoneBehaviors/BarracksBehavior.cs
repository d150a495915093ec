/*
 * Sets its parent zone and starts with no AI goals, and does nothing when targetables are added to
 * or removed from the zone.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZoneBehaviors
{
    public class BarracksBehavior : ZoneBehavior
    {
        public BarracksBehavior(Zone parent)
        {
            this.parent = parent;
            goals = new List<AIGoal>();
        }

        public override void TargetableAddedToZone(IAITargetable targetable)
        {

        }

        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {
        }
    }
}

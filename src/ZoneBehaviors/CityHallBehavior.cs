/*
 * Gives its zone an empty AI goal list and leaves both targetable hooks empty, so the zone gets no
 * work from this behavior.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZoneBehaviors
{
	public class CityHallBehavior : ZoneBehavior
    {
		public CityHallBehavior(Zone parent)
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

/*
 * Sets up a graveyard zone whose two goals, burying unowned NPCs and cleaning graves, both run
 * with the Morticians work group. It keeps no tracker or save data and ignores structures entering
 * or leaving.
 */
using System.Collections.Generic;

namespace ZoneBehaviors
{
    public class GraveyardBehavior : ZoneBehavior
    {
        public GraveyardBehavior(Zone parent)
        {
            this.parent = parent;

            this.goals = new List<AIGoal>
            {
                new GBuryUnownedNPC(parent,WorkGroupName.Morticians),
                new GCleanGraveClergy(parent,WorkGroupName.Morticians),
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

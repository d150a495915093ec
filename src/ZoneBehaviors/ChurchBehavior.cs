using System.Collections.Generic;

namespace ZoneBehaviors
{
    /// <summary>
    /// Church zone: it has no worker goals. It only exists to be registered with the clergy system.
    /// </summary>
    public class ChurchBehavior : ZoneBehavior
    {
        public ChurchBehavior(Zone parent)
        {
            this.parent = parent;
            this.goals = new List<AIGoal>
            {
            };

            //Register that a church was created at a location, for use in the city's congregation behaviour later.
            ClergyManager.instance.RegisterChurchAdded(parent);
        }


        public override void TargetableAddedToZone(IAITargetable targetable)
        {
        }

        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {
        }

        /// <summary>
        /// The church is unregistered after base cleanup, keeping the clergy registry in step with
        /// the zone's lifetime.
        /// </summary>
        public override void OnZoneDeleted()
        {
            base.OnZoneDeleted();
            ClergyManager.instance.RegisterChurchRemoved(parent);
        }
    }
}

using System.Collections.Generic;

namespace ZoneBehaviors
{
    /// <summary>
    /// Chapel zone: it has no worker goals. It exists to be registered with the clergy system for
    /// congregations.
    /// </summary>
    public class ChapelBehavior : ZoneBehavior
    {
        public ChapelBehavior(Zone parent)
        {
            this.parent = parent;
            this.goals = new List<AIGoal>
            {
            };

            //Register that a chapel was created at a location, for use in the city's congregation behaviour later.
            ClergyManager.instance.RegisterChapelAdded(parent);
        }


        public override void TargetableAddedToZone(IAITargetable targetable)
        {
        }

        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {
        }

        /// <summary>
        /// This pairs with the constructor's registration. Skipping it would leave a deleted chapel
        /// in the clergy registry.
        /// </summary>
        public override void OnZoneDeleted()
        {
            base.OnZoneDeleted();
            ClergyManager.instance.RegisterChapelRemoved(parent);
        }
    }
}

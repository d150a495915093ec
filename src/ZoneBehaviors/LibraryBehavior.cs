using System.Collections.Generic;

namespace ZoneBehaviors
{
    /// <summary>
    /// Library zone: it has no goals and no saved state. It exists for its zone type alone.
    /// </summary>
    public class LibraryBehavior : ZoneBehavior
    {
        public LibraryBehavior(Zone parent)
        {
            this.parent = parent;
            this.goals = new List<AIGoal>
            {
            };
        }

        /// <summary>
        /// Targetables do not affect library state.
        /// </summary>
        public override void TargetableAddedToZone(IAITargetable targetable)
        {
        }

        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {
        }
    }
}

/*
 * Placed buildable object that a named initiator can mark or unmark for removal; it also knows its
 * owning zone and asset.
 */
using UnityEngine;

 public interface IBuildableObject : IAITargetable
    {
    bool TryMarkForRemoval(RemoveStructureInitiatorName removeStructureInitiatorName);
    bool TryRemoveMarkForRemoval(RemoveStructureInitiatorName removeStructureInitiatorName);
    bool IsMarkedForRemoval();
    bool CanBeRemoved();
    Zone GetOwningZone();
    IBuildableObjectAsset GetBuildableObjectAsset();
}

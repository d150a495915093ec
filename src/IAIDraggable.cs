/*
 * Members an object exposes so an agent can drag it: a start and stop pair, movement callbacks,
 * state and id.
 */
using UnityEngine;

public interface IAIDraggable
{
    string GetState();
    void StartDragging(AIAgent agent);
    bool CanDrag();
    void StopDragging();
    void OnDraggedMovement(Vector3 previousPos, Vector3 nextPos);
    void OnNoDraggedMovement();
    string GetID();
}

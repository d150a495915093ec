/*
 * Core contract for anything an agent can target. It combines grid position, inventory,
 * notifications, identity and serialization with access points, reservation and inaccessibility
 * tracking.
 */
using System.Collections.Generic;
using UnityEngine;


    public interface IAITargetable : IGridObject, IAIResourceFlowTarget, INotificationTarget, IDBItem, ISerializable
    {
        List<AccessPoint> GetAccessPoints(Vector3Int startingPos, AIAgent aiAgent);
        List<Vector3Int> GetRotateToPosInGrid();

        List<AIAgent> GetReservers();
        void ReserveAsTarget(AIAgent aiAgent);
        void FreeAsTarget(AIAgent aiAgent);
        bool IsReserved();
        bool CanReserve();

        float GetTimePassed();
        void SetTimePassed(float timePassed);
        /// <summary>
        /// Plan reservations are tied to a plan step and tracked alongside current reservers, since
        /// the combined getters below return both.
        /// </summary>
        void ReserveAsPlanTarget(AIAgent agent, ActivityPlanStep planStep);
        void FreeAsPlanTarget(AIAgent agent, ActivityPlanStep planStep);
        bool IsOrHasPlannedReservers(AIAgent ignoreAgent);
        List<AIAgent> GetCurrentAndPlannedReservers();
        List<ReserverWithActivity> GetCurrentAndPlannedReserversWithActivity();
        int GetMaxReservers();
        int GetWealthValue();
        void MarkInaccessible();
        /// <summary>
        /// The check takes a world time as uint, so whether a target counts as inaccessible can
        /// depend on when it is asked.
        /// </summary>
        bool IsMarkedInaccessible(uint worldTime);
        bool TriggersNotificationNotReached();
        string GetTargetableDisplayName();
    }

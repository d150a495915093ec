/*
 * Links a villa zone to a visiting WorldOrganization, averages beauty over its tiles, and saves
 * the visitor as a numeric ID. Bind turns that ID back into the organization through NPCManager's
 * database, with -1 meaning no visitor.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZoneBehaviors
{
    public class VillaBehaviorSaveData
    {
        public int invitedOrganizationID;
    }

    public class VillaBehavior : ZoneBehavior
    {
        public WorldOrganization invitedOrganization;

        public VillaBehavior(Zone parent)
        {
            this.parent = parent;
            goals = new()
            {

            };
        }

        public override void TargetableAddedToZone(IAITargetable targetable)
        {

        }
        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {

        }
        public override void OnZoneDeleted()
        {
            base.OnZoneDeleted();
            // After base deletion runs, a visit in progress is marked as ended early and then
            // ended.
            if(invitedOrganization != null)
            {
                invitedOrganization.hostingImpact.endedEarly = true;
                invitedOrganization.EndNobleFamilyVisit();
            }
        }
        public float GetAverageBeautyValue()
        {
            // Beauty is summed as an int and divided as a float: tiles with beauty 2, 3 and 4 give
            // 9 / 3 = 3.0; with no tiles it is 0 / 0, which gives NaN.
            int currBeautyValue = 0;
            List<Vector3Int> zoneTiles = GetParentZone().GetZoneTiles();
            foreach (Vector3Int tilePos in zoneTiles)
            {
                currBeautyValue += BeautyManager.instance.GetBeautyAtPosition(tilePos);
            }
            return (float)currBeautyValue / zoneTiles.Count;
        }
        protected override string SerializeSpecific()
        {
            VillaBehaviorSaveData invitedId = new VillaBehaviorSaveData()
            {
                invitedOrganizationID = invitedOrganization == null ? -1 : invitedOrganization.GetNumID(),
            };
            return JsonUtility.ToJson(invitedId);
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            var saveData = JsonUtility.FromJson<VillaBehaviorSaveData>(jsonData);
        }
        protected override void BindSaveDataSpecific(string jsonData)
        {
            var saveData = JsonUtility.FromJson<VillaBehaviorSaveData>(jsonData);
            if (saveData.invitedOrganizationID != -1)
            {
                // Looked up during bind rather than load.
                invitedOrganization = NPCManager.instance.worldOrganizationDB.GetItemByID(saveData.invitedOrganizationID);
            }
        }
    }
}

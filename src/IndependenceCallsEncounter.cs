/*
 * A couple asks to split their branch off a peasant family. GetFamilyMemberBranchList gathers the
 * couple and then, step by step, the partners and children who are in the organization. A request
 * needs an active partner, neither spouse heading the organization, and both the branch and the
 * rest of the family larger than three. Resolving splits the organization along that branch and
 * passes on moneyTransferPercentage.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "IndependenceCallsEncounter", menuName = "PublicHearingEncounters/IndependenceCallsEncounter")]
public class IndependenceCallsEncounter : PublicHearingEncounterDefinition
{
    [Header("Specific")]
    [Range(0,1)]
    public float moneyTransferPercentage = 0.25f;

    public override bool CanRequestEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        WorldNPC worldNPC = activeNpc.GetPartner();
        if (worldNPC != null && worldNPC.HasActiveNPC() && activeOrganization.worldOrganization.IsPeasantFamilyBusiness() && activeOrganization.GetHeadOfOrganization() != activeNpc.worldNPC && activeOrganization.GetHeadOfOrganization() != worldNPC)
        {
            int count = GetFamilyMemberBranchList(activeNpc, activeOrganization).Count;
            // Example: 10 active members with a branch of 4 passes, since 6 > 3 and 4 > 3; a
            // branch of 3 fails.
            return ((activeOrganization.GetActiveMembers().Count - count) > 3) && count > 3;
        }
        return false;
    }

    public override PublicHearingEncounterContextData CalculateEncounterContextData(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        return new PublicHearingEncounterContextData()
        {
            activeNPC = activeNpc.GetPartner().activeNPC
        };
    }

    public override bool CanResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        // Re-runs the full request test, rebuilding the branch, so resolution uses the family as
        // it is at that moment.
        return CanRequestEncounter(activeNpc, activeOrganization);
    }

    protected override void OnResolveEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
        // The branch list is rebuilt here rather than taken from the context.
        NPCManager.instance.SplitOrganization(activeOrganization, activeNpc.worldNPC, GetFamilyMemberBranchList(activeNpc, activeOrganization), moneyTransferPercentage);
    }

    private List<WorldNPC> GetFamilyMemberBranchList(ActiveNPC activeNpc, ActiveOrganization activeOrganization)
    {
        // Breadth-first search over partner and child links, limited to organization members; NPCs
        // are marked as visited when queued, so none is added twice.
        HashSet<WorldNPC> organizationMembers = new HashSet<WorldNPC>(activeOrganization.worldOrganization.GetMembers());
        HashSet<WorldNPC> visitedMembers = new HashSet<WorldNPC>();
        List<WorldNPC> foundNPCs= new List<WorldNPC>();
        Queue<WorldNPC> pendingNPCs = new Queue<WorldNPC>();

        pendingNPCs.Enqueue(activeNpc.worldNPC);
        visitedMembers.Add(activeNpc.worldNPC);

        // The starting partner is queued without the membership check that later links go through.
        pendingNPCs.Enqueue(activeNpc.GetPartner());
        visitedMembers.Add(activeNpc.GetPartner());

        while (pendingNPCs.Count != 0)
        {
            WorldNPC npc = pendingNPCs.Dequeue();
            foundNPCs.Add(npc);
            WorldNPC partner = npc.GetPartner();
            if (partner != null && organizationMembers.Contains(partner) && !visitedMembers.Contains(partner))
            {
                pendingNPCs.Enqueue(partner);
                visitedMembers.Add(partner);
            }

            foreach(BaseNPC child in npc.baseNPC.children) 
            {
                // Null children and children without a world NPC are skipped.
                WorldNPC childWorldNPC = child?.worldNPC;
                if(childWorldNPC != null && organizationMembers.Contains(childWorldNPC) && !visitedMembers.Contains(childWorldNPC))
                {
                    pendingNPCs.Enqueue(childWorldNPC);
                    visitedMembers.Add(childWorldNPC);
                }
            }
        }
        return foundNPCs;
    }

    protected override void OnNeglectEncounter(ActiveNPC activeNpc, ActiveOrganization activeOrganization, PublicHearingEncounterContextData context)
    {
    }
}

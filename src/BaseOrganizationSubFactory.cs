/*
 * Creates BaseOrganization records from a name, profession and organization type, or rebuilds them
 * from save data. Generation takes a new ID from the base organization database and registers the
 * record there. Restoring does neither and leaves all state, including the ID, to LoadSaveData.
 */
using UnityEngine;
public class BaseOrganizationSubFactory{
    public BaseOrganization GenerateBaseOrganization(string organizationName, NPCProfessionName profession, OrganizationType organizationType){
        BaseOrganization newBaseOrganization = new BaseOrganization();
        newBaseOrganization.SetOrganizationName(organizationName);
        newBaseOrganization.SetAssociatedProfession(profession);
        newBaseOrganization.SetOrganizationType(organizationType);
        newBaseOrganization.id = NPCManager.instance.baseOrganizationDB.GetNewID();
        NPCManager.instance.baseOrganizationDB.AddToDB(newBaseOrganization.id, newBaseOrganization);

        return newBaseOrganization;
    }

    public BaseOrganization RestoreBaseOrganization(BaseOrganizationSaveData saveData){
        BaseOrganization newBaseOrganization = new BaseOrganization();
        // Stepping the enumerator once runs the restore synchronously, up to its first yield.
        newBaseOrganization.LoadSaveData(saveData).MoveNext();

        return newBaseOrganization;
    }
}

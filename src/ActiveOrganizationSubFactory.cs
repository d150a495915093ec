/*
 * Builds ActiveOrganization objects, either new from a WorldOrganization or rebuilt from save
 * data. Both paths link the world and base organization before Init, so Init runs with those links
 * in place. Only the new path takes an ID and registers the object in the active organization
 * database. A restored object gets its remaining state from LoadSaveData, whose enumerator is
 * advanced a single step.
 */
using UnityEngine;
public class ActiveOrganizationSubFactory{
    public ActiveOrganization GenerateActiveOrganization(WorldOrganization worldOrganization){
        ActiveOrganization newActiveOrganization = new ActiveOrganization();
        newActiveOrganization.SetWorldOrganization(worldOrganization);
        newActiveOrganization.SetBaseOrganization(worldOrganization.baseOrganization);
        newActiveOrganization.Init();
        newActiveOrganization.id = NPCManager.instance.activeOrganizationDB.GetNewID();

        // These two flags are set after Init, so they replace anything Init assigned to them.
        newActiveOrganization.mealTargetsAreAutomated = true;
        newActiveOrganization.allowSupplementingMeals = true;

        NPCManager.instance.activeOrganizationDB.AddToDB(newActiveOrganization.id, newActiveOrganization);

        return newActiveOrganization;
    }

    public ActiveOrganization RestoreActiveOrganization(OrganizationSaveData saveData){        
        ActiveOrganization newActiveOrganization = new ActiveOrganization();
        // The world organization must already be in worldOrganizationDB, because its
        // baseOrganization is read on the next lines.
        WorldOrganization worldOrganization = NPCManager.instance.worldOrganizationDB.GetItemByID(saveData.worldID);
        newActiveOrganization.SetWorldOrganization(worldOrganization);
        newActiveOrganization.SetBaseOrganization(worldOrganization.baseOrganization);
        newActiveOrganization.Init();
        // One MoveNext runs the load only as far as its first yield, if it has one.
        newActiveOrganization.LoadSaveData(saveData).MoveNext();

        return newActiveOrganization;
    }
}

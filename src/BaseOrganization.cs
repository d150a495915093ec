/*
 * Holds an organization's identity (numeric id, name, type and associated profession) plus links
 * to its world and active counterparts, and round-trips the scalar fields through
 * BaseOrganizationSaveData. The two organization links are not part of the save data. Loading is
 * staged: LoadSaveData restores the fields, BindSaveData only casts its input, and
 * AfterLoadingFinished runs once per instance and replaces a clergy organization's saved name with
 * a localized display name.
 */
using System.Collections;

public class BaseOrganization : ISerializable, IDBItem
{
    public int id;
    private string organizationName;

    public WorldOrganization worldOrganization;
    public ActiveOrganization activeOrganization;

    private NPCProfessionName associatedProfession;
    private OrganizationType organizationType;

    private bool hasExecutedAfterLoadingFinished;

    #region Save/Load
    public ISerializableItem Serialize()
    {
        BaseOrganizationSaveData saveData = new BaseOrganizationSaveData();
        saveData.id = id;
        // Enums are stored as ints, and the organization name goes into the save field called
        // lastName.
        saveData.familyProfession = (int)associatedProfession;
        saveData.organizationType = (int)organizationType;
        saveData.lastName = organizationName;
        return saveData;
    }
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        BaseOrganizationSaveData baseOrganizationSaveData = (BaseOrganizationSaveData)saveData;

        id = baseOrganizationSaveData.id;
        organizationType = (OrganizationType)baseOrganizationSaveData.organizationType;
        // The profession passes through VersionPatchUtilities, while the organization type is cast
        // directly from its int.
        associatedProfession = VersionPatchUtilities.LoadNPCProfessionNameValue(baseOrganizationSaveData.familyProfession);
        organizationName = baseOrganizationSaveData.lastName;

        yield break;
    }
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        BaseOrganizationSaveData baseOrganizationSaveData = (BaseOrganizationSaveData)saveData;
    
        yield break;
    }
    public IEnumerator AfterLoadingFinished()
    {
        // This flag keeps the body to one run per instance, even if the loader calls it again.
        if (hasExecutedAfterLoadingFinished)
        {
            yield break;
        }
        hasExecutedAfterLoadingFinished = true;

        // Whatever name was saved for a clergy organization is overwritten here, so a clergy name
        // set through SetOrganizationName does not survive a save/load cycle.
        if (IsClergyOrganization())
        {
            organizationName = LocalizationManager.GetDisplayName(OrganizationType.Clergy);
        }

        yield break;
    }
    #endregion

    #region IDBItem
    public string GetID()
    {
        // Builds a string key from the numeric id; for example, id 7 gives "OrganizationBase_7".
        return "OrganizationBase_" + id.ToString();
    }
    public int GetNumID()
    {
        return id;
    }
    public void OnPrepareDestroyDBItem()
    {
    }
    public void OnDestroyDBItem()
    {
    }
    #endregion

    public string GetOrganizationName() => organizationName;
    public void SetOrganizationType(OrganizationType organizationType) => this.organizationType = organizationType;
    public void SetAssociatedProfession(NPCProfessionName associatedProfession) => this.associatedProfession = associatedProfession;
    public NPCProfessionName GetAssociatedProfession() => associatedProfession;
    public OrganizationType GetOrganizationType() => organizationType;
    public bool IsClergyOrganization() => organizationType == OrganizationType.Clergy;
    public void SetOrganizationName(string lastName) => organizationName = lastName;
    public bool IsCaravanFamily() => organizationType == OrganizationType.Caravan;
    /// <summary>
    /// These two checks only test the public link fields for null, so they reflect whatever the
    /// owning code assigned.
    /// </summary>
    public bool HasActiveOrganization() => activeOrganization != null;
    public bool HasWorldOrganization() => worldOrganization != null;
}

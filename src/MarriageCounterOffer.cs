/*
 * Holds a marriage counter offer of two initial NPCs, one from the ruling family and one from our
 * family, plus an optional extra pair. It is saved as numeric NPC IDs. On load, LoadSaveData only
 * casts the data, and BindSaveData turns the IDs back into WorldNPC references through
 * NPCManager's world NPC database, so that database must be filled before binding.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Save form of the offer, with one numeric WorldNPC ID per role. The extra pair can be -1.
/// </summary>
[System.Serializable]
public class MarriageCounterOfferSaveData : ISerializableItem
{
    public int initialRulingFamilyNPCID;

    public int initialOurFamilyNPCID;

    public int extraRulingFamilyNPCID;

    public int extraOurFamilyNPCID;
}

/// <summary>
/// The two initial NPCs are the core of the offer; the extra pair is optional and may be null.
/// </summary>
public class MarriageCounterOffer : ISerializable
{
    public WorldNPC initialRulingFamilyNPC;

    public WorldNPC initialOurFamilyNPC;

    public WorldNPC extraRulingFamilyNPC;

    public WorldNPC extraOurFamilyNPC;

    /// <summary>
    /// The initial NPCs must be set, since each one is dereferenced for its ID. A missing extra pair
    /// is saved as -1, which the bind resolves to null.
    /// </summary>
    public ISerializableItem Serialize()
    {
        MarriageCounterOfferSaveData data = new MarriageCounterOfferSaveData();
        data.initialRulingFamilyNPCID = initialRulingFamilyNPC.GetNumID();
        data.initialOurFamilyNPCID = initialOurFamilyNPC.GetNumID();
        data.extraRulingFamilyNPCID = extraRulingFamilyNPC == null ? -1 : extraRulingFamilyNPC.GetNumID();
        data.extraOurFamilyNPCID = extraOurFamilyNPC == null ? -1 : extraOurFamilyNPC.GetNumID();

        return data;
    }

    /// <summary>
    /// Does nothing beyond the cast, because every field is a reference and is restored in
    /// BindSaveData.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        MarriageCounterOfferSaveData data = (MarriageCounterOfferSaveData)saveData;

        yield break;
    }

    /// <summary>
    /// Each ID is looked up in NPCManager.instance.worldNPCDB, including a saved -1 for a missing
    /// extra NPC.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        MarriageCounterOfferSaveData data = (MarriageCounterOfferSaveData)saveData;

        initialRulingFamilyNPC = NPCManager.instance.worldNPCDB.GetItemByID(data.initialRulingFamilyNPCID);
        initialOurFamilyNPC = NPCManager.instance.worldNPCDB.GetItemByID(data.initialOurFamilyNPCID);
        extraRulingFamilyNPC = NPCManager.instance.worldNPCDB.GetItemByID(data.extraRulingFamilyNPCID);
        extraOurFamilyNPC = NPCManager.instance.worldNPCDB.GetItemByID(data.extraOurFamilyNPCID);

        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {
        yield break;
    }
}

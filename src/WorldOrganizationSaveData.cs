/*
 * Flat save form of a world organization. It stores IDs for its base, head, members, animals,
 * relationships and deliveries, along with nested work-group, clergy and marriage-counter-offer
 * data, wealth figures, timestamps and the five hosting-impact flags. Everything is kept as plain
 * values so Unity serialization can write it.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[System.Serializable]
public class WorldOrganizationSaveData : ISerializableItem, IDBItemSaveData
{
	public int id;

	public int baseID;

	public int headOfOrganizationID;

    public List<int> memberIDs;

    public List<int> animalMembersIds;

    public int familyController;

    public uint lastSetOrganizationOwnerTimestamp;

    public int adoptionTargetNPCID;

    /// <summary>
    /// Unity's FormerlySerializedAs lets data saved under the field name "relationshipIDs" load
    /// into this field.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("relationshipIDs")]
    public List<int> organizationRelationshipIDs;

    public bool hasRolledAnimalPreference;

    public float petDogCatPercentagePreference;

    public bool isPetLover;

    public NPCOrganizationWorkGroupSaveData workGroupSaveData;

    public NPCFamilyClergySaveData clergySaveData;

    public int wealthClass;

    public int totalLastDayFamilyWealth;

    public int totalLastLastDayFamilyWealth;

    /// <summary>
    /// Stores the IDs of a MarriageCounterOffer. Its extra pair can be -1.
    /// </summary>
    public MarriageCounterOfferSaveData marriageCounterOfferSaveData;

    public uint lastMarriageOfferTimestamp;

    public int[] activeDeliveriesIDs;

    public int[] carriedDeliveriesIDs;

    public uint lastNobleFamilyInfluenceTimestamp;

    public int hostedInVillaID;

    public uint hostedInVillaTimestamp;

    /// <summary>
    /// These five flags match HostingImpactFlags' problem flags. endedEarly has no saved
    /// counterpart here.
    /// </summary>
    public bool hostingImpactBadBed;

    public bool hostingImpactBadMeal;

    public bool hostingImpactBadTemperature;

    public bool hostingImpactUglyVilla;

    public bool hostingImpactNoBishopOrChapel;

    public uint lastNobleDonationTimestamp;

	public int GetNumID()
	{
		return id;
	}


}

/*
 * A profession asset with its name, icon, tier, social class and availability flags, plus a
 * serializable record of measured work minutes per NPC for a day index.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Profession", menuName = "Definitions/Profession")]
public class ProfessionDefinition : ScriptableObject
{
    public NPCProfessionName professionName;
    public Sprite professionIcon;
    public NPCProfessionTier tier;
    [Header("Generates family members with types")]
    public SocialClassType classType;
    public bool canBeSuppliedInFavors = true;
    public bool currentlyUnobtainable;

    public bool IsUnobtainable()
    {
        return currentlyUnobtainable;
    }

    public bool IsModuleRestricted()
    {
        // Carpenting and Architecture are restricted only while the ConstructionTiers game module
        // is inactive; every other profession returns false.
        return (professionName == NPCProfessionName.Carpenting || professionName == NPCProfessionName.Architecture) && GameManager.instance.IsGameModuleActive(GameModuleName.ConstructionTiers) == false;
    }

    [System.Serializable]
    public class ProfessionMeasuredWorkData
    {
        public float gameStartIdentifier;
        public uint dayIndex;
        public List<NPCMeasuredData> npcMeasuredData;

        [System.Serializable]
        public class NPCMeasuredData
        {
            public int npcID;
            public uint minutes;
        }
    }
}

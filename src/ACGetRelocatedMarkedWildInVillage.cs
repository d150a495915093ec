/*
 * Relocation variant for a wild animal. It needs the wild-animal leash state and produces the
 * relocated-wild-animal state, with the same weight and zero execution time the base sets.
 */
using System.Collections.Generic;
using UnityEngine;

public class ACGetRelocatedMarkedWildInVillage : ACGetRelocatedAnimal
{
    public ACGetRelocatedMarkedWildInVillage(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
    {
        AddStateEffect("Agent_relocatedWildAnimal", true);
        AddStatePrecondition("Agent_wildAnimalLeashed", true);
        weight = 4;
        requiresProfession = false;
        baseExecutionTime = 0;
    }
}

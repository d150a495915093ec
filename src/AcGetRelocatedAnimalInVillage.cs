/*
 * Holds two concrete relocation activities built on the animal base. Each pairs a leash
 * precondition with a matching relocated state effect.
 */
using System.Collections.Generic;
using UnityEngine;

public class AcGetRelocatedAnimalInVillage : ACGetRelocatedAnimal
{
    public AcGetRelocatedAnimalInVillage(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
    {
        AddStateEffect("Agent_relocatedAnimal", true);
        AddStatePrecondition("Agent_animalLeashed", true);
        weight = 4;
        requiresProfession = false;
        baseExecutionTime = 0;
    }
}
/// <summary>
/// Variant for a leaving animal. It needs the leaving-animal leash state and produces the
/// relocated-leaving-animal state, with the base's weight of 4 and zero execution time.
/// </summary>
public class ACGetRelocateLeaving : ACGetRelocatedAnimal
{
    public ACGetRelocateLeaving(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
    {
        AddStateEffect("Agent_relocatedLeavingAnimal", true);
        AddStatePrecondition("Agent_leavingAnimalLeashed", true);
        weight = 4;
        requiresProfession = false;
        baseExecutionTime = 0;
    }
}

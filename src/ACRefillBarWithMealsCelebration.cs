/*
 * Meal refill variant for celebration bars. It considers all targets, accepts only bars that the
 * celebration manager validates, and uses weight 2 instead of the normal variant's 10.
 */
using System.Collections.Generic;

public class ACRefillBarWithMealsCelebration : ACRefillBarWithMeals
{
	public ACRefillBarWithMealsCelebration(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments)
	{
		this.weight = 2;
	}

	protected override bool ValidateTargetable(IAITargetable targetable)
	{
		return GOccupyBarCelebration.ValidateTargetabeForOccupyAndRefill(targetable, this.AIAgent);
	}

	protected override List<IAITargetable> GetRefillBarSpecificValidTargets()
	{
		return this.allTargets;
	}

	protected override bool ValidBarForZone(Structure barStructure)
	{
		return PublicCelebrationManager.instance.ValidateIsCelebrationBar(barStructure);
	}
}

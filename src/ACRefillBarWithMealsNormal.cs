/*
 * Meal refill variant for ordinary bars. It uses the activity's own targets, lets every bar pass
 * the zone check, and uses weight 10.
 */
using System.Collections.Generic;

public class ACRefillBarWithMealsNormal : ACRefillBarWithMeals
{
	public ACRefillBarWithMealsNormal(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments)
	{
		this.weight = 10;
	}

	protected override bool ValidateTargetable(IAITargetable targetable)
	{
		return GOccupyBarNormal.ValidateTargetabeForOccupyAndRefill(targetable, this.AIAgent);
	}

	protected override List<IAITargetable> GetRefillBarSpecificValidTargets()
	{
		return this.activityTargets;
	}

	protected override bool ValidBarForZone(Structure barStructure)
	{
		return true;
	}
}

/*
 * Alcohol refill variant for ordinary bars. Candidates are the activity's own targets, every bar
 * passes the zone check, and the weight is 10 instead of the celebration variant's 2.
 */
using System.Collections.Generic;

public class ACRefillBarWithAlcoholNormal : ACRefillBarWithAlcohol
{
	public ACRefillBarWithAlcoholNormal(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ProductionRecipe recipe) : base(aiAgent, sfxData, bonusEquipments, recipe)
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

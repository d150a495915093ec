/*
 * Reports whether an agent's current goal may be interrupted for meal preparation; bar, store and
 * purchase goals refuse.
 */
using UnityEngine;

public static class GPrepareMealsNoninterruptive
{
	public static bool CanInterrupt(AIGoal currentGoal)
    {
		if (currentGoal is GOccupyBar || currentGoal is GRefillBar ||
			currentGoal is GOccupyStore || currentGoal is GPurchaseAnimal ||
			currentGoal is GPurchaseResources || currentGoal is GPurchaseResourcesAnimalFood)
        {
			return false;
        }
        return true;
    }
}

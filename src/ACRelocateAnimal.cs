/*
 * Base for activities in which an NPC leads a leashed animal to a location. Subclasses supply
 * state effects, targets and an optional finishing hook. The shared execution waits the scaled
 * time, whose base is 0, and marks success unless interrupted. It then ends the reserved partner
 * animal's leashing and calls OnRelocationExecutionFinished for that animal.
 */
using System.Collections;
using System.Collections.Generic;
using Debuffs;

public abstract class ACRelocateAnimal : AIActivity
{
	public override bool ActivityIsNotDifficultyScalable
	{
		get
		{
			return true;
		}
	}

	public override bool ActivityIsPenalisable
	{
		get
		{
			return false;
		}
	}

	public ACRelocateAnimal(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, string nameSuffix) : base(aiAgent, sfxData, bonusEquipment, nameSuffix, ActivityLaborCategory.None)
	{
		this.weight = 4;
		this.requiresProfession = false;
		this.baseExecutionTime = 0f;
	}

	public override string GetActivityGerund()
	{
		return LocalizationManager.GetActivityGerund("ACRelocateAnimal");
	}

	/// <summary>
	/// Rejects every targetable.
	/// </summary>
	protected override bool ValidateTargetable(IAITargetable targetable)
	{
		return false;
	}

	protected override IEnumerator ExecuteActivitySteps()
	{
		this.targetTime = this.CalculateTargetTime(this.baseExecutionTime);
		yield return this.ExecuteForTime(this.targetTime, false, null, true);
		if (!this.executionInterrupted)
		{
			this.executedSuccessfuly = true;
		}
		this.ResetTimePassed();
		// Leashing is ended whether or not execution was interrupted, but only for a partner that
		// is an ActiveAnimal.
		if (this.AIAgent.reservedPartner != null)
		{
			ActiveAnimal aa = this.AIAgent.reservedPartner.AIAgentType as ActiveAnimal;
			if (aa != null)
			{
				aa.MarkAnimalFinishedLeashing();
				this.OnRelocationExecutionFinished(aa);
			}
		}
		yield break;
	}

	/// <summary>
	/// Does nothing by default; ACRelocateLeavingAnimal overrides it to send the animal off the
	/// map.
	/// </summary>
	protected virtual void OnRelocationExecutionFinished(ActiveAnimal activeAnimal)
	{
	}

	public override bool IsReservingAccessPoints(IAITargetable target)
	{
		return false;
	}

	public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
	{
		return null;
	}
}

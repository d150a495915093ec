/*
 * Runs a trap that, while loaded, may catch a spawned rabbit on each minute tick. It holds the
 * rabbit until it dies or 1440 minutes pass, then lets it go. The trapped animal is saved by its
 * numeric ID. LoadSaveData restores the flags, and a later BindSaveData pass turns the ID back
 * into an animal reference. AfterLoadingFinished subscribes to the tick and restores the triggered
 * sprite.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace StructureBehavior;

[Serializable]
public class TrapBehaviorSaveData : ISerializableItem
{
	public bool triggered;

	/// <summary>
	/// Minutes counted since the trap caught its animal. It grows only while an animal is held.
	/// </summary>
	public float triggeredTimer;

	public int trappedAnimalID;
}
public class TrapBehavior : IStructureBehavior, ISerializable
{
	private bool triggered;

	private float triggeredTimer;

	private ActiveAnimal trappedActiveAnimal;

	private Vector3Int positionInGrid;

	public Structure parent;

	public TrapBehavior(Structure parent)
	{
		this.parent = parent;
		positionInGrid = parent.GetPosInGrid();
	}

	public ISerializableItem Serialize()
	{
		StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();
		TrapBehaviorSaveData trapData = new TrapBehaviorSaveData();
		trapData.triggered = triggered;
		trapData.triggeredTimer = triggeredTimer;
		// -1 marks that no animal is trapped, and BindSaveData checks for that value.
		trapData.trappedAnimalID = -1;
		if (trappedActiveAnimal != null)
		{
			trapData.trappedAnimalID = trappedActiveAnimal.GetNumID();
		}
		saveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(trapData);
		return saveData;
	}

	public IEnumerator LoadSaveData(ISerializableItem saveData)
	{
		TrapBehaviorSaveData trapData = JsonUtility.FromJson<TrapBehaviorSaveData>(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON);
		triggered = trapData.triggered;
		triggeredTimer = trapData.triggeredTimer;
		yield break;
	}

	public IEnumerator BindSaveData(ISerializableItem saveData)
	{
		TrapBehaviorSaveData trapData = JsonUtility.FromJson<TrapBehaviorSaveData>(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON);
		if (trapData.trappedAnimalID != -1)
		{
			trappedActiveAnimal = AnimalManager.instance.activeAnimalDB.GetItemByID(trapData.trappedAnimalID);
		}
		yield break;
	}

	public void InitData()
	{
	}

	public IEnumerator AfterLoadingFinished()
	{
		GameManager.instance.onMinuteTick.AddListener(new UnityAction<uint, uint>(OnMinuteTickAction));
		if (triggered)
		{
			parent.SetSetID(1);
		}
		yield break;
	}

	public string GetUIBehaviorDetailText()
	{
		return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
	}

	public void RefreshSprite()
	{
	}

	public bool IsLoaded()
	{
		return !triggered;
	}

	public bool CanReload()
	{
		// A trap that still holds an animal cannot be reset until the animal is released or dies.
		return triggered && trappedActiveAnimal == null;
	}

	public void Reload()
	{
		if (triggered)
		{
			triggered = false;
			parent.SetSetID(0);
			parent.PlaySFX(new SFXData(SFXName.Trap_Reload, 0f, 0f, false));
		}
	}

	public void Trigger(ActiveAnimal activeAnimal)
	{
		// The timer resets on every call, even when the trap is already triggered and the rest of
		// the method is skipped.
		triggeredTimer = 0f;
		if (!triggered)
		{
			triggered = true;
			parent.SetSetID(1);
			parent.PlaySFX(new SFXData(SFXName.Trap_Triggered, 0f, 0f, false));
			parent.OnHit(0.1f);
			activeAnimal.SetIsTrapped(this);
			trappedActiveAnimal = activeAnimal;
		}
	}

	public void OnUpdate()
	{
	}

	public void OnMinuteTickAction(uint minutes, uint minutesPassed)
	{
		// The chance grows with the elapsed minutes. For example, 60 minutes passed gives 60/4320,
		// about a 1.4% catch chance.
		if (IsLoaded() && MathUtils.RollChance(minutesPassed / 4320f))
		{
			WorldAnimal worldAnimal = AnimalManager.instance.GenerateAnimal(AnimalName.Rabbit, false, false, false);
			ActiveAnimal activeAnimal = AnimalManager.instance.TrySpawnAnimal(worldAnimal, positionInGrid, true);
			// If spawning fails, the trap stays loaded and rolls again on the next tick.
			if (activeAnimal != null)
			{
				Trigger(activeAnimal);
			}
			return;
		}
		if (triggered && trappedActiveAnimal != null)
		{
			triggeredTimer += (int)minutesPassed;
			// Once more than 1440 minutes have counted up, the animal is released. The trap stays
			// triggered and can then be reloaded.
			if (triggeredTimer > 1440f)
			{
				ReleaseAnimal();
			}
		}
	}

	private void ReleaseAnimal()
	{
		if (trappedActiveAnimal != null)
		{
			// Clearing the reference lets CanReload return true again.
			trappedActiveAnimal.SetReleased();
			trappedActiveAnimal = null;
		}
	}

	public void OnDestroy()
	{
		GameManager.instance.onMinuteTick.RemoveListener(new UnityAction<uint, uint>(OnMinuteTickAction));
	}

	public void Occupy(AIAgent AIAgent)
	{
	}

	public void Leave(AIAgent AIAgent)
	{
	}

	public void OnAddedToFamily(ActiveOrganization activeOrganization)
	{
	}

	public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
	{
	}

	public void TrappedAnimalDied()
	{
		// Clears the dead animal's reference so the trap can be reloaded.
		ReleaseAnimal();
	}

	public bool HasTrappedAnimal()
	{
		return trappedActiveAnimal != null;
	}

	public ActiveAnimal GetTrappedAnimal()
	{
		return trappedActiveAnimal;
	}
}

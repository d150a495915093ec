/*
 * Switches a grinding stone between idle and running. Toggle sets the animation set and starts or
 * stops a looping sound, and the running flag is saved and reapplied once loading ends. Nothing
 * else is tracked, so most interface methods do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace StructureBehavior
{
	[System.Serializable]
	public class GrindingStoneBehaviorSaveData
	{
		public bool isActive;
	}
	
	public class GrindingStoneBehavior : IStructureBehavior, ISerializable
	{
		private Structure parent;
		private bool isActive;

		public GrindingStoneBehavior(Structure parent)
		{
			this.parent = parent;
		}

		public ISerializableItem Serialize()
		{
			StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();
			GrindingStoneBehaviorSaveData behaviorSaveData = new GrindingStoneBehaviorSaveData();

			behaviorSaveData.isActive = isActive;

			saveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(behaviorSaveData);
			return saveData;
		}

		public IEnumerator LoadSaveData(ISerializableItem saveData)
		{
			GrindingStoneBehaviorSaveData stoneSaveData = (GrindingStoneBehaviorSaveData) JsonUtility.FromJson(((StructureBehaviorSaveData) saveData).behaviorSaveDataAsJSON, typeof(GrindingStoneBehaviorSaveData));
			isActive = stoneSaveData.isActive;
			yield break;
		}
		
		public IEnumerator BindSaveData(ISerializableItem saveData)
		{
			yield break;
		}
		
		public void InitData ()
		{
			// New stones start idle; loaded ones take the saved flag in LoadSaveData instead.
			isActive = false;
			
		}
		
		public IEnumerator AfterLoadingFinished()
		{
			// After loading, the animation, set ID and looping sound are restored from isActive.
			if (isActive)
			{
				parent.SetSetID(1);
				parent.PlaySFX(new SFXData(SFXName.GrindingStoneLoop, 0, 0, true));
			}
			// The animation is switched in both cases, so a stone saved as idle also has it turned
			// off.
			parent.ToggleAnimation(isActive);
			yield break;
		}

		public string GetUIBehaviorDetailText()
		{
			return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
		}

		/// <summary>
		/// Running uses set 1 with the loop sound, and idle uses set 0 with the sound stopped.
		/// Toggle does not switch the animation itself.
		/// </summary>
		public void Toggle(bool val)
		{
			isActive = val;
			if (val)
			{
				parent.SetSetID(1);
				parent.PlaySFX(new SFXData(SFXName.GrindingStoneLoop, 0, 0, true));
			}
			else
			{
				parent.StopSFX();
				parent.SetSetID(0);
			}
		}

		public void RefreshSprite()
		{
			
		}

		public void OnDestroy()
		{
			
		}
		public void Occupy(AIAgent AIAgent) {}
		public void Leave(AIAgent AIAgent) {}

		public void OnAddedToFamily(ActiveOrganization activeOrganization)
		{
			
		}
		public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
		{
			
		}
	}
}

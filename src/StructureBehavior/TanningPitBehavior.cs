/*
 * Runs a pit that soaks up to six hides. Each entry in content is the number of minutes still left
 * for one hide, starting from the SoakHide recipe time. The minute tick counts those entries down,
 * and hidesSoaked counts the ones that have reached zero. InsertHide and TakeHide change the list,
 * update the sprite stage and refresh the detail panel while the structure is highlighted. The
 * tick listener is added in AfterLoadingFinished and removed in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace StructureBehavior;

public class TanningPitBehavior : IStructureBehavior, ISerializable
{
	private Structure parent;

	/// <summary>
	/// One entry per hide, in order of insertion. Each holds the minutes left, and 0 once the hide
	/// is soaked.
	/// </summary>
	private List<uint> content;

	private int hidesSoaked;

	/// <summary>
	/// The recipe time converted from seconds to minutes. For example, 7200 seconds gives 120
	/// minutes.
	/// </summary>
	private uint timeToSoak;

	public TanningPitBehavior(Structure parent)
	{
		this.parent = parent;
		content = new List<uint>();
		timeToSoak = (uint)(EconomyManager.instance.productionRecipesLibrary["SoakHide"].recipeTimeTotalInSeconds / 60f);
	}

	public ISerializableItem Serialize()
	{
		StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();
		TanningPitBehaviorSaveData pitData = new TanningPitBehaviorSaveData();
		pitData.content = new uint[content.Count];
		for (int i = 0; i < content.Count; i++)
		{
			pitData.content[i] = content[i];
		}
		pitData.soaked = hidesSoaked;
		saveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(pitData);
		return saveData;
	}

	public IEnumerator LoadSaveData(ISerializableItem saveData)
	{
		TanningPitBehaviorSaveData pitData = JsonUtility.FromJson<TanningPitBehaviorSaveData>(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON);
		// Appends to the list that the constructor created empty.
		for (int i = 0; i < pitData.content.Length; i++)
		{
			content.Add(pitData.content[i]);
		}
		hidesSoaked = pitData.soaked;
		yield break;
	}

	public IEnumerator BindSaveData(ISerializableItem saveData)
	{
		yield break;
	}

	public void InitData()
	{
	}

	public IEnumerator AfterLoadingFinished()
	{
		GameManager.instance.onMinuteTick.AddListener(new UnityAction<uint, uint>(OnMinuteTickAction));
		yield break;
	}

	public string GetUIBehaviorDetailText()
	{
		string text = LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName) + "\r\n";
		text = text + content.Count.ToString() + " " + LocalizationManager.GetUIText("UI_Tooltip_TanningPit_HidesInside") + "\r\n";
		text = text + hidesSoaked.ToString() + " " + LocalizationManager.GetUIText("UI_Tooltip_TanningPit_HidesSoaked");
		return text;
	}

	public bool IsEmpty()
	{
		return content.Count == 0;
	}

	public bool HasHideSoaked()
	{
		return hidesSoaked > 0;
	}

	public bool IsFull()
	{
		return content.Count == 6;
	}

	public bool InsertHide()
	{
		if (!IsFull())
		{
			content.Add(timeToSoak);
			RefreshSprite();
			if (parent.IsHighlighted())
			{
				UIManager.instance.RefreshSelectedItemDetailText();
			}
			return true;
		}
		return false;
	}

	public bool TakeHide()
	{
		if (HasHideSoaked())
		{
			// Removes the oldest entry and lowers the soaked count by one.
			content.RemoveAt(0);
			hidesSoaked--;
			RefreshSprite();
			if (parent.IsHighlighted())
			{
				UIManager.instance.RefreshSelectedItemDetailText();
			}
			return true;
		}
		return false;
	}

	public void OnMinuteTickAction(uint minutes, uint minutesPassed)
	{
		for (int i = 0; i < content.Count; i++)
		{
			// Entries already at zero are skipped, so each hide adds to hidesSoaked only once.
			if (content[i] > 0u)
			{
				// Clamps at zero so the uint cannot wrap around. For example, 5 minutes left with
				// 10 passed gives 0, not a huge value.
				content[i] = content[i] > minutesPassed ? content[i] - minutesPassed : 0u;
				if (content[i] <= 0u)
				{
					content[i] = 0u;
					hidesSoaked++;
					if (parent.IsHighlighted())
					{
						UIManager.instance.RefreshSelectedItemDetailText();
					}
				}
			}
		}
	}

	public void RefreshSprite()
	{
		// Picks the sprite stage from the count: 4 to 6 hides gives set 2, 1 to 3 gives set 1, and
		// none gives set 0.
		if (content.Count >= 4)
		{
			parent.SetSetID(2);
			return;
		}
		if (content.Count >= 1)
		{
			parent.SetSetID(1);
			return;
		}
		parent.SetSetID(0);
	}

	public void OnDestroy()
	{
		if (GameManager.instance != null)
		{
			GameManager.instance.onMinuteTick.RemoveListener(new UnityAction<uint, uint>(OnMinuteTickAction));
		}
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
}

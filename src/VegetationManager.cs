/*
 * Spreads each minute's tree and plant updates across the frames until the next minute tick,
 * instead of running them all in one frame. A minute tick first finishes whatever the previous
 * minute left undone, then stores how many frames that minute lasted and resets both cursors.
 * Update divides each list's size by that frame count and advances its cursor by that many entries
 * per frame. Unregistering moves a cursor back when an earlier entry is removed, so no behavior is
 * skipped. Saving flushes pending updates, and the save data holds no fields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class VegetationManagerSaveData : ISerializableItem
{

}

public class VegetationManager : MonoBehaviour, ISerializable
{
    public static VegetationManager instance;

    /// <summary>
    /// Frames counted during the previous minute, used as the divisor in Update; framesPassed
    /// counts the current minute.
    /// </summary>
    int lastFramesPassed = 1;
    int framesPassed;

    int treeCurrentIndex;
    int plantCurrentIndex;
    /// <summary>
    /// Minute and delta from the latest tick, passed to every behavior. The delta stays 0 until the
    /// first tick, which keeps Update from doing any work.
    /// </summary>
    uint lastMinuteTickMinutes;
    uint lastMinuteTickMinutesPassed;

    List<StructureBehavior.TreeBehavior> treeBehaviors;
    List<StructureBehavior.PlantBehavior> plantBehaviors;


    private void Awake()
    {
        instance = this;
        treeBehaviors = new List<StructureBehavior.TreeBehavior>();
        plantBehaviors = new List<StructureBehavior.PlantBehavior>();
    }

    public ISerializableItem Serialize()
    {
        // Pending updates for the current minute are applied before the save is built.
        FinishRemainingUpdates();
        VegetationManagerSaveData vegetationManagerSaveData = new VegetationManagerSaveData();
        return vegetationManagerSaveData;
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        yield return 0;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        yield return 0;
    }

    public IEnumerator AfterLoadingFinished()
    {
        GameManager.instance.onMinuteTick.AddListener(OnMinuteTick);
        yield return 0;
    }

    public void InitNewGameData()
    {
        
    }

    void OnMinuteTick(uint minute, uint deltaMinutes)
    {
        // Finishing the old minute must come before the cursors are reset, or its unprocessed
        // entries would never get that tick.
        FinishRemainingUpdates();
        lastFramesPassed = framesPassed;
        framesPassed = 0;
        treeCurrentIndex = 0;
        plantCurrentIndex = 0;
        lastMinuteTickMinutes = minute;
        lastMinuteTickMinutesPassed = deltaMinutes;
    }

    private void Update()
    {
        if(LoadingManager.instance.IsLoading())
        {
            return;
        }

        framesPassed++;
        if (lastMinuteTickMinutesPassed != 0 && lastFramesPassed != 0)
        {
            // Integer division, so any remainder is left for FinishRemainingUpdates at the next
            // tick. For example, 130 trees over 60 frames gives 2 per frame, and 120 run during
            // the minute while the flush runs the last 10. Fewer trees than frames gives 0, so all
            // of them wait for the flush.
            int treesPerFrame = treeBehaviors.Count / lastFramesPassed;

            int max = Mathf.Min(treeCurrentIndex + treesPerFrame, treeBehaviors.Count);

            while (treeCurrentIndex < max)
            {
                treeBehaviors[treeCurrentIndex].OnMinuteTickAction(lastMinuteTickMinutes, lastMinuteTickMinutesPassed);
                treeCurrentIndex++;
            }

            int plantsPerFrame = plantBehaviors.Count / lastFramesPassed;

            max = Mathf.Min(plantCurrentIndex + plantsPerFrame, plantBehaviors.Count);

            while (plantCurrentIndex < max)
            {
                plantBehaviors[plantCurrentIndex].OnMinuteTickAction(lastMinuteTickMinutes, lastMinuteTickMinutesPassed);
                plantCurrentIndex++;
            }
        }
    }

    void FinishRemainingUpdates()
    {
        while (treeCurrentIndex < treeBehaviors.Count)
        {
            treeBehaviors[treeCurrentIndex].OnMinuteTickAction(lastMinuteTickMinutes, lastMinuteTickMinutesPassed);
            treeCurrentIndex++;
        }

        while (plantCurrentIndex < plantBehaviors.Count)
        {
            plantBehaviors[plantCurrentIndex].OnMinuteTickAction(lastMinuteTickMinutes, lastMinuteTickMinutesPassed);
            plantCurrentIndex++;
        }
    }

    public void RegisterTree(StructureBehavior.TreeBehavior treeBehavior)
    {
        treeBehaviors.Add(treeBehavior);
    }

    public void UnregisterTree(StructureBehavior.TreeBehavior treeBehavior)
    {
        int index = treeBehaviors.IndexOf(treeBehavior);
        // The tree must be registered: IndexOf returns -1 otherwise, and RemoveAt throws.
        treeBehaviors.RemoveAt(index);

        // Removing an entry below the cursor shifts later entries down by one, so the cursor
        // follows. With the cursor at 5 and index 2 removed, the next unprocessed tree moves to 4
        // and so does the cursor. A removal at or past the cursor leaves it unchanged.
        if(treeCurrentIndex > index)
        {
            treeCurrentIndex--;
        }
    }

    public void RegisterPlant(StructureBehavior.PlantBehavior plantBehavior)
    {
        plantBehaviors.Add(plantBehavior);
    }

    public void UnregisterPlant(StructureBehavior.PlantBehavior plantBehavior)
    {
        int index = plantBehaviors.IndexOf(plantBehavior);
        // Plants follow the same rule as trees: the entry must be registered, and the cursor moves
        // back only when an earlier entry is removed.
        plantBehaviors.RemoveAt(index);

        if (plantCurrentIndex > index)
        {
            plantCurrentIndex--;
        }
    }
}

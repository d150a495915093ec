/*
 * Profiles loading steps and drives the loading progress bar. Reset comes first: it sets the
 * expected number of steps and clears the list. Each AddData closes the previous step and opens a
 * new one. RecordLast closes the final step, and PrintResults logs all steps.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class LoadingDataObject
{
    public string enumerator;
    public float time;
    public float realTime;
    public int frame;

    /// <summary>
    /// While a step is open these fields hold its start stamps; once it is closed they hold elapsed
    /// frames, real time and unscaled time.
    /// </summary>
    public float measuredTime;
    public float measuredRealtime;
    public int measuredFrames;
    public float averageTimePerFrame;
}

[CreateAssetMenu(fileName = "LoadingDataCollector", menuName = "Tools/LoadingDataCollector")]
public class LoadingDataCollector : ScriptableObject
{
    public List<LoadingDataObject> data;
    /// <summary>
    /// The expected step count used as the progress denominator. It is not serialized, so Reset
    /// must set it in each session.
    /// </summary>
    private float maxAmount;

    public void Reset(float maxAmount)
    {
        this.maxAmount = maxAmount;
        this.data = new List<LoadingDataObject>();
    }

    public void AddData(string enumerator)
    {
        // Turns the previous entry's start stamps into durations, using the current time as its
        // end.
        if (this.data.Count != 0)
        {
            this.data[this.data.Count - 1].measuredFrames = Time.frameCount - this.data[this.data.Count - 1].measuredFrames;
            this.data[this.data.Count - 1].measuredRealtime = Time.realtimeSinceStartup - this.data[this.data.Count - 1].measuredRealtime;
            this.data[this.data.Count - 1].measuredTime = Time.unscaledTime - this.data[this.data.Count - 1].measuredTime;
            this.data[this.data.Count - 1].averageTimePerFrame = this.data[this.data.Count - 1].measuredTime / this.data[this.data.Count - 1].measuredFrames;
        }

        LoadingDataObject loadingData = new LoadingDataObject
        {
            enumerator = enumerator,
            time = Time.unscaledTime,
            realTime = Time.realtimeSinceStartup,
            frame = Time.frameCount,
            measuredTime = Time.unscaledTime,
            measuredRealtime = Time.realtimeSinceStartup,
            measuredFrames = Time.frameCount
        };

        this.data.Add(loadingData);

        if (LoadingManager.instance != null)
        {
            // For example, with maxAmount 20 the fifth step reports 0.25.
            LoadingManager.instance.loadingProgressBar.SetProggress(this.data.Count / maxAmount);
        }
    }

    public void RecordLast()
    {
        // Needs at least one entry, and it should be called only once: a second call would
        // subtract a duration from the current time.
        this.data[this.data.Count - 1].measuredFrames = Time.frameCount - this.data[this.data.Count - 1].measuredFrames;
        this.data[this.data.Count - 1].measuredRealtime = Time.realtimeSinceStartup - this.data[this.data.Count - 1].measuredRealtime;
        this.data[this.data.Count - 1].measuredTime = Time.unscaledTime - this.data[this.data.Count - 1].measuredTime;
        this.data[this.data.Count - 1].averageTimePerFrame = this.data[this.data.Count - 1].measuredTime / this.data[this.data.Count - 1].measuredFrames;

        if (LoadingManager.instance != null)
        {
            LoadingManager.instance.loadingProgressBar.SetProggress(1f);
        }
    }

    public void PrintResults()
    {
        string print = "";
        // Sorted by ascending duration, so the slowest steps are printed last.
        foreach (LoadingDataObject loadingObject in this.data.OrderBy(x => x.measuredTime).ToList())
        {
            print += loadingObject.enumerator + " | AVG: " + loadingObject.averageTimePerFrame + " | T: " + loadingObject.measuredTime + " | F: " + loadingObject.measuredFrames + " | RT: " + loadingObject.measuredRealtime + "\n";
        }
        Logger.LogAll(print);
    }
}

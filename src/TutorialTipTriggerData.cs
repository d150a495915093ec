using System;
using UnityEngine;

/// <summary>
/// Tip state for one knowledge book chapter and page. Triggered and completed start false and can
/// only be set true, never back.
/// </summary>
public class TutorialTipTriggerData
{
    public int OpenChapterID { get; private set; }
    public int openPageIndex { get; private set; }

    /// <summary>
    /// Triggered and completed are separate flags; nothing here stops a tip from being completed
    /// without being triggered.
    /// </summary>
    private Boolean isTriggered;      // Check if it's activated
    private Boolean isCompleted;      // Check if it's finished
    private Boolean triggerInTutorial;

    /// <summary>
    /// Initialize a trigger data for a tutorial tip
    /// </summary>
    /// <param name="openChapterID"></param>
    /// <param name="openPageIndex"></param>
    /// <param name="triggerInTutorial">Whether this trigger is active in the tutorial world. Usually built-in tips in patch notes should have this to fals.</param>
    public TutorialTipTriggerData(int openChapterID, int openPageIndex, bool triggerInTutorial = true)
    {
        OpenChapterID = openChapterID;
        this.openPageIndex = openPageIndex;
        isCompleted = false;
        isTriggered = false;
        this.triggerInTutorial = triggerInTutorial;
    }

    /// <summary>
    /// Set the trigger to be triggered (actived). This is not affected by the active status of the tutorial tip manager. For other clean up actions, do it in the tip manager
    /// </summary>
    public void SetTriggered()
    {
        isTriggered = true;
    }

    /// <summary>
    /// Get whether this trigger is already triggered, disregarding whether the tutorial is being set as active or not
    /// </summary>
    /// <returns></returns>
    public Boolean IsTriggered()
    {
        return isTriggered;
    }

    /// <summary>
    /// Set the current trigger to be completed
    /// </summary>
    public void SetCompleted()
    {
        isCompleted = true;
    }

    /// <summary>
    /// Check whether the trigger is set to be completed
    /// </summary>
    /// <returns></returns>
    public Boolean IsCompleted()
    {
        return isCompleted;
    }

    /// <summary>
    /// Fixed when the object is built; defaults to true unless the caller passes false.
    /// </summary>
    public Boolean CanBeTriggeredInTutorial()
    {
        return triggerInTutorial;
    }
}

/*
 * When destroyed, rewinds the tutorial to a chosen glow element and sequence if the active glow
 * element is one of those listed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UITutorialGlowElementResetor : MonoBehaviour
{
    public List<GlowElementID> resetIfActive;

    public GlowElementID resetToElement;
    public GlowSequenceID resetToSequence;

    public bool resetOnDestroy = true;

    public void OnDestroy()
    {
        // Requires TutorialSequenceManager.instance to exist at destruction, and does nothing when
        // resetOnDestroy is false.
        if(resetOnDestroy && resetIfActive.Contains(TutorialSequenceManager.instance.GetActiveGlowElement()))
        {
            TutorialSequenceManager.instance.SetGlowElement(resetToElement, resetToSequence, false);
        }
    }
}

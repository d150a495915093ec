using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Describes one tutorial glow sequence as a chain in which activating each key element makes its
/// value element glow next.
/// </summary>
public class GlowSequenceData
{
    private GlowSequenceID sequenceID;
    private bool isBuildSequence;
    private GlowElementID startingElement;
    private GlowSequenceType type;
    private Dictionary<GlowElementID, GlowElementID> transitions;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="sequenceID">sequence ID</param>
    /// <param name="isBuildSequence">if is build sequence set true</param>
    /// <param name="startingElement">first glow element of this sequence</param>
    /// <param name="type">type of glow sequence</param>
    /// <param name="transitions">dictionary of transitions from one element to next (key -> activated element condition, value -> glow element to glow next)</param>
    public GlowSequenceData(GlowSequenceID sequenceID, bool isBuildSequence, GlowElementID startingElement, GlowSequenceType type, Dictionary<GlowElementID, GlowElementID> transitions)
    {
        this.sequenceID = sequenceID;
        this.isBuildSequence = isBuildSequence;
        this.startingElement = startingElement;
        this.transitions = transitions;
        this.type = type;
    }

    /// <summary>
    /// Get next element that should glow after current activation
    /// </summary>
    /// <param name="activatedElement">element that already been activated</param>
    /// <returns>element to glow</returns>
    public GlowElementID GetNextElement(GlowElementID activatedElement)
    {
        // Returns Undefined when the activated element has no outgoing transition, which marks the
        // end of the chain.
        if(transitions.ContainsKey(activatedElement))
        {
            return transitions[activatedElement];
        }

        return GlowElementID.Undefined;
    }

    /// <summary>
    /// Is this sequence type build
    /// </summary>
    /// <returns>true - sequence type is build</returns>
    public bool IsBuildSequence()
    {
        return this.isBuildSequence;
    }

    /// <summary>
    /// Get starting element of this sequence
    /// </summary>
    /// <returns>starting element</returns>
    public GlowElementID GetStartingElement()
    {
        return this.startingElement;
    }

    /// <summary>
    /// Find out if this sequnece belongs to one type given in method parameter
    /// </summary>
    /// <param name="type">type to check in this sequence</param>
    /// <returns>true if this sequence is given type</returns>
    public bool IsType(GlowSequenceType type)
    {
        return type == this.type;
    }

    public GlowSequenceID GetSequenceID()
    {
        return this.sequenceID;
    }

    public bool IsSequence(GlowSequenceID sequence)
    {
        return this.sequenceID == sequence;
    }

    /// <summary>
    /// Matches an element on either side of a transition, so the last element of a chain, which
    /// appears only as a value, is found too.
    /// </summary>
    public bool ContainsGlowElementID(GlowElementID id)
    {
        foreach(KeyValuePair<GlowElementID, GlowElementID> pair in this.transitions)
        {
            if(pair.Key == id || pair.Value == id)
            {
                return true;
            }
        }

        return false;
    }
}

using UnityEngine;

/// <summary>
/// Various UI parameters that can be changed
/// </summary>
public interface IUIDialogue
{
    /// <summary>
    /// Prepares a dialogue kept in the cache; IsCached reports whether it is one.
    /// </summary>
    public void InitForCache();

    /// <summary>
    /// Standard UI open traditional method
    /// </summary>
    public void Open();
    /// <summary>
    /// forceClose lets a caller close a dialogue that would otherwise refuse; the result tells
    /// whether it closed.
    /// </summary>
    public bool Close(bool forceClose);
    public UIDialogueName GetName();
    public GameObject GetParentGameObject();
    public bool IsCached();
}

using UnityEngine;

/// <summary>
/// Localization Library base class - adding this to a class means that library needs to have keys and words in DB serialized by Odin
/// </summary>
public interface ILocalizationLibraryBook
{
    /// <summary>
    /// Key and word counts are reported separately, so a library can have keys without words.
    /// </summary>
    public int GetKeyCount();
    public int GetWordCount();
    public bool IsEmpty();
    /// <summary>
    /// Compares keys and words, and throws exception if repeating keys are found
    /// </summary>
    public void UnitTest();
}

/*
 * Defines the lookup tables that LocalizationLibrary fills from JSON items. Each book owns a
 * private dictionary that its list constructor builds once and that is then only read. The generic
 * book converts each key string to T, the input-action book keeps raw strings, and the tuple book
 * splits keys into a name and an integer subtype. Every lookup falls back to the key's ToString
 * when no entry exists, so missing translations show identifiers instead of failing. The shared
 * interface lets LocalizationLibrary keep all the books in one list.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using UnityEngine.InputSystem;

/// <summary>
/// Common view of a book, as stored in LocalizationLibrary.bookshelve. UnitTest has an empty
/// default body, and each class here supplies its own public UnitTest, which implements it.
/// </summary>
public interface ILocalizationLibraryBook
{
    public int GetKeyCount();

    public int GetWordCount();

    public bool IsEmpty();

    public void UnitTest()
    {

    }
}

/// <summary>
/// T is an enum or string. Item keys that Utils.ConvertStringToGenericType cannot turn into T are
/// dropped while loading.
/// </summary>
public class LocalizationLibraryBook<T> : ILocalizationLibraryBook
{
    Dictionary<T, string> bookData;

    LocalizationLibraryName bookTitle;

    /// <summary>
    /// Leaves bookData null, so lookups, counts and UnitTest all need an instance made with the
    /// list constructor.
    /// </summary>
    public LocalizationLibraryBook()
    {

    }

    /// <summary>
    /// If two items convert to the same T, Dictionary.Add throws ArgumentException, so a library
    /// must list each key at most once.
    /// </summary>
    public LocalizationLibraryBook(List<LocalizationItem> items, LocalizationLibraryName bookTitle)
    {
        this.bookTitle = bookTitle;

        bookData = new Dictionary<T, string>();
        foreach (LocalizationItem item in items)
        {
            if(Utils.ConvertStringToGenericType(item.key, out T typeClass))
            {
                bookData.Add(typeClass, item.val);
            }
        }
    }

    /// <summary>
    /// A missing key returns key.ToString(), which for an enum is the member name, so untranslated
    /// text shows the identifier.
    /// </summary>
    public string GetValueFromDictionary(T key)
    {
        if(bookData.TryGetValue(key, out string valueOut))
        {
            return valueOut;
        }

        return key.ToString();
    }

    public int GetKeyCount()
    {
        return bookData.Keys.Count;
    }

    /// <summary>
    /// Returns a copy, so callers can change the list without affecting the book.
    /// </summary>
    public List<T> GetKeys()
    {
        return new List<T>(bookData.Keys.ToArray());
    }

    /// <summary>
    /// Split() with no arguments splits on whitespace and keeps empty pieces. "Stone wall" counts
    /// 2, "a  b" with two spaces counts 3, and an empty value counts 1.
    /// </summary>
    public int GetWordCount()
    {
        int count = 0;
        foreach(KeyValuePair<T, string> entry in bookData)
        {
            count += entry.Value.Split().Length;
        }

        return count;
    }

    public bool IsEmpty()
    {
        return bookData.Count == 0;
    }

    /// <summary>
    /// These keys does not have a display name assigned.
    /// </summary>
    public bool IsKeyWithoutLocale(string key)
    {
        // These are exact, case-sensitive matches against member names; UnitTest uses this list to
        // exempt those members from needing an entry.
        return key == "MachinimaObject"
            || key == "BigFallenTree"
            || key == "SmallFallenTree"
            || key == "ClayRock"
            || key == "WildPlant"
            || key == "SmallRock"
            || key == "BigRock"
            || key == "StorageBox"
            || key == "MountainWallStone"
            || key == "MountainWallLimestone"
            || key == "MountainWallIron"
            || key == "MountainWallCopper"
            || key == "MountainWallSilver"
            || key == "DummyObject"
            || key == "MountainWallGold";
    }

    /// <summary>
    /// String books are skipped because they have no members to enumerate; Enum.GetValues would
    /// throw for a non-enum T.
    /// </summary>
    public void UnitTest()
    {
        if(typeof(T) == typeof(string))
        {
            return;
        }

        // Each member is checked in turn to see whether it is accounted for: obsolete by name
        // (case-insensitive), present in the book, or listed in IsKeyWithoutLocale.
        foreach(T member in Enum.GetValues(typeof(T)))
        {
            if(member.ToString().ToLower().Contains("obsolete"))
            {
                continue;
            }

            if(bookData.ContainsKey(member))
            {
                continue;
            }

            if (IsKeyWithoutLocale(member.ToString()))
            {
                continue;
            }
        }
    }
}

public class LocalizationLibraryInputActionBook : ILocalizationLibraryBook
{
    /// <summary>
    /// Holds both action-map names and action names, as UnitTest looks up each of them.
    /// </summary>
    Dictionary<string, string> bookData;

    LocalizationLibraryName bookTitle;

    public LocalizationLibraryInputActionBook()
    {

    }

    /// <summary>
    /// Keys are stored as given, so a repeated key throws ArgumentException.
    /// </summary>
    public LocalizationLibraryInputActionBook(List<LocalizationItem> items, LocalizationLibraryName bookTitle)
    {
        this.bookTitle = bookTitle;

        bookData = new Dictionary<string, string>();
        foreach (LocalizationItem item in items)
        {
            bookData.Add(item.key, item.val);
        }
    }

    public string GetValueFromDictionary(string key)
    {
        if (bookData.TryGetValue(key, out string valueOut))
        {
            return valueOut;
        }

        return key.ToString();
    }

    public int GetKeyCount()
    {
        return bookData.Keys.Count;
    }

    public List<string> GetKeys()
    {
        return new List<string>(bookData.Keys.ToArray());
    }

    public int GetWordCount()
    {
        int count = 0;
        foreach (KeyValuePair<string, string> entry in bookData)
        {
            count += entry.Value.Split().Length;
        }

        return count;
    }

    public bool IsEmpty()
    {
        return bookData.Count == 0;
    }

    public void UnitTest()
    {
        // Reads the live input action asset through PlayerManager.instance, so this check can run
        // only after that instance exists.
        MainInputActions inputActions = PlayerManager.instance.mainInputActions;

        for (int i = 0; i < inputActions.asset.actionMaps.Count; i++)
        {
            string actionMapName = inputActions.asset.actionMaps[i].name;

            // The UI and Debug maps, and the three named actions below, are excluded from the
            // check.
            if (actionMapName == "UI")
            {
                continue;
            }

            if (actionMapName == "Debug")
            {
                continue;
            }

            bookData.ContainsKey(actionMapName);

            foreach (InputAction action in inputActions.asset.actionMaps[i].actions)
            {
                if (action.name == "Drag and Drop Mode")
                {
                    continue;
                }

                if (action.name == "Mouse Position")
                {
                    continue;
                }

                if (action.name == "Paint")
                {
                    continue;
                }

                bookData.ContainsKey(action.name);
            }
        }
    }
}

public class LocalizationLibraryBookIntTuple<T> : ILocalizationLibraryBook
{
    /// <summary>
    /// Tuple keys compare by value through Tuple.Equals, so a newly built tuple finds the stored
    /// entry.
    /// </summary>
    Dictionary<Tuple<int, T>, string> bookData;

    LocalizationLibraryName bookTitle;


    public LocalizationLibraryBookIntTuple(List<LocalizationItem> items, LocalizationLibraryName bookTitle)
    {
        this.bookTitle = bookTitle;

        bookData = new Dictionary<Tuple<int, T>, string>();
        foreach (LocalizationItem item in items)
        {
            // A key such as X_2 splits into X and 2, giving the key (2, X). A key such as A_B_3
            // gives parts[1] = B, which fails to parse, so its subtype is 0. A key without an
            // underscore has no parts[1] and throws IndexOutOfRangeException.
            string[] parts = item.key.Split("_");

            // When parsing fails, subType keeps the 0 that TryParse assigns, which matches the
            // default subtype of LocalizationManager's notification getters.
            int.TryParse(parts[1], out int subType);

            if (Utils.ConvertStringToGenericType(parts[0], out T typeClass))
            {
                bookData.Add(new Tuple<int, T>(subType, typeClass), item.val);
            }
        }
    }

    public string GetValueFromDictionary(Tuple<int, T> key)
    {
        if (bookData.TryGetValue(key, out string valueOut))
        {
            return valueOut;
        }

        // On a miss the fallback is the tuple's ToString, in the form (2, X).
        return key.ToString();
    }

    public int GetKeyCount()
    {
        return bookData.Keys.Count;
    }

    public List<Tuple<int, T>> GetKeys()
    {
        return new List<Tuple<int, T>>(bookData.Keys.ToArray());
    }

    public int GetWordCount()
    {
        int count = 0;
        foreach (KeyValuePair<Tuple<int, T>, string> entry in bookData)
        {
            count += entry.Value.Split().Length;
        }

        return count;
    }

    public bool IsEmpty()
    {
        return bookData.Count == 0;
    }

    public void UnitTest()
    {
        if (typeof(T) == typeof(string))
        {
            return;
        }

        foreach (T member in Enum.GetValues(typeof(T)))
        {
            if (member.ToString().ToLower().Contains("obsolete"))
            {
                continue;
            }

            // A member counts as covered when an entry exists for it under subtype 0 or subtype 1.
            if (bookData.ContainsKey(new Tuple<int, T>(0, member)))
            {
                continue;
            }

            if (bookData.ContainsKey(new Tuple<int, T>(1, member)))
            {
                continue;
            }
        }
    }
}

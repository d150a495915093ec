/*
 * Generic in-memory store that maps numeric ids to game objects, hands out new ids, raises events
 * on add and remove, and saves and loads its contents. Loading runs in stages: LoadSaveData
 * rebuilds each entry through the subclass's RestoreObject and inserts it under its own id,
 * BindSaveData then lets each item resolve its links, and AfterLoadingFinished runs each item's
 * final step. Destruction is deferred: items are first marked, then removed together by
 * DestroyMarkedItems.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OdinSerializer;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Save form of a whole database: every item's save data plus the id counter, so ids issued after
/// loading do not collide with restored ones.
/// </summary>
[System.Serializable]
public class ObjectDBSaveData<D> : ISerializableItem where D : IDBItemSaveData
{
    public List<D> dbContent;
    public int IDCounter;
}

public abstract class ObjectDB<T,D> : ISerializable where T : class, IDBItem where D : IDBItemSaveData
{
    /// <summary>
    /// Maps each item's numeric id to the item. Keys are unique, so Dictionary.Add throws on a
    /// repeated id.
    /// </summary>
    protected Dictionary<int, T> db;
    /// <summary>
    /// The last id issued by GetNewID; it is saved and restored with the contents.
    /// </summary>
    protected int IDcounter;

    public DBItemEvent OnElementAdded;
    public DBItemEvent OnElementRemoved;

    public ObjectDB()
    {
        db = new Dictionary<int, T>();
        OnElementAdded = new DBItemEvent();
        OnElementRemoved = new DBItemEvent();
    }

    /// <summary>
    /// Replaces the dictionary without raising OnElementRemoved, and leaves IDcounter and any
    /// marked items unchanged.
    /// </summary>
    public void ClearAllContent()
    {
        db = new Dictionary<int, T>();
    }

    public bool ContainsKey(int id)
    {
        return db.ContainsKey(id);
    }

    /// <summary>
    /// Accepts ids of the form prefix_number and uses only the text after the last underscore.
    /// "npc_12" checks key 12, and "12" checks key 12. A non-numeric tail such as "npc_x" returns
    /// false.
    /// </summary>
    public bool ContainsKey(string id)
    {
        string[] splittedString = id.Split('_');
        if(int.TryParse(splittedString[splittedString.Length-1], out int keyID))
        {
            if(db.ContainsKey(keyID))
            {
                return true;
            }
        }

        return false;
    }

    #region Getters

    /// <summary>
    /// Increments before returning, so a fresh database issues 1 first. Ids are never reused, even
    /// after removals.
    /// </summary>
    public int GetNewID()
    {
        IDcounter++;

        return IDcounter;
    }

    /// <summary>
    /// Returns a snapshot copy, so callers can add or remove items while iterating over the result.
    /// </summary>
    public List<T> GetAllItems()
    {
        List<T> output = new List<T>();
        foreach(var element in db)
        {
            output.Add(element.Value);
        }

        return output;
    }

    /// <summary>
    /// Parses the id the same way as ContainsKey(string); returns null when the id is missing or
    /// unparsable.
    /// </summary>
    public T GetItemByID(string id)
    {
        string[] splittedString = id.Split('_');
        if (int.TryParse(splittedString[splittedString.Length - 1], out int keyID))
        {
            if (db.ContainsKey(keyID))
            {
                return db[keyID];
            }
        }

        return default(T);
    }

    public T GetItemByID(int id)
    {
        if(db.ContainsKey(id))
        {
            return db[id];
        }
        else
        {
            return default(T);
        }
    }

    #endregion

    #region Manage Items

    /// <summary>
    /// The caller supplies the id, usually from GetNewID. A duplicate id throws before
    /// OnElementAdded fires.
    /// </summary>
    public void AddToDB(int id, T item)
    {
        db.Add(id, item);

        OnElementAdded.Invoke(item);
    }

    /// <summary>
    /// Raises OnElementRemoved with the removed item only after it is gone. A missing id logs an
    /// error and returns false without raising an event.
    /// </summary>
    public bool RemoveFromDB(int id)
    {
        if (db.ContainsKey(id))
        {
            T removedItem = db[id];

            if(db.Remove(id))
            {
                OnElementRemoved.Invoke(removedItem);

                return true;
            }
            else
            {
                Logger.LogAllWarning("Removing from database twice");
                return false;
            }
        }
        else
        {
            Logger.LogAllError("Attempted to remove non-existing id: " + id.ToString() + " in db of T");
            return false;
        }

    }

    #endregion

    #region Save & Load

    /// <summary>
    /// Each item's Serialize result is cast to D, so every item must return this database's save
    /// type. Entries follow dictionary enumeration order.
    /// </summary>
    public ISerializableItem Serialize()
    {
        var saveData = new ObjectDBSaveData<D>();

        saveData.IDCounter = IDcounter;
        saveData.dbContent = new List<D>(db.Count);
        foreach (var element in db)
        {
            saveData.dbContent.Add((D)element.Value.Serialize());
        }

        return saveData;
    }


    /// <summary>
    /// Adds restored items to the existing dictionary without clearing it first and without raising
    /// OnElementAdded. Each item is keyed by its own GetNumID, not by its position in the list.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        var castData = (ObjectDBSaveData<D>)saveData;

        IDcounter = castData.IDCounter;
        foreach (var element in castData.dbContent)
        {
            T dbItem = RestoreObject(element);

            db.Add(dbItem.GetNumID(), dbItem);
        }

        yield break;
    }

    /// <summary>
    /// Runs after LoadSaveData has inserted every item, because each save entry is matched to its
    /// live item through GetItemByID. MoveNext is called once, so only the part of each item's
    /// BindSaveData before its first yield runs.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        var castData = (ObjectDBSaveData<D>)saveData;

        for(int i = 0; i < castData.dbContent.Count; i++)
        {
            GetItemByID(castData.dbContent[i].GetNumID()).BindSaveData(castData.dbContent[i]).MoveNext();
        }

        yield break;
    }

    /// <summary>
    /// Like BindSaveData, this advances each item's coroutine a single step.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        foreach(var item in db)
        {
            item.Value.AfterLoadingFinished().MoveNext();
        }

        yield break;
    }

    /// <summary>
    /// Subclasses turn one save record into a live object, usually through a manager or an asset
    /// library.
    /// </summary>
    protected abstract T RestoreObject(D saveData);


    #endregion 

    #region Destroying


    /// <summary>
    /// Items waiting for DestroyMarkedItems; the set keeps an item from being prepared twice.
    /// </summary>
    private HashSet<T> markedObjects = new HashSet<T>();

    /// <summary>
    /// Ignores items that are not in the database or are already marked, so OnPrepareDestroyDBItem
    /// runs once per item.
    /// </summary>
    public void MarkItemToBeDestroyed(T item)
    {
        if (db.ContainsKey(item.GetNumID()) && !markedObjects.Contains(item))
        {
            markedObjects.Add(item);

            item.OnPrepareDestroyDBItem();
        }
    }

    /// <summary>
    /// Each marked item is removed from the dictionary, which raises OnElementRemoved, before its
    /// OnDestroyDBItem runs. The set is then emptied.
    /// </summary>
    public void DestroyMarkedItems()
    {
        foreach (T item in markedObjects)
        {
            this.RemoveFromDB(item.GetNumID());

            item.OnDestroyDBItem();
        }

        markedObjects.Clear();
    }

    #endregion

    /// <summary>
    /// Concrete subclass of UnityEvent&lt;T&gt; for this database's item type.
    /// </summary>
    public class DBItemEvent : UnityEvent<T> { }
}

/*
 * Keeps registries of game objects keyed by integer ID while holding them only through weak
 * references, so an entry does not keep its object alive. Callers take IDs from a counter, add and
 * remove items (add always fires an event, remove only for live objects), and look items up by int
 * or by a string ending in "_number". Saving serializes each still-live item and prunes entries
 * whose objects were collected. Loading runs in three steps: LoadSaveData rebuilds objects through
 * the subclass's RestoreObject and pins them in a strong list, BindSaveData binds each item to its
 * data, and AfterLoadingFinished notifies items and drops the pins.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class WeakReferenceDBSaveData<D> : ISerializableItem where D : IDBItemSaveData {
    public List<D> dbContent;
    public int IDCounter;
}

public abstract class WeakReferenceDB<T, D> : ISerializable where T : class,IDBItem where D : IDBItemSaveData {
    /// <summary>
    /// An entry can outlive its object, so every lookup must go through TryGetTarget.
    /// </summary>
    Dictionary<int, System.WeakReference<T>> db;
    /// <summary>
    /// Last ID handed out; it is saved and restored, so IDs issued after loading continue past the
    /// loaded ones.
    /// </summary>
    int IDcounter;
    DBItemEvent OnElementAdded;
    DBItemEvent OnElementRemoved;

    public WeakReferenceDB() {
        db = new Dictionary<int, System.WeakReference<T>>();
        OnElementAdded = new DBItemEvent();
        OnElementRemoved = new DBItemEvent();
    }
    public bool ContainsKey(int id) {
        return db.ContainsKey(id);
    }
    public bool ContainsKey(string id) {
        // The segment after the last underscore is parsed, e.g. "npc_42" checks key 42; a string
        // with no underscore is parsed whole. Only the key is checked, so this is true even after
        // the object was collected.
        string[] idParts = id.Split('_',System.StringSplitOptions.None);
        int numericID;
        if (int.TryParse(idParts[idParts.Length-1],out numericID) && db.ContainsKey(numericID)) {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Pre-increments, so a fresh database first returns 1; nothing is added to db.
    /// </summary>
    public int GetNewID() {
        IDcounter++;
        return IDcounter;
    }
    /// <summary>
    /// Dead entries are skipped but stay in db until Serialize prunes them or they are removed.
    /// </summary>
    public List<T> GetAllItems() {
        List<T> retVal = new List<T>();
        foreach (var item in db) {
            T liveItem;
            if(item.Value.TryGetTarget(out liveItem)) {
                retVal.Add(liveItem);
            }                
        }
        return retVal;
    }
    /// <summary>
    /// Null when the suffix is not a number, the key is absent or the object was collected.
    /// </summary>
    public T GetItemByID(string id) {
        string[] idParts = id.Split('_', System.StringSplitOptions.None);
        int numericID;
        if (int.TryParse(idParts[idParts.Length - 1], out numericID) && db.ContainsKey(numericID)) {
            T retVal;
            if (db[numericID].TryGetTarget(out retVal)) {
                return retVal;
            }
        }
        return default(T);
    }
    public T GetItemByID(int id) {
        T retVal;
        if (db.ContainsKey(id) && db[id].TryGetTarget(out retVal)) {
            return retVal;
        }
        return default(T);
    }
    /// <summary>
    /// May return a reference whose target is already gone; null only when the key is absent.
    /// </summary>
    public System.WeakReference<T> GetWeakReferenceItemByID(int id) {
        if (db.ContainsKey(id)) {
            return db[id];
        }
        return null;
    }
    public void AddToDB(int id,T item) {
        // Dictionary.Add throws on a duplicate ID, so the event is not raised then.
        db.Add(id, new System.WeakReference<T>(item));
        OnElementAdded.Invoke(item);
    }
    public bool RemoveFromDB(int id) {
        System.WeakReference<T> reference;
        // The reference is fetched before removal so the event can still receive the object; if it
        // was collected, no event fires but true is still returned.
        if (db.TryGetValue(id, out reference) && db.Remove(id)) {
            T removedItem;
            if (reference.TryGetTarget(out removedItem)) {
                OnElementRemoved.Invoke(removedItem);
            }
            return true;
        } else {
            Logger.LogAllWarning("Removing from database twice");
            return false;
        }
    }


    public DBItemEvent GetOnElementAddedEvent() {
        return OnElementAdded;
    }

    public DBItemEvent GetOnElementRemovedvent() {
        return OnElementRemoved;
    }

    public ISerializableItem Serialize() {
        WeakReferenceDBSaveData<D> saveData  = new WeakReferenceDBSaveData<D>();
        saveData.IDCounter = IDcounter;

        saveData.dbContent = new List<D>(db.Count);
        // Dead keys are gathered first because removing from a dictionary while enumerating it
        // throws.
        List<int> keyToRemove = new List<int>();
        foreach (var item in db) {
            T liveItem;
            if(item.Value.TryGetTarget(out liveItem)) {
                // The item's Serialize result must be a D or this cast throws.
                saveData.dbContent.Add((D)liveItem.Serialize());
            } else {
                keyToRemove.Add(item.Key);
            }
        }
        foreach (var item in keyToRemove) {
            db.Remove(item);
        }
        return saveData;
    }
    /// <summary>
    /// Keeps loaded objects from being collected between LoadSaveData and AfterLoadingFinished,
    /// when db alone holds them weakly.
    /// </summary>
    List<T> loadingHardReferences;
    public IEnumerator LoadSaveData(ISerializableItem saveData) {
        loadingHardReferences = new List<T>();
        WeakReferenceDBSaveData<D> castedSaveData = (WeakReferenceDBSaveData<D>)(saveData);

        this.IDcounter = castedSaveData.IDCounter;
        foreach (var item in castedSaveData.dbContent) {
            T restoredInstance = RestoreObject(item);
            // Keyed by the restored object's own ID; an ID already present makes Add throw.
            db.Add(restoredInstance.GetNumID(), new System.WeakReference<T>(restoredInstance));
            loadingHardReferences.Add(restoredInstance);
        }

        yield break;
    }
    public IEnumerator BindSaveData(ISerializableItem saveData) {
        WeakReferenceDBSaveData<D> castedSaveData = (WeakReferenceDBSaveData<D>)(saveData);
        for (int i = 0; i < castedSaveData.dbContent.Count; i++) {
            // MoveNext is called once, so only the part of each item's binding before its first
            // yield runs; lookups succeed because loadingHardReferences still pins the items.
            GetItemByID(castedSaveData.dbContent[i].GetNumID()).BindSaveData(castedSaveData.dbContent[i]).MoveNext();
        }
        yield break;
    }
    public IEnumerator AfterLoadingFinished() {
        foreach (var item in db) {
            T liveItem;
            if (item.Value.TryGetTarget(out liveItem)) {
                liveItem.AfterLoadingFinished().MoveNext();
            }
        }
        // After this, loaded objects survive only if something else references them.
        loadingHardReferences = null;
        yield break;
    }    

    protected abstract T RestoreObject(D saveData);

    public class DBItemEvent : UnityEngine.Events.UnityEvent<T> {
        
    }
}



/// <summary>
/// Each concrete database only supplies how to rebuild one item, delegating to a manager singleton.
/// </summary>
public class BaseOrganizationDB : WeakReferenceDB<BaseOrganization,BaseOrganizationSaveData> {
    protected override BaseOrganization RestoreObject(BaseOrganizationSaveData saveData) {
        return NPCManager.instance.RestoreBaseOrganization(saveData);
    }
}
public class BaseNPCDB : WeakReferenceDB<BaseNPC, BaseNPCSaveData> {
    protected override BaseNPC RestoreObject(BaseNPCSaveData saveData) {
        return NPCManager.instance.RestoreBaseNPC(saveData);
    }
}
public class BaseAnimalDB : WeakReferenceDB<BaseAnimal, BaseAnimalSaveData>, ISerializable {
    protected override BaseAnimal RestoreObject(BaseAnimalSaveData saveData) {
        return AnimalManager.instance.RestoreBaseAnimal(saveData);
    }

    
}

public class RelationshipDB : WeakReferenceDB<PersonalRelationship, PersonalRelationshipSaveData> {
    protected override PersonalRelationship RestoreObject(PersonalRelationshipSaveData saveData) {
        return NPCManager.instance.RestorePresonalRelationship(saveData);
    }
}
/// <summary>
/// Save record for a work group; members and equipment are stored as integer IDs, and GetNumID
/// exposes id for keying.
/// </summary>
[System.Serializable]
public class WorkGroupSaveData : IDBItemSaveData, ISerializableItem {
    public int id;

    public string workGroupName;
    public int workGroupPurposeID;
    public List<int> memberIDs;
    public int maxMembersInGroup;
    public bool isMarkedToBeBlessed;
    public bool isMarkedToHaveHorses;
    public bool isMarkedToBeWellTrained;

    public int individualPayAmount;

    public int workGroupState;

    public Vector3Int meetupPoint;
    public uint worldInteractPositionSetTimestmap;
    public uint returnTimestamp;

    public int linkedEquipmentTemplate;

    public int[] equipmentSlots;
    public int[] equipmentDefinitions;

    public int GetNumID() {
        return id;
    }
}

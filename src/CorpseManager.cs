/*
 * Creates and tracks corpses of dead NPCs and animals. A factory builds each corpse and places it
 * at a grid cell. Every corpse starts in one of two unowned lists, split by agent type. It moves
 * to an organization only when that organization qualifies. Saving and loading go through
 * CorpseDB. A coarse grid indexes corpses by cell and is rebuilt after every load.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CorpseManager : MonoBehaviour, ISerializable
{
    [SerializeField]
    public GameObject worldObjectBasePrefab;
    public CorpseFactory corpseFactory;
    public CorpseDB CorpseDB;
    public Material corpseMaterial;

    public List<Corpse> unownedNPCCorpses;
    public List<Corpse> unownedAnimalCorpses;

    /// <summary>
    /// Singleton reference that other systems reach through; Awake makes the newest component the
    /// instance.
    /// </summary>
    public static CorpseManager instance;

    public Gradient healthColorGradient;

    public LowResGridWithTargets<Corpse> corpseGrid;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            // Destroy here targets the older component itself, not its GameObject, and the newer
            // Awake takes over the static reference.
            Destroy(instance);
            instance = this;
        }

        // Every Awake starts with a fresh factory, database, lists and grid, so nothing carries
        // over from a previous instance.
        corpseFactory = new CorpseFactory(worldObjectBasePrefab);

        CorpseDB = new CorpseDB();
        unownedNPCCorpses = new List<Corpse>();
        unownedAnimalCorpses = new List<Corpse>();
        corpseGrid = new LowResGridWithTargets<Corpse>();
    }

    public void InitNewGameData()
    {
    }

    public Corpse RestoreNPCCorpse(CorpseSaveData corpseSaveData)
    {
        return corpseFactory.RestoreNPCCorpse(corpseSaveData);
    }

    public Corpse CreateNPCCorpse(ActiveNPC npc, Vector3Int gridPosition, ActiveOrganization activeOrganization)
    {
        // Only NPC deaths play this sound; CreateAnimalCorpse has no sound call.
        SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.Notify_Death);
        Corpse corpse = corpseFactory.CreateCorpse(npc);
        corpse.SetPositionByGrid(gridPosition);
        // A single MoveNext runs the corpse's post-load setup synchronously up to its first yield,
        // so the corpse is registered before ownership is decided.
        corpse.AfterLoadingFinished().MoveNext();

        // AfterLoadingFinished has put the corpse, as yet unowned, in the unowned lists. It goes
        // to the organization only when it exists, has at least one member and is player
        // controlled or owned; every other case, including null, stays unowned.
        if (activeOrganization != null && activeOrganization.worldOrganization != null &&
            activeOrganization.worldOrganization.GetMembers().Count > 0 &&
            activeOrganization.IsControlledOrOwnedByPlayer())
        {
            RemoveUnownedCorpse(corpse);
            activeOrganization.AddNonZoneTargetable(corpse);
        }
        return corpse;
    }

    public Corpse CreateAnimalCorpse(ActiveAnimal activeAnimal, Vector3Int gridPosition, ActiveOrganization activeOrganization)
    {
        Corpse corpse = corpseFactory.CreateCorpse(activeAnimal);
        corpse.SetPositionByGrid(gridPosition);
        corpse.AfterLoadingFinished().MoveNext();

        if (activeOrganization != null && activeOrganization.worldOrganization != null &&
            activeOrganization.worldOrganization.GetMembers().Count > 0 &&
            activeOrganization.IsControlledOrOwnedByPlayer())
        {
            RemoveUnownedCorpse(corpse);
            activeOrganization.AddNonZoneTargetable(corpse);
        }
        return corpse;
    }

    public ISerializableItem Serialize()
    {
        // Only the database is written; the unowned lists and the grid are not part of this save
        // data.
        NPCCorpseManagerSaveData saveData = new NPCCorpseManagerSaveData()
        {
            corpseDB = (ObjectDBSaveData<CorpseSaveData>)CorpseDB.Serialize(),
        };
        return saveData;
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        NPCCorpseManagerSaveData saveDataT = (NPCCorpseManagerSaveData)saveData;
        // The database loader is advanced with one MoveNext, so only its work up to its first
        // yield runs here, within this step.
        CorpseDB.LoadSaveData(saveDataT.corpseDB).MoveNext();
        yield return 0;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        NPCCorpseManagerSaveData saveDataT = (NPCCorpseManagerSaveData)saveData;
        CorpseDB.BindSaveData(saveDataT.corpseDB).MoveNext();
        yield return 0;
    }
    public IEnumerator AfterLoadingFinished()
    {
        // The grid is recreated and sized with the animal low-res scale factor before CorpseDB's
        // post-load step runs, so anything that step adds lands in the new grid.
        corpseGrid = new LowResGridWithTargets<Corpse>();
        corpseGrid.GenerateGrid(LowResGrid.LowResGridType.Targets, AnimalManager.instance.animalData.animalLowResGridScaleFactor);
        CorpseDB.AfterLoadingFinished().MoveNext();
        yield return 0;
    }

    /// <summary>
    /// Corpses whose agent type is neither NPC nor Animal are ignored and end up in neither list.
    /// </summary>
    public void AddUnownedCorpse(Corpse corpse)
    {
        if (corpse.agentType == AgentType.NPC)
        {
            unownedNPCCorpses.Add(corpse);
        }
        else if (corpse.agentType == AgentType.Animal)
        {
            unownedAnimalCorpses.Add(corpse);
        }
    }
    /// <summary>
    /// Removing a corpse that is not listed changes nothing, so calling this twice is harmless.
    /// </summary>
    public void RemoveUnownedCorpse(Corpse corpse)
    {
        if (corpse.agentType == AgentType.NPC)
        {
            unownedNPCCorpses.Remove(corpse);
        }
        else if (corpse.agentType == AgentType.Animal)
        {
            unownedAnimalCorpses.Remove(corpse);
        }
    }

    public void AddCorpseToGrid(Vector3Int interactionCellID, Corpse corpse)
    {
        corpseGrid.AddToCell(corpse, interactionCellID);
    }

    public void RemoveCorpseFromGrid(Vector3Int interactionCellID, Corpse corpse)
    {
        corpseGrid.RemoveFromCell(corpse, interactionCellID);
    }

    /// <summary>
    /// Divides each component by the grid scale with integer division, which truncates toward zero:
    /// with scale 4, cell (9,-3,0) maps to (2,0,0).
    /// </summary>
    public Vector3Int GetCorpseGridCellID(Vector3Int worldCellPosition)
    {
        return worldCellPosition / corpseGrid.GetScale();
    }
}

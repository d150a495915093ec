/*
 * Creates corpse objects under one shared parent object, either from a dying NPC or animal or from
 * save data, and rebuilds an NPC corpse's look. A new corpse gets a database ID, takes the base
 * record of the agent, is added to the database and is then spawned. A visual refresh renders a
 * full texture through the NPC sub-factory and hands it, with animation clips cut from it, to the
 * corpse.
 */
using System.Collections.Generic;
using UnityEngine;

public class CorpseFactory {
    private GameObject npcCorpsePrefab;
    private GameObject groupingGO;

    public CorpseFactory(GameObject basePrefab) {
        npcCorpsePrefab = basePrefab;

        // Created once per factory; every corpse is parented to it.
        groupingGO = new GameObject("Corpses");
    }

    public void RefreshCorpseNPCVisuals(Corpse npcCorpse, BaseNPC npc) {
        // apply textures
        Texture2D newTexture = NPCManager.instance.npcFactory.baseNpcSubFactory.CreateNPCVisualsGPU(
            npc.ageGroup, npc.gender,
            npc.skinTone, npc.hairStyleID, npc.hairColorID,
            npc.beardStyleID, npc.decorationID,
            npc.underwearID, npc.equipments);

        // Visual refresh reads the NPC's current look and equipment, so it reflects whatever they
        // hold when called.
        SetNPCTextureAndGenerateAnimations(npcCorpse, npc, newTexture);
    }

    private void SetNPCTextureAndGenerateAnimations(Corpse npcCorpse, BaseNPC npc, Texture2D fullVisualTexture) {
        // apply animations
        Dictionary<string, SpritesheetAnimation> animations = NPCManager.instance.npcFactory.baseNpcSubFactory.CreateAnimationClips(fullVisualTexture);

        npcCorpse.UpdateTexturesForNPC(fullVisualTexture, animations);
    }

    /// <summary>
    /// Restored corpses are not added to CorpseDB here; MoveNext runs the load routine only up to
    /// its first yield.
    /// </summary>
    public Corpse RestoreNPCCorpse(CorpseSaveData corpseSaveData) {
        // instantiate prefab
        Corpse npcCorpse = Object.Instantiate(npcCorpsePrefab, groupingGO.transform).GetComponent<Corpse>();

        // load save data
        npcCorpse.LoadSaveData(corpseSaveData).MoveNext();

        return npcCorpse;
    }

    public Corpse CreateCorpse(IAIAgentType agent) {
        // instantiate prefab
        Corpse npcCorpse = Object.Instantiate(npcCorpsePrefab, groupingGO.transform).GetComponent<Corpse>();

        // register as DB member
        npcCorpse.id = CorpseManager.instance.CorpseDB.GetNewID();

        // An agent that is neither ActiveNPC nor ActiveAnimal gets no base and keeps the default
        // agent type, yet is still registered and spawned.
        if (agent as ActiveNPC != null) {
            ActiveNPC activeNPC = (ActiveNPC)agent;
            npcCorpse.SetMortalBase(activeNPC.baseNPC);
            npcCorpse.agentType = AgentType.NPC;
        }
        else if (agent as ActiveAnimal != null) {
            ActiveAnimal activeAnimal = (ActiveAnimal)agent;
            npcCorpse.SetMortalBase(activeAnimal.baseAnimal);
            npcCorpse.agentType = AgentType.Animal;
        }

        CorpseManager.instance.CorpseDB.AddToDB(npcCorpse.id, npcCorpse);

        // call spawn to update corpse visuals (i.e textures)
        npcCorpse.Spawn();

        return npcCorpse;
    }
}

/*
 * Builds ActiveNPC instances from a prefab and keeps their sprite textures and animation clips in
 * step with the underlying BaseNPC. GenerateActiveNPC and RestoreActiveNPC both instantiate the
 * prefab, wire an AIAgent to its VisualNPC component, attach the world and base NPC records, then
 * call RefreshActiveNPCVisuals. That method renders three character textures through the base NPC
 * sub-factory and passes them to SetNPCTextureAndGenerateAnimations. That method cuts clips from
 * each texture, optionally adds horse variants through the animal factory, and pushes everything
 * into the ActiveNPC. Generated NPCs draw a fresh id from NPCManager's active database, while
 * restored ones keep their saved id.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActiveNPCSubFactory
{
    private GameObject NPCprefab = null;

    private NPCFactory npcFactory = null;
    public ActiveNPCSubFactory (GameObject NPCprefab, NPCFactory npcFactory)
    {
        this.NPCprefab = NPCprefab;
        this.npcFactory = npcFactory;
    }

    /// <summary>
    /// Can be called again on an existing NPC; every call renders all three textures from the
    /// BaseNPC's current fields. When forceAnimalWithoutRefresh is set, horse variants are built
    /// even if the NPC has none yet, and the animation state reset at the end is skipped.
    /// </summary>
    public void RefreshActiveNPCVisuals (ActiveNPC activeNpc, bool forceAnimalWithoutRefresh = false)
    {
        BaseNPC baseNpc = activeNpc.baseNPC;

        Texture2D npcFullVisualTexture = npcFactory.baseNpcSubFactory.CreateNPCVisualsGPU
            (baseNpc.ageGroup, baseNpc.gender, baseNpc.skinTone, baseNpc.hairStyleID, baseNpc.hairColorID, baseNpc.beardStyleID, baseNpc.decorationID, baseNpc.underwearID, baseNpc.equipments);

        // Copied so that removing slots below never alters the BaseNPC's own equipment dictionary.
        Dictionary<EquipmentSlot, Equipment> equipments = new Dictionary<EquipmentSlot, Equipment>(baseNpc.equipments);

        //20250218 head slot may contain helmet/cape
        equipments.Remove(EquipmentSlot.Head);

        // Same inputs as the full render except that the Head slot is gone, so whatever is
        // equipped there is left out of this texture.
        Texture2D noHelmetNPCVisualTexture = npcFactory.baseNpcSubFactory.CreateNPCVisualsGPU
            (baseNpc.ageGroup, baseNpc.gender, baseNpc.skinTone, baseNpc.hairStyleID, baseNpc.hairColorID, baseNpc.beardStyleID, baseNpc.decorationID, baseNpc.underwearID, equipments);

        // The emptied copy gives a render with no equipment at all, while underwearID is still
        // passed through unchanged.
        equipments.Clear();
        Texture2D nakedNPCVisualTexture = npcFactory.baseNpcSubFactory.CreateNPCVisualsGPU
            (baseNpc.ageGroup, baseNpc.gender, baseNpc.skinTone, baseNpc.hairStyleID, baseNpc.hairColorID, baseNpc.beardStyleID, baseNpc.decorationID, baseNpc.underwearID, equipments);

        SetNPCTextureAndGenerateAnimations(activeNpc, npcFullVisualTexture, noHelmetNPCVisualTexture, nakedNPCVisualTexture, forceAnimalWithoutRefresh);
    }

    //== animation ==
    void SetNPCTextureAndGenerateAnimations(ActiveNPC npc, Texture2D fullVisualTexture, Texture2D noHelmetTexture, Texture2D nakedTexture, bool forceAnimalWithoutRefresh)
    {
        // One clip dictionary per texture, keyed by clip name, and the three sets line up with the
        // three textures passed to UpdateTexturesForNPC below.
        Dictionary<string, SpritesheetAnimation> allAnimationForTexture = npcFactory.baseNpcSubFactory.CreateAnimationClips(fullVisualTexture);
        Dictionary<string, SpritesheetAnimation> noHelmetAnimationForTexture = npcFactory.baseNpcSubFactory.CreateAnimationClips(noHelmetTexture);
        Dictionary<string, SpritesheetAnimation> nakedAnimationForTexture = npcFactory.baseNpcSubFactory.CreateAnimationClips(nakedTexture);

        Dictionary<string, SpritesheetAnimation> allHorseAnimationForTexture = null;
        Dictionary<string, SpritesheetAnimation> noHelmetHorseAnimationForTexture = null;
        Dictionary<string, SpritesheetAnimation> nakedHorseAnimationForTexture = null;
        Dictionary<string, SpritesheetAnimation> onlyHorseAnimationForTexture = null;

        Texture2D horseFullTexture = null;
        Texture2D horseNoHelmetTexture = null;
        Texture2D horseNakedTexture = null;
        Texture2D horseOnlyTexture = null;
        // Horse clips are built only when the NPC already has horse textures or the caller forces
        // them. The two "false" builds use the naked and no-helmet textures with the flag off, so
        // the naked set derives from the naked texture and the horse-only set from the no-helmet one.
        if (forceAnimalWithoutRefresh || npc.HasHorseAnimationTextures())
        {
            allHorseAnimationForTexture = AnimalManager.instance.animalFactory.baseAnimalSubFactory.CreateAnimationClipsForNPC(fullVisualTexture, AnimalName.Horse, true, out horseFullTexture);
            noHelmetHorseAnimationForTexture = AnimalManager.instance.animalFactory.baseAnimalSubFactory.CreateAnimationClipsForNPC(noHelmetTexture, AnimalName.Horse, true, out horseNoHelmetTexture);
            nakedHorseAnimationForTexture = AnimalManager.instance.animalFactory.baseAnimalSubFactory.CreateAnimationClipsForNPC(nakedTexture, AnimalName.Horse, false, out horseNakedTexture);
            onlyHorseAnimationForTexture = AnimalManager.instance.animalFactory.baseAnimalSubFactory.CreateAnimationClipsForNPC(noHelmetTexture, AnimalName.Horse, false, out horseOnlyTexture);
        }

        // Textures are stored before the clip sets are handed over, and the horse textures and
        // clip sets stay null when no horse clips were built.
        npc.UpdateTexturesForNPC(fullVisualTexture, noHelmetTexture, nakedTexture,
            horseFullTexture, horseNoHelmetTexture, horseNakedTexture, horseOnlyTexture);

        npc.UpdateVisuals(allAnimationForTexture, noHelmetAnimationForTexture, nakedAnimationForTexture,
            allHorseAnimationForTexture, noHelmetHorseAnimationForTexture, nakedHorseAnimationForTexture, onlyHorseAnimationForTexture);

        // With forceAnimalWithoutRefresh set, the reset is skipped and the NPC keeps its current
        // animation state while its clip sets are replaced.
        if (!forceAnimalWithoutRefresh)
        {
            npc.ResetAnimationStateAndAnimations();
        }
    }

    public ActiveNPC GenerateActiveNPC (WorldNPC worldNpc)
    {
        // Each NPC gets its own prefab instance, and the prefab must carry a VisualNPC component
        // whose members feed the AIAgent.
        GameObject activeNPCGO = GameObject.Instantiate<GameObject>(NPCprefab);
        VisualNPC visual = activeNPCGO.GetComponent<VisualNPC>();
        ActiveNPC newNPC = new ActiveNPC(new AIAgent(visual, visual.transform, visual.audioPlayer, visual.debugGUI, visual.progressBar, AgentType.NPC));
        newNPC.SetWorldNPC(worldNpc);

        newNPC.SetBaseNPC(worldNpc.baseNPC);

        newNPC.SetVisualNPC(visual);
        // Runs only after SetBaseNPC, because RefreshActiveNPCVisuals reads activeNpc.baseNPC.
        RefreshActiveNPCVisuals(newNPC,false);

        activeNPCGO.transform.parent = NPCManager.instance.NPCParentTransform;

        // Takes a fresh id from the active database and registers the NPC under it.
        newNPC.id = NPCManager.instance.activeNPCDB.GetNewID();
        NPCManager.instance.activeNPCDB.AddToDB(newNPC.id, newNPC);

        return newNPC;
    }

    public ActiveNPC RestoreActiveNPC (ActiveNPCSaveData saveData)
    {
        GameObject activeNPCGO = GameObject.Instantiate<GameObject>(NPCprefab);
        VisualNPC visual = activeNPCGO.GetComponent<VisualNPC>();
        AIAgent newAIAgent = new AIAgent(visual, visual.transform, visual.audioPlayer, visual.debugGUI, visual.progressBar, AgentType.NPC);

        ActiveNPC newNPC = new ActiveNPC(newAIAgent);
        // The saved world id must resolve to an existing WorldNPC, because its baseNPC is
        // dereferenced on the next lines.
        WorldNPC worldNpc = NPCManager.instance.worldNPCDB.GetItemByID(saveData.worldID);
     
        newNPC.SetWorldNPC(worldNpc);
        newNPC.SetBaseNPC(worldNpc.baseNPC);

        newNPC.SetVisualNPC(visual);
        newNPC.AIAgent = newAIAgent;
        newNPC.visualNPC = visual;

        activeNPCGO.transform.parent = NPCManager.instance.NPCParentTransform;

        // Visuals are rebuilt from the base NPC before the save data is applied, so LoadSaveData
        // works on an NPC that already has textures and clips.
        RefreshActiveNPCVisuals(newNPC, false);
        var borrowLoadingThread = newNPC.LoadSaveData(saveData);
        // A single MoveNext runs the loading coroutine only up to its first yield, and any work
        // after that point is not run here.
        borrowLoadingThread.MoveNext();

        // Keeps the saved id instead of asking activeNPCDB for a new one, and this method does not
        // add the NPC to that database.
        newNPC.id = saveData.id;

        return newNPC;
    }
}

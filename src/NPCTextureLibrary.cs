/*
 * Holds one generated full-visual texture per NPC id and destroys the previous texture when a
 * replacement is registered. NPCs are referenced weakly. Update checks one entry per call in
 * round-robin order and removes entries whose NPC has been collected. OnDestroy destroys all
 * remaining textures.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class NPCTextureLibrary
{
    public class NPCLibTextures
    {
        /// <summary>
        /// Weak reference so the cache does not extend the NPC's lifetime; TryGetTarget failing
        /// marks the entry for removal.
        /// </summary>
        public System.WeakReference<BaseNPC> npc;
        public Texture2D fullVisualTexture;

        void TryDestroyTexture(Texture2D texture)
        {
            if(texture != null)
            {
                Texture2D.Destroy(texture);
            }
        }

        public void DestroyTextures()
        {
            TryDestroyTexture(fullVisualTexture);
        }
    }
    
    private Dictionary<int, NPCLibTextures> npcTextures;
    /// <summary>
    /// Parallel to the dictionary keys; gives Update a stable index order to cycle through.
    /// </summary>
    private List<int> lookupIDs;
    private int currIndex = -1;

    public NPCTextureLibrary()
    {
        npcTextures = new Dictionary<int, NPCLibTextures>();
        lookupIDs = new List<int>();
    }
    
    public void UpdateTexturesForNPC(BaseNPC npc, Texture2D fullVisualTexture)
    {
        NPCLibTextures textures = null;

        // Reusing an entry destroys its current texture first, and the original weak reference
        // stays in place.
        if(npcTextures.TryGetValue(npc.id, out textures))
        {
            textures.DestroyTextures();
        }
        else
        {
            textures = new NPCLibTextures()
            {
                npc = new WeakReference<BaseNPC>(npc)
            };
            npcTextures.Add(npc.id, textures);
            lookupIDs.Add(npc.id);
        }
        
        textures.fullVisualTexture = fullVisualTexture;
    }

    public void Update()
    {
        if(lookupIDs.Count == 0) return;
        
        currIndex++;
        // E.g. two ids give indices 0, 1, 0, 1.
        if(currIndex >= lookupIDs.Count)
        {
            currIndex = 0;
        }

        //To validate whether NPC is AllDead
        int id = lookupIDs[currIndex];
        if(npcTextures[id].npc.TryGetTarget(out var npc) == false)
        {
            npcTextures[id].DestroyTextures();
            npcTextures.Remove(id);
            lookupIDs.RemoveAt(currIndex);
            // After RemoveAt the following id occupies currIndex, so the decrement keeps the next
            // Update from skipping it.
            currIndex--;
        }
    }

    public void OnDestroy()
    {
        if(npcTextures != null)
        {
            foreach(var textPair in npcTextures)
            {
                textPair.Value.DestroyTextures();
            }
        }
    }
}

/*
 * Keeps one generated full-visual texture per animal id and destroys the old texture whenever a
 * new one arrives for the same id. Animals are held only through weak references. Each Update call
 * checks a single entry in round-robin order and frees the entries whose animal is gone. OnDestroy
 * destroys every texture still held.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class AnimalTextureLibrary
{
    public class AnimalLibTextures
    {
        /// <summary>
        /// Weak, so the library never keeps an animal alive; a failed TryGetTarget in Update is the
        /// signal to free the entry.
        /// </summary>
        public System.WeakReference<BaseAnimal> Animal;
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
    
    private Dictionary<int, AnimalLibTextures> animalTextures;
    /// <summary>
    /// Same ids as the dictionary keys, in insertion order; Update walks this list by index.
    /// </summary>
    private List<int> lookupIDs;
    /// <summary>
    /// Starts at -1 so the first Update increments it to index 0.
    /// </summary>
    private int currIndex = -1;

    public AnimalTextureLibrary()
    {
        animalTextures = new Dictionary<int, AnimalLibTextures>();
        lookupIDs = new List<int>();
    }
    
    public void UpdateTexturesForAnimal(BaseAnimal animal, Texture2D fullVisualTexture)
    {
        AnimalLibTextures textures = null;

        // For a known id the old texture is destroyed before it is overwritten, and the first weak
        // reference is kept.
        if(animalTextures.TryGetValue(animal.id, out textures))
        {
            textures.DestroyTextures();
        }
        else
        {
            textures = new AnimalLibTextures()
            {
                Animal = new WeakReference<BaseAnimal>(animal)
            };
            animalTextures.Add(animal.id, textures);
            lookupIDs.Add(animal.id);
        }
        
        textures.fullVisualTexture = fullVisualTexture;
    }

    public void Update()
    {
        if(lookupIDs.Count == 0) return;
        
        // Wraps around, e.g. with 3 ids the index runs 0, 1, 2, 0.
        currIndex++;
        if(currIndex >= lookupIDs.Count)
        {
            currIndex = 0;
        }

        //To validate whether Animal is AllDead
        int id = lookupIDs[currIndex];
        if(animalTextures[id].Animal.TryGetTarget(out var animal) == false)
        {
            animalTextures[id].DestroyTextures();
            animalTextures.Remove(id);
            lookupIDs.RemoveAt(currIndex);
            // RemoveAt shifts the next id into this slot, so stepping back makes the next call
            // check it, e.g. ids [5,7,9] at index 1 become [5,9] and the next call reads 9.
            currIndex--;
        }
    }

    public void OnDestroy()
    {
        if(animalTextures != null)
        {
            foreach(var textPair in animalTextures)
            {
                textPair.Value.DestroyTextures();
            }
        }
    }
}

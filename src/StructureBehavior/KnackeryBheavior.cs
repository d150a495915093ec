/*
 * Stores up to a fixed number of corpses at a structure, keeping each corpse and the store linked
 * both ways through SetKnackery. Corpses are taken out directly, or by the highest decay
 * percentage across the whole store, or by the highest decay among those owned by a given
 * organization. The save data class has no fields, so Serialize and LoadSaveData carry no corpse
 * list for this behavior. OnDestroy unlinks every stored corpse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace StructureBehavior
{
    [System.Serializable]
        public class KnackeryBheaviorSaveData : ISerializableItem
        {
        }
    public class KnackeryBehavior : IStructureBehavior
    {
        private Structure parent;
        /// <summary>
        /// The capacity checked by CanStoreCorpse; StoreCorpse itself adds without checking it.
        /// </summary>
        private int maxStoreAmount = 10;
        public List<Corpse> storedCorpses = new List<Corpse>();

        public KnackeryBehavior(Structure parent)
        {
            this.parent = parent;
        }
        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData structureBehaviorSaveData = new StructureBehaviorSaveData();
            KnackeryBheaviorSaveData behaviorSaveData = new KnackeryBheaviorSaveData();

            structureBehaviorSaveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(behaviorSaveData);

            return structureBehaviorSaveData;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            KnackeryBheaviorSaveData behaviorSaveData = (KnackeryBheaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(KnackeryBheaviorSaveData));



            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield break;
        }

        public void InitData()
        {

        }

        public IEnumerator AfterLoadingFinished()
        {
            yield break;
        }

        public string GetUIBehaviorDetailText()
        {
            string txt = LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName) + "\r\n";
            // Produces a second line such as 3/10 followed by the localized stored-animals label.
            txt += storedCorpses.Count.ToString() + "/" + maxStoreAmount.ToString() +" "+ LocalizationManager.GetUIText("UI_Tooltip_Knackery_StoredAnimals");
            return txt;
        }   

        public bool CanStoreCorpse()
        {
            return storedCorpses.Count < maxStoreAmount;
        }   

        public void StoreCorpse(Corpse corpse)
        {
            // The back-reference is set on storing and cleared by RemoveCorpse after removal, so a
            // corpse points to this store only while it is listed.
            corpse.SetKnackery(this);
            storedCorpses.Add(corpse);
        }

        public void RemoveCorpse(Corpse corpse)
        {
            storedCorpses.Remove(corpse);
            corpse.SetKnackery(null);
        }

        public Corpse RemoveOldestCorpse()
        {
            Corpse oldest = null;
            // Starting below zero lets a corpse at 0 decay still be chosen. The strict comparison
            // keeps the first corpse on ties, so decays 0.2, 0.7 and 0.7 pick the second entry. An
            // empty store returns null.
            float oldestPercentage = -1;
            foreach (Corpse cm in storedCorpses)
            {
                if (cm.GetDecayPercentage() > oldestPercentage)
                {
                    oldestPercentage = cm.GetDecayPercentage();
                    oldest = cm;
                }
            }

            if (oldest != null)
            { 
                storedCorpses.Remove(oldest);
                oldest.SetKnackery(null);
            }

            return oldest;
        }   

        public void RefreshSprite()
        {
        }

        public void OnDestroy()
        {
            // The increment clause undoes itself, so i stays 0 and each pass removes the first
            // corpse until RemoveCorpse has emptied the list.
            for(int i = 0; i < storedCorpses.Count; i-- ,i++)
            {
                RemoveCorpse(storedCorpses[i]);
            }
        }

        public void Occupy(AIAgent AIAgent)
        {
        }

        public void Leave(AIAgent AIAgent)
        {
        }

        public void OnAddedToFamily(ActiveOrganization activeOrganization)
        {
        }

        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
        {
        }

        public Structure GetStructure()
        {
            return parent;
        }

        public bool HasCorps()
        {
            return storedCorpses.Count != 0;
        }
        public Corpse RemoveCorpseFromFamily(ActiveOrganization activeOrganization)
        {
            // Same selection as RemoveOldestCorpse, limited to corpses whose owning organization
            // matches; it returns null when that organization has none stored here.
            Corpse oldest = null;
            float oldestPercentage = -1;
            foreach (Corpse cm in storedCorpses)
            {
                if (cm.GetOwningActiveOrganization() == activeOrganization)
                {
                    if (cm.GetDecayPercentage() > oldestPercentage)
                    {
                        oldestPercentage = cm.GetDecayPercentage();
                        oldest = cm;
                    }
                }
            }

            if (oldest != null)
            {
                storedCorpses.Remove(oldest);
                oldest.SetKnackery(null);
            }

            return oldest;
        }
    }
}

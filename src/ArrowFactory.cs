/*
 * Builds arrows from one prefab: fresh ones for a shot get owner, target, hit flag and damage, a
 * new arrow ID and registration, then spawn at the shot position; restored ones are rebuilt from
 * save data.
 */
using UnityEngine;

public class ArrowFactory {
    public GameObject arrowPrefab;

    public ArrowFactory(GameObject arrowPrefab) {
        this.arrowPrefab = arrowPrefab;
    }

    public Arrow RestoreArrow(ArrowSaveData arrowSaveData) {
        Arrow newArrow = GameObject.Instantiate(arrowPrefab).GetComponent<Arrow>();
        // MoveNext runs the load routine only up to its first yield.
        newArrow.LoadSaveData(arrowSaveData).MoveNext();
        return newArrow;
    }

    public Arrow CreateArrow(AIAgent owner, IAITargetable target, Vector3 shootPosition, bool hits, float damage) {
        Arrow newArrow = GameObject.Instantiate(arrowPrefab).GetComponent<Arrow>();
        newArrow.owner = owner;
        newArrow.target = target;
        newArrow.hits = hits;
        newArrow.damage = damage;
        newArrow.id = NPCManager.instance.arrowDB.GetNewID();
        NPCManager.instance.arrowDB.AddToDB(newArrow.id, newArrow);
        newArrow.Spawn(shootPosition);

        return newArrow;
    }
}

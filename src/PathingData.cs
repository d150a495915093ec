using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "PathingData", menuName = "Data/Pathing Data")]
public class PathingData : ScriptableObject {
    [Header("NPCs")]
    public List<TerrainPathingData> npcTerrainPathingData;
    public StandardPathingData npcFloorPathingData;
    public float npcDoorOverrideFactor;
    public float npcWalkableWithFrictionOverrideFactor;

    [Header("Animals")]
    public List<TerrainPathingData> animalTerrainPathingData;
    public StandardPathingData animalFloorPathingData;
    public float animalJumpableWallOverrideFriction;
    public float animalWalkableWithFrictionOverrideFactor;

    [Header("Criminals")]
    public int criminalGuardPostRadius;
    public float maxFrictionInsideAllowedGuardDetection;
    public List<CriminalPathingData> criminalPathingData;

    #region Public Methods
    /// <summary>
    /// Gets the best speed by terrain and flooring.
    /// </summary>
    /// <returns>The best speed by terrain and flooring.</returns>
    public float GetBestSpeedByTerrainAndFlooring() {
        // Starting from 0 means a list with no eligible terrain falls back to the floor speed.
        float bestSpeed = 0f;
        for (int i = 0; i < this.npcTerrainPathingData.Count; i++) {
            // The terrain type is read from each entry's terrainName, as in the worst-speed search.
            TerrainTypeName terrainType = this.npcTerrainPathingData[i].terrainName;
            if (terrainType != TerrainTypeName.Mountain && terrainType != TerrainTypeName.Water && terrainType != TerrainTypeName.Undefined) {
                bestSpeed = Mathf.Max(this.npcTerrainPathingData[i].pathingSpeed, bestSpeed);
            }
        }
        bestSpeed = Mathf.Max(this.npcFloorPathingData.pathingSpeed, bestSpeed);

        return bestSpeed;
    }

    /// <summary>
    /// Gets the worst speed by terrain and flooring.
    /// </summary>
    /// <returns>The worst speed by terrain and flooring.</returns>
    public float GetWorstSpeedByTerrainAndFlooring() {
        // Starting at 1 caps the result at 1 even when every terrain and the floor is faster.
        float worstSpeed = 1f;
        for (int i = 0; i < this.npcTerrainPathingData.Count; i++) {
            TerrainTypeName terrainType = this.npcTerrainPathingData[i].terrainName;
            if (terrainType != TerrainTypeName.Mountain && terrainType != TerrainTypeName.Water && terrainType != TerrainTypeName.Undefined) {
                worstSpeed = Mathf.Min(this.npcTerrainPathingData[i].pathingSpeed, worstSpeed);
            }
        }
        worstSpeed = Mathf.Min(this.npcFloorPathingData.pathingSpeed, worstSpeed);
        
        return worstSpeed;
    }
    #endregion

    private void OnValidate() {
        foreach (TerrainPathingData data in this.npcTerrainPathingData) {
            data.OnValidate();
        }
        // The floor data is a serialized class, not a reference, so it is validated directly.
        this.npcFloorPathingData.OnValidate();

        foreach (TerrainPathingData data in this.animalTerrainPathingData) {
            data.OnValidate();
        }

        foreach(CriminalPathingData cData in this.criminalPathingData) {
            // Example: a radius of 10 with an allowed value of 0.3 gives a keep-out distance of 7;
            // an allowed value of 1 gives 0.
            cData.willNotGoWithinDistance = this.criminalGuardPostRadius * (1f - cData.allowedRadiusValue);
        }
        this.animalFloorPathingData.OnValidate();
    }

    [System.Serializable]
    public class TerrainPathingData {
        public TerrainTypeName terrainName;
        public float pathingSpeed;
        public float artificialPathingFactor;

        [MReadOnly]
        public float pathingFinalFactor;

        /// <summary>
        /// Caches the final factor based on pathingSpeed and artificialPathingFactor.
        /// </summary>
        public void OnValidate() {
            if (this.pathingSpeed != 0f) {
                // The cost is the inverse speed plus a fixed extra, so a speed of 2 with a factor
                // of 0.5 gives 1.0.
                this.pathingFinalFactor = ((1f / this.pathingSpeed) + this.artificialPathingFactor);
            } else {
                // A zero speed gives cost 0 rather than dividing by zero.
                this.pathingFinalFactor = 0f;
            }
        }
    }

    [System.Serializable]
    public class StandardPathingData {
        public float pathingSpeed;
        public float artificialPathingFactor;
        [MReadOnly]
        public float pathingFinalFactor;

        /// <summary>
        /// Caches the final factor based on pathingSpeed and artificialPathingFactor.
        /// </summary>
        public void OnValidate() {
            if (this.pathingSpeed != 0f) {
                // Same formula as the terrain cost: a speed of 4 with a factor of 0 gives 0.25.
                this.pathingFinalFactor = ((1f / this.pathingSpeed) + this.artificialPathingFactor);
            } else {
                this.pathingFinalFactor = 0f;
            }
        }
    }

    [System.Serializable]
    public class CriminalPathingData {
        public GuardAwarenessIntensity guardAwarenessIntensity;
        /// <summary>
        /// Radius within which this criminal will not go from the guard post, but may be willing to go
        /// slightly further.
        /// </summary>
        [Range(0f, 1f)]
        public float allowedRadiusValue;
        [MReadOnly]
        public float willNotGoWithinDistance;
    }
}

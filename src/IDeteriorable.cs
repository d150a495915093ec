/*
 * Buildable object with hit points, a damage level, repair and a collision mask of grid cells.
 */
using System.Collections.Generic;
using UnityEngine;


    public interface IDeteriorable : IBuildableObject
    {
        float GetHP();
        float GetMaxHP();
        bool Deteriorates();
        DamageLevel GetDeterioration();
        void RepairDeterioration();
        List<Vector3Int> GetCollisionMask();
    }

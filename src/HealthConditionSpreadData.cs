/*
 * Collects sampled interaction counts per radius for healthy and sick agents, and holds the tuning
 * used to spread health conditions. AddData appends one sample to the list for its radius and
 * grows that list on demand. OnValidate limits spreadRadius by the settings of scene managers and
 * validates the plague timing range.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[CreateAssetMenu(fileName = "HealthConditionSpreadData", menuName = "Data/Health Condition Spread Data")]
public class HealthConditionSpreadData : ScriptableObject
{
    public bool addNewEntries;

    public int referenceSettlementSize = 50;

    public List<RadiusData> healthyRadiusInteractions;
    public List<RadiusData> sickRadiusInteractions;

    public List<RadiusCurve> healthyDistribution;
    public List<RadiusCurve> sickDistribution;

    [Header("Final data")]
    public int averageInteractionsPerDayHealthy;
    public int averageInteractionsPerDaySick;
    public int spreadRadius;

    [Header("Plague mode")]
    public DurationMinMax minMaxRandomTimeBetweenPlagueEvent;



    /// <summary>
    /// Wraps a list so that the outer list can serialize as a list of lists, which Unity cannot
    /// store directly.
    /// </summary>
    [Serializable]
    public struct RadiusData
    {
        public List<int> radiusData;
    }

    [Serializable]
    public struct RadiusCurve
    {
        [MReadOnly] public int radius;
        [MReadOnly] public int average;
        public AnimationCurve curve;
    }

    /// <summary>
    /// radius is 1-based and must be at least 1. Samples for radius r go to index r - 1.
    /// </summary>
    public void AddData(bool isSickAfterIncubation, int radius, int hits)
    {
        if (isSickAfterIncubation)
        {
            if (sickRadiusInteractions == null)
            {
                sickRadiusInteractions = new List<RadiusData>();
            }

            // Pads with empty entries up to the radius. On an empty list, radius 3 creates three
            // entries and stores the hits at index 2.
            while (sickRadiusInteractions.Count < radius)
            {
                sickRadiusInteractions.Add(new RadiusData
                {
                    radiusData = new List<int>()
                });
            }

            sickRadiusInteractions[radius - 1].radiusData.Add(hits);
        }
        else
        {
            if (healthyRadiusInteractions == null)
            {
                healthyRadiusInteractions = new List<RadiusData>();
            }

            while (healthyRadiusInteractions.Count < radius)
            {
                healthyRadiusInteractions.Add(new RadiusData
                {
                    radiusData = new List<int>()
                });
            }

            healthyRadiusInteractions[radius - 1].radiusData.Add(hits);
        }
    }

    private void OnValidate()
    {
        NPCManager nPCManager = FindObjectOfType<NPCManager>();
        AnimalManager animalManager = FindObjectOfType<AnimalManager>();

        // The clamp runs only when both managers exist in the open scene; otherwise spreadRadius
        // is left as it is. The upper bound is the smaller of the NPC indirect-interaction
        // distance and the animal grid scale factor.
        if (nPCManager != null && animalManager != null)
        {
            spreadRadius = Mathf.Clamp(spreadRadius, 0, Mathf.Min(nPCManager.relationshipData.npcRandomInderectInteractionDistance, animalManager.animalData.animalLowResGridScaleFactor));
        }

        minMaxRandomTimeBetweenPlagueEvent.OnValidate();
    }
}

/*
 * An asset listing mountain type filters, each with a share, where the remainder goes to the base
 * mountain. OnValidate sums the listed percentages and stores 1 minus the sum, so shares of 0.3
 * and 0.5 leave 0.2, and it logs an error if the remainder is negative.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "MapType", menuName = "Definitions/MountainTypeFilter")]
public class MountainTypeFilterTemplate : ScriptableObject {
    public MountainTypeFilterTemplateName templateName;
    public List<MountainTypeFilter> mountains;
    [MReadOnly] public float baseMountainPercentage;
    public MountainType baseMountain;

    public void OnValidate() {
        float total = 0f;
        for (int i = 0; i < mountains.Count; i++) {
            MountainTypeFilter filter = mountains[i];
            total += filter.percentage;
        }
        baseMountainPercentage = 1f - total;
        if(baseMountainPercentage < 0f) {
            Debug.LogError("Base mountain percentage is < 0! " + this.name);
        }
    }
}

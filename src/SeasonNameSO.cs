/*
 * Asset holding a single SeasonName value for use as data.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Season Name", menuName = "Season Name", order = 0)]
public class SeasonNameSO : ScriptableObject
{
    public SeasonName seasonName;
}

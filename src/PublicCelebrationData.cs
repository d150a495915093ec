/*
 * Public celebration timing: start hour, end hour and cooldown in days.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PublicCelebrationData", menuName = "Data/PublicCelebrationData")]
public class PublicCelebrationData : ScriptableObject
{
    public uint publicCelebrationStartHour;
    public uint publicCelebrationEndHour;
    public long publicCelebrationCooldownDays;
}

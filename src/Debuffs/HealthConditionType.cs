/*
 * Groups conditions into categories whose values are distinct bits, though the enum lacks [Flags].
 */
namespace Debuffs
{
    public enum HealthConditionType
    {
        Undefined = 0,

        Injury = 1 << 0,
        Fracture = 1 << 1,
        Sickness = 1 << 2
    }
}

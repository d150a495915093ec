/*
 * Names the kind of owner a debuff applies to; Invalid is the default, zero.
 */
namespace Debuffs
{
    public enum DebuffContext
    {
        Invalid = 0,

        Agent = 1,
        AgentHealthCondition = 2,
        Family = 3,
        Settlement = 4,
        Animal = 5
    }
}

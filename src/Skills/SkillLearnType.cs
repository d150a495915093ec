/*
 * Names how a skill is learned; Undefined, zero, is the default value.
 */
namespace Skills
{
    public enum SkillLearnType
    {
        Undefined = 0,

        AdultHood = 1
    }
}

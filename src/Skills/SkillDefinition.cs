/*
 * Asset describing one skill: its name, icon, how it is learned and whether it counts as fighting.
 */
using UnityEngine;

namespace Skills
{
    [CreateAssetMenu(fileName = "SkillDefinition", menuName = "Definitions/Skill")]
    public class SkillDefinition : ScriptableObject
    {
        public SkillName skillName;
        public Sprite skillIcon;
        public SkillLearnType skillLearnType;
        public bool isFightingSkill;
    }
}

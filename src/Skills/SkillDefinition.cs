using Dig.Common;

namespace Dig.Common
{
    /// <summary>
    /// One of these for each skill. Contains all the metadata about the skill we need. 
    /// </summary>
    public class SkillDefinition
    {
        /// <summary>
        /// Skill category that this belongs to (tower type)
        /// </summary>
        public Utils.SkillCategory SkillCategory;

        /// <summary>
        /// Points cost for this skill
        /// </summary>
        public int SkillCost;

        /// <summary>
        /// Whether this skill is incremental (e.g. for damage boost!)
        /// </summary>
        public bool Incremental;

        /// <summary>
        /// Index of the skill; used for visualisation only
        /// </summary>
        public int SkillIndex;

        /// <summary>
        /// Key to the localisation resource file strings to get the namne of the skill
        /// </summary>
        public string SkillLocaliseKey;

        /// <summary>
        /// Index of the first prerequisite, or -1 if no pre-req required
        /// </summary>
        public int SkillPrerequisite1;

        /// <summary>
        /// Index of the seconds prerequisite, or -1 if no second pre-req required
        /// </summary>
        public int SkillPrerequisite2;

        /// <summary>
        /// Sprite name to use when showing the item in the tech tree
        /// </summary>
        public string IconName;

        /// <summary>
        /// Construct a new skill definition.
        /// </summary>
        /// <param name="skillIndex">Index of the skill to identify it</param>
        /// <param name="skillCategory">Category (tower type)</param>
        /// <param name="skillCost">Cost in points to buy</param>
        /// <param name="skillPrerequisite1">Index of the first prerequisite, or -1 if none</param>
        /// <param name="skillPrerequisite2">Index of the second prerequisite, or -1 if none</param>
        public SkillDefinition(int skillIndex, Utils.SkillCategory skillCategory, int skillCost,
            int skillPrerequisite1, int skillPrerequisite2, string skillLocaliseKey, string iconName)
        {
            // Prerequisites are SkillIndex values of other skills in the same category. In
            // TowerUpgrades they always point to a lower index, so a tree built from it has no
            // cycles.
            SkillLocaliseKey = skillLocaliseKey;
            SkillCategory = skillCategory;
            SkillCost = skillCost;
            SkillPrerequisite1 = skillPrerequisite1;
            SkillPrerequisite2 = skillPrerequisite2;
            SkillIndex = skillIndex;
            IconName = iconName;
            // This overload always makes a non-incremental skill; use the one taking an
            // incremental flag otherwise.
            Incremental = false;
        }

        /// <summary>
        /// Construct a new incremental skill definition
        /// </summary>
        /// <param name="skillIndex">Index of the skill to identify it</param>
        /// <param name="skillCategory">Category (tower type)</param>
        /// <param name="skillCost">Cost in points to buy</param>
        /// <param name="skillPrerequisite1">Index of the first prerequisite, or -1 if none</param>
        /// <param name="skillPrerequisite2">Index of the second prerequisite, or -1 if none</param>
        public SkillDefinition(int skillIndex, Utils.SkillCategory skillCategory, int skillCost,
            int skillPrerequisite1, int skillPrerequisite2, string skillLocaliseKey, string iconName,
            bool incremental)
        {
            // Same assignments as the shorter constructor. A field added to one must be added to
            // both.
            SkillLocaliseKey = skillLocaliseKey;
            SkillCategory = skillCategory;
            SkillCost = skillCost;
            SkillPrerequisite1 = skillPrerequisite1;
            SkillPrerequisite2 = skillPrerequisite2;
            SkillIndex = skillIndex;
            IconName = iconName;
            Incremental = incremental;
        }
    }
}

/*
 * Stores which of a tower category's sixteen skills are bought, as named bool fields, and maps
 * skill indices 0 to 15 onto them. GetSkillDefinition builds a skill's cost, prerequisites and
 * localisation key for an index. SetByIndex and GetByIndex write and read the matching field, and
 * GetTotalPointsSpent walks the indices up to SkillCount and adds the cost of each owned skill.
 * Indices 14 and 15 stand for different fields depending on SkillCategory, and all three index
 * methods make the same choice.
 */
using Dig.Common;
using System.Xml.Serialization;
using System;
using UnityEngine;

namespace Dig.Common
{
    /// <summary>
    /// Serializable with public fields, so every flag, the category and both counters are part of
    /// the serialized state.
    /// </summary>
    [Serializable]
    public class TowerUpgrades
    {
        /// <summary>
        /// Picks the localisation prefix and the fields behind indices 14 and 15. The parameterless
        /// constructor leaves it at None, for which GetSkillPrefix returns the Earth prefix and
        /// indices 6, 7, 10 and 13 have no definition.
        /// </summary>
        public Utils.SkillCategory SkillCategory = Utils.SkillCategory.None;

        /// <summary>
        /// Each bool records whether one skill is owned; the index methods decide which index each
        /// one answers to.
        /// </summary>
        public bool XPBonus1;
        public bool XPBonus2;
        public bool RangeBonus1;
        public bool RangeBonus2;
        public bool DamageBonus1;
        public bool DamageBonus2;
        public bool CostBonus1;
        public bool CostBonus2;
        public bool AdvancedTower1;
        public bool AdvancedTower2;

        public bool StartingXPBonus;

        public bool StackBonus;

        public bool Special1;
        public bool Special2;

        /// <summary>
        /// Third-tier fields, of which each category reaches only two through the index methods:
        /// Ice has CostBonus3 and DamageBonus3, Fire has CostBonus3 and RangeBonus3, Lightning has
        /// XPBonus3 and RangeBonus3, and Earth has XPBonus3 and DamageBonus3.
        /// </summary>
        public bool XPBonus3;
        public bool RangeBonus3;
        public bool DamageBonus3;
        public bool CostBonus3;

        /// <summary>
        /// A plain point count added on top of the skill costs in GetTotalPointsSpent; it is not
        /// one of the indexed skills.
        /// </summary>
        public int UnlockDamageBonus1;
        /// <summary>
        /// Number of indices GetTotalPointsSpent checks; it matches the sixteen cases, 0 to 15,
        /// handled by the index methods.
        /// </summary>
        public int SkillCount = 16;

        public TowerUpgrades()
        {

        }

        /// <summary>
        /// Only sets the category; every skill flag starts false and the counters keep their
        /// defaults.
        /// </summary>
        public TowerUpgrades(Utils.SkillCategory category)
        {
            SkillCategory = category;
        }

        /// <summary>
        /// Clears every skill flag and UnlockDamageBonus1, but leaves SkillCategory and SkillCount
        /// as they are.
        /// </summary>
        public void Reset()
        {
            XPBonus1 = false;
            XPBonus2 = false;
            RangeBonus1 = false;
            RangeBonus2 = false;
            DamageBonus1 = false;
            DamageBonus2 = false;
            CostBonus1 = false;
            CostBonus2 = false;
            AdvancedTower1 = false;
            AdvancedTower2 = false;

            StartingXPBonus = false;

            StackBonus = false;

            Special1 = false;
            Special2 = false;

            XPBonus3 = false;
            RangeBonus3 = false;
            DamageBonus3 = false;
            CostBonus3 = false;

            UnlockDamageBonus1 = 0;
        }

        /// <summary>
        /// Builds a new SkillDefinition on each call. The arguments after the index are category,
        /// cost in points, first and second prerequisite indices (-1 for none) and localisation
        /// key. E.g. index 5 costs 3 and needs both 3 (CostBonus1) and 4 (DamageBonus1); those in
        /// turn need 1 and 2, and both of those need 0.
        /// </summary>
        public SkillDefinition GetSkillDefinition(int index)
        {
            switch (index)
            {
                case 0:
                    // Index 0 is the root of the tree: it costs 1 and has no prerequisites.
                    return new SkillDefinition(index, SkillCategory, 1, -1, -1, GetSkillPrefix() + "XPBonus1", "IconName");
                case 1:
                    return new SkillDefinition(index, SkillCategory, 2, 0, -1, GetSkillPrefix() + "XPBonus2", "IconName");
                case 2:
                    return new SkillDefinition(index, SkillCategory, 2, 0, -1, GetSkillPrefix() + "RangeBonus1", "IconName");
                case 3:
                    return new SkillDefinition(index, SkillCategory, 3, 1, -1, GetSkillPrefix() + "CostBonus1", "IconName");
                case 4:
                    return new SkillDefinition(index, SkillCategory, 3, 2, -1, GetSkillPrefix() + "DamageBonus1", "IconName");
                case 5:
                    return new SkillDefinition(index, SkillCategory, 3, 3, 4, GetSkillPrefix() + "StartingXPBonus", "IconName");
                // Indices 6, 7, 10 and 13 give the same definition for all four element
                // categories; any other category, such as None, breaks out of the switch and gets
                // null.
                case 6:
                    {
                        if (SkillCategory == Utils.SkillCategory.Ice)
                        {
                            return new SkillDefinition(index, SkillCategory, 3, 5, -1, GetSkillPrefix() + "AdvancedTower1", "IconName");
                        }
                        else if (SkillCategory == Utils.SkillCategory.Fire)
                        {
                            return new SkillDefinition(index, SkillCategory, 3, 5, -1, GetSkillPrefix() + "AdvancedTower1", "IconName");
                        }
                        else if (SkillCategory == Utils.SkillCategory.Lightning)
                        {
                            return new SkillDefinition(index, SkillCategory, 3, 5, -1, GetSkillPrefix() + "AdvancedTower1", "IconName");
                        }
                        else if (SkillCategory == Utils.SkillCategory.Earth)
                        {
                            return new SkillDefinition(index, SkillCategory, 3, 5, -1, GetSkillPrefix() + "AdvancedTower1", "IconName");
                        }
                    }
                    break;
                case 7:
                    {
                        if (SkillCategory == Utils.SkillCategory.Ice)
                        {
                            return new SkillDefinition(index, SkillCategory, 4, 5, -1, GetSkillPrefix() + "AdvancedTower2", "IconName");
                        }
                        else if (SkillCategory == Utils.SkillCategory.Fire)
                        {
                            return new SkillDefinition(index, SkillCategory, 4, 5, -1, GetSkillPrefix() + "AdvancedTower2", "IconName");
                        }
                        else if (SkillCategory == Utils.SkillCategory.Lightning)
                        {
                            return new SkillDefinition(index, SkillCategory, 4, 5, -1, GetSkillPrefix() + "AdvancedTower2", "IconName");
                        }
                        else if (SkillCategory == Utils.SkillCategory.Earth)
                        {
                            return new SkillDefinition(index, SkillCategory, 4, 5, -1, GetSkillPrefix() + "AdvancedTower2", "IconName");
                        }
                    }
                    break;
                case 8:
                    // The tree branches after 5: 6 leads to 8, 7 leads to 9, and 10 needs both 8
                    // and 9.
                    return new SkillDefinition(index, SkillCategory, 4, 6, -1, GetSkillPrefix() + "CostBonus2", "IconName");
                case 9:
                    return new SkillDefinition(index, SkillCategory, 3, 7, -1, GetSkillPrefix() + "RangeBonus2", "IconName");
                case 10:
                    {
                        if (SkillCategory == Utils.SkillCategory.Ice)
                        {
                            return new SkillDefinition(index, SkillCategory, 4, 8, 9, GetSkillPrefix() + "Special1", "IconName");
                        }
                        else if (SkillCategory == Utils.SkillCategory.Fire)
                        {
                            return new SkillDefinition(index, SkillCategory, 4, 8, 9, GetSkillPrefix() + "Special1", "IconName");
                        }
                        else if (SkillCategory == Utils.SkillCategory.Lightning)
                        {
                            return new SkillDefinition(index, SkillCategory, 4, 8, 9, GetSkillPrefix() + "Special1", "IconName");
                        }
                        else if (SkillCategory == Utils.SkillCategory.Earth)
                        {
                            return new SkillDefinition(index, SkillCategory, 4, 8, 9, GetSkillPrefix() + "Special1", "IconName");
                        }
                    }
                    break;
                case 11:
                    // 11 and 12 both follow 10, 13 needs both of them, and 14 and 15 each need
                    // only 13.
                    return new SkillDefinition(index, SkillCategory, 4, 10, -1, GetSkillPrefix() + "StackBonus", "IconName");
                case 12:
                    return new SkillDefinition(index, SkillCategory, 4, 10, -1, GetSkillPrefix() + "DamageBonus2", "IconName");
                case 13:
                    {
                        if (SkillCategory == Utils.SkillCategory.Ice)
                        {
                            return new SkillDefinition(index, SkillCategory, 5, 11, 12, GetSkillPrefix() + "Special2", "IconName");
                        }
                        else if (SkillCategory == Utils.SkillCategory.Fire)
                        {
                            return new SkillDefinition(index, SkillCategory, 5, 11, 12, GetSkillPrefix() + "Special2", "IconName");
                        }
                        else if (SkillCategory == Utils.SkillCategory.Lightning)
                        {
                            return new SkillDefinition(index, SkillCategory, 5, 11, 12, GetSkillPrefix() + "Special2", "IconName");
                        }
                        else if (SkillCategory == Utils.SkillCategory.Earth)
                        {
                            return new SkillDefinition(index, SkillCategory, 5, 11, 12, GetSkillPrefix() + "Special2", "IconName");
                        }
                    }
                    break;
                // The key names the field that SetByIndex and GetByIndex use for this index: Ice
                // and Fire get CostBonus3, while Lightning, Earth and None get XPBonus3.
                case 14:
                    {
                        if (SkillCategory == Utils.SkillCategory.Ice
                            || SkillCategory == Utils.SkillCategory.Fire)
                        {
                            return new SkillDefinition(index, SkillCategory, 3, 13, -1, GetSkillPrefix() + "CostBonus3", "IconName");
                        }
                        else
                        {
                            return new SkillDefinition(index, SkillCategory, 3, 13, -1, GetSkillPrefix() + "XPBonus3", "IconName");
                        }
                    }
                // Ice and Earth get DamageBonus3 and the other categories get RangeBonus3, all at
                // cost 6.
                case 15:
                    {
                        if (SkillCategory == Utils.SkillCategory.Ice
                            || SkillCategory == Utils.SkillCategory.Earth)
                        {
                            return new SkillDefinition(index, SkillCategory, 6, 13, -1, GetSkillPrefix() + "DamageBonus3", "IconName");
                        }
                        else
                        {
                            return new SkillDefinition(index, SkillCategory, 6, 13, -1, GetSkillPrefix() + "RangeBonus3", "IconName");
                        }
                    }
            }

            // Reached by indices outside 0 to 15 and by the categories that break out of cases 6,
            // 7, 10 and 13; callers reading SkillCost need a non-null result.
            return null;
        }

        /// <summary>
        /// Returns the path prefix that starts each localisation key; e.g. Fire with index 0 gives
        /// Upgrade/Fire_XPBonus1. Any category other than Ice, Fire or Lightning, None included,
        /// gets the Earth prefix.
        /// </summary>
        string GetSkillPrefix()
        {
            if(SkillCategory == Utils.SkillCategory.Ice)
            {
                return "Upgrade/Ice_";
            } else if(SkillCategory == Utils.SkillCategory.Fire)
            {
                return "Upgrade/Fire_";
            } else if(SkillCategory == Utils.SkillCategory.Lightning)
            {
                return "Upgrade/Lightning_";
            } else
            {
                return "Upgrade/Earth_";
            }
        }

        /// <summary>
        /// Writes the field that GetSkillDefinition names for the same index, so index 3 sets
        /// CostBonus1 rather than the fourth field declared. Indices outside 0 to 15 change
        /// nothing.
        /// </summary>
        public void SetByIndex(int index, bool value)
        {
            switch (index)
            {
                // Cases 0 to 13 each map to one field, whatever the category.
                case 0:
                    {
                        XPBonus1 = value;
                    }
                    break;
                case 1:
                    {
                        XPBonus2 = value;
                    }
                    break;
                case 2:
                    {
                        RangeBonus1 = value;
                    }
                    break;
                case 3:
                    {
                        CostBonus1 = value;
                    }
                    break;
                case 4:
                    {
                        DamageBonus1 = value;
                    }
                    break;
                case 5:
                    {
                        StartingXPBonus = value;
                    }
                    break;
                case 6:
                    {
                        AdvancedTower1 = value;
                    }
                    break;
                case 7:
                    {
                        AdvancedTower2 = value;
                    }
                    break;
                case 8:
                    {
                        CostBonus2 = value;
                    }
                    break;
                case 9:
                    {
                        RangeBonus2 = value;
                    }
                    break;
                case 10:
                    {
                        Special1 = value;
                    }
                    break;
                case 11:
                    {
                        StackBonus = value;
                    }
                    break;
                case 12:
                    {
                        DamageBonus2 = value;
                    }
                    break;
                case 13:
                    {
                        Special2 = value;
                    }
                    break;
                // Must choose the same field by category as GetSkillDefinition and GetByIndex;
                // otherwise a bought skill would be stored in one field and read from another.
                case 14:
                    {
                        if (SkillCategory == Utils.SkillCategory.Ice || SkillCategory == Utils.SkillCategory.Fire)
                        {
                            CostBonus3 = value;
                        }
                        else
                        {
                            XPBonus3 = value;
                        }
                    }
                    break;
                case 15:
                    {
                        if (SkillCategory == Utils.SkillCategory.Ice || SkillCategory == Utils.SkillCategory.Earth)
                        {
                            DamageBonus3 = value;
                        }
                        else
                        {
                            RangeBonus3 = value;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Mirrors SetByIndex field for field; indices outside 0 to 15 read as not owned.
        /// </summary>
        public bool GetByIndex(int index)
        {
            switch (index)
            {
                case 0:
                    {
                        return XPBonus1;
                    }
                case 1:
                    {
                        return XPBonus2;
                    }
                case 2:
                    {
                        return RangeBonus1;
                    }
                case 3:
                    {
                        return CostBonus1;
                    }
                case 4:
                    {
                        return DamageBonus1;
                    }
                case 5:
                    {
                        return StartingXPBonus;
                    }
                case 6:
                    {
                        return AdvancedTower1;
                    }
                case 7:
                    {
                        return AdvancedTower2;
                    }
                case 8:
                    {
                        return CostBonus2;
                    }
                case 9:
                    {
                        return RangeBonus2;
                    }
                case 10:
                    {
                        return Special1;
                    }
                case 11:
                    {
                        return StackBonus;
                    }
                case 12:
                    {
                        return DamageBonus2;
                    }
                case 13:
                    {
                        return Special2;
                    }
                case 14:
                    {
                        // Uses the same category test as index 14 in GetSkillDefinition, so
                        // Lightning and Earth read XPBonus3.
                        if (SkillCategory == Utils.SkillCategory.Ice || SkillCategory == Utils.SkillCategory.Fire)
                        {
                            return CostBonus3;
                        }
                        else
                        {
                            return XPBonus3;
                        }
                    }
                case 15:
                    {
                        if (SkillCategory == Utils.SkillCategory.Ice || SkillCategory == Utils.SkillCategory.Earth)
                        {
                            return DamageBonus3;
                        }
                        else
                        {
                            return RangeBonus3;
                        }
                    }
            }
            return false;
        }

        /// <summary>
        /// Sums the cost of every owned index from 0 up to SkillCount, then adds
        /// UnlockDamageBonus1. E.g. owning XPBonus1 (cost 1) and RangeBonus1 (cost 2) with
        /// UnlockDamageBonus1 at 0 gives 3; owning all sixteen skills in an element category gives
        /// 54.
        /// </summary>
        public int GetTotalPointsSpent()
        {
            int totalPoints = 0;
            // ii runs from 0 to SkillCount - 1; raising SkillCount above 16 adds nothing, since
            // GetByIndex returns false past 15.
            for (int ii = 0; ii < SkillCount; ii++)
            {
                if (GetByIndex(ii) == true)
                {
                    // Each call builds a fresh definition only to read its cost, and the cost for
                    // an index is the same for all four element categories.
                    totalPoints += GetSkillDefinition(ii).SkillCost;
                }
            }

            return totalPoints + UnlockDamageBonus1;
        }
    }
}

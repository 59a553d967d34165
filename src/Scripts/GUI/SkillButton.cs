/*
 * Presents one entry of an upgrade tree, with its cost label, icon, currency symbol, border and
 * background reflecting whether the skill is owned, affordable, locked, selected or marked for
 * deletion. Relic-category skills are checked against relic upgrades and paid in relics; all
 * others are checked against the tower upgrade set for their category and paid in stars.
 * SetupButton stores the definition, the relic flag and the cached tower upgrade index that Locked
 * relies on, so it runs before the button is drawn. Setting Selected or FlaggedForDelete redraws
 * the button immediately.
 */
using Dig.Common;
using TMPro;
using UnityEngine;

namespace Dig
{
    public class SkillButton : MonoBehaviour
    {
        public SkillDefinition SkillDefinition;
        public tk2dSprite Border;
        public tk2dSprite Background;
        public TextMeshPro CostLabel;
        public TextMeshPro CostLabelOutline;
        public GameObject SelectionHighlight;
        public tk2dSprite IconSprite;
        public tk2dSprite StarSprite;
        public tk2dSprite RelicSprite;

        /// <summary>
        /// Border tints: normal for unowned, purchased for owned, and delete for flagged, which
        /// takes precedence over the other two.
        /// </summary>
        private Color colorNormal = new Color(0.71f, 0.67f, 0.63f);
        private Color colorPurchased = new Color(0.95f, 0.8f, 0.45f);
        private Color colorDelete = new Color(0.81f, 0.04f, 0.11f);

        private bool _selected = false;
        private bool _flaggedForDelete = false;

        /// <summary>
        /// True for Relic-category skills; switches each state check to relic data and relic
        /// currency.
        /// </summary>
        private bool isSkull = false;

        /// <summary>
        /// Filled by SetupButton; Locked reads this cached slot, while Purchased and
        /// GetIncrementalDamageBonus look the index up each time.
        /// </summary>
        private int towerUpgradeIndex = -1;

        void Awake()
        {

        }

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                RefreshButton();
            }
        }

        public bool Purchased
        {
            get
            {
                if (SkillDefinition != null)
                {
                    if (isSkull)
                    {
                        return Utils.playerSave.GetRelicUpgradeByIndex(SkillDefinition.SkillIndex);
                    }
                    else
                    {
                        return Utils.playerSave.TowerUpgrades[Utils.playerSave.GetTowerUpgradeIndex(SkillDefinition.SkillCategory)].GetByIndex(SkillDefinition.SkillIndex);
                    }
                }

                return false;
            }
        }

        public bool Affordable
        {
            get
            {
                if (SkillDefinition != null)
                {
                    if (isSkull)
                    {
                        // Equality counts: a cost of 3 with exactly 3 relics available is
                        // affordable.
                        return SkillDefinition.SkillCost <= Utils.playerSave.AvailableRelics;
                    }
                    else
                    {
                        return SkillDefinition.SkillCost <= Utils.playerSave.AvailableStars;
                    }
                }

                return false;
            }
        }

        public bool Locked
        {
            get
            {
                // Unlocked if there is no first prerequisite (-1) or if either prerequisite is
                // owned; with no definition the button counts as locked. Example: prerequisite 4
                // not owned but prerequisite 7 owned gives unlocked.
                if (SkillDefinition != null)
                {
                    if (isSkull)
                    {
                        if (SkillDefinition.SkillPrerequisite1 == -1 || Utils.playerSave.GetRelicUpgradeByIndex(SkillDefinition.SkillPrerequisite1)) { return false; }
                        if (SkillDefinition.SkillPrerequisite2 != -1 && Utils.playerSave.GetRelicUpgradeByIndex(SkillDefinition.SkillPrerequisite2)) { return false; }
                    }
                    else
                    {
                        if (SkillDefinition.SkillPrerequisite1 == -1 || Utils.playerSave.TowerUpgrades[towerUpgradeIndex].GetByIndex(SkillDefinition.SkillPrerequisite1)) { return false; }
                        if (SkillDefinition.SkillPrerequisite2 != -1 && Utils.playerSave.TowerUpgrades[towerUpgradeIndex].GetByIndex(SkillDefinition.SkillPrerequisite2)) { return false; }
                    }
                }

                return true;
            }
        }

        public bool AvailableToPurchase()
        {
            // Purchasable only when not yet owned, not locked and affordable.
            return (Purchased == false && Locked == false && Affordable == true);
        }

        public bool FlaggedForDelete
        {
            get { return _flaggedForDelete; }
            set
            {
                _flaggedForDelete = value;
                RefreshButton();
            }
        }

        public void SetupButton(SkillDefinition skillDefinition)
        {
            this.SkillDefinition = skillDefinition;
            this.isSkull = (skillDefinition.SkillCategory == Utils.SkillCategory.Relic);

            // Computed for relic skills too, though only the tower branch of Locked uses it.
            this.towerUpgradeIndex = Utils.playerSave.GetTowerUpgradeIndex(SkillDefinition.SkillCategory);

            RefreshButton();
        }

        public void RefreshButton()
        {
            CostLabel.text = SkillDefinition.SkillCost.ToString();
            CostLabelOutline.text = CostLabel.text;
            SelectionHighlight.SetActive(_selected);

            // The delete flag outranks the purchased state for the border colour.
            Border.color = (_flaggedForDelete ? colorDelete : (Purchased ? colorPurchased : colorNormal));
            // Cost and currency icon are hidden for owned skills but reappear when the skill is
            // flagged for delete.
            CostLabel.gameObject.SetActive(Purchased == false || _flaggedForDelete);

            // The icon name comes from the localisation key, e.g. "Upgrade/Fire_1" becomes
            // "Upgrades_Fire_1".
            IconSprite.SetSprite(SkillDefinition.SkillLocaliseKey.Replace("Upgrade/", "Upgrades_"));

            // Exactly one of the star or relic icon can show, chosen by category.
            StarSprite.gameObject.SetActive((SkillDefinition.SkillCategory != Utils.SkillCategory.Relic && (Purchased == false || _flaggedForDelete)));
            RelicSprite.gameObject.SetActive((SkillDefinition.SkillCategory == Utils.SkillCategory.Relic && (Purchased == false || _flaggedForDelete)));

            // Greyed when locked, or when neither owned nor affordable; owned skills keep category
            // colours even if currency is short.
            if (Locked || (Affordable == false && Purchased == false))
            {
                Background.SetSprite("Upgrades_Grey_BG");
                IconSprite.color = new Color(233f / 255f, 227f / 255f, 224f / 255f);
                CostLabel.color = new Color(189f / 255f, 189f / 255f, 189f / 255f);
                StarSprite.SetSprite("Menu_Upgrade_Icon_Star_Grey");
                RelicSprite.SetSprite("Menu_Upgrade_Icon_Relic_Grey");
            }
            else
            {
                // The background sprite name is built from the category name, as
                // Upgrades_<Category>_BG.
                Background.SetSprite("Upgrades_" + SkillDefinition.SkillCategory.ToString() + "_BG");
                CostLabel.color = Color.white;
                IconSprite.color = new Color(1f, 1f, 1f);
                StarSprite.SetSprite("Menu_Upgrade_Icon_Star");
                RelicSprite.SetSprite("Menu_Upgrade_Icon_Relic");
            }
        }

        public int GetIncrementalDamageBonus()
        {
            if (SkillDefinition.Incremental)
            {
                // Incremental skills report their category's UnlockDamageBonus1; other skills give
                // zero.
                return Utils.playerSave.TowerUpgrades[Utils.playerSave.GetTowerUpgradeIndex(SkillDefinition.SkillCategory)].UnlockDamageBonus1;
            }

            return 0;
        }
    }
}

/*
 * Drives one HUD button that can stand for a tower, a tower upgrade, a support, a mine, a sell
 * action or an info action. The ShowAs methods record which kind it is and whether it is unlocked.
 * Show then calls SetupButton, which picks the border, icon, cost visibility and grey variants and
 * starts or stops the tick bounce. Enabled combines the unlock flag with affordability.
 * CheckAffordability compares Cost with gold for towers and crystal for supports and mines, or
 * forces the button unaffordable during certain tutorial steps, and then rebuilds the button.
 * Changing Selected also rebuilds it, and Locked blocks selection, cost and affordability changes.
 */
using UnityEngine;
using System;
using TMPro;
using Dig.Common;
using TowerType = Dig.Common.Utils.TowerType;
using SupportType = Dig.Common.Utils.SupportType;
using MineType = Dig.Common.Utils.MineType;

namespace Dig
{
    public class TowerButtonScript : MonoBehaviour
    {

        public TowerType TowerType;
        public SupportType SupportType;
        /// <summary>
        /// None here means the button is not a mine button; SetupButton checks tower, support, then
        /// mine type in that order.
        /// </summary>
        public MineType MineType = MineType.None;
        public int Cost;
        public TextMeshPro CostLabel;
        public TextMeshPro CostLabelOutline;

        /// <summary>
        /// Set by ShowAsBasicButton and ShowAsBasicUpgradeButton; the other ShowAs methods do not
        /// clear them.
        /// </summary>
        private bool IsSellButton;
        private bool IsInfoButton;
        private bool IsBasicUpgradeButton;

        /// <summary>
        /// When true, Selected, SetCost and CheckAffordability return without changes; Lock sets it
        /// and Unlock clears it.
        /// </summary>
        public bool Locked;

        [SerializeField]
        private tk2dSprite border;
        [SerializeField]
        private tk2dSprite outline;
        [SerializeField]
        private tk2dSprite background;
        [SerializeField]
        private tk2dSprite borderLine;
        [SerializeField]
        private tk2dSprite icon;
        [SerializeField]
        private tk2dSprite costBackground;
        [SerializeField]
        private BounceScript tickBounce;

        /// <summary>
        /// Tower level passed to Show; any value above 3 makes SetupButton show the max icon and
        /// hide the cost.
        /// </summary>
        private int level;

        /// <summary>
        /// Kept between SetupButton calls; a branch that assigns no name leaves the previous sprite
        /// name in place.
        /// </summary>
        private string iconSpriteName = string.Empty;

        /// <summary>
        /// Only CheckAffordability sets this, and it becomes true only when a tower, support or
        /// mine type is set.
        /// </summary>
        private bool _canAfford;
        private bool _unlocked = false;
        private bool _selected = false;

        private bool SellPriceIsGold = true;
        private int SellPrice = 0;

        /// <summary>
        /// True only when the button is both unlocked and affordable, e.g. unlocked with Cost 120
        /// and 100 gold gives false. The setter writes only the unlock flag and does not rebuild
        /// the button.
        /// </summary>
        public bool Enabled
        {
            get { return _unlocked && _canAfford; }
            set { _unlocked = value; }
        }

        public bool Selected
        {
            get { return _selected; }
            // Every accepted change rebuilds the visuals; on a locked button the new value is
            // ignored.
            set
            {
                if (Locked) return;

                _selected = value;
                SetupButton();
            }
        }

        void Awake()
        {
        }

        void Start()
        {

        }

        void Update()
        {
        }

        /// <summary>
        /// Scales are set absolutely but the label offsets are added, so each call raises the cost
        /// label and its background another 4 units. The outline gets 0.815, slightly above the 0.8
        /// of the other sprites.
        /// </summary>
        public void MakeSmall()
        {
            border.scale = new Vector3(0.8f, 0.8f, 1);
            outline.scale = new Vector3(0.815f, 0.815f, 1);
            background.scale = new Vector3(0.8f, 0.8f, 1);
            icon.scale = new Vector3(0.8f, 0.8f, 1);
            costBackground.transform.localPosition += new Vector3(0, 4, 0);
            CostLabel.transform.localPosition += new Vector3(0, 4, 0);
        }

        /// <summary>
        /// The price fields are stored before Selected is set; on a Locked button the selection is
        /// ignored but the price is still stored.
        /// </summary>
        public void SetSelectedForSell(int sellprice, bool sellPriceIsGold)
        {
            SellPrice = sellprice;
            SellPriceIsGold = sellPriceIsGold;
            Selected = true;
        }

        public void ShowAsTowerButton(TowerType type, int towerLevel, bool enabled)
        {
            Show(type, SupportType.None, MineType.None, towerLevel, enabled);
        }

        /// <summary>
        /// Marks the button as an upgrade, which swaps the tower's own icon for the upgrade icon.
        /// </summary>
        public void ShowAsBasicUpgradeButton(TowerType type, int towerLevel, bool enabled)
        {
            IsBasicUpgradeButton = true;
            Show(type, SupportType.None, MineType.None, towerLevel, enabled);
        }

        public void ShowAsSupportButton(SupportType type, bool enabled)
        {
            Show(TowerType.None, type, MineType.None, 0, enabled);
        }

        public void ShowAsMineButton(MineType type, bool enabled)
        {
            Show(TowerType.None, SupportType.None, type, 0, enabled);
        }

        /// <summary>
        /// Sell and info buttons carry no type, so Show receives None for all three and SetupButton
        /// falls through to the sell or info branch.
        /// </summary>
        public void ShowAsBasicButton(bool isSell, bool isInfo)
        {
            IsSellButton = isSell;
            IsInfoButton = isInfo;
            Show(TowerType.None, SupportType.None, MineType.None, 0, true);
        }

        private void Show(TowerType tType, SupportType sType, MineType mType, int towerLevel, bool enabled)
        {
            // State is written before SetupButton because its branches read these fields.
            _unlocked = enabled;
            SupportType = sType;
            TowerType = tType;
            MineType = mType;
            level = towerLevel;

            SetupButton();
            this.gameObject.SetActive(true);
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
        }

        public bool IsActive()
        {
            return this.gameObject.activeSelf;
        }

        /// <summary>
        /// Swaps the icon for the lock sprite and hides the cost; iconSpriteName is left unchanged.
        /// </summary>
        public void Lock()
        {
            Locked = true;
            icon.SetSprite("Game_HUD_Icon_Lock");
            costBackground.gameObject.SetActive(false);
            CostLabel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Re-shows the icon and the cost elements that Lock or an earlier setup hid.
        /// </summary>
        public void Unlock()
        {
            Locked = false;
            icon.gameObject.SetActive(true);
            costBackground.gameObject.SetActive(true);
            CostLabel.gameObject.SetActive(true);
        }

        /// <summary>
        /// Branches are checked in order and the first match wins: level above 3, then a selected
        /// button that is neither sell nor info, then tower, support, mine, sell and info. So a
        /// selected tower shows the tick, grey when not Enabled, without checking whether the tower
        /// is locked.
        /// </summary>
        private void SetupButton()
        {
            border.SetSprite(_selected ? "Game_HUD_Circle_Small_White" : "Game_HUD_Circle_Small_Grey");
            if (borderLine != null)
            {
                borderLine.SetSprite(_selected ? "Game_HUD_Line_Diagonal_White" : "Game_HUD_Line_Diagonal_Grey");
            }

            if (level > 3)
            {
                iconSpriteName = "Game_HUD_Icon_Max";
                costBackground.gameObject.SetActive(false);
                CostLabel.gameObject.SetActive(false);
            }
            else if (_selected && !IsSellButton && !IsInfoButton)
            {
                iconSpriteName = Enabled ? "Game_HUD_Icon_Tick" : "Game_HUD_Icon_Tick_Grey";
            }
            else if (TowerType != TowerType.None)
            {
                // A locked type returns before the icon sprite and tick bounce are updated, so the
                // lock icon set by Lock stays.
                if (Utils.gameState.LevelDefinition.IsTowerLocked(TowerType))
                {
                    Lock();
                    return;
                }
                Unlock();
                // Tower costs sit on the gold label, matching CheckAffordability's comparison
                // against gold.
                costBackground.SetSprite("Game_HUD_Label_Gold");

                if (IsBasicUpgradeButton)
                {
                    iconSpriteName = "Game_HUD_Icon_Upgrade";
                }
                else
                {
                    switch (TowerType)
                    {
                        case TowerType.IceBolt:
                            iconSpriteName = "Game_HUD_Icon_IceBolt";
                            // IceBolt, Fire and Earth pin the icon's local y to 1; other types
                            // keep whatever y the icon already had.
                            this.icon.transform.localPosition = new Vector3(this.icon.transform.localPosition.x, 1, this.icon.transform.localPosition.z);
                            break;
                        case TowerType.FrostBolt:
                            iconSpriteName = "Game_HUD_Icon_FrostBolt";
                            break;
                        case TowerType.LongBolt:
                            iconSpriteName = "Game_HUD_Icon_LongBolt";
                            break;
                        case TowerType.Fire:
                            iconSpriteName = "Game_HUD_Icon_Fire";
                            this.icon.transform.localPosition = new Vector3(this.icon.transform.localPosition.x, 1, this.icon.transform.localPosition.z);
                            break;
                        case TowerType.Rapid:
                            iconSpriteName = "Game_HUD_Icon_Rapid";
                            break;
                        case TowerType.FireBomb:
                            iconSpriteName = "Game_HUD_Icon_FireBomb";
                            break;
                        case TowerType.Lightning:
                            iconSpriteName = "Game_HUD_Icon_Lightning";
                            break;
                        case TowerType.Branching:
                            iconSpriteName = "Game_HUD_Icon_Branching";
                            break;
                        case TowerType.Charging:
                            iconSpriteName = "Game_HUD_Icon_Charging";
                            break;
                        case TowerType.Earth:
                            iconSpriteName = "Game_HUD_Icon_Earth";
                            this.icon.transform.localPosition = new Vector3(this.icon.transform.localPosition.x, 1, this.icon.transform.localPosition.z);
                            break;
                        case TowerType.Splash:
                            iconSpriteName = "Game_HUD_Icon_Splash";
                            break;
                        case TowerType.Concussion:
                            iconSpriteName = "Game_HUD_Icon_Concussion";
                            break;
                        default:
                            break;
                    }
                }
                // Buttons that are not unlocked or not affordable use the grey variant, e.g.
                // "Game_HUD_Icon_Fire" becomes "Game_HUD_Icon_Fire_Grey".
                if (!Enabled && iconSpriteName != string.Empty)
                {
                    iconSpriteName = iconSpriteName + "_Grey";
                }
            }
            else if (SupportType != SupportType.None)
            {

                if (Utils.gameState.LevelDefinition.IsSupportLocked(SupportType))
                {
                    Lock();
                    return;
                }
                Unlock();
                // Support and mine costs sit on the crystal label and are checked against crystal.
                costBackground.SetSprite("Game_HUD_Label_Crystal");
                switch (SupportType)
                {
                    case SupportType.Range:
                        iconSpriteName = "Game_HUD_Icon_Range";
                        break;
                    case SupportType.Damage:
                        iconSpriteName = "Game_HUD_Icon_Damage";
                        break;
                    case SupportType.XP:
                        iconSpriteName = "Game_HUD_Icon_XP";
                        break;
                    case SupportType.Gold:
                        iconSpriteName = "Game_HUD_Icon_Gold";
                        break;
                    default:
                        break;
                }
                if (!Enabled && iconSpriteName != string.Empty)
                {
                    iconSpriteName = iconSpriteName + "_Grey";
                }
            }
            else if (MineType != MineType.None)
            {
                if (Utils.gameState.LevelDefinition.IsMineLocked(MineType))
                {
                    Lock();
                    return;
                }
                Unlock();
                costBackground.SetSprite("Game_HUD_Label_Crystal");
                switch (MineType)
                {
                    case MineType.Damage:
                        iconSpriteName = "Game_HUD_Icon_Trap_Damage";
                        break;
                    case MineType.Freeze:
                        iconSpriteName = "Game_HUD_Icon_Trap_Freeze";
                        break;
                    case MineType.Acid:
                        iconSpriteName = "Game_HUD_Icon_Trap_Acid";
                        break;
                    case MineType.Sticky:
                        iconSpriteName = "Game_HUD_Icon_Trap_Sticky";
                        break;
                    default:
                        break;
                }
                if (!Enabled && iconSpriteName != string.Empty)
                {
                    iconSpriteName = iconSpriteName + "_Grey";
                }
            }
            else if (IsSellButton)
            {
                // The sell button never shows a cost; selecting it only swaps the sell icon for
                // the tick.
                if (_selected)
                {
                    iconSpriteName = "Game_HUD_Icon_Tick";
                    costBackground.gameObject.SetActive(false);
                    CostLabel.gameObject.SetActive(false);
                }
                else
                {
                    iconSpriteName = "Game_HUD_Icon_Sell";
                    costBackground.gameObject.SetActive(false);
                    CostLabel.gameObject.SetActive(false);
                }

            }
            else if (IsInfoButton)
            {
                iconSpriteName = "Game_HUD_Icon_Question";
                costBackground.gameObject.SetActive(false);
                CostLabel.gameObject.SetActive(false);
            }

            if (iconSpriteName != string.Empty) icon.SetSprite(iconSpriteName);

            // Sell and info buttons have no type, so _canAfford stays false and Enabled is false
            // for them. The IsSellButton term lets a selected sell button bounce anyway, while a
            // selected info button stops.
            if (_selected && (Enabled || IsSellButton))
            {
                tickBounce.Play();
            }
            else
            {
                tickBounce.Stop();
            }
        }

        /// <summary>
        /// Cost is stored even when the label is blanked: 25 shows "25", 0 shows an empty label
        /// unless allowZero is true, and negatives always show empty.
        /// </summary>
        public void SetCost(int cost, bool allowZero = false)
        {
            if (Locked) return;

            Cost = cost;
            if (cost > 0 || (allowZero && cost == 0))
                CostLabel.text = Cost.ToString();
            else
                CostLabel.text = string.Empty;

            // The outline copy mirrors whatever the main label now holds.
            CostLabelOutline.text = CostLabel.text;
        }

        public void CheckAffordability()
        {
            if (Locked) return;

            // While one of these tutorial flags asks for a specific tower, every other button is
            // forced unaffordable with a grey label, including support and mine buttons, whose
            // TowerType is None.
            if ((Utils.gameState.tutorial01_BuildIceTower && TowerType != TowerType.IceBolt) ||
                (Utils.gameState.tutorial01_BuildFireTower && TowerType != TowerType.Fire) ||
                (Utils.gameState.tutorial03_BuildIce && TowerType != TowerType.IceBolt) ||
                (Utils.gameState.tutorial03_BuildLightning && TowerType != TowerType.Lightning))
            {
                CostLabel.color = new Color(0.5f, 0.5f, 0.5f, 1f);
                _canAfford = false;
                SetupButton();
                return;
            }

            // Towers compare against gold, supports and mines against crystal, and an equal amount
            // counts as affordable, e.g. Cost 100 with 100 gold. Buttons with no type fall to the
            // red branch.
            if ((TowerType != TowerType.None && Cost <= Utils.gameState.Gold) ||
                 (SupportType != SupportType.None && Cost <= Utils.gameState.Crystal) ||
                 (MineType != MineType.None && Cost <= Utils.gameState.Crystal))
            {
                // White label when affordable, red tint otherwise; each outcome rebuilds the
                // button so the grey icon and tick bounce follow the new state.
                CostLabel.color = new Color(1f, 1f, 1f, 1f);
                _canAfford = true;
                SetupButton();
            }
            else
            {
                CostLabel.color = new Color(1f, 0.25f, 0.25f, 1f);
                _canAfford = false;
                SetupButton();
            }
        }
    }
}

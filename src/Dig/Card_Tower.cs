/*
 * Drives one in-world info card that shows a tower with damage and fire-rate stats, a trap, a
 * support building, or a sell prompt. Each public Show method first calls ClearCurrentType and
 * then records the type being shown. It colours the title, sizes the description box, activates
 * the card and sets the localized text. Tower cards work out a damage range from the base damage,
 * the power-orb multiplier and the summed bonuses, and they map the cooldown onto one of six
 * fire-rate terms. Hide and Unhide only toggle the card's own active flag.
 */
using Dig.Common;
using static Dig.Common.Utils;
using I2.Loc;
using System;
using TMPro;
using UnityEngine;

namespace Dig
{
    public class TowerCardScript : MonoBehaviour
    {
        /// <summary>
        /// After a trap, support or tower Show call, only the shown kind's field can differ from
        /// None; the sell cards leave all three fields as ClearCurrentType set them.
        /// </summary>
        public TowerType CurrentTowerType;
        public MineType CurrentMineType = MineType.None;
        public SupportType CurrentSupportType = SupportType.None;
        /// <summary>
        /// The value -1 means no tower is shown, and ShowTower overwrites it with the tower's
        /// level.
        /// </summary>
        public int CurrentTowerTypeLevel = -1;
        public Localize TitleLabel;
        public Localize DescriptionLabel;
        public GameObject TowerStats;
        public TextMeshPro DamageLabel;
        public Localize FireRateLabel;

        /// <summary>
        /// These hold the displayed bounds after the orb multiplier and bonuses, not the raw table
        /// values, and each ShowTower call recomputes them.
        /// </summary>
        private double baseLowDamage;
        private double baseHighDamage;
        /// <summary>
        /// These are the damage text colours: the power-orb colour takes priority over a positive
        /// damage bonus, and otherwise the normal colour is used.
        /// </summary>
        private Color textColor_Normal = new Color(0.95f, 0.95f, 0.95f);
        private Color textColor_DamageBonus = new Color(0.92f, 0.42f, 0.48f);
        private Color textColor_PowerOrbBonus = new Color(0.94f, 0.41f, 0.00f);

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

        /// <summary>
        /// This uses activeSelf, so a card whose parent is inactive still reports true here.
        /// </summary>
        public bool IsVisible()
        {
            return this.gameObject.activeSelf;
        }

        /// <summary>
        /// Resetting every field first keeps a previous tower, trap or support selection from
        /// leaking into the next card. TowerStats is hidden here, and only ShowTower turns it back
        /// on.
        /// </summary>
        void ClearCurrentType()
        {
            CurrentTowerType = TowerType.None;
            CurrentSupportType = SupportType.None;
            CurrentMineType = MineType.None;
            CurrentTowerTypeLevel = -1;
            TowerStats.SetActive(false);
        }

        public void ShowMine(MineType type)
        {
            ClearCurrentType();
            CurrentMineType = type;
            this.TitleLabel.GetComponent<TextMeshPro>().color = GetColor(type);
            DescriptionLabel.gameObject.SetActive(true);
            // Trap, support and sell cards use the taller 150x110 description box because the
            // stats block is hidden, while tower cards shrink the box to 150x65.
            DescriptionLabel.GetComponent<TextContainer>().size = new Vector2(150, 110);
            this.gameObject.SetActive(true);

            // A type outside the four listed cases keeps the title and description terms from the
            // previous card, while its title colour falls back to white.
            switch (type)
            {
                case MineType.Damage:
                    TitleLabel.SetTerm("Trap/Damage_Name");
                    DescriptionLabel.SetTerm("Trap/Damage_Desc_BuildMenu");
                    break;
                case MineType.Freeze:
                    TitleLabel.SetTerm("Trap/Freeze_Name");
                    DescriptionLabel.SetTerm("Trap/Freeze_Desc_BuildMenu");
                    break;
                case MineType.Acid:
                    TitleLabel.SetTerm("Trap/Acid_Name");
                    DescriptionLabel.SetTerm("Trap/Acid_Desc_BuildMenu");
                    break;
                case MineType.Sticky:
                    TitleLabel.SetTerm("Trap/Sticky_Name");
                    DescriptionLabel.SetTerm("Trap/Sticky_Desc_BuildMenu");
                    break;
            }
        }

        public void ShowTowerSupport(SupportType type)
        {
            ClearCurrentType();
            CurrentSupportType = type;
            this.TitleLabel.GetComponent<TextMeshPro>().color = GetColor(type);
            DescriptionLabel.gameObject.SetActive(true);
            DescriptionLabel.GetComponent<TextContainer>().size = new Vector2(150, 110);
            this.gameObject.SetActive(true);

            // As with traps, an unlisted support type keeps the previous terms and gets a white
            // title.
            switch (type)
            {
                case SupportType.Damage:
                    TitleLabel.SetTerm("Support/Damage_Name");
                    DescriptionLabel.SetTerm("Support/Damage_Desc_BuildMenu");
                    break;
                case SupportType.Range:
                    TitleLabel.SetTerm("Support/Range_Name");
                    DescriptionLabel.SetTerm("Support/Range_Desc_BuildMenu");
                    break;
                case SupportType.XP:
                    TitleLabel.SetTerm("Support/XP_Name");
                    DescriptionLabel.SetTerm("Support/XP_Desc_BuildMenu");
                    break;
                case SupportType.Gold:
                    TitleLabel.SetTerm("Support/Gold_Name");
                    DescriptionLabel.SetTerm("Support/Gold_Desc_BuildMenu");
                    break;
            }
        }

        public void ShowTower(TowerScript ts)
        {
            // This forwards the tower's current level, bonuses and crystal flag; a null ts throws
            // before anything on the card changes.
            ShowTower(ts.Type, ts.Level, ts.CurrentDamageBonus, ts.StackingBonusPercentage, ts.hasPowerCrystal);
        }

        public void ShowTower(TowerType type, int Level, double damageBonus, double stackingBonus, bool hasPowerCrystal)
        {
            ClearCurrentType();
            CurrentTowerType = type;
            CurrentTowerTypeLevel = Level;

            TowerStats.SetActive(true);
            this.gameObject.SetActive(true);
            this.TitleLabel.GetComponent<TextMeshPro>().color = GetColor(type);
            // The title text is set directly from the translation fetched now, upper-cased, with
            // the level appended, so a level 3 tower reads "NAME - 3".
            this.TitleLabel.GetComponent<TextMeshPro>().text = LocalizationManager.GetTermTranslation("Tower/" + type.ToString() + "_Name").ToUpper() + " - " + Level.ToString();
            DescriptionLabel.GetComponent<TextContainer>().size = new Vector2(150, 65);
            DescriptionLabel.SetTerm("Tower/" + type.ToString() + "_Desc_BuildMenu");

            // The orb multiplier applies before the bonuses, and without a crystal the factor is
            // 1.
            this.baseLowDamage = Utils.GetTowerLowDamage(type, Level) * (hasPowerCrystal ? Utils.playerSave.GetPowerOrbDamageBonus() : 1);
            this.baseHighDamage = Utils.GetTowerHighDamage(type, Level) * (hasPowerCrystal ? Utils.playerSave.GetPowerOrbDamageBonus() : 1);
            // Bonuses add as fractions of the orb-adjusted value. For example, low 10, orb 1.5,
            // damageBonus 0.2 and stackingBonus 0.1 give 15 + 15 × 0.3 = 19.5.
            this.baseLowDamage += this.baseLowDamage * (damageBonus + stackingBonus);
            this.baseHighDamage += this.baseHighDamage * (damageBonus + stackingBonus);

            // Math.Round with no mode rounds halves to even, so 19.5 shows as 20 and 38.5 would
            // show as 38, giving a label such as "20-39".
            DamageLabel.text = Math.Round(this.baseLowDamage, 0).ToString() + "-" + Math.Round(this.baseHighDamage, 0).ToString();
            // stackingBonus never changes the colour; only the crystal or a damageBonus above zero
            // does.
            DamageLabel.color = hasPowerCrystal ? textColor_PowerOrbBonus : (damageBonus > 0) ? textColor_DamageBonus : textColor_Normal;

            // The cooldown is divided by the orb speed bonus, so a cooldown of 2 with a bonus of 2
            // becomes 1.0 and picks the third speed term.
            SetFireRateLocaliseKey(Utils.GetTowerCooldown(type, Level) / (hasPowerCrystal ? Utils.playerSave.GetPowerOrbSpeedBonus() : 1));
            FireRateLabel.GetComponent<TextMeshPro>().color = hasPowerCrystal ? textColor_PowerOrbBonus : textColor_Normal;

        }



        /// <summary>
        /// Sell cards set no type, so all type fields stay as ClearCurrentType left them and the
        /// stats block stays hidden.
        /// </summary>
        public void ShowSellTower(int price)
        {
            ClearCurrentType();
            this.TitleLabel.GetComponent<TextMeshPro>().color = new Color(0.97f, 0.65f, 0.00f);
            DescriptionLabel.gameObject.SetActive(true);
            DescriptionLabel.GetComponent<TextContainer>().size = new Vector2(150, 110);
            this.gameObject.SetActive(true);

            TitleLabel.SetTerm("Label/SellTower");
            // The translation is fetched once and its [X] placeholder is replaced with the price,
            // so the description is a fixed string rather than a term.
            DescriptionLabel.GetComponent<TextMeshPro>().text = LocalizationManager.GetTermTranslation("Label/SellTowerDesc").Replace("[X]", price.ToString());
        }

        public void ShowSellSupport(int price)
        {
            ClearCurrentType();
            this.TitleLabel.GetComponent<TextMeshPro>().color = new Color(0.97f, 0.65f, 0.00f);
            DescriptionLabel.gameObject.SetActive(true);
            DescriptionLabel.GetComponent<TextContainer>().size = new Vector2(150, 110);
            this.gameObject.SetActive(true);

            TitleLabel.SetTerm("Label/SellSupport");
            // This follows the same placeholder substitution as the tower sell card, using the
            // support sell term.
            DescriptionLabel.GetComponent<TextMeshPro>().text = LocalizationManager.GetTermTranslation("Label/SellSupportDesc").Replace("[X]", price.ToString());
        }

        public void ShowSellTrap(int price)
        {
            ClearCurrentType();
            this.TitleLabel.GetComponent<TextMeshPro>().color = new Color(0.97f, 0.65f, 0.00f);
            DescriptionLabel.gameObject.SetActive(true);
            DescriptionLabel.GetComponent<TextContainer>().size = new Vector2(150, 110);
            this.gameObject.SetActive(true);

            TitleLabel.SetTerm("Label/SellTrap");
            // This follows the same placeholder substitution, using the trap sell term.
            DescriptionLabel.GetComponent<TextMeshPro>().text = LocalizationManager.GetTermTranslation("Label/SellTrapDesc").Replace("[X]", price.ToString());
        }

        public void UpdateOverChargeDamage(double overChargeDamage)
        {
        }

        void SetText(TextMeshPro label, string text)
        {
            label.text = text;
        }

        void SetText(TextMeshPro label, string text, Color color)
        {
            label.text = text;
            label.color = color;
        }
        
        public void Hide()
        {
            this.gameObject.SetActive(false);
        }

        public void Unhide()
        {
            this.gameObject.SetActive(true);
        }

        /// <summary>
        /// The categories are checked in this order and the first one that matches decides the
        /// colour; a type in none of them gets white.
        /// </summary>
        Color GetColor(TowerType type)
        {
            if (type.IsIceTowerType())
                return new Color(0.51f, 0.73f, 0.88f);
            else if (type.IsFireTowerType())
                return new Color(0.91f, 0.33f, 0.25f);
            else if (type.IsLightningTowerType())
                return new Color(1.00f, 0.93f, 0.00f);
            else if (type.IsEarthTowerType())
                return new Color(1.00f, 0.62f, 0.14f);

            return Color.white;
        }

        /// <summary>
        /// Support titles use their own palette, and the Damage entry matches the damage-bonus text
        /// colour used on tower cards.
        /// </summary>
        Color GetColor(SupportType type)
        {
            if (type == SupportType.Damage)
                return new Color(0.92f, 0.42f, 0.48f);
            else if (type == SupportType.Range)
                return new Color(0.51f, 0.89f, 0.80f);
            else if (type == SupportType.XP)
                return new Color(0.95f, 0.83f, 0.93f);
            else if (type == SupportType.Gold)
                return new Color(1.00f, 0.79f, 0.22f);

            return Color.white;
        }

        /// <summary>
        /// Freeze shares the ice tower colour, Damage shares the fire tower colour and Acid shares
        /// the lightning tower colour.
        /// </summary>
        Color GetColor(MineType type)
        {
            if (type == MineType.Damage)
                return new Color(0.91f, 0.33f, 0.25f);
            else if (type == MineType.Freeze)
                return new Color(0.51f, 0.73f, 0.88f);
            else if (type == MineType.Acid)
                return new Color(1.00f, 0.93f, 0.00f);
            else if (type == MineType.Sticky)
                return new Color(0.00f, 0.57f, 0.27f);

            return Color.white;
        }

        /// <summary>
        /// Thresholds run from slowest to fastest, so a larger cooldown picks a lower speed number.
        /// Each band includes its lower bound, so exactly 3 gives Speed1. Anything under 0.27,
        /// including zero or negative values, gives Speed6.
        /// </summary>
        void SetFireRateLocaliseKey(float cooldown)
        {
            if (cooldown >= 3)
                FireRateLabel.SetTerm("Tower/FireRate_Speed1");
            else if (cooldown >= 1.5)
                FireRateLabel.SetTerm("Tower/FireRate_Speed2");
            else if (cooldown >= 1.0)
                FireRateLabel.SetTerm("Tower/FireRate_Speed3");
            else if (cooldown >= 0.5)
                FireRateLabel.SetTerm("Tower/FireRate_Speed4");
            else if (cooldown >= 0.27)
                FireRateLabel.SetTerm("Tower/FireRate_Speed5");
            else
                FireRateLabel.SetTerm("Tower/FireRate_Speed6");
        }
    }
}

/*
 * Builds and animates one expandable card in a help list. One of six Setup overloads fills it for
 * an item, tower, enemy, resource tile, support or trap, and creates the matching details prefab
 * under ExpandedArea the first time it is needed. Title terms, icon, backdrop and stats come from
 * the player save's seen and unlocked flags. Select starts a height change that Update advances
 * with real time, resizing the background through SetHeight. The details area is shown once an
 * expansion finishes and hidden as soon as the card is deselected.
 */
using UnityEngine;
using System;
using I2.Loc;
using Dig.Common;
using static Dig.Common.Utils;

namespace Dig
{
    public class HelpCardScript : MonoBehaviour
    {
        //Possible Card Details
        public GameObject Prefab_EnemyDetails;
        public GameObject Prefab_TowerDetails;
        public GameObject Prefab_GeneralDetails;
        public GameObject Prefab_ResourceValue;
        /// <summary>
        /// Instantiated only by SetAsLastItem, at most once per card.
        /// </summary>
        public GameObject Prefab_BottomBorder;
        
        //Global UI
        public tk2dSlicedSprite Background;
        /// <summary>
        /// Rotated from 0 to -90 degrees while expanding and back while collapsing; hidden on cards
        /// the player has not seen and on enemy tutorial cards.
        /// </summary>
        public GameObject Arrow;
        /// <summary>
        /// Parent of whichever details instance was created; it is active only after an expansion
        /// has finished.
        /// </summary>
        public GameObject ExpandedArea;
        public GameObject TopBorder;
        /// <summary>
        /// Its TextContainer is resized by PositionTitle depending on whether a resource value
        /// label exists.
        /// </summary>
        public Localize CardTitle;
        public tk2dSprite CardIcon;
        public tk2dSprite CardIconShadow;
        /// <summary>
        /// Sprite chosen by SetIconBackground; hidden for HelpBackType.None.
        /// </summary>
        public tk2dSprite IconDirtBackground;

        //Card Details
        HelpCardEnemyDetails enemyDetails;
        /// <summary>
        /// Each details field stays null until the first setup of that kind and is then reused by
        /// later setups on the same card.
        /// </summary>
        HelpCardTowerDetails towerDetails;
        HelpCardGeneralDetails generalDetails;
        /// <summary>
        /// Created only by a general setup with a non-empty resource value; once it exists,
        /// PositionTitle moves the title up to make room for it.
        /// </summary>
        HelpCardResourceValue resourceValueLabel;
        /// <summary>
        /// Exists only after SetAsLastItem; SetHeight then keeps it at the card's bottom edge.
        /// </summary>
        GameObject bottomBorder;

        //Settings
        public float Height = 130;
        /// <summary>
        /// Target state of the height animation: true grows towards ExpandedHeight, false shrinks
        /// towards CollapsedHeight.
        /// </summary>
        public bool Selected;
        /// <summary>
        /// When false, Select returns at once, so cards not yet seen can never expand.
        /// </summary>
        public bool HasSeen = true;
        public float CollapsedHeight = 130;
        /// <summary>
        /// Each Setup overwrites this with its own value: 210 for items, resources, supports and
        /// traps, 310 for towers, 265 for enemies.
        /// </summary>
        public float ExpandedHeight = 180;
        /// <summary>
        /// Animate does nothing while this is false.
        /// </summary>
        public bool UpdatingHeight;
        /// <summary>
        /// Seconds for a full grow or shrink: GrowCounter gains deltaTime / 0.15, so it reaches 1
        /// after 0.15 seconds.
        /// </summary>
        private float GrowSpeed = 0.15f;
        /// <summary>
        /// Lerp parameter; Mathf.Lerp clamps it to 0..1, so overshooting still lands exactly on the
        /// target height that ends the animation.
        /// </summary>
        private float GrowCounter;
        /// <summary>
        /// Based on Time.realtimeSinceStartup, which ignores Time.timeScale, so cards still animate
        /// while the game is paused.
        /// </summary>
        private float lastUpdateTime;

        //Enemies only
        public EnemyType EnemyType;
        public int EnemyLevel;

        //A number saying which position it appears in the list, useful for finding it when it has been selected
        public int Index = -1;

        private void Awake()
        {
        }

        // Use this for initialization
        void Start()
        {
            // Starts collapsed with the details hidden, at 130, which matches CollapsedHeight's
            // default.
            Expand(false);
            SetHeight(130);
            // Seeds the timer so the first Update measures a frame's delta rather than the whole
            // time since startup.
            lastUpdateTime = Time.realtimeSinceStartup;
        }

        private void SetHeight(float height)
        {
            Height = height;
            // Only the height of the sliced background changes; its width is kept.
            Background.dimensions = new Vector2(Background.dimensions.x, Height);
            if (bottomBorder != null)
            {
                // The border sits at the card's bottom edge (the card grows downwards from y 0),
                // with a tiny negative z offset.
                bottomBorder.transform.localPosition = new Vector3(0, -Height, -.0001f);
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Delta is measured with real time to match lastUpdateTime.
            Animate(Time.realtimeSinceStartup - lastUpdateTime);
            lastUpdateTime = Time.realtimeSinceStartup;
        }

        private void Animate(float deltaTime)
        {
            if (UpdatingHeight)
            {
                // Exact float equality works because the clamped Lerp returns the end value once
                // GrowCounter is 1 or more. The end is detected on the frame after the target
                // height was set.
                if ((Selected && Height == ExpandedHeight) || (!Selected && Height == CollapsedHeight))
                {
                    UpdatingHeight = false;

                    //Change the expanded area when the animation finished
                    Expand(Selected);
                }
                else
                {
                    // Example: at 0.05 seconds per frame each step adds 0.333, so three frames
                    // take the counter to 1.
                    GrowCounter += deltaTime / GrowSpeed;

                    if (Selected)
                    {
                        Arrow.transform.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(0f, -90f, GrowCounter));
                        // Example: tower card from 130 to 310 with GrowCounter 0.5 gives height
                        // 220.
                        SetHeight(Mathf.Lerp(CollapsedHeight, ExpandedHeight, GrowCounter));
                    }
                    else
                    {
                        Arrow.transform.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(-90f, 0f, GrowCounter));
                        SetHeight(Mathf.Lerp(ExpandedHeight, CollapsedHeight, GrowCounter));
                    }
                }
            }
        }

        #region Setup

        /// <summary>
        /// Item cards are always treated as seen. Only five item types map to definition indices 0
        /// to 4; any other type leaves the card's content untouched apart from Index and
        /// ExpandedHeight.
        /// </summary>
        public void Setup(int index, ItemType itemType)
        {
            Index = index;
            ExpandedHeight = 210;

            ItemDefinition itemDef = null;
            switch (itemType)
            {
                case ItemType.Missile: itemDef = ItemDefinitions.GetItemDefinition(0); break;
                case ItemType.PowerOrb: itemDef = ItemDefinitions.GetItemDefinition(1); break;
                case ItemType.Freeze: itemDef = ItemDefinitions.GetItemDefinition(2); break;
                case ItemType.TreasureChest: itemDef = ItemDefinitions.GetItemDefinition(3); break;
                case ItemType.Fireball: itemDef = ItemDefinitions.GetItemDefinition(4); break;
            }

            if (itemDef != null)
            {
                // Shows the item's diamond cost as the resource value, with no icon backdrop.
                SetupForGeneral(itemDef.LocaliseKey, true, itemDef.HelpIconName, HelpBackType.None, itemDef.DiamondCost.ToString(), "Interface_Resources_Diamond");
            }

            // The label exists if this or an earlier general setup on this card created it.
            if(resourceValueLabel != null)
            {
                resourceValueLabel.PositionLabel(true);
            }
        }

        /// <summary>
        /// IceBolt and Fire are always shown as seen; every other tower is gated by its unlock flag
        /// in the player save, and unknown types set nothing.
        /// </summary>
        public void Setup(int index, TowerType towerType)
        {
            Index = index;
            ExpandedHeight = 310;

            switch (towerType)
            {
                case TowerType.IceBolt: SetupForTower(true, towerType, "Towers_IceBolt-Ghost"); break;
                case TowerType.FrostBolt: SetupForTower(playerSave.Unlocked_Frostbolt, towerType, "Towers_FrostBolt-Ghost"); break;
                case TowerType.LongBolt: SetupForTower(playerSave.Unlocked_LongBolt, towerType, "Towers_LongBolt-Ghost"); break;
                case TowerType.Fire: SetupForTower(true, towerType, "Towers_Fire-Ghost"); break;
                case TowerType.Rapid: SetupForTower(playerSave.Unlocked_Rapid, towerType, "Towers_Rapid-Ghost"); break;
                case TowerType.FireBomb: SetupForTower(playerSave.Unlocked_FireBomb, towerType, "Towers_FireBomb-Ghost"); break;
                case TowerType.Lightning: SetupForTower(playerSave.Unlocked_Lightning, towerType, "Towers_Lightning-Ghost"); break;
                case TowerType.Branching: SetupForTower(playerSave.Unlocked_Branching, towerType, "Towers_Branching-Ghost"); break;
                case TowerType.Charging: SetupForTower(playerSave.Unlocked_Charging, towerType, "Towers_Charging-Ghost"); break;
                case TowerType.Earth: SetupForTower(playerSave.Unlocked_Earth, towerType, "Towers_Earth-Ghost"); break;
                case TowerType.Splash: SetupForTower(playerSave.Unlocked_Splash, towerType, "Towers_Splash-Ghost"); break;
                case TowerType.Concussion: SetupForTower(playerSave.Unlocked_Concussion, towerType, "Towers_Concussion-Ghost"); break;
            }
        }

        /// <summary>
        /// Levels are matched against the level in the returned EnemyData, not the level argument.
        /// A level with no case below leaves the card unfilled. Elemental and FinalBoss cards
        /// ignore level and use a single seen flag.
        /// </summary>
        public void Setup(int index, EnemyType enemyType, int level, bool enemyTutorial)
        {
            Index = index;
            EnemyType = enemyType;
            EnemyLevel = level;
            ExpandedHeight = 265;

            EnemyData enemyData = EnemyDefinitions.GetEnemyData(enemyType, level, false, true);

            switch (enemyType)
            {
                case EnemyType.Weak:
                    // Weak has cases for levels 1 and 2 only; any other level skips SetupForEnemy.
                    switch (enemyData.Level)
                    {
                        case 1: SetupForEnemy(playerSave.SeenWeak1, enemyData, enemyTutorial); break;
                        case 2: SetupForEnemy(playerSave.SeenWeak2, enemyData, enemyTutorial); break;
                    } break;
                case EnemyType.Fast:
                    switch (enemyData.Level)
                    {
                        case 1: SetupForEnemy(playerSave.SeenFast1, enemyData, enemyTutorial); break;
                        case 2: SetupForEnemy(playerSave.SeenFast2, enemyData, enemyTutorial); break;
                        case 3: SetupForEnemy(playerSave.SeenFast3, enemyData, enemyTutorial); break;
                        case 4: SetupForEnemy(playerSave.SeenFast4, enemyData, enemyTutorial); break;
                    } break;
                case EnemyType.Normal:
                    switch (enemyData.Level)
                    {
                        case 1: SetupForEnemy(playerSave.SeenNormal1, enemyData, enemyTutorial); break;
                        case 2: SetupForEnemy(playerSave.SeenNormal2, enemyData, enemyTutorial); break;
                        case 3: SetupForEnemy(playerSave.SeenNormal3, enemyData, enemyTutorial); break;
                    } break;
                case EnemyType.Tough:
                    switch (enemyData.Level)
                    {
                        case 1: SetupForEnemy(playerSave.SeenTough1, enemyData, enemyTutorial); break;
                        case 2: SetupForEnemy(playerSave.SeenTough2, enemyData, enemyTutorial); break;
                        case 3: SetupForEnemy(playerSave.SeenTough3, enemyData, enemyTutorial); break;
                    } break;
                case EnemyType.Ogre:
                    switch (enemyData.Level)
                    {
                        case 1: SetupForEnemy(playerSave.SeenOgre1, enemyData, enemyTutorial); break;
                    } break;
                case EnemyType.Splitter:
                    switch (enemyData.Level)
                    {
                        case 1: SetupForEnemy(playerSave.SeenSplitter1, enemyData, enemyTutorial); break;
                        case 2: SetupForEnemy(playerSave.SeenSplitter2, enemyData, enemyTutorial); break;
                        case 3: SetupForEnemy(playerSave.SeenSplitter3, enemyData, enemyTutorial); break;
                        case 4: SetupForEnemy(playerSave.SeenSplitter4, enemyData, enemyTutorial); break;
                    } break;
                case EnemyType.Armored:
                    switch (enemyData.Level)
                    {
                        case 1: SetupForEnemy(playerSave.SeenArmored1, enemyData, enemyTutorial); break;
                        case 2: SetupForEnemy(playerSave.SeenArmored2, enemyData, enemyTutorial); break;
                        case 3: SetupForEnemy(playerSave.SeenArmored3, enemyData, enemyTutorial); break;
                    } break;
                case EnemyType.Ghost:
                    switch (enemyData.Level)
                    {
                        case 1: SetupForEnemy(playerSave.SeenGhost1, enemyData, enemyTutorial); break;
                        case 2: SetupForEnemy(playerSave.SeenGhost2, enemyData, enemyTutorial); break;
                    } break;
                case EnemyType.IceElemental: SetupForEnemy(playerSave.SeenIceElemental, enemyData, enemyTutorial); break;
                case EnemyType.FireElemental: SetupForEnemy(playerSave.SeenFireElemental, enemyData, enemyTutorial); break;
                case EnemyType.LightningElemental: SetupForEnemy(playerSave.SeenLightningElemental, enemyData, enemyTutorial); break;
                case EnemyType.EarthElemental: SetupForEnemy(playerSave.SeenEarthElemental, enemyData, enemyTutorial); break;
                case EnemyType.Taunt:
                    switch (enemyData.Level)
                    {
                        case 1: SetupForEnemy(playerSave.SeenTaunt1, enemyData, enemyTutorial); break;
                        case 2: SetupForEnemy(playerSave.SeenTaunt2, enemyData, enemyTutorial); break;
                    } break;
                case EnemyType.Spawner:
                    switch (enemyData.Level)
                    {
                        case 1: SetupForEnemy(playerSave.SeenSpawner1, enemyData, enemyTutorial); break;
                        case 2: SetupForEnemy(playerSave.SeenSpawner2, enemyData, enemyTutorial); break;
                    } break;
                case EnemyType.FinalBoss: SetupForEnemy(playerSave.SeenFinalBoss, enemyData, enemyTutorial); break;
                case EnemyType.Destroyer:
                    switch (enemyData.Level)
                    {
                        case 1: SetupForEnemy(playerSave.SeenDestroyer1, enemyData, enemyTutorial); break;
                        case 2: SetupForEnemy(playerSave.SeenDestroyer2, enemyData, enemyTutorial); break;
                        case 3: SetupForEnemy(playerSave.SeenDestroyer3, enemyData, enemyTutorial); break;
                        case 4: SetupForEnemy(playerSave.SeenDestroyer4, enemyData, enemyTutorial); break;
                    } break;
            }
        }

        /// <summary>
        /// Every resource card is treated as seen and gets no resource value. The localise key is
        /// "Resource/" plus the enum name, so TileType.Gold produces the title term
        /// "Resource/Gold_Name". The backdrop varies per tile.
        /// </summary>
        public void Setup(int index, TileType resourceType)
        {
            Index = index;
            ExpandedHeight = 210;

            switch (resourceType)
            {
                case TileType.Gold: SetupForGeneral("Resource/" + resourceType.ToString(), true, "Dirt_Resources-Gold-LGE", HelpBackType.DirtPlain, null, null); break;
                case TileType.Crystal: SetupForGeneral("Resource/" + resourceType.ToString(), true, "Dirt_Resources-Crystal-LGE", HelpBackType.DirtPlain, null, null); break;
                case TileType.Power: SetupForGeneral("Resource/" + resourceType.ToString(), true, "Dirt_Resources-PowerOrb-01_00000", HelpBackType.DirtPlain, null, null); break;
                case TileType.Diamond: SetupForGeneral("Resource/" + resourceType.ToString(), true, "Dirt_Resources-Diamond-LGE", HelpBackType.DirtPlain, null, null); break;
                case TileType.Map: SetupForGeneral("Resource/" + resourceType.ToString(), true, "Dirt_Resources-Map", HelpBackType.DirtPlain, null, null); break;
                case TileType.Stone: SetupForGeneral("Resource/" + resourceType.ToString(), true, "Dirt_Stone-01", HelpBackType.None, null, null); break;
                case TileType.Tunnel: SetupForGeneral("Resource/" + resourceType.ToString(), true, "Dirt_Stone-Tunnel-NS-Full", HelpBackType.None, null, null); break;
                case TileType.Relic: SetupForGeneral("Resource/" + resourceType.ToString(), true, "Dirt_Resources-Relic-1of1", HelpBackType.FullTunnel, null, null); break;
                case TileType.Lava: SetupForGeneral("Resource/" + resourceType.ToString(), true, "Dirt_Stone-Lava-01", HelpBackType.None, null, null); break;
            }
        }

        /// <summary>
        /// The description variation is "2" when the matching bonus flag is set, otherwise "1". So
        /// Damage yields "Support/Damage_Desc2" or "Support/Damage_Desc1", and every support costs
        /// "100" crystals.
        /// </summary>
        public void Setup(int index, SupportType supportType)
        {
            Index = index;
            ExpandedHeight = 210;

            switch (supportType)
            {
                case SupportType.Damage: SetupForGeneral("Support/" + supportType.ToString(), playerSave.SupportDamageBonus1 ? "2" : "1", playerSave.Unlocked_DamageSupport, "Towers_Support-Damage", HelpBackType.DirtTextured, "100", "Interface_Resources_Crystal"); break;
                case SupportType.Range: SetupForGeneral("Support/" + supportType.ToString(), playerSave.SupportRangeBonus1 ? "2" : "1", playerSave.Unlocked_RangeSupport, "Towers_Support-Range", HelpBackType.DirtTextured, "100", "Interface_Resources_Crystal"); break;
                case SupportType.XP: SetupForGeneral("Support/" + supportType.ToString(), playerSave.SupportXPBonus1 ? "2" : "1", playerSave.Unlocked_XPSupport, "Towers_Support-XP", HelpBackType.DirtTextured, "100", "Interface_Resources_Crystal"); break;
                case SupportType.Gold: SetupForGeneral("Support/" + supportType.ToString(), playerSave.SupportGoldBonus1 ? "2" : "1", playerSave.Unlocked_GoldSupport, "Towers_Support-Gold", HelpBackType.DirtTextured, "100", "Interface_Resources_Crystal"); break;
            }
        }

        /// <summary>
        /// Built the same way as supports: the upgrade flag picks description variation "2" or "1",
        /// the Path backdrop is used, and every trap shows a cost of "50" crystals.
        /// </summary>
        public void Setup(int index, MineType trapType)
        {
            Index = index;
            ExpandedHeight = 210;

            switch (trapType)
            {
                case MineType.Damage: SetupForGeneral("Trap/" + trapType.ToString(), playerSave.DamageTrapUpgrade ? "2" : "1", playerSave.Unlocked_DamageMine, "Effects_Trap_Explosive", HelpBackType.Path, "50", "Interface_Resources_Crystal"); break;
                case MineType.Freeze: SetupForGeneral("Trap/" + trapType.ToString(), playerSave.FreezeTrapUpgrade ? "2" : "1", playerSave.Unlocked_FreezeMine, "Effects_Trap_Freeze", HelpBackType.Path, "50", "Interface_Resources_Crystal"); break;
                case MineType.Sticky: SetupForGeneral("Trap/" + trapType.ToString(), playerSave.StickyTrapUpgrade ? "2" : "1", playerSave.Unlocked_StickyMine, "Effects_Trap_Sticky", HelpBackType.Path, "50", "Interface_Resources_Crystal"); break;
                case MineType.Acid: SetupForGeneral("Trap/" + trapType.ToString(), playerSave.AcidTrapUpgrade ? "2" : "1", playerSave.Unlocked_AcidMine, "Effects_Trap_Acid", HelpBackType.Path, "50", "Interface_Resources_Crystal"); break;
            }
        }

        #endregion

        #region Widgets

        public void Select(bool selected)
        {
            // Animates by default.
            Select(selected, true);
        }

        public void Select(bool selected, bool animate)
        {
            // Unseen cards ignore selection entirely, including deselection.
            if (!HasSeen)
            {
                return;
            }

            Selected = selected;
            if (!Selected)
            {
                // Collapsing hides the details immediately, whereas expanding shows them only when
                // the animation finishes.
                Expand(false);
            }

            //Animate the card
            if ((Selected && Height != ExpandedHeight) || (!Selected && Height != CollapsedHeight))
            {
                // Nothing happens when the card is already at the target height.
                if (animate)
                {
                    // Restarting the counter at 0 grows from the full collapsed or expanded
                    // height, not from any in-progress height.
                    UpdatingHeight = true;
                    GrowCounter = 0;
                }
                else
                {
                    UpdatingHeight = true;
                    // With the counter at 1, Animate(0) snaps the height and arrow straight to the
                    // target. UpdatingHeight stays true, so the next Update hits the end check and
                    // calls Expand, showing the details one frame later.
                    GrowCounter = 1;
                    Animate(0);
                }
            }
        }

        public void Hide()
        {
            // Deactivating the object also stops its Update, so any running animation pauses until
            // Show.
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Visible window is y from -500 to 500 in the parent's space. The card's top is its local
        /// y and its bottom is local y minus Height. Example: parent at 0 and card at -600 is
        /// hidden because -600 &lt; -500. Parent at 0 and card at 700 with Height 130 is also
        /// hidden because its bottom at 570 &gt; 500.
        /// </summary>
        public void HideIfOffScreen()
        {
            //The parent will always start at height 0, so - it to get it going up and + it to get it going down
            if (transform.parent.localPosition.y + transform.localPosition.y < -500 || transform.parent.localPosition.y + (transform.localPosition.y - Height) > 500)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        #endregion

        private void SetupForGeneral(string localiseKey, bool hasSeen, string iconName, HelpBackType backgroundType, string resourceValue, string resourceValueIconName)
        {
            // Passing an empty variation makes the description term localiseKey + "_Desc".
            SetupForGeneral(localiseKey, string.Empty, hasSeen, iconName, backgroundType, resourceValue, resourceValueIconName);
        }

        private void SetupForGeneral(string localiseKey, string descriptionVariation, bool hasSeen, string iconName, HelpBackType backgroundType, string resourceValue, string resourceValueIconName)
        {
            //If we haven't created the GENERAL card yet, do it now
            if (generalDetails == null)
            {
                // Parented under ExpandedArea so the description shows only when the card is
                // expanded.
                generalDetails = Instantiate(Prefab_GeneralDetails).GetComponent<HelpCardGeneralDetails>();
                generalDetails.gameObject.transform.parent = ExpandedArea.transform;
                generalDetails.gameObject.transform.localPosition = Vector3.zero;
            }

            HasSeen = hasSeen;
            // The arrow shows only on cards that can be selected.
            Arrow.SetActive(HasSeen);
            // General cards never use the icon shadow.
            CardIconShadow.gameObject.SetActive(false);

            SetIconBackground(backgroundType);
            CardIcon.SetSprite(iconName);

            if (hasSeen)
            {
                Debug.Log(localiseKey + "_Name");
                // Terms are built by suffix: for key "Resource/Gold" the title is
                // "Resource/Gold_Name" and the description is "Resource/Gold_Desc".
                CardTitle.SetTerm(localiseKey + "_Name");
                generalDetails.Description.SetTerm(localiseKey + "_Desc" + descriptionVariation);

                CardIcon.SetSprite(iconName);
                CardIcon.color = Color.white;
                CardIcon.gameObject.SetActive(true);

                // A null or empty value leaves any existing label with its previous text.
                if (resourceValue != null && resourceValue != string.Empty)
                {
                    //Create the resource value stuff
                    if (resourceValueLabel == null)
                    {
                        resourceValueLabel = Instantiate(Prefab_ResourceValue).GetComponent<HelpCardResourceValue>();
                        // Placed beside the title; PositionTitle then shifts the title up to leave
                        // room beneath it.
                        resourceValueLabel.gameObject.transform.parent = CardTitle.transform.parent;
                        resourceValueLabel.gameObject.transform.localPosition = Vector3.zero;
                    }

                    resourceValueLabel.Value.text = resourceValue;
                    // Without an icon name, the label keeps whatever icon sprite it already had.
                    if (resourceValueIconName != null && resourceValueIconName != string.Empty)
                    {
                        resourceValueLabel.Icon.SetSprite(resourceValueIconName);
                    }
                }
            }
            else
            {
                // Unseen cards get generic terms and a dimmed, translucent icon (0.3 for each RGB
                // channel and alpha).
                CardTitle.SetTerm("Label/Unknown");
                generalDetails.Description.SetTerm("Label/Blank");

                CardIcon.SetSprite(iconName);
                CardIcon.color = new Color(.3f, .3f, .3f, .3f);
                CardIcon.gameObject.SetActive(true);
            }

            // Run last, because a resource label may have been created above.
            PositionTitle();
        }

        private void SetupForTower(bool hasSeen, TowerType towerType, string iconName)
        {
            //If we haven't created the TOWER card yet, do it now
            if (towerDetails == null)
            {
                // Created once and parented under ExpandedArea like the other details prefabs.
                towerDetails = Instantiate(Prefab_TowerDetails).GetComponent<HelpCardTowerDetails>();
                towerDetails.gameObject.transform.parent = ExpandedArea.transform;
                towerDetails.gameObject.transform.localPosition = Vector3.zero;
            }

            HasSeen = hasSeen;
            Arrow.SetActive(HasSeen);
            CardIconShadow.gameObject.SetActive(false);

            // Every tower card uses the textured dirt backdrop.
            SetIconBackground(HelpBackType.DirtTextured);

            if (hasSeen)
            {
                CardTitle.SetTerm(Utils.GetTowerLocaliseKey(towerType) + "_Name");
                towerDetails.Description.SetTerm(Utils.GetTowerLocaliseKey(towerType) + "_Desc");

                // One low-high range per upgrade level 1 to 3. Example: 12.4 and 18.6 give
                // "12-19". Math.Round rounds a .5 to the nearest even number.
                towerDetails.Damage1.text = Math.Round(Utils.GetTowerLowDamage(towerType, 1)) + "-" + Math.Round(Utils.GetTowerHighDamage(towerType, 1));
                towerDetails.Damage2.text = Math.Round(Utils.GetTowerLowDamage(towerType, 2)) + "-" + Math.Round(Utils.GetTowerHighDamage(towerType, 2));
                towerDetails.Damage3.text = Math.Round(Utils.GetTowerLowDamage(towerType, 3)) + "-" + Math.Round(Utils.GetTowerHighDamage(towerType, 3));
                // Range is rounded to a whole number for each level.
                towerDetails.Range1.text = Mathf.RoundToInt(Utils.GetTowerRange(towerType, 1)).ToString();
                towerDetails.Range2.text = Mathf.RoundToInt(Utils.GetTowerRange(towerType, 2)).ToString();
                towerDetails.Range3.text = Mathf.RoundToInt(Utils.GetTowerRange(towerType, 3)).ToString();
                // Fire rate is the reciprocal of the cooldown, so a cooldown of 0.5 gives 2. A
                // float cooldown of 0 yields Infinity rather than throwing.
                towerDetails.FireRate1.text = Utils.ZeroPadNumber(1f / Utils.GetTowerCooldown(towerType, 1), 2);
                towerDetails.FireRate2.text = Utils.ZeroPadNumber(1f / Utils.GetTowerCooldown(towerType, 2), 2);
                towerDetails.FireRate3.text = Utils.ZeroPadNumber(1f / Utils.GetTowerCooldown(towerType, 3), 2);
                // Upgrade cost for each level is shown as a plain number.
                towerDetails.Cost1.text = Utils.GetTowerUpgradeCost(towerType, 1).ToString();
                towerDetails.Cost2.text = Utils.GetTowerUpgradeCost(towerType, 2).ToString();
                towerDetails.Cost3.text = Utils.GetTowerUpgradeCost(towerType, 3).ToString();

                CardIcon.SetSprite(iconName);
                CardIcon.color = Color.white;
                CardIcon.gameObject.SetActive(true);
            }
            else
            {
                // The stat fields are not cleared here, so a reused instance keeps any earlier
                // text.
                CardTitle.SetTerm("Label/Unknown");
                towerDetails.Description.SetTerm("Label/Blank");

                CardIcon.SetSprite(iconName);
                CardIcon.color = new Color(.3f, .3f, .3f, .3f);
                CardIcon.gameObject.SetActive(true);
            }

            PositionTitle();
        }

        private void SetupForEnemy(bool hasSeen, EnemyData ed, bool enemyTutorial)
        {
            if (enemyDetails == null)
            {
                enemyDetails = Instantiate(Prefab_EnemyDetails).GetComponent<HelpCardEnemyDetails>();
                enemyDetails.gameObject.transform.parent = ExpandedArea.transform;
                enemyDetails.gameObject.transform.localPosition = Vector3.zero;
                // Scale is reset explicitly only for the enemy details.
                enemyDetails.gameObject.transform.localScale = new Vector3(1, 1, 1);
            }

            HasSeen = hasSeen;
            // Must run before SpriteName and ShadowName are read below.
            ed.SetSpriteAndAnimationNames();

            SetIconBackground(HelpBackType.Path);

            // The tutorial shows full details even for enemies not yet seen.
            if (hasSeen || enemyTutorial)
            {
                CardTitle.SetTerm(ed.LocalisationKey + "_Name");
                enemyDetails.Description.SetTerm(ed.LocalisationKey + "_Desc");

                enemyDetails.Strength.text = ed.Strength.ToString();
                enemyDetails.Health.text = ed.MaxHealth.ToString();
                // Speed is shown as a localised word chosen from the numeric speed rather than as
                // a number.
                enemyDetails.Speed.SetTerm(EnemyDefinitions.GetSpeedLocalizeKey(ed.Speed));
                enemyDetails.Gold.text = ed.GoldValue.ToString();

                CardIcon.SetSprite(ed.SpriteName);
                if (ed.ShadowName != null)
                {
                    // The shadow appears only when the enemy data names one.
                    CardIconShadow.SetSprite(ed.ShadowName);
                    CardIconShadow.gameObject.SetActive(true);
                }
                else
                {
                    CardIconShadow.gameObject.SetActive(false);
                }

                // Non-flying enemies, plus Destroyer and FinalBoss, keep the shadow centred under
                // the icon. Other flying enemies get it offset by (-6, -8).
                if (!ed.IsFlying || ed.Type == EnemyType.Destroyer || ed.Type == EnemyType.FinalBoss)
                {
                    CardIconShadow.transform.localPosition = new Vector3(0, 0, CardIconShadow.transform.localPosition.z);
                }
                else
                {
                    CardIconShadow.transform.localPosition = new Vector3(-6, -8, CardIconShadow.transform.localPosition.z);
                }

                CardIcon.gameObject.SetActive(true);
            }
            else
            {
                CardTitle.SetTerm("Label/Unknown");
                enemyDetails.Description.SetTerm("Label/Blank");

                // Unlike tower and general cards, unseen enemies hide the icon entirely instead of
                // dimming it.
                CardIcon.gameObject.SetActive(false);
                CardIconShadow.gameObject.SetActive(false);
            }

            if (enemyTutorial)
            {
                Arrow.SetActive(false);
                // Forces the card open without animation and blends it into the tutorial. Select
                // only takes effect when HasSeen is true, so an unseen enemy's card stays
                // collapsed even though its text is filled.
                Select(true, false);
                Background.color = new Color(1, 1, 1, 0);
                TopBorder.SetActive(false);
            }
            else
            {
                // Outside the tutorial the arrow follows HasSeen, as on the other card types.
                Arrow.SetActive(HasSeen);
            }

            PositionTitle();
        }

        private void Expand(bool expand)
        {
            // Only toggles visibility of the details; height is handled separately by SetHeight.
            ExpandedArea.SetActive(expand);
        }

        private enum HelpBackType
        {
            /// <summary>
            /// None hides the backdrop; the other values each pick one backdrop sprite in
            /// SetIconBackground.
            /// </summary>
            None, DirtTextured, DirtPlain, Path, FullTunnel
        }

        private void SetIconBackground(HelpBackType type)
        {
            // The backdrop is hidden only for None; each other value selects a sprite below.
            IconDirtBackground.gameObject.SetActive(!(type == HelpBackType.None));
            if (type == HelpBackType.DirtPlain)
            {
                IconDirtBackground.SetSprite("Menu_Tutorial_BG_Dirt_Small_Plain");
            }
            else if (type == HelpBackType.DirtTextured)
            {
                IconDirtBackground.SetSprite("Menu_Tutorial_BG_Dirt_Small");
            }
            else if (type == HelpBackType.Path)
            {
                IconDirtBackground.SetSprite("Menu_Tutorial_BG_Tunnel_Large");
            }
            else if (type == HelpBackType.FullTunnel)
            {
                IconDirtBackground.SetSprite("Menu_Tutorial_BG_Stone-Tunnel");
            }
        }

        private void PositionTitle()
        {
            //Figure out whether it has any value below it
            if (resourceValueLabel == null)
            {
                CardTitle.transform.localPosition = new Vector3(CardTitle.transform.localPosition.x, 0, CardTitle.transform.localPosition.z);
                CardTitle.GetComponent<TMPro.TextContainer>().size = new Vector2(270, 75);
            }
            else
            {
                CardTitle.transform.localPosition = new Vector3(CardTitle.transform.localPosition.x, 15, CardTitle.transform.localPosition.z);
                CardTitle.GetComponent<TMPro.TextContainer>().size = new Vector2(270, 50);
            }
        }

        //For the border at the bottom
        public void SetAsLastItem()
        {
            // Created once and parented to the card itself, so it moves with the card and
            // SetHeight can keep it at the bottom edge.
            if (bottomBorder == null)
            {
                bottomBorder = Instantiate(Prefab_BottomBorder);
                bottomBorder.gameObject.transform.parent = this.transform;
                bottomBorder.gameObject.transform.localPosition = Vector3.zero;
            }

            // Placed at the current height; if the card later animates, SetHeight moves it on each
            // step.
            bottomBorder.transform.localPosition = new Vector3(0, -Height, -.0001f);
        }
    }
}//END DIG NAMESPACE

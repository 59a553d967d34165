/*
 * Runs the build menu that opens over a ground tile. Show chooses the button groups for the menu
 * type, moves the menu onto the tile and refreshes prices, and Hide clears the selection and
 * closes the menu. Each Show...Info preview first resets every button and ghost through
 * DeselectAllButtons, then selects one button, places the info card beside the tile by its column,
 * and draws a range circle or a ghost sprite. On the upgrade menu, SetupForUpgrades records the
 * selected object with its Cost, Sell and upgrade types, which the getters and UpdateXPBar read
 * later. Prices rise with build counts in gameState and depend on flags in playerSave, and
 * tutorial flags limit what CanBuild allows.
 */
using UnityEngine;
using Dig.Common;
using static Dig.Common.Utils;

namespace Dig {
    /// <summary>
    /// Show and Hide turn this component's own GameObject on and off, so Update runs only while the
    /// menu is open.
    /// </summary>
    public class BuildMenu : MonoBehaviour {   
        
        /// <summary>
        /// Show compares CurrentMenu with these values to choose which button groups to activate;
        /// DefenceTowers turns on the tower group and the support group together.
        /// </summary>
        public enum MenuType {
            None = 0, DefenceTowers, SupportTowers, Upgrades, Mines
        }
        
        /// <summary>
        /// Show sets this and Hide sets it to null. The Show...Info and SetupFor... methods read
        /// its column X or its contents, so they need a tile set by Show.
        /// </summary>
        public GroundTileScript SelectedTile;
        public MenuType CurrentMenu;
        
        /// <summary>
        /// Cached once; Show uses it for the scale-in animation and Hide for the scale-out.
        /// </summary>
        private ScaleScript scaleScript;
        
        public tk2dSprite MenuCircle;
        public tk2dSprite RangeCircle;
        public tk2dSlicedSprite CardLine;
        public tk2dSlicedSprite CardLineOutline;
        public TowerCardScript CurrentTowerCard;
        /// <summary>
        /// TowerGhost previews a new tower or support at the menu's position. There is one beam
        /// sprite per side, set from the north, east, south and west support types passed to
        /// ShowTowerInfoForNew, and HideAllBeams clears all four.
        /// </summary>
        public tk2dSprite TowerGhost, TowerGhost_NorthBeam, TowerGhost_EastBeam, TowerGhost_SouthBeam, TowerGhost_WestBeam;
        public tk2dSprite TrapGhost;
        
        
        public GameObject TowerButtons;
        public GameObject SupportButtons;
        public GameObject UpgradeButtons;
        public GameObject MineButtons;
        public TowerButtonScript IceButton;
        public TowerButtonScript FireButton;
        public TowerButtonScript LightningButton;
        public TowerButtonScript EarthButton;
        public TowerButtonScript DamageButton;
        public TowerButtonScript RangeButton;
        public TowerButtonScript XPButton;
        public TowerButtonScript GoldButton;
        public TowerButtonScript LandMineButton;
        public TowerButtonScript FreezeMineButton;
        public TowerButtonScript AcidMineButton;
        public TowerButtonScript StickyMineButton;
        public TowerButtonScript BuildMenuInfoButton;
        public TowerButtonScript BuildMenuSellButton;
        public TowerButtonScript BasicUpgradeButton;
        public TowerButtonScript UpgradeTowerButton1;
        public TowerButtonScript UpgradeTowerButton2;
                
        /// <summary>
        /// XPBarParent is shown only for a selected tower, and only when tower upgrades are
        /// unlocked. UpdateXPBar drives XPBar's VisibleAmount and the rotation of XPBarEndParent
        /// together.
        /// </summary>
        public GameObject XPBarParent;
        public tk2dRadialSprite XPBar;
        public GameObject XPBarEndParent;
        
        /// <summary>
        /// True when the selected tower may take its next upgrade. SetupForUpgrades sets it from
        /// CanUpgrade and forces it false at max level; UpdateXPBar switches it to true once the XP
        /// bar fills.
        /// </summary>
        public bool UpgradesEnabled;            
                                                            
        /// <summary>
        /// Starting values only. UpdateCosts overwrites them from the build counts in Start and on
        /// every Show.
        /// </summary>
        private int iceCost = 100;
        private int fireCost = 100;
        private int lightningCost = 100;
        private int earthCost = 100;
        
        /// <summary>
        /// UpdateMineCosts rewrites these trap prices: 0 each while the first trap is free,
        /// otherwise 30 or 40 depending on that trap's upgrade flag. SetupForUpgrades also halves
        /// them to get a trap's sell value.
        /// </summary>
        private int damageMineCost = 40;
        private int freezeMineCost = 40;
        private int stickyMineCost = 40;
        private int acidMineCost = 40;

        /// <summary>
        /// UpdateCosts rewrites these support prices; each rises by 10 or 20 for every support of
        /// that kind already built.
        /// </summary>
        private int damageCost = 100;
        private int xpCost = 100;
        private int rangeCost = 100;
        private int goldCost = 100;
        
        /// <summary>
        /// The level the offered upgrade would reach. Below level 3 it is the same tower type one
        /// level up; after level 3 it is level 1 of a branch type. GetUpgradeLevel returns it, and
        /// it is passed to the upgrade buttons.
        /// </summary>
        public int UpgradeLevel;        
        /// <summary>
        /// The upgrade targets of the selected tower. UpgradeType2 stays None unless a level 3 base
        /// tower branches, and that None decides between the single basic upgrade button and the
        /// two branch buttons.
        /// </summary>
        private TowerType UpgradeType1;
        private TowerType UpgradeType2;
        /// <summary>
        /// SetupForUpgrades leaves at most one of these non-null. ShowSellInfo checks them in
        /// tower, support, mine order to choose the sell card.
        /// </summary>
        private TowerScript SelectedTower;
        private SupportScript SelectedSupport;
        private MineScript SelectedMine;
        
        /// <summary>
        /// Cost is the upgrade price of UpgradeType1 at UpgradeLevel and is shown on both branch
        /// buttons. Sell is the refund for whatever SetupForUpgrades selected, and both sell
        /// getters return it.
        /// </summary>
        private int Cost;
        private int Sell;
                
        /// <summary>
        /// requiredXP is the XP span between the tower's previous and next level thresholds.
        /// adjustedXP caches the last progress drawn, so UpdateXPBar touches the bar only when
        /// progress changes; SetupForUpgrades resets it to -1.
        /// </summary>
        private double requiredXP;
        private double adjustedXP = -1;
        
        /// <summary>
        /// The range each range sprite covers at scale 1, one value per sprite variant.
        /// ShowRangeCircle divides the tower range by the value matching the sprite it picks; for
        /// example, a range of 364 on the plain sprite gives a scale of 364 / 182 = 2.
        /// </summary>
        private float rangeCircleRadius = 182f;
        private float rangeCircleRadiusPlus30 = 235f;
        private float rangeCircleRadiusPlus50 = 271f;
                
        // Use this for initialization
        void Awake () {
            scaleScript = GetComponent<ScaleScript>();            
        }       
        
        // Use this for initialization
        void Start () {            
            // Each build button is bound to its fixed type here, once. Later code changes only
            // their cost, selection and affordability; the upgrade buttons are the exception, as
            // SetupForUpgrades reconfigures them for each tower.
            IceButton.ShowAsTowerButton(TowerType.IceBolt, 1, true);
            FireButton.ShowAsTowerButton(TowerType.Fire, 1, true);
            LightningButton.ShowAsTowerButton(TowerType.Lightning, 1, true);               
            EarthButton.ShowAsTowerButton(TowerType.Earth, 1, true);            
                        
            RangeButton.ShowAsSupportButton(SupportType.Range, true);
            XPButton.ShowAsSupportButton(SupportType.XP, true);
            DamageButton.ShowAsSupportButton(SupportType.Damage, true);
            GoldButton.ShowAsSupportButton(SupportType.Gold, true);
            
            LandMineButton.ShowAsMineButton(MineType.Damage, true);
            FreezeMineButton.ShowAsMineButton(MineType.Freeze, true);
            AcidMineButton.ShowAsMineButton(MineType.Acid, true);
            StickyMineButton.ShowAsMineButton(MineType.Sticky, true);

            // The info and sell buttons use the basic style with opposite flag pairs, and
            // MakeSmall then shrinks them.
            BuildMenuInfoButton.ShowAsBasicButton(false, true);
            BuildMenuSellButton.ShowAsBasicButton(true, false);
            
            BuildMenuInfoButton.MakeSmall();
            BuildMenuSellButton.MakeSmall();
            
            // Fills the buttons with prices taken from the current build counts before the menu is
            // first opened.
            UpdateCosts();
        }
        
        // Update is called once per frame
        void Update () {
            // Nothing updates while the game is paused, so the XP bar freezes with the game.
            if(gameState.Paused) return;
            
            // The XP bar is only relevant on the upgrade menu, so it is redrawn only while that
            // group is active.
            if(UpgradeButtons.activeSelf) {
                UpdateXPBar();             
            }
        }
        
        /// <summary>
        /// The Showing... checks below start from this same visibility test.
        /// </summary>
        public bool InfoVisible() {
            return CurrentTowerCard.IsVisible();
        }
        
        /// <summary>
        /// Hides only the card and its connector line. Button selection, ghosts and the range
        /// circle stay as they are; DeselectAllButtons does the full reset.
        /// </summary>
        public void HideInfo() {    
            CurrentTowerCard.Hide();
            CardLine.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Shows the card for a tower already on the board and marks the info button as selected.
        /// It uses the narrow card layout, as every card for a placed object or an upgrade does.
        /// </summary>
        public void ShowActiveTowerInfo(TowerScript ts) {          
            gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
                   
            DeselectAllButtons();
            
            // Passing CurrentRangeBonus > 0 makes ShowRangeCircle pick the enlarged range sprite
            // and its radius, while the range itself already includes the bonus.
            ShowRangeCircle(ts.ModifiedRange, ts.CurrentRangeBonus > 0);
            
            // DeselectAllButtons turns the circle grey, so every preview sets it back to white
            // after the reset.
            MenuCircle.SetSprite("Game_HUD_Circle_Large_White");            
            PositionTowerCardNarrow(SelectedTile.X);
                        
            CurrentTowerCard.ShowTower(ts);                                
            BuildMenuInfoButton.Selected = true;                   
        }
        
        /// <summary>
        /// Same as ShowActiveTowerInfo but for a placed support. Supports get no range circle, so
        /// the circle is hidden.
        /// </summary>
        public void ShowActiveSupportInfo(SupportType type) {          
            gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
                   
            DeselectAllButtons();
            HideRangeCircle();
            
            MenuCircle.SetSprite("Game_HUD_Circle_Large_White");            
            PositionTowerCardNarrow(SelectedTile.X);
                        
            CurrentTowerCard.ShowTowerSupport(type);                                
            BuildMenuInfoButton.Selected = true;                   
        }
        
        /// <summary>
        /// Same as ShowActiveSupportInfo but for a placed mine.
        /// </summary>
        public void ShowActiveMineInfo(MineType type) {          
            gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
                   
            DeselectAllButtons();
            HideRangeCircle();
            
            MenuCircle.SetSprite("Game_HUD_Circle_Large_White");            
            PositionTowerCardNarrow(SelectedTile.X);
                        
            CurrentTowerCard.ShowMine(type);                                
            BuildMenuInfoButton.Selected = true;                   
        }
        
        /// <summary>
        /// Previews a tower not yet built: the range circle, the card with any damage bonus, the
        /// matching button, and a ghost with a beam on each side whose support is not None. A level
        /// above 3 does nothing at all, not even the sound.
        /// </summary>
        public void ShowTowerInfoForNew(TowerType type, int level, bool hasPowerOrb, SupportType northSupport, SupportType eastSupport, SupportType southSupport, SupportType westSupport) {
            if(level <= 3) {          
                gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
                       
                DeselectAllButtons();
                
                // One Range support on any side is enough, and several are not added together: the
                // range is multiplied once by 1 + GetSupportRangeBonus. For example, a converted
                // range of 200 with a bonus of 0.3 draws a circle for 260.
                if(northSupport == SupportType.Range || eastSupport == SupportType.Range || southSupport == SupportType.Range || westSupport == SupportType.Range) {
                    ShowRangeCircle(GetConvertedTowerRange(type, level) * (1f + (float)playerSave.GetSupportRangeBonus()), true);
                } else {
                    ShowRangeCircle(GetConvertedTowerRange(type, level), false);
                }
                
                // The damage bonus is passed only when a Damage support sits on some side, again
                // once however many there are. Both branches pass the stacking percentage for the
                // type.
                if(northSupport == SupportType.Damage || eastSupport == SupportType.Damage || southSupport == SupportType.Damage || westSupport == SupportType.Damage) {
                    CurrentTowerCard.ShowTower(type, level, playerSave.GetSupportDamageBonus(), gameState.GetStackingBonusPercentage(type), hasPowerOrb);
                } else {
                    CurrentTowerCard.ShowTower(type, level, 0, gameState.GetStackingBonusPercentage(type), hasPowerOrb);
                }
                
                // Only the four base types have a button and a ghost sprite here. Any other type
                // leaves the ghost sprite as it was last set and selects no button.
                if(type == TowerType.IceBolt) {
                    IceButton.Selected = true;
                    TowerGhost.SetSprite("Towers_IceBolt-Ghost");
                } else if(type == TowerType.Fire) {
                    FireButton.Selected = true;
                    TowerGhost.SetSprite("Towers_Fire-Ghost");
                } else if(type == TowerType.Lightning) {
                    LightningButton.Selected = true;
                    TowerGhost.SetSprite("Towers_Lightning-Ghost");
                } else if(type == TowerType.Earth) {
                    EarthButton.Selected = true;
                    TowerGhost.SetSprite("Towers_Earth-Ghost");
                }
                                                                      
                SetGhostBeam(TowerGhost_NorthBeam, northSupport);
                SetGhostBeam(TowerGhost_EastBeam, eastSupport);
                SetGhostBeam(TowerGhost_SouthBeam, southSupport);
                SetGhostBeam(TowerGhost_WestBeam, westSupport);
                
                // New towers and supports use PositionTowerCard, the wider layout; all other
                // previews use PositionTowerCardNarrow.
                MenuCircle.SetSprite("Game_HUD_Circle_Large_White");
                PositionTowerCard(SelectedTile.X);
                
                // The ghost takes the menu's local x and y, which Show set from the tile's
                // position, and keeps its own z.
                TowerGhost.transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, TowerGhost.transform.localPosition.z);
                TowerGhost.gameObject.SetActive(true);
            }
        }
        
        /// <summary>
        /// Previews an upgrade for the selected tower. The caller has already reduced the support
        /// flags to bools, and the bonuses apply as in ShowTowerInfoForNew. A level above 3 does
        /// nothing.
        /// </summary>
        public void ShowTowerInfoForUpgrade(TowerType type, int level, bool damageSupport, bool rangeSupport, bool hasPowerOrb) {
            if(level <= 3) {   
                gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
                    
                DeselectAllButtons();
                
                if(rangeSupport) {
                    ShowRangeCircle(GetConvertedTowerRange(type, level) * (1f + (float)playerSave.GetSupportRangeBonus()), true);
                } else {
                    ShowRangeCircle(GetConvertedTowerRange(type, level), false);
                }
                
                // Highlights whichever upgrade button is showing: the basic one when it is active,
                // otherwise the branch button with the matching type. If neither branch type
                // matches, no upgrade button is selected.
                if(BasicUpgradeButton.IsActive()) {
                    BasicUpgradeButton.Selected = true;
                } else {
                    if(UpgradeType1 == type) {
                        UpgradeTowerButton1.Selected = true;
                    } else if(UpgradeType2 == type) {
                        UpgradeTowerButton2.Selected = true;
                    } 
                }  
                
                MenuCircle.SetSprite("Game_HUD_Circle_Large_White");          
                PositionTowerCardNarrow(SelectedTile.X);
                                                
                CurrentTowerCard.ShowTower(type, level, damageSupport ? playerSave.GetSupportDamageBonus() : 0, gameState.GetStackingBonusPercentage(type), hasPowerOrb);         
            }
        }
        
        /// <summary>
        /// Previews a new support: no range circle, the type's button selected and the ghost set to
        /// its sprite. There is no level check, and no beams are drawn, since DeselectAllButtons
        /// has just cleared them.
        /// </summary>
        public void ShowSupportInfoForNew(SupportType type) {
            HideRangeCircle();
            DeselectAllButtons();

            gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);

            if(type == SupportType.Damage) {
                DamageButton.Selected = true;
                TowerGhost.SetSprite("Towers_Support-Damage");
            } else if(type == SupportType.Range) {
                RangeButton.Selected = true;
                TowerGhost.SetSprite("Towers_Support-Range");
            } else if(type == SupportType.XP) {
                XPButton.Selected = true;
                TowerGhost.SetSprite("Towers_Support-XP");
            } else if(type == SupportType.Gold) {
                GoldButton.Selected = true;
                TowerGhost.SetSprite("Towers_Support-Gold");
            }
            
            MenuCircle.SetSprite("Game_HUD_Circle_Large_White"); 
            PositionTowerCard(SelectedTile.X);
            
            CurrentTowerCard.ShowTowerSupport(type);  
            
            // Placed by the same rule as the tower ghost: x and y from the menu, z kept from the
            // ghost.
            TowerGhost.transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, TowerGhost.transform.localPosition.z);   
            TowerGhost.gameObject.SetActive(true);            
        }
        
        /// <summary>
        /// Previews a new mine. It uses TrapGhost instead of TowerGhost and adds a per-tile offset
        /// from GetMineOffset.
        /// </summary>
        public void ShowMineInfoForNew(MineType type) {  
            gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
            
            HideRangeCircle();
            DeselectAllButtons();
                        
            if(type == MineType.Damage) {
                LandMineButton.Selected = true;
                TrapGhost.SetSprite("Effects_Trap_Explosive");
            } else if(type == MineType.Freeze) {
                FreezeMineButton.Selected = true;
                TrapGhost.SetSprite("Effects_Trap_Freeze");
            } else if(type == MineType.Sticky) {
                StickyMineButton.Selected = true;
                TrapGhost.SetSprite("Effects_Trap_Sticky");                
            } else if(type == MineType.Acid) {
                AcidMineButton.Selected = true;
                TrapGhost.SetSprite("Effects_Trap_Acid");
            }
                    
            MenuCircle.SetSprite("Game_HUD_Circle_Large_White"); 
            PositionTowerCardNarrow(SelectedTile.X);
            
            CurrentTowerCard.ShowMine(type);
            
            TrapGhost.transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, TrapGhost.transform.localPosition.z);     
            // The offset is added right after the position is reset to the menu's, so it does not
            // build up over repeated previews.
            TrapGhost.transform.localPosition += GetMineOffset(SelectedTile);  
            TrapGhost.gameObject.SetActive(true);
        }
        
        /// <summary>
        /// Shows the refund held in Sell, so SetupForUpgrades must already have computed it for the
        /// current selection. The card follows the first non-null selection among tower, support
        /// and mine, and shows nothing if all three are null.
        /// </summary>
        public void ShowSellInfo() {  
            gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
            DeselectAllButtons();
                                    
            // The sell button is given the refund and is told whether the selected object is a
            // tower.
            BuildMenuSellButton.SetSelectedForSell(Sell, SelectedTower != null);                     

            MenuCircle.SetSprite("Game_HUD_Circle_Large_White"); 
            PositionTowerCardNarrow(SelectedTile.X);
            
            if(SelectedTower != null) {
                CurrentTowerCard.ShowSellTower(Sell);
            } else if(SelectedSupport != null) {
                CurrentTowerCard.ShowSellSupport(Sell);
            } else if(SelectedMine != null) {
                CurrentTowerCard.ShowSellTrap(Sell);
            }
        }
        
        /// <summary>
        /// True only when the card is visible and shows this exact type and level; a hidden card
        /// never matches, even if its stored type still does.
        /// </summary>
        public bool ShowingTower(TowerType type, int level) {
            return CurrentTowerCard.IsVisible() && CurrentTowerCard.CurrentTowerType == type && CurrentTowerCard.CurrentTowerTypeLevel == level;
        }
        
         /// <summary>
         /// Same test for supports, which have no level.
         /// </summary>
         public bool ShowingSupport(SupportType type) {
            return CurrentTowerCard.IsVisible() && CurrentTowerCard.CurrentSupportType == type;
        }
        
        /// <summary>
        /// Same test for mines.
        /// </summary>
        public bool ShowingMine(MineType type) {
            return CurrentTowerCard.IsVisible() && CurrentTowerCard.CurrentMineType == type;
        }
        
        /// <summary>
        /// Reads the sell button's Selected flag, which DeselectAllButtons clears at the start of
        /// every other preview.
        /// </summary>
        public bool ShowingSellInfo() {
            return BuildMenuSellButton.Selected;
        }
        
        /// <summary>
        /// Opens the menu on a tile, in this order: reset the previews, record the tile and menu
        /// type, hide the card, switch the button groups, prepare the upgrade or tower layout,
        /// activate the menu and move it onto the tile, refresh prices, then scale it in.
        /// SetupForUpgrades reads SelectedTile, so the assignment must come first.
        /// </summary>
        public void Show(GroundTileScript tile, MenuType type) {                                    
            gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.WindowOpen);
            
            DeselectAllButtons();            
            HideRangeCircle();
            
            SelectedTile = tile;
            
            CurrentMenu = type;
            
            CurrentTowerCard.gameObject.SetActive(false);
            CardLine.gameObject.SetActive(false);            
            
            TowerButtons.SetActive(CurrentMenu == MenuType.DefenceTowers);
            // The support buttons belong to the DefenceTowers menu along with the tower buttons,
            // so both groups switch on together.
            SupportButtons.SetActive(CurrentMenu == MenuType.DefenceTowers);                                
            UpgradeButtons.SetActive(CurrentMenu == MenuType.Upgrades);  
            MineButtons.SetActive(CurrentMenu == MenuType.Mines); 
            
            if(CurrentMenu == MenuType.Upgrades) {
                SetupForUpgrades();
            } else if(CurrentMenu == MenuType.DefenceTowers) {
                // Only the tower and support ring is tilted at the edge columns; the upgrade and
                // mine groups keep their layout.
                MoveTowerAndSupportButtons(tile.X);                
            }
            
            gameObject.SetActive(true);            
            // Only x and y follow the tile; the menu's own z is kept.
            gameObject.transform.localPosition = new Vector3(tile.Position.x, tile.Position.y, gameObject.transform.localPosition.z);
            
            // Prices are recomputed on every open, so counts that changed since the last open
            // appear here; this also refreshes affordability.
            UpdateCosts();                        
            scaleScript.ScaleIn(0.7f, 1.0f, 0.25f);
        }
        
        /// <summary>
        /// Clears the tile, tower and support selection and all previews. With instantHide the
        /// object is deactivated at once and no sound plays; otherwise ScaleOut animates it away
        /// and the close sound plays.
        /// </summary>
        public void Hide(bool instantHide) {
            SelectedTile = null;   
            SelectedTower = null;
            SelectedSupport = null;            
            
            TowerGhost.gameObject.SetActive(false);
            HideAllBeams();                        
            TrapGhost.gameObject.SetActive(false);
            
            HideInfo();
                           
            if(instantHide) {
                gameObject.SetActive(false);
            } else {
                scaleScript.ScaleOut(1.0f, 0.7f, 0.25f, true);     
                gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.WindowClose);
            }
        } 
        
        /// <summary>
        /// activeSelf is this object's own flag and does not account for whether its parents are
        /// active.
        /// </summary>
        public bool IsActive() {
            return gameObject.activeSelf;
        }
        
        public void HideRangeCircle() {
            RangeCircle.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Picks one of three range sprites and the radius it covers, then scales the sprite by
        /// range / radius. Without range support it uses the plain sprite and 182; with range
        /// support it uses 271 when playerSave.SupportRangeBonus1 is set, otherwise 235. For
        /// example, a range of 271 with that bonus gives a scale of 1.
        /// </summary>
        public void ShowRangeCircle(float range, bool rangeSupport) {
            float radius = rangeSupport ? (playerSave.SupportRangeBonus1 ? rangeCircleRadiusPlus50 : rangeCircleRadiusPlus30) : rangeCircleRadius;
            
            RangeCircle.SetSprite(rangeSupport ? (playerSave.SupportRangeBonus1 ? "Game_HUD_Range_Plus50" : "Game_HUD_Range_Plus30") : "Game_HUD_Range"); 
            RangeCircle.scale = new Vector3(range / radius, range / radius, 1.0f);
            RangeCircle.gameObject.SetActive(true);
        }
        
        /// <summary>
        /// Tilts the button groups at the outer columns: x = 0 gives -20 degrees, x = 4 gives 20,
        /// and any other column 0. The tower and support groups tilt in opposite directions, and
        /// each button gets the opposite angle of its group, which cancels the group's tilt for a
        /// button parented to it.
        /// </summary>
        private void MoveTowerAndSupportButtons(int x) {
            float zRot = x == 0 ? -20.0f : x == 4 ? 20.0f : 0.0f;
            Vector3 newRot = new Vector3(0.0f, 0.0f, zRot);
            Vector3 newRotInverse = new Vector3(0.0f, 0.0f, -zRot);
        
            TowerButtons.transform.localEulerAngles = newRot;
            SupportButtons.transform.localEulerAngles = newRotInverse;
            
            IceButton.transform.localEulerAngles = newRotInverse;
            FireButton.transform.localEulerAngles = newRotInverse;
            LightningButton.transform.localEulerAngles = newRotInverse;
            EarthButton.transform.localEulerAngles = newRotInverse;
            
            DamageButton.transform.localEulerAngles = newRot;
            RangeButton.transform.localEulerAngles = newRot;
            XPButton.transform.localEulerAngles = newRot;
            GoldButton.transform.localEulerAngles = newRot;            
        }  
        
        /// <summary>
        /// Sets all four trap prices. They are zero while playerSave.FreeFirstTrap is set and
        /// gameState.trapsBuilt is 0; otherwise each trap costs 30 with its upgrade flag and 40
        /// without. UpdateCosts also calls this as its mine step.
        /// </summary>
        public void UpdateMineCosts() {
        
            if(playerSave.FreeFirstTrap && gameState.trapsBuilt == 0) {
                damageMineCost = 0;
                freezeMineCost = 0;
                stickyMineCost = 0;
                acidMineCost = 0;                
            } else {
                damageMineCost = (playerSave.DamageTrapUpgrade ? 30 : 40);
                freezeMineCost = (playerSave.FreezeTrapUpgrade ? 30 : 40);
                stickyMineCost = (playerSave.StickyTrapUpgrade ? 30 : 40);
                acidMineCost = (playerSave.AcidTrapUpgrade ? 30 : 40);    
            }
            
            LandMineButton.SetCost(damageMineCost, true);
            FreezeMineButton.SetCost(freezeMineCost, true);
            StickyMineButton.SetCost(stickyMineCost, true);
            AcidMineButton.SetCost(acidMineCost, true);
        }
        
        /// <summary>
        /// Each tower price grows by 20 per tower of that type built: with gameState.iceBuilt = 3,
        /// ice costs 100 + 60 = 160. Supports grow by 10 each with ReducedSupportInflation and by
        /// 20 without, so after three damage supports the next costs 130 or 160. Mine prices are
        /// updated next, and affordability runs last, after every SetCost.
        /// </summary>
        private void UpdateCosts() {                                    
            iceCost = 100 + (gameState.iceBuilt * 20);
            fireCost = 100 + (gameState.fireBuilt * 20);
            lightningCost = 100 + (gameState.lightningBuilt * 20);
            earthCost = 100 + (gameState.earthBuilt * 20);
            
            if(playerSave.ReducedSupportInflation) {
                damageCost = 100 + (gameState.damageBuilt * 10);
                xpCost = 100 + (gameState.XPBuilt * 10);
                rangeCost = 100 + (gameState.rangeBuilt * 10);
                goldCost = 100 + (gameState.goldBuilt * 10);
            } else {
                damageCost = 100 + (gameState.damageBuilt * 20);
                xpCost = 100 + (gameState.XPBuilt * 20);
                rangeCost = 100 + (gameState.rangeBuilt * 20);
                goldCost = 100 + (gameState.goldBuilt * 20);
            }
            
            IceButton.SetCost(iceCost, false);
            FireButton.SetCost(fireCost, false);
            LightningButton.SetCost(lightningCost, false);
            EarthButton.SetCost(earthCost, false);       

            RangeButton.SetCost(rangeCost, false);
            XPButton.SetCost(xpCost, false);
            DamageButton.SetCost(damageCost, false);
            GoldButton.SetCost(goldCost, false);
            
            UpdateMineCosts();
            
            UpdateAffordability();
        }
        
        /// <summary>
        /// Tutorial gates for towers. During the ice, fire or lightning build steps only that tower
        /// type passes, and during the range and trap steps no tower passes. Any one matching flag
        /// blocks; outside these steps every type is allowed.
        /// </summary>
        public bool CanBuild(TowerType type) {
            // IceBolt only
            if(gameState.tutorial01_BuildIceTower && type != TowerType.IceBolt) {
                return false;
            }

            // Fire only
            if(gameState.tutorial01_BuildFireTower && type != TowerType.Fire) {
                return false;
            }
            
            if(gameState.tutorial03_BuildIce && type != TowerType.IceBolt) {
                return false;
            }
            
            if(gameState.tutorial03_BuildRange) {
                return false;
            }
            
            if(gameState.tutorial03_BuildLightning && type != TowerType.Lightning) {
                return false;
            }
            
            if(gameState.tutorial05_BuildTrap) {
                return false;
            }            
            
            return true;
        }
        
        /// <summary>
        /// Supports are blocked in every tutorial build step except the range step, where only
        /// Range passes.
        /// </summary>
        public bool CanBuild(SupportType type) {
            if(gameState.tutorial01_BuildIceTower || gameState.tutorial01_BuildFireTower || gameState.tutorial03_BuildIce || gameState.tutorial03_BuildLightning || gameState.tutorial05_BuildTrap) {
                return false;
            }
            
            if(gameState.tutorial03_BuildRange && type != SupportType.Range) {
                return false;
            }            
            
            return true;
        }
        
        /// <summary>
        /// Mines are blocked in every tutorial build step except the trap step, where only the
        /// damage mine passes.
        /// </summary>
        public bool CanBuild(MineType type) {
            if(gameState.tutorial01_BuildIceTower || gameState.tutorial01_BuildFireTower || gameState.tutorial03_BuildIce || gameState.tutorial03_BuildLightning || gameState.tutorial03_BuildRange) {
                return false;
            }
            
            if(gameState.tutorial05_BuildTrap && type != MineType.Damage) {
                return false;
            }     
             
            return true;
        }
        
        /// <summary>
        /// Has every build and upgrade button recheck its affordability. UpdateCosts,
        /// SetupForUpgrades and SetupForMines call it after setting costs or showing buttons.
        /// </summary>
        public void UpdateAffordability() {
            IceButton.CheckAffordability();
            FireButton.CheckAffordability();
            LightningButton.CheckAffordability();
            EarthButton.CheckAffordability();
            
            DamageButton.CheckAffordability();
            RangeButton.CheckAffordability();
            XPButton.CheckAffordability();
            GoldButton.CheckAffordability();
            
            UpgradeTowerButton1.CheckAffordability();
            UpgradeTowerButton2.CheckAffordability();
            
            LandMineButton.CheckAffordability();
            FreezeMineButton.CheckAffordability();
            AcidMineButton.CheckAffordability();
            StickyMineButton.CheckAffordability();
            BasicUpgradeButton.CheckAffordability();
        }
        
        /// <summary>
        /// Returns the price UpdateCosts last computed, which matches what the buttons show. Any
        /// type other than the four base towers returns 0.
        /// </summary>
        public int GetBuyPrice(TowerType type) {
            if(type == TowerType.Fire) return fireCost;
            if(type == TowerType.IceBolt) return iceCost;
            if(type == TowerType.Lightning) return lightningCost;
            if(type == TowerType.Earth) return earthCost;
            return 0;
        }
        
        /// <summary>
        /// Same for supports: None or any unlisted type returns 0.
        /// </summary>
        public int GetBuyPrice(SupportType type) {
            if(type == SupportType.Damage) return damageCost;
            if(type == SupportType.Range) return rangeCost;
            if(type == SupportType.XP) return xpCost;
            if(type == SupportType.Gold) return goldCost;
            return 0;
        }        
        
        /// <summary>
        /// Prepares the upgrade menu for whatever is on SelectedTile. It checks for an active tower
        /// first, then an active support, then an active mine, and the first match wins; an empty
        /// tile changes nothing except adjustedXP. The fields it sets feed the getters,
        /// ShowSellInfo and UpdateXPBar.
        /// </summary>
        public void SetupForUpgrades() {
            // Reset so that a cached value from a previously selected tower does not stop
            // UpdateXPBar from redrawing.
            adjustedXP = -1;
            
            // Tower
            if(SelectedTile.CurrentTower != null && SelectedTile.CurrentTower.IsActive()) {                
                SelectedTower = SelectedTile.CurrentTower;
                SelectedSupport = null;
                SelectedMine = null;
                
                XPBarParent.SetActive(playerSave.Unlocked_TowerUpgrades);                
                // Towers with an XP bonus get the boosted bar sprite.
                XPBar.SetSprite(SelectedTower.CurrentXPBonus == 0 ? "Game_HUD_Circle_XP" : "Game_HUD_Circle_XP_Boost");                
                
                // The refund is looked up from the tower's type and level. Cost and both upgrade
                // types are reset before being decided below.
                Sell = GetTowerSaleValue(SelectedTower.Type, SelectedTower.Level);
                Cost = 0;
                UpgradeType1 = TowerType.None;
                UpgradeType2 = TowerType.None;
                
                // Computed from type, level and XP before the branch below, which can still force
                // it false at max level.
                UpgradesEnabled = CanUpgrade(SelectedTower.Type, SelectedTower.Level, SelectedTower.XP);

                // Below level 3 the upgrade is the same type one level up; for example, a level 2
                // Fire tower offers Fire level 3. A level 3 base tower instead branches into two
                // types at level 1, so Fire offers Rapid and FireBomb.
                if(SelectedTower.Level < 3) {
                    UpgradeType1 = SelectedTower.Type;
                    UpgradeLevel = SelectedTower.Level + 1;
                } else if(SelectedTower.Type == TowerType.IceBolt) {
                    UpgradeLevel = 1;
                    UpgradeType1 = TowerType.FrostBolt;
                    UpgradeType2 = TowerType.LongBolt;
                } else if(SelectedTower.Type == TowerType.Fire) {
                    UpgradeLevel = 1;
                    UpgradeType1 = TowerType.Rapid;
                    UpgradeType2 = TowerType.FireBomb;
                } else if(SelectedTower.Type == TowerType.Lightning) {
                    UpgradeLevel = 1;
                    UpgradeType1 = TowerType.Branching;
                    UpgradeType2 = TowerType.Charging;
                } else if(SelectedTower.Type == TowerType.Earth) {
                    UpgradeLevel = 1;
                    UpgradeType1 = TowerType.Splash;
                    UpgradeType2 = TowerType.Concussion;
                } else {
                    // Any other type at level 3 or above has no further upgrade. The next level is
                    // still recorded for the cost lookup and the button, but upgrades are
                    // disabled.
                    UpgradeType1 = SelectedTower.Type;
                    UpgradeLevel = (SelectedTower.Level + 1); 
                    
                    // Max level already reached
                    UpgradesEnabled = false;
                }
                
                // One cost, looked up for UpgradeType1, is used for the basic button and for both
                // branch buttons.
                Cost = GetTowerUpgradeCost(UpgradeType1, UpgradeLevel);                
                
                // With no second type there is a straight upgrade on the single basic button,
                // which is locked instead while playerSave has not unlocked tower upgrades.
                if(UpgradeType2 == TowerType.None) {
                    // Basic upgrade
                    if(!playerSave.Unlocked_TowerUpgrades) {
                        BasicUpgradeButton.Lock();                        
                    } else {
                        BasicUpgradeButton.ShowAsBasicUpgradeButton(UpgradeType1, UpgradeLevel, UpgradesEnabled);
                        BasicUpgradeButton.SetCost(Cost, false);
                        BasicUpgradeButton.CheckAffordability();
                    }
                    
                    UpgradeTowerButton1.Hide();
                    UpgradeTowerButton2.Hide();
                                                            
                } else {
                    // In the branch case the basic button is hidden, and both branch buttons show
                    // the same level, enabled state and cost.
                    BasicUpgradeButton.Hide();
                    
                    UpgradeTowerButton1.ShowAsTowerButton(UpgradeType1, UpgradeLevel, UpgradesEnabled);
                    UpgradeTowerButton1.SetCost(Cost, false);
                                        
                    UpgradeTowerButton2.ShowAsTowerButton(UpgradeType2, UpgradeLevel, UpgradesEnabled);
                    UpgradeTowerButton2.SetCost(Cost, false);
                }
                
                // Runs after every SetCost above, so the upgrade buttons are checked with their
                // new cost.
                UpdateAffordability();
                
                // The circle shows the placed tower's current range and whether a range bonus is
                // active.
                ShowRangeCircle(SelectedTower.ModifiedRange, SelectedTower.CurrentRangeBonus > 0);
                
                gameObject.SetActive(true);
            
            // Support
            } else if(SelectedTile.CurrentSupport != null && SelectedTile.CurrentSupport.IsActive()) {
                SelectedTower = null;
                SelectedSupport = SelectedTile.CurrentSupport;
                SelectedMine = null;
                
                XPBarParent.SetActive(false);                
                // A support's refund is fixed regardless of what was paid: 90 for an XP support
                // when playerSave.XPSupportSellBonus is set, otherwise 50.
                Sell = SelectedTile.CurrentSupport.Type == SupportType.XP && playerSave.XPSupportSellBonus ? 90 : 50;
                                
                BasicUpgradeButton.Hide();
                UpgradeTowerButton1.Hide();
                UpgradeTowerButton2.Hide();
                    
                gameObject.SetActive(true);                     
            
            // Trap
            } else if(SelectedTile.CurrentMine != null && SelectedTile.CurrentMine.IsActive()) {
                SelectedTower = null;
                SelectedSupport = null;
                SelectedMine = SelectedTile.CurrentMine;
                
                XPBarParent.SetActive(false);                
                
                // A trap refunds half its current price using integer division, so 40 gives 20, 30
                // gives 15 and a free price of 0 gives 0. Any other trap type leaves Sell
                // unchanged.
                if(SelectedTile.CurrentMine.CurrentType == MineType.Damage) {
                    Sell = damageMineCost / 2;
                } else if(SelectedTile.CurrentMine.CurrentType == MineType.Freeze) {
                    Sell = freezeMineCost / 2;                
                } else if(SelectedTile.CurrentMine.CurrentType == MineType.Sticky) {
                    Sell = stickyMineCost / 2;                
                } else if(SelectedTile.CurrentMine.CurrentType == MineType.Acid) {
                    Sell = acidMineCost / 2;                
                }
                                   
                BasicUpgradeButton.Hide();
                UpgradeTowerButton1.Hide();
                UpgradeTowerButton2.Hide();  
            }
        }
        
        /// <summary>
        /// Draws the selected tower's progress from its previous level threshold to its next one.
        /// With thresholds 100 and 300 and XP 250, progress is 150 of 200, so the bar shows 0.75
        /// and its end marker turns 270 degrees. A next threshold of 0 or less shows a full bar
        /// with the marker at 0 degrees.
        /// </summary>
        public void UpdateXPBar() {
            if(SelectedTower != null) {   
                if(SelectedTower.XPRequirement_NextLevel > 0) {
                    bool doneUpgrade = false;                    
                    
                    double XP = SelectedTower.XP - SelectedTower.XPRequirement_PreviousLevel;
                    requiredXP = SelectedTower.XPRequirement_NextLevel - SelectedTower.XPRequirement_PreviousLevel;

                    // With the same thresholds, XP 320 gives 220, which is capped to 200; the bar
                    // is full and doneUpgrade is set.
                    if(XP >= requiredXP) {
                        XP = requiredXP;
                        doneUpgrade = true;                    
                    }
                    
                    // All work is skipped when progress has not changed since the last frame. Once
                    // capped, the value stays equal, so the buttons are re-shown only once after
                    // the bar fills.
                    if(XP != adjustedXP) {
                        adjustedXP = XP;
                        
                        XPBar.VisibleAmount = (float)(adjustedXP / requiredXP);
                        XPBarEndParent.transform.localEulerAngles = new Vector3(0, 0, 360 * XPBar.VisibleAmount);
                        
                        if(doneUpgrade) {
                            // Re-shows only the upgrade buttons that are active, enabled and with
                            // the stored Cost; the branch buttons keep their own types.
                            UpgradesEnabled = true;                            
                            
                            if(BasicUpgradeButton.IsActive()) {
                                BasicUpgradeButton.ShowAsBasicUpgradeButton(UpgradeType1, UpgradeLevel, true);
                                BasicUpgradeButton.SetCost(Cost, false);
                            } else {
                                if(UpgradeTowerButton1.IsActive()) {
                                    UpgradeTowerButton1.ShowAsTowerButton(UpgradeType1, UpgradeLevel, true);
                                    UpgradeTowerButton1.SetCost(Cost, false);
                                }
                                
                                if(UpgradeTowerButton2.IsActive()) {
                                    UpgradeTowerButton2.ShowAsTowerButton(UpgradeType2, UpgradeLevel, true);
                                    UpgradeTowerButton2.SetCost(Cost, false);
                                }
                            }
                        }
                    }
                } else {
                    // With no next threshold the bar is full and the end marker sits at 0 degrees,
                    // matching its start.
                    XPBar.VisibleAmount = 1.0f;
                    XPBarEndParent.transform.localEulerAngles = new Vector3(0, 0, 0);
                }
            }
        }                
                
        /// <summary>
        /// Both sell getters return the same Sell, which SetupForUpgrades set for whichever object
        /// is selected.
        /// </summary>
        public int GetSupportSellPrice() {
            return Sell;
        }
        
        public int GetTowerSellPrice() {
            return Sell;
        } 
        
        /// <summary>
        /// 1 gives UpgradeType1, 2 gives UpgradeType2, and any other number gives None.
        /// </summary>
        public TowerType GetUpgradeType(int upgradeNumber) {
            if(upgradeNumber == 1) {
                return UpgradeType1;
            } else if(upgradeNumber == 2) {
                return UpgradeType2;
            }
            return TowerType.None;
        }
        
        /// <summary>
        /// The single price SetupForUpgrades stored for all the upgrade buttons.
        /// </summary>
        public int GetUpgradeCost() {
            return Cost;
        }    
        
        public int GetUpgradeLevel() {
            return UpgradeLevel;
        }
                
        /// <summary>
        /// With no mine on the tile, all four mine buttons are shown and affordability is
        /// refreshed. With a mine whose type IsActiveMineType accepts, they are hidden; otherwise
        /// the buttons stay as they were.
        /// </summary>
        public void SetupForMines() {
            if(SelectedTile.CurrentMine == null) {                
                LandMineButton.gameObject.SetActive(true);
                FreezeMineButton.gameObject.SetActive(true);
                AcidMineButton.gameObject.SetActive(true);
                StickyMineButton.gameObject.SetActive(true);
        
                UpdateAffordability();
            } else if(IsActiveMineType(SelectedTile.CurrentMine.CurrentType)) {
                LandMineButton.gameObject.SetActive(false);
                FreezeMineButton.gameObject.SetActive(false);
                AcidMineButton.gameObject.SetActive(false);
                StickyMineButton.gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// Damage and any unlisted value fall through to the damage mine price. Trap prices are
        /// only ever 0, 30 or 40, so the result is 0 only while traps are free.
        /// </summary>
        public int GetBuyPrice(MineType type) {
            if(type == MineType.Freeze) return freezeMineCost;
            if(type == MineType.Sticky) return stickyMineCost;
            if(type == MineType.Acid) return acidMineCost;
            return damageMineCost;
        }
        
        /// <summary>
        /// Needs both an allowed upgrade and enough gold: Cost 150 with 120 gold gives false, and
        /// gold exactly equal to Cost is enough.
        /// </summary>
        public bool IsBasicUpgradeButtonEnabled() {
            return (UpgradesEnabled && Cost <= gameState.Gold);
        }
        
        /// <summary>
        /// The full reset used by Show and before every preview. It hides the card, line, ghosts
        /// and beams, greys the circle and clears every button's selection. The range circle is
        /// left alone, so callers hide or redraw it themselves.
        /// </summary>
        public void DeselectAllButtons() {
            CurrentTowerCard.Hide();
            CardLine.gameObject.SetActive(false);
            TowerGhost.gameObject.SetActive(false);
            HideAllBeams();
            TrapGhost.gameObject.SetActive(false);
            
            MenuCircle.SetSprite("Game_HUD_Circle_Large_Grey");

            IceButton.Selected = false;
            FireButton.Selected = false;
            LightningButton.Selected = false;
            EarthButton.Selected = false;
            
            DamageButton.Selected = false;
            RangeButton.Selected = false;
            XPButton.Selected = false;
            GoldButton.Selected = false;
            
            LandMineButton.Selected = false;
            FreezeMineButton.Selected = false;
            AcidMineButton.Selected = false;
            StickyMineButton.Selected = false;
            
            BasicUpgradeButton.Selected = false;
            UpgradeTowerButton1.Selected = false;
            UpgradeTowerButton2.Selected = false;
            
            BuildMenuInfoButton.Selected = false;
            BuildMenuSellButton.Selected = false;
        }
        
        private void PositionTowerCard(int x) {
            if(x == 0) {
                CurrentTowerCard.transform.localPosition = new Vector3(255, CurrentTowerCard.transform.localPosition.y, CurrentTowerCard.transform.localPosition.z); 
                CardLine.transform.localPosition = new Vector3(124.0f, 0.0f, 0.1f);
                
                CardLine.dimensions = new Vector2(92.0f, 7.0f); 
            } else if(x == 1) {
                CurrentTowerCard.transform.localPosition = new Vector3(220, CurrentTowerCard.transform.localPosition.y, CurrentTowerCard.transform.localPosition.z);
                CardLine.transform.localPosition = new Vector3(108, 0.0f, 0.1f);
                
                CardLine.dimensions = new Vector2(54.0f, 7.0f);                
            } else if(x == 2) {
                // On column 2, an AdjustedScreenWidth below 640 pulls the card in to 213 and
                // shortens the line to 50.
                if(AdjustedScreenWidth >= 640) {
                    CurrentTowerCard.transform.localPosition = new Vector3(220, CurrentTowerCard.transform.localPosition.y, CurrentTowerCard.transform.localPosition.z);
                    CardLine.transform.localPosition = new Vector3(108, 0.0f, 0.1f);
                    
                    CardLine.dimensions = new Vector2(54.0f, 7.0f);
                } else {
                    CurrentTowerCard.transform.localPosition = new Vector3(213, CurrentTowerCard.transform.localPosition.y, CurrentTowerCard.transform.localPosition.z);
                    CardLine.transform.localPosition = new Vector3(103, 0.0f, 0.1f);
                    
                    CardLine.dimensions = new Vector2(50.0f, 7.0f);
                }
            } else if(x == 3) {
                CurrentTowerCard.transform.localPosition = new Vector3(-220, CurrentTowerCard.transform.localPosition.y, CurrentTowerCard.transform.localPosition.z); 
                CardLine.transform.localPosition = new Vector3(-108, 0.0f, 0.1f);
                
                CardLine.dimensions = new Vector2(54.0f, 7.0f);                 
            }  else {
                CurrentTowerCard.transform.localPosition = new Vector3(-255, CurrentTowerCard.transform.localPosition.y, CurrentTowerCard.transform.localPosition.z);
                CardLine.transform.localPosition = new Vector3(-124, 0.0f, 0.1f);
                
                CardLine.dimensions = new Vector2(92.0f, 7.0f);                     
            }   
            
            // The outline matches the line's length and is 4 units taller, whichever branch ran.
            CardLineOutline.dimensions = CardLine.dimensions + new Vector2(0.0f, 4.0f);
            CardLine.gameObject.SetActive(true);
        }
        
        private void PositionTowerCardNarrow(int x) {
            if(x == 0) {
                CurrentTowerCard.transform.localPosition = new Vector3(200, CurrentTowerCard.transform.localPosition.y, CurrentTowerCard.transform.localPosition.z); 
                CardLine.transform.localPosition = new Vector3(95.0f, 0.0f, 0.1f);
                
                CardLine.dimensions = new Vector2(40.0f, 7.0f); 
            } else if(x == 1) {                
                CurrentTowerCard.transform.localPosition = new Vector3(200, CurrentTowerCard.transform.localPosition.y, CurrentTowerCard.transform.localPosition.z);
                CardLine.transform.localPosition = new Vector3(95.0f, 0.0f, 0.1f);
                
                CardLine.dimensions = new Vector2(40.0f, 7.0f);                
            } else if(x == 2) {
                CurrentTowerCard.transform.localPosition = new Vector3(200, CurrentTowerCard.transform.localPosition.y, CurrentTowerCard.transform.localPosition.z);
                CardLine.transform.localPosition = new Vector3(95.0f, 0.0f, 0.1f);
                
                CardLine.dimensions = new Vector2(40.0f, 7.0f);
            } else if(x == 3) {
                CurrentTowerCard.transform.localPosition = new Vector3(-200, CurrentTowerCard.transform.localPosition.y, CurrentTowerCard.transform.localPosition.z); 
                CardLine.transform.localPosition = new Vector3(-95.0f, 0.0f, 0.1f);
                
                CardLine.dimensions = new Vector2(40.0f, 7.0f);                 
            }  else {
                CurrentTowerCard.transform.localPosition = new Vector3(-200, CurrentTowerCard.transform.localPosition.y, CurrentTowerCard.transform.localPosition.z);
                CardLine.transform.localPosition = new Vector3(-95.0f, 0.0f, 0.1f);
                
                CardLine.dimensions = new Vector2(40.0f, 7.0f);                     
            }   
            
            CardLineOutline.dimensions = CardLine.dimensions + new Vector2(0.0f, 4.0f);
            CardLine.gameObject.SetActive(true);
        }
        
        /// <summary>
        /// None hides the beam. Damage, Range, XP and Gold each set their fade sprite, and any
        /// other value keeps the beam's previous sprite but still shows it.
        /// </summary>
        private void SetGhostBeam(tk2dSprite beam, SupportType supportType) {
            if(supportType == SupportType.None) {
                beam.gameObject.SetActive(false);
            }
            else {
                switch(supportType) {
                    case SupportType.Damage:
                        beam.SetSprite("Towers_Support-Damage-Beam-Fade");
                        break;
                    case SupportType.Range:
                        beam.SetSprite("Towers_Support-Range-Beam-Fade");
                        break;
                    case SupportType.XP:
                        beam.SetSprite("Towers_Support-XP-Beam-Fade");
                        break;
                    case SupportType.Gold:
                        beam.SetSprite("Towers_Support-Gold-Beam-Fade");
                        break;
                }
                
                beam.gameObject.SetActive(true);
            }
        }
        
        /// <summary>
        /// Hides all four beams; Hide and DeselectAllButtons both use this.
        /// </summary>
        private void HideAllBeams() {
            TowerGhost_NorthBeam.gameObject.SetActive(false);
            TowerGhost_EastBeam.gameObject.SetActive(false);
            TowerGhost_SouthBeam.gameObject.SetActive(false);
            TowerGhost_WestBeam.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Reports the lock state of the button for the given type; None or any unlisted type
        /// reports unlocked.
        /// </summary>
        public bool IsLocked(SupportType type) {
            if(type == SupportType.Damage) return DamageButton.Locked;
            if(type == SupportType.Range) return RangeButton.Locked;
            if(type == SupportType.Gold) return GoldButton.Locked;
            if(type == SupportType.XP) return XPButton.Locked;
            return false;
        }
        
        /// <summary>
        /// Same for mines; any unlisted value reports unlocked.
        /// </summary>
        public bool IsLocked(MineType type) {
            if(type == MineType.Damage) return LandMineButton.Locked;
            if(type == MineType.Freeze) return FreezeMineButton.Locked;
            if(type == MineType.Sticky) return StickyMineButton.Locked;
            if(type == MineType.Acid) return AcidMineButton.Locked;
            return false;
        }
        
        /// <summary>
        /// Number 1 means whichever first upgrade button is in use: the basic one when it is
        /// active, otherwise branch button 1. Every other number reads branch button 2.
        /// </summary>
        public bool IsLocked(int upgradeNumber) {
            if(upgradeNumber == 1) {
                return BasicUpgradeButton.IsActive() ? BasicUpgradeButton.Locked : UpgradeTowerButton1.Locked;
            } else {
                return UpgradeTowerButton2.Locked;
            }
        }
        
        
        
    }    
}

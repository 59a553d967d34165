/*
 * Holds one player's saved campaign and survival progress, and turns it into gameplay numbers and
 * analytics. The constructor builds 500 level slots with only level 1 unlocked, plus four tower
 * upgrade trees at fixed slots (Ice 0, Fire 1, Lightning 2, Earth 3). It then layers optional
 * test-mode progress on top. The Save methods run when a level or survival run ends: they update
 * counters, stars, relics and unlocks on this object, and report events and leaderboard scores
 * through the static Utils members gameState, playerData and socialUtils. The modifier getters
 * turn upgrade flags into fixed bonus amounts, and relic upgrades are reached by an index from 0
 * to 24 through three parallel switches that must list the same upgrade at each index.
 */
namespace Dig.Common
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Marked Serializable so the public fields make up the stored data; field initializers and the
    /// constructor give the starting values of a new save.
    /// </summary>
    [Serializable]
    public class PlayerSave
    {
        #region General
        /// <summary>
        /// Total counts every star ever earned, while Available is the spendable balance: victories
        /// add the same improvement to both, and the all-upgrades test branch subtracts 180 from
        /// Available alone.
        /// </summary>
        public int AvailableStars;
        public int TotalStars;
        /// <summary>
        /// Relics follow the same split: each newly earned relic adds one to both counts, and the
        /// all-upgrades test branch takes 60 from Available only.
        /// </summary>
        public int AvailableRelics;
        public int TotalRelics;
        public int LastTipMessage;
        /// <summary>
        /// Shifted by UpdateLastLevelPlayer: the old last level moves into SecondLastLevelPlayed
        /// before the new one is stored.
        /// </summary>
        public int LastLevelPlayed = 0;
        public int SecondLastLevelPlayed = 0;
        /// <summary>
        /// Not incremented in this class; SaveSurvivalScore only reports it, while SurvivalSuccess
        /// below is raised on each finished run that passes a game state.
        /// </summary>
        public int SurvivalAttempts = 0;
        public int SurvivalSuccess = 0;
        #endregion General

        /// <summary>
        /// Indexed directly by level number; slot 0 exists but scans and unlocks start at level 1,
        /// and a win unlocks the next slot only while it stays below the array length of 500.
        /// </summary>
        public LevelData[] LevelData = new LevelData[500];
        /// <summary>
        /// One upgrade tree per element at fixed slots; GetTowerUpgradeIndex, the constructor and
        /// every per-element getter use the same order: Ice 0, Fire 1, Lightning 2, Earth 3.
        /// </summary>
        public TowerUpgrades[] TowerUpgrades = new TowerUpgrades[4];

        #region Upgrades

        // Has upgrades
        public bool Unlocked_TowerUpgrades;

        // Unlocked towers
        public bool Unlocked_Lightning;
        public bool Unlocked_Earth;
        public bool Unlocked_Frostbolt;
        public bool Unlocked_LongBolt;
        public bool Unlocked_Charging;
        public bool Unlocked_Branching;
        public bool Unlocked_Splash;
        public bool Unlocked_Concussion;
        public bool Unlocked_FireBomb;
        public bool Unlocked_Rapid;

        // Unlocked crystals
        public bool Unlocked_Crystal;

        // Unlocked orbs
        public bool Unlocked_Power;

        // Unlocked supports
        public bool Unlocked_DamageSupport;
        public bool Unlocked_RangeSupport;
        public bool Unlocked_XPSupport;
        public bool Unlocked_GoldSupport;

        // Unlocked mines
        public bool Unlocked_DamageMine;
        public bool Unlocked_FreezeMine;
        public bool Unlocked_AcidMine;
        public bool Unlocked_StickyMine;

        /// <summary>
        /// Set from level 11's unlock state in the constructor, and switched on when level 10 is
        /// first cleared with stars.
        /// </summary>
        public bool Unlocked_Survival = false;

        // Global Upgrades
        public bool GoldBonus1;
        public bool GoldBonus2;
        public bool CrystalBonus1;
        public bool CrystalScavenger;
        public bool SupportDamageBonus1;
        public bool SupportRangeBonus1;
        public bool SupportXPBonus1;
        public bool SupportGoldBonus1;
        public bool DamageTrapUpgrade;
        public bool FreezeTrapUpgrade;
        public bool AcidTrapUpgrade;
        public bool StickyTrapUpgrade;
        public bool XPSupportSellBonus;
        public bool GoldMiningBonus1;
        public bool GoldMiningBonus2;
        public bool CrystalMiningBonus1;
        public bool CrystalMiningBonus2;
        public bool EnemyGoldBonus;
        public bool PowerOrbXPBonus;
        public bool PowerOrbPowerBonus;
        public bool PowerOrbPickupBonus;
        public bool RecycleTowers;
        public bool FreeFirstTrap;
        public bool ReducedSupportInflation;
        public bool TreasureMapGold;

        // Relics
        public bool ExplosiveFoundations;
        public bool FireballGate;
        public bool FreezeGate;
        #endregion Upgrades

        #region Tips
        public bool SeenGold = false;
        public bool SeenMap = false;
        public bool SeenRelic = false;
        public bool SeenPower = false;
        public bool SeenCrystal = false;
        public bool SeenDiamond = false;
        public bool CompletedUpgradeScreenTutorial = false;
        public bool SeenRelicUpgrades;
        public bool SeenRelicReminder1 = false;
        public bool SeenRelicReminder2 = false;
        public bool SeenRelicReminder3 = false;
        public bool SeenBuildWelcome = false;
        public bool SeenBuildIceCastle = false;

        // Enemy dex
        public bool SeenWeak1 = true;
        public bool SeenWeak2;
        public bool SeenFast1;
        public bool SeenFast2;
        public bool SeenFast3;
        public bool SeenFast4;
        public bool SeenNormal1;
        public bool SeenNormal2;
        public bool SeenNormal3;
        public bool SeenTough1;
        public bool SeenTough2;
        public bool SeenTough3;
        public bool SeenOgre1;
        public bool SeenSplitter1;
        public bool SeenSplitter2;
        public bool SeenSplitter3;
        public bool SeenSplitter4;
        public bool SeenArmored1;
        public bool SeenArmored2;
        public bool SeenArmored3;
        public bool SeenGhost1;
        public bool SeenGhost2;
        public bool SeenIceElemental;
        public bool SeenFireElemental;
        public bool SeenLightningElemental;
        public bool SeenEarthElemental;
        public bool SeenTaunt1;
        public bool SeenTaunt2;
        public bool SeenSpawner1;
        public bool SeenSpawner2;
        public bool SeenFinalBoss;
        public bool SeenDestroyer1;
        public bool SeenDestroyer2;
        public bool SeenDestroyer3;
        public bool SeenDestroyer4;

        public bool FinishedLevel15 = false;
        public bool FinishedLevel30 = false;
        public bool FinishedLevel45 = false;
        public bool FinishedLevel60 = false;
        public bool SeenStar1Tip = false;
        public bool SeenStar2Tip = false;
        public bool SeenStar3Tip = false;
        public int LastSurvivalIndex1;
        public int LastSurvivalIndex2;
        public int LastSurvivalIndex3;
        public int LastSurvivalIndex4;
        public int LastSurvivalEnemyIndex1;
        public int LastSurvivalEnemyIndex2;
        public int LastSurvivalEnemyIndex3;
        public int LastSurvivalEnemyIndex4;
        public int LastSurvivalEnemyIndex5;
        public int LastSurvivalEnemyIndex6;
        public int LastSurvivalEnemyIndex7;
        public int LastSurvivalEnemyIndex8;
        #endregion Tips

        #region Jeweller
        /// <summary>
        /// Jeweller counters start at 1 and 2 on a new save; nothing in this class changes them.
        /// </summary>
        public int JewellerAdWaitTimeCounter = 1;
        public int JewellerAdWaitTime = 2;
        #endregion


        /// <summary>
        /// Builds a new save: every level slot is allocated and numbered, level 1 is unlocked, and
        /// the four trees are created. Three independent test-mode switches may then add progress.
        /// The order matters because the survival unlock reads level 11 after the star loop has
        /// run.
        /// </summary>
        public PlayerSave()
        {
            // Every slot is allocated so later code can index LevelData on a fresh save without
            // null checks; LevelNumber is set equal to the slot index.
            for (int i = 0; i < LevelData.Length; i++)
            {
                LevelData[i] = new LevelData();
                LevelData[i].LevelNumber = i;
            }
            // Only level 1 starts open; slot 0 stays locked.
            LevelData[1].Unlocked = true;
            // The trees must be created in the Ice, Fire, Lightning, Earth order that the
            // index-based getters assume.
            TowerUpgrades[0] = new TowerUpgrades(Utils.SkillCategory.Ice);
            TowerUpgrades[1] = new TowerUpgrades(Utils.SkillCategory.Fire);
            TowerUpgrades[2] = new TowerUpgrades(Utils.SkillCategory.Lightning);
            TowerUpgrades[3] = new TowerUpgrades(Utils.SkillCategory.Earth);
            // Gives levels 1 through N three stars, the relic and the map, adds 3 stars and 1
            // relic to both totals per level, and unlocks the following level. With N = 5,
            // TotalStars and AvailableStars become 15, both relic counts become 5, and level 6 is
            // unlocked. N must stay at or below 498 so that t + 1 stays inside the array.
            if (Utils.TestMode && Utils.TestMode_3StarLevels > 0)
            {
                for (int t = 1; t <= Utils.TestMode_3StarLevels; t++)
                {
                    LevelData[t].Stars = 3;
                    LevelData[t].Relic = true;
                    LevelData[t].MapFound = true;
                    TotalStars += 3;
                    AvailableStars += 3;
                    TotalRelics++;
                    AvailableRelics++;
                    LevelData[t + 1].Unlocked = true;
                }
            }

            // Grants every tree flag except the third-tier XP, range, damage and cost flags, so
            // each tree's XP, range, damage and cost modifiers become 0.25, 0.25, 0.2 and 0.25. Of
            // the 25 indexed relic upgrades, FreeFirstTrap, ReducedSupportInflation and
            // TreasureMapGold stay false.
            if (Utils.TestMode && Utils.TestMode_StartWithAllUpgradesAndLevelUnlocks)
            {
                for (int i = 0; i < 4; i++)
                {
                    TowerUpgrades[i].XPBonus1 = true;
                    TowerUpgrades[i].XPBonus2 = true;
                    TowerUpgrades[i].RangeBonus1 = true;
                    TowerUpgrades[i].RangeBonus2 = true;

                    TowerUpgrades[i].DamageBonus1 = true;
                    TowerUpgrades[i].DamageBonus2 = true;

                    TowerUpgrades[i].CostBonus1 = true;
                    TowerUpgrades[i].CostBonus2 = true;

                    TowerUpgrades[i].AdvancedTower1 = true;
                    TowerUpgrades[i].AdvancedTower2 = true;

                    TowerUpgrades[i].StartingXPBonus = true;
                    TowerUpgrades[i].StackBonus = true;

                    TowerUpgrades[i].Special1 = true;
                    TowerUpgrades[i].Special2 = true;
                }
                GoldBonus1 = true;
                GoldBonus2 = true;
                CrystalBonus1 = true;
                CrystalScavenger = true;
                SupportDamageBonus1 = true;
                SupportRangeBonus1 = true;
                SupportXPBonus1 = true;
                SupportGoldBonus1 = true;
                DamageTrapUpgrade = true;
                FreezeTrapUpgrade = true;
                AcidTrapUpgrade = true;
                StickyTrapUpgrade = true;
                XPSupportSellBonus = true;
                GoldMiningBonus1 = true;
                GoldMiningBonus2 = true;
                CrystalMiningBonus1 = true;
                CrystalMiningBonus2 = true;
                EnemyGoldBonus = true;
                PowerOrbXPBonus = true;
                PowerOrbPowerBonus = true;
                PowerOrbPickupBonus = true;
                RecycleTowers = true;

                // Charges the granted upgrades to the spendable balances only. With
                // TestMode_3StarLevels at 60, the star loop adds 180 stars and 60 relics, so both
                // balances land at 0; with fewer levels they go below zero.
                AvailableStars -= 180;
                AvailableRelics -= 60;
            }
            // Runs after the star loop, so it is true only when that loop reached level 10 and
            // unlocked level 11, which needs N of at least 10.
            Unlocked_Survival = LevelData[11].Unlocked;
            // Comes last and touches only tips, enemy dex, tower, support and mine unlock flags
            // and the tutorial flag; levels, stars, relics and upgrades keep whatever the earlier
            // branches set.
            if (Utils.TestMode && Utils.TestMode_UnlockAll)
            {
                UnlockEverything();
            }
        }

        /// <summary>
        /// Keeps a two-deep history: calling with 4 and then 9 leaves LastLevelPlayed at 9 and
        /// SecondLastLevelPlayed at 4; repeating the same level makes both equal.
        /// </summary>
        public void UpdateLastLevelPlayer(int levelNumber)
        {
            SecondLastLevelPlayed = LastLevelPlayed;
            LastLevelPlayed = levelNumber;
        }

        /// <summary>
        /// Measures unbroken completion from level 1 by returning the level before the first slot
        /// that is null or has no stars. With stars on levels 1 to 3 and none on 4, it returns 3; a
        /// fresh save returns 0; stars on a later level past a gap are ignored. The final return
        /// gives 499 only when slots 1 to 499 all have stars.
        /// </summary>
        public int GetHighestLevelCompleted()
        {
            for (int i = 1; i < LevelData.Length; i++)
            {
                if (LevelData[i] == null || LevelData[i].Stars == 0)
                {
                    return i - 1;
                }
            }
            // Completed all levels.
            return LevelData.Length - 1;
        }

        /// <summary>
        /// Marks an enemy variant as seen and returns true only the first time a given type and
        /// level pair is reported, so callers can react once per variant. Already-seen variants,
        /// level numbers a type does not list, and types without a case all return false.
        /// </summary>
        public bool UpdateSeenEnemies(Utils.EnemyType type, int level)
        {
            switch (type)
            {
                case Utils.EnemyType.Weak:
                    if (level == 1 && SeenWeak1 == false)
                    {
                        SeenWeak1 = true;
                        return true;
                    }
                    else if (level == 2 && SeenWeak2 == false)
                    {
                        SeenWeak2 = true;
                        return true;
                    }
                    break;
                case Utils.EnemyType.Fast:
                    if (level == 1 && SeenFast1 == false)
                    {
                        SeenFast1 = true;
                        return true;
                    }
                    else if (level == 2 && SeenFast2 == false)
                    {
                        SeenFast2 = true;
                        return true;
                    }
                    else if (level == 3 && SeenFast3 == false)
                    {
                        SeenFast3 = true;
                        return true;
                    }
                    else if (level == 4 && SeenFast4 == false)
                    {
                        SeenFast4 = true;
                        return true;
                    }
                    break;
                case Utils.EnemyType.Normal:
                    if (level == 1 && SeenNormal1 == false)
                    {
                        SeenNormal1 = true;
                        return true;
                    }
                    else if (level == 2 && SeenNormal2 == false)
                    {
                        SeenNormal2 = true;
                        return true;
                    }
                    else if (level == 3 && SeenNormal3 == false)
                    {
                        SeenNormal3 = true;
                        return true;
                    }
                    break;
                case Utils.EnemyType.Tough:
                    if (level == 1 && SeenTough1 == false)
                    {
                        SeenTough1 = true;
                        return true;
                    }
                    else if (level == 2 && SeenTough2 == false)
                    {
                        SeenTough2 = true;
                        return true;
                    }
                    else if (level == 3 && SeenTough3 == false)
                    {
                        SeenTough3 = true;
                        return true;
                    }
                    break;
                case Utils.EnemyType.Ogre:
                    if (level == 1 && SeenOgre1 == false)
                    {
                        SeenOgre1 = true;
                        return true;
                    }
                    break;
                case Utils.EnemyType.Splitter:
                    if (level == 1 && SeenSplitter1 == false)
                    {
                        SeenSplitter1 = true;
                        return true;
                    }
                    else if (level == 2 && SeenSplitter2 == false)
                    {
                        SeenSplitter2 = true;
                        return true;
                    }
                    else if (level == 3 && SeenSplitter3 == false)
                    {
                        SeenSplitter3 = true;
                        return true;
                    }
                    else if (level == 4 && SeenSplitter4 == false)
                    {
                        SeenSplitter4 = true;
                        return true;
                    }
                    break;
                case Utils.EnemyType.Armored:
                    if (level == 1 && SeenArmored1 == false)
                    {
                        SeenArmored1 = true;
                        return true;
                    }
                    else if (level == 2 && SeenArmored2 == false)
                    {
                        SeenArmored2 = true;
                        return true;
                    }
                    else if (level == 3 && SeenArmored3 == false)
                    {
                        SeenArmored3 = true;
                        return true;
                    }
                    break;
                case Utils.EnemyType.Ghost:
                    if (level == 1 && SeenGhost1 == false)
                    {
                        SeenGhost1 = true;
                        return true;
                    }
                    else if (level == 2 && SeenGhost2 == false)
                    {
                        SeenGhost2 = true;
                        return true;
                    }
                    break;
                case Utils.EnemyType.IceElemental:
                    if (level == 1 && SeenIceElemental == false)
                    {
                        SeenIceElemental = true;
                        return true;
                    }
                    break;
                case Utils.EnemyType.FireElemental:
                    if (level == 1 && SeenFireElemental == false)
                    {
                        SeenFireElemental = true;
                        return true;
                    }
                    break;
                case Utils.EnemyType.LightningElemental:
                    if (level == 1 && SeenLightningElemental == false)
                    {
                        SeenLightningElemental = true;
                        return true;
                    }
                    break;
                case Utils.EnemyType.EarthElemental:
                    if (level == 1 && SeenEarthElemental == false)
                    {
                        SeenEarthElemental = true;
                        return true;
                    }
                    break;
                case Utils.EnemyType.Taunt:
                    if (level == 1 && SeenTaunt1 == false)
                    {
                        SeenTaunt1 = true;
                        return true;
                    }
                    else if (level == 2 && SeenTaunt2 == false)
                    {
                        SeenTaunt2 = true;
                        return true;
                    }
                    break;
                case Utils.EnemyType.Spawner:
                    // Only level 2 is recognised for spawners, and it marks both spawner flags at
                    // once, so reporting level 1 always returns false and leaves SeenSpawner1
                    // unchanged.
                    if (level == 2 && SeenSpawner2 == false)
                    {
                        SeenSpawner1 = true;
                        SeenSpawner2 = true;
                        return true;
                    }
                    break;
                case Utils.EnemyType.FinalBoss:
                    if (level == 1 && SeenFinalBoss == false)
                    {
                        SeenFinalBoss = true;
                        return true;
                    }
                    break;
                case Utils.EnemyType.Destroyer:
                    if (level == 1 && SeenDestroyer1 == false)
                    {
                        SeenDestroyer1 = true;
                        return true;
                    }
                    else if (level == 2 && SeenDestroyer2 == false)
                    {
                        SeenDestroyer2 = true;
                        return true;
                    }
                    else if (level == 3 && SeenDestroyer3 == false)
                    {
                        SeenDestroyer3 = true;
                        return true;
                    }
                    else if (level == 4 && SeenDestroyer4 == false)
                    {
                        SeenDestroyer4 = true;
                        return true;
                    }
                    break;
            }
            // Reached by every break and by any type with no case above.
            return false;
        }

        /// <summary>
        /// Records an abandoned level: it raises the quit counter, then logs the level's results
        /// with End State Restart or Quit, the stored attempt count, the quit count and the current
        /// wave from Utils.gameState. Attempts is read but not raised here, so it reflects whatever
        /// other code has stored.
        /// </summary>
        public void SaveNormalModeQuit(int levelNumber, int relicsCollected, int relicCount, bool restarted)
        {
            LevelData[levelNumber].Attempts_Quit++;
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("End State", restarted ? "Restart" : "Quit");
            parameters.Add("Attempts", LevelData[levelNumber].Attempts.ToString());
            parameters.Add("Attempts Quit", LevelData[levelNumber].Attempts_Quit.ToString());
            parameters.Add("Wave Quit", Utils.gameState.WaveNumber.ToString());
            Utils.LogEvent("Level Results " + Utils.ZeroPadInt(levelNumber, 3), parameters, false, true);
            // Each end-of-level path submits the running enemies-killed total from
            // Utils.playerData, so that leaderboard is refreshed even after a quit.
            Utils.socialUtils.SumbitLeaderboardScore(Utils.LeaderboardList["EnemiesKilled"], Utils.playerData._totalEnemiesKilled);
        }

        /// <summary>
        /// Records a lost level the same way as a quit, but uses the fail counter and a rank entry
        /// of zero stars.
        /// </summary>
        public void SaveNormalModeDefeat(int levelNumber, int relicsCollected, int relicCount)
        {
            LevelData[levelNumber].Attempts_Fail++;
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("End State", "Lost");
            // The rank key depends on relics: with none collected it logs Star Rank 0, otherwise a
            // combined value such as "0: 2/3" for 2 of 3 relics.
            if (relicsCollected == 0)
            {
                parameters.Add("Star Rank", "0");
            }
            else
            {
                parameters.Add("Star and Relic Rank", "0: " + relicsCollected + "/" + relicCount);
            }
            parameters.Add("Attempts", LevelData[levelNumber].Attempts.ToString());
            parameters.Add("Attempts Failed", LevelData[levelNumber].Attempts_Fail.ToString());
            parameters.Add("Wave Lost", Utils.gameState.WaveNumber.ToString());
            Utils.LogEvent("Level Results " + Utils.ZeroPadInt(levelNumber, 3), parameters, false, true);
            Utils.socialUtils.SumbitLeaderboardScore(Utils.LeaderboardList["EnemiesKilled"], Utils.playerData._totalEnemiesKilled);
        }

        /// <summary>
        /// Applies a won level to the save. It logs results first and snapshots the level's stars,
        /// relic and perfected state. It then raises stars, unlocks the next level, and records
        /// map, relic and perfection. Finally it logs which collection milestones changed in this
        /// win. The snapshots must be taken before the updates, or the change checks would never
        /// fire.
        /// </summary>
        public void SaveNormalModeVictory(int levelNumber, int stars, bool mapCollected, int relicsCollected, int relicCount)
        {
            LevelData[levelNumber].Attempts_Success++;
            // The counter reaches 1 only on the first win of this level, so the diamond totals are
            // logged once per level.
            if (LevelData[levelNumber].Attempts_Success == 1)
            {
                Dictionary<string, string> diamondParams = new Dictionary<string, string>();
                diamondParams.Add("Total Diamonds", Utils.playerData.Diamonds.ToString());
                diamondParams.Add("Spent Diamonds", Utils.playerData.DiamondsSpent.ToString());
                Utils.LogEvent("Level Finished - " + Utils.ZeroPadInt(levelNumber, 3), diamondParams, true, false);
            }
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // True when every relic on the level was collected; a level reporting 0 of 0 also
            // counts, so it sets the Relic flag on its first win.
            bool hadRelic = relicsCollected == relicCount;
            parameters.Add("End State", "Won");
            parameters.Add("Attempts", LevelData[levelNumber].Attempts.ToString());
            parameters.Add("Attempts Successful", LevelData[levelNumber].Attempts_Success.ToString());
            parameters.Add("Level Play Time", Utils.GetGroupedIntGameTime(Utils.gameState.GetTotalGameTime()).ToString());
            // Same key choice as a defeat: Star Rank 2 with no relics, or a value such as "2: 1/1"
            // when relics were picked up.
            if (relicsCollected == 0)
            {
                parameters.Add("Star Rank", stars.ToString());
            }
            else
            {
                parameters.Add("Star and Relic Rank", stars + ": " + relicsCollected + "/" + relicCount);
            }
            Utils.LogEvent("Level Results " + Utils.ZeroPadInt(levelNumber, 3), parameters, false, true);
            Dictionary<string, string> chapterParams = new Dictionary<string, string>();
            // These two checks compare against the stored stars and relic before the updates
            // below, so they report only a first 3-star result or a first relic.
            if (stars == 3 && LevelData[levelNumber].Stars != 3)
            {
                chapterParams.Add("Finished - 3 Stars", levelNumber.ToString());
            }
            if (hadRelic && !LevelData[levelNumber].Relic)
            {
                chapterParams.Add("Finished - Relic", levelNumber.ToString());
            }
            // Snapshots of the state before this win; stars3 means 3 stars and the relic together,
            // which is what the later Completed entry compares against.
            bool stars1 = LevelData[levelNumber].Stars > 0;
            bool stars3 = LevelData[levelNumber].Relic && LevelData[levelNumber].Stars == 3;
            bool perfected = LevelData[levelNumber].Perfected;
            // First-clear rewards fire only when the stored stars go from 0 to a positive value,
            // so replays never repeat them. Level 1 grants an achievement and level 10 opens
            // survival. Levels 15, 30, 45 and 60 set the next chapter's unlock flag, and those
            // plus level 72 grant a chapter achievement and log chapter play time; level 72 also
            // sets the survival reminder.
            if (stars > 0 && LevelData[levelNumber].Stars == 0)
            {
                if (levelNumber == 1)
                {
                    Utils.playerData.UnlockAchievement(PlayerData.AchievementKey.CompleteLevel_1);
                }
                else if (levelNumber == 10)
                {
                    Utils.UnlockSurvival = true;
                    Unlocked_Survival = true;
                }
                else if (levelNumber == 15)
                {
                    Utils.UnlockChapter2 = true;
                    Utils.playerData.UnlockAchievement(PlayerData.AchievementKey.CompleteChapter_1);
                    Utils.LogEvent("Campaign Play Time", "Total Play Time Chapter 1", Utils.GetTotalMinutesPlayed(true), false, true);
                }
                else if (levelNumber == 30)
                {
                    Utils.UnlockChapter3 = true;
                    Utils.playerData.UnlockAchievement(PlayerData.AchievementKey.CompleteChapter_2);
                    Utils.LogEvent("Campaign Play Time", "Total Play Time Chapter 2", Utils.GetTotalMinutesPlayed(true), false, true);
                }
                else if (levelNumber == 45)
                {
                    Utils.UnlockChapter4 = true;
                    Utils.playerData.UnlockAchievement(PlayerData.AchievementKey.CompleteChapter_3);
                    Utils.LogEvent("Campaign Play Time", "Total Play Time Chapter 3", Utils.GetTotalMinutesPlayed(true), false, true);
                }
                else if (levelNumber == 60)
                {
                    Utils.UnlockChapter5 = true;
                    Utils.playerData.UnlockAchievement(PlayerData.AchievementKey.CompleteChapter_4);
                    Utils.LogEvent("Campaign Play Time", "Total Play Time Chapter 4", Utils.GetTotalMinutesPlayed(true), false, true);
                }
                else if (levelNumber == 72)
                {
                    Utils.UnlockSurvivalReminder = true;
                    Utils.playerData.UnlockAchievement(PlayerData.AchievementKey.CompleteChapter_5);
                    Utils.LogEvent("Campaign Play Time", "Total Play Time Chapter 5", Utils.GetTotalMinutesPlayed(true), false, true);
                }
            }
            // Only an improvement counts, and only by its difference: a stored 1 star and a 3-star
            // win give diff 2, adding 2 to both totals. The achievement checks test whether the
            // total crosses 90, 180 or 216 before it is raised, so 88 plus 2 reaches 90 and
            // unlocks Stars_90. The else chain unlocks at most one of these per call.
            if (stars > LevelData[levelNumber].Stars)
            {
                int diff = stars - LevelData[levelNumber].Stars;
                LevelData[levelNumber].Stars = stars;
                if (TotalStars < 90 && TotalStars + diff >= 90)
                {
                    Utils.playerData.UnlockAchievement(PlayerData.AchievementKey.Stars_90);
                }
                else if (TotalStars < 180 && TotalStars + diff >= 180)
                {
                    Utils.playerData.UnlockAchievement(PlayerData.AchievementKey.Stars_180);
                }
                else if (TotalStars < 216 && TotalStars + diff >= 216)
                {
                    Utils.playerData.UnlockAchievement(PlayerData.AchievementKey.Stars_216);
                }
                TotalStars += diff;
                AvailableStars += diff;
            }
            // The next level opens on every win whatever the star result; the bounds check means a
            // win on level 499 opens nothing, and a missing slot is created before it is marked.
            if (levelNumber + 1 < LevelData.Length)
            {
                if (LevelData[levelNumber + 1] == null)
                {
                    LevelData[levelNumber + 1] = new LevelData();
                }
                LevelData[levelNumber + 1].Unlocked = true;
            }

            if (mapCollected && !LevelData[levelNumber].MapFound)
            {
                LevelData[levelNumber].MapFound = true;
            }
            // A relic is counted once per level; because TotalRelics rises by exactly one here,
            // each equality check against 1, 30, 60 and 72 fires when that count is reached.
            if (!LevelData[levelNumber].Relic && relicsCollected == relicCount)
            {
                LevelData[levelNumber].Relic = true;
                AvailableRelics++;
                TotalRelics++;
                if (TotalRelics == 1)
                {
                    Utils.playerData.UnlockAchievement(PlayerData.AchievementKey.Relic_1);
                }
                else if (TotalRelics == 30)
                {
                    Utils.playerData.UnlockAchievement(PlayerData.AchievementKey.Relic_30);
                }
                else if (TotalRelics == 60)
                {
                    Utils.playerData.UnlockAchievement(PlayerData.AchievementKey.Relic_60);
                }
                else if (TotalRelics == 72)
                {
                    Utils.playerData.UnlockAchievement(PlayerData.AchievementKey.Relic_72);
                }
            }

            // Perfected needs 3 stars and every relic in the same win.
            if (stars == 3 && relicsCollected == relicCount && !LevelData[levelNumber].Perfected)
            {
                LevelData[levelNumber].Perfected = true;
            }

            // Each entry fires only on a change from the snapshot. With 2 stars stored and no
            // relic, a win with 3 stars and all relics adds the 3 Stars, Relic, Completed and
            // Perfected entries but not Finished, since the level already had stars.
            if (!stars1 && LevelData[levelNumber].Stars > 0)
            {
                chapterParams.Add("Finished", levelNumber.ToString());
            }
            if (!stars3 && LevelData[levelNumber].Stars == 3 && LevelData[levelNumber].Relic)
            {
                chapterParams.Add("Completed", levelNumber.ToString());
            }
            if (!perfected && LevelData[levelNumber].Perfected)
            {
                chapterParams.Add("Perfected", levelNumber.ToString());
            }
            // Logged on every win, even when no milestone changed and the dictionary is empty.
            Utils.LogEvent("Level Progress - Collection", chapterParams, false, true);
            // Stores this win's star count and full-relic result in Utils for other code to read
            // after the level; these are this win's values, not the best ones kept on the level.
            Utils.lastResult_Stars = stars;
            Utils.lastResult_GotRelic = relicsCollected == relicCount;
            Utils.socialUtils.SumbitLeaderboardScore(Utils.LeaderboardList["EnemiesKilled"], Utils.playerData._totalEnemiesKilled);
            // The star and relic leaderboards receive the lifetime totals after this win's
            // increases.
            Utils.socialUtils.SumbitLeaderboardScore(Utils.LeaderboardList["StarsCollected"], TotalStars);
            Utils.socialUtils.SumbitLeaderboardScore(Utils.LeaderboardList["RelicsCollected"], TotalRelics);
        }

        /// <summary>
        /// Records the end of a survival run. With a game state, it sets the last score from that
        /// state's SurvivalScore, keeps running maxima of score and wave, submits scores and counts
        /// a finished run. Without one, it still logs the results event. The logged score comes
        /// from the score argument, not from the state.
        /// </summary>
        public void SaveSurvivalScore(int score, bool finished, bool playerQuit, GameState currentState)
        {
            if (currentState != null)
            {
                Utils.playerData.SurvivalLastScore = Convert.ToInt32(currentState.SurvivalScore);
                // Running maximum: with a best of 1200 and a last score of 1500, the best becomes
                // 1500; a lower last score leaves it unchanged.
                Utils.playerData.SurvivalHighestScore = (int)Utils.playerData.SurvivalHighestScore < Utils.playerData.SurvivalLastScore ? Utils.playerData.SurvivalLastScore : (int)Utils.playerData.SurvivalHighestScore;
                Utils.playerData.SurvivalHighestWave = Utils.playerData.SurvivalHighestWave < currentState.WaveNumber ? currentState.WaveNumber : Utils.playerData.SurvivalHighestWave;
                Utils.socialUtils.SumbitLeaderboardScore(Utils.LeaderboardList["SurvivalHighScore"], Utils.playerData.SurvivalLastScore);
                Utils.socialUtils.SumbitLeaderboardScore(Utils.LeaderboardList["EnemiesKilled"], Utils.playerData._totalEnemiesKilled);
                if (finished)
                {
                    SurvivalSuccess++;
                    // SurvivalSuccess reaches 1 only on the first finished run, so the diamond
                    // totals are logged once per save.
                    if (SurvivalSuccess == 1)
                    {
                        Dictionary<string, string> diamondParams = new Dictionary<string, string>();
                        diamondParams.Add("Total Diamonds", Utils.playerData.Diamonds.ToString());
                        diamondParams.Add("Spent Diamonds", Utils.playerData.DiamondsSpent.ToString());
                        Utils.LogEvent("Level Finished - Survival", diamondParams, true, false);
                    }
                }
            }
            Dictionary<string, string> parameters = new Dictionary<string, string>();

            // The key becomes "Score Quit" when the player quit, so quits and other endings are
            // reported under different keys.
            parameters.Add("Score" + (playerQuit ? " Quit" : string.Empty), Utils.GetGroupedIntScore(score).ToString());
            parameters.Add("Finished", finished.ToString());
            parameters.Add("Attempts", SurvivalAttempts.ToString());
            parameters.Add("Progress - Stars", TotalStars.ToString());
            parameters.Add("Progress - Relics", TotalRelics.ToString());
            parameters.Add("Progress - Level", GetHighestLevelCompleted().ToString());
            // Updates Utils' played time before GetTotalMinutesPlayed reads it; swapping the two
            // calls would log the value from before this update.
            Utils.UpdateSecondsPlayed();
            parameters.Add("Progress - Minutes", Utils.GetTotalMinutesPlayed(true));

            // Play time and wave come from Utils.gameState rather than the currentState argument;
            // play time is left out on a quit, and the wave is added only when the run was not
            // finished, as Wave Quit or Wave Lost.
            if (!playerQuit)
            {
                parameters.Add("Level Play Time", Utils.GetGroupedIntGameTime(Utils.gameState.GetTotalGameTime()).ToString());
            }
            if (!finished)
            {
                parameters.Add("Wave " + (playerQuit ? "Quit" : "Lost"), Utils.gameState.WaveNumber.ToString());
            }
            Utils.LogEvent("Survival Results 01", parameters, false, true);
        }

        /// <summary>
        /// Sums the tree's XP tiers as a fractional bonus of 0.1, 0.15 and 0.05, so no tiers give 0
        /// and all three give 0.3. The index is a tree slot from 0 to 3, and the public wrappers
        /// below fix it per element.
        /// </summary>
        private double GetXPModifier(int index)
        {
            return 0.0 + (TowerUpgrades[index].XPBonus1 ? 0.1 : 0) + (TowerUpgrades[index].XPBonus2 ? 0.15 : 0) + (TowerUpgrades[index].XPBonus3 ? 0.05 : 0);
        }

        public double GetIceXPModifier()
        {
            return GetXPModifier(0);
        }

        public double GetFireXPModifier()
        {
            return GetXPModifier(1);
        }

        public double GetLightningXPModifier()
        {
            return GetXPModifier(2);
        }

        public double GetEarthXPModifier()
        {
            return GetXPModifier(3);
        }

        /// <summary>
        /// Same tier pattern for range, computed as float: 0.1, 0.15 and 0.1, up to 0.35 with all
        /// three.
        /// </summary>
        private float GetRangeModifier(int index)
        {
            return 0.0f + (TowerUpgrades[index].RangeBonus1 ? 0.1f : 0.0f) + (TowerUpgrades[index].RangeBonus2 ? 0.15f : 0.0f) + (TowerUpgrades[index].RangeBonus3 ? 0.1f : 0.0f);
        }

        public float GetIceRangeModifier()
        {
            return GetRangeModifier(0);
        }

        public float GetFireRangeModifier()
        {
            return GetRangeModifier(1);
        }

        public float GetLightningRangeModifier()
        {
            return GetRangeModifier(2);
        }

        public float GetEarthRangeModifier()
        {
            return GetRangeModifier(3);
        }

        /// <summary>
        /// Each damage tier adds 0.1, so all three give about 0.3 in double arithmetic.
        /// </summary>
        private double GetDamageModifier(int index)
        {
            return 0.0 + (TowerUpgrades[index].DamageBonus1 ? 0.1 : 0) + (TowerUpgrades[index].DamageBonus2 ? 0.1 : 0) + (TowerUpgrades[index].DamageBonus3 ? 0.1 : 0);
        }

        public double GetIceDamageModifier()
        {
            return GetDamageModifier(0);
        }

        public double GetFireDamageModifier()
        {
            return GetDamageModifier(1);
        }

        public double GetLightningDamageModifier()
        {
            return GetDamageModifier(2);
        }

        public double GetEarthDamageModifier()
        {
            return GetDamageModifier(3);
        }

        /// <summary>
        /// Cost tiers add 0.1, 0.15 and 0.05, up to 0.3; the value is a fraction, and how it
        /// changes a price is left to the caller.
        /// </summary>
        private double GetCostModifier(int index)
        {
            return 0.0 + (TowerUpgrades[index].CostBonus1 ? 0.1 : 0) + (TowerUpgrades[index].CostBonus2 ? 0.15 : 0) + (TowerUpgrades[index].CostBonus3 ? 0.05 : 0);
        }

        public double GetIceCostModifier()
        {
            return GetCostModifier(0);
        }

        public double GetFireCostModifier()
        {
            return GetCostModifier(1);
        }

        public double GetLightningCostModifier()
        {
            return GetCostModifier(2);
        }

        public double GetEarthCostModifier()
        {
            return GetCostModifier(3);
        }

        /// <summary>
        /// True only for a base tower type whose element built counter in Utils.gameState equals
        /// exactly 1 and whose tree owns StartingXPBonus; at any other count, or for advanced tower
        /// types, it returns false.
        /// </summary>
        public bool GiveStartingXP(Utils.TowerType type)
        {
            if (type == Utils.TowerType.IceBolt && Utils.gameState.iceBuilt == 1 && TowerUpgrades[0].StartingXPBonus)
            {
                return true;
            }
            if (type == Utils.TowerType.Fire && Utils.gameState.fireBuilt == 1 && TowerUpgrades[1].StartingXPBonus)
            {
                return true;
            }
            if (type == Utils.TowerType.Lightning && Utils.gameState.lightningBuilt == 1 && TowerUpgrades[2].StartingXPBonus)
            {
                return true;
            }
            if (type == Utils.TowerType.Earth && Utils.gameState.earthBuilt == 1 && TowerUpgrades[3].StartingXPBonus)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each element's two advanced towers map to its tree's AdvancedTower1 and AdvancedTower2:
        /// FrostBolt and LongBolt to Ice, Rapid and FireBomb to Fire, Branching and Charging to
        /// Lightning, Splash and Concussion to Earth. Any other type returns false.
        /// </summary>
        public bool HasAdvancedUpgrade(Utils.TowerType type)
        {
            switch (type) {
                case Utils.TowerType.FrostBolt:
                    return TowerUpgrades[0].AdvancedTower1;
                case Utils.TowerType.LongBolt:
                    return TowerUpgrades[0].AdvancedTower2;
                case Utils.TowerType.Rapid:
                    return TowerUpgrades[1].AdvancedTower1;
                case Utils.TowerType.FireBomb:
                    return TowerUpgrades[1].AdvancedTower2;
                case Utils.TowerType.Branching:
                    return TowerUpgrades[2].AdvancedTower1;
                case Utils.TowerType.Charging:
                    return TowerUpgrades[2].AdvancedTower2;
                case Utils.TowerType.Splash:
                    return TowerUpgrades[3].AdvancedTower1;
                case Utils.TowerType.Concussion:
                    return TowerUpgrades[3].AdvancedTower2;
            }
            return false;
        }

        /// <summary>
        /// Reads the tree's StackBonus flag; the four wrappers below fix the slot per element.
        /// </summary>
        private bool HasStackingUpgrade(int index)
        {
            return TowerUpgrades[index].StackBonus;
        }

        public bool HasIceStackingUpgrade()
        {
            return HasStackingUpgrade(0);
        }

        public bool HasFireStackingUpgrade()
        {
            return HasStackingUpgrade(1);
        }

        public bool HasLightningStackingUpgrade()
        {
            return HasStackingUpgrade(2);
        }

        public bool HasEarthStackingUpgrade()
        {
            return HasStackingUpgrade(3);
        }

        /// <summary>
        /// The ultimate upgrade is the tree's Special2 flag; Special1 is not consulted here.
        /// </summary>
        private bool HasUltimateUpgrade(int index)
        {
            return TowerUpgrades[index].Special2;
        }

        public bool HasUltimateIceUpgrade()
        {
            return HasUltimateUpgrade(0);
        }

        public bool HasUltimateFireUpgrade()
        {
            return HasUltimateUpgrade(1);
        }

        public bool HasUltimateLightningUpgrade()
        {
            return HasUltimateUpgrade(2);
        }

        public bool HasUltimateEarthUpgrade()
        {
            return HasUltimateUpgrade(3);
        }

        /// <summary>
        /// Returns only the extra amount, not base plus extra: 20% and 30% of the base for the two
        /// tiers, summed and then truncated toward zero. A base of 7 with both tiers gives 1.4 +
        /// 2.1 = 3.5, so 3; a base of 4 with only the first gives 0.8, so 0.
        /// </summary>
        public int GetExtraCrystalMined(int baseAmount)
        {
            return (int) ((CrystalMiningBonus1 ? 0.2 * baseAmount : 0.0) + (CrystalMiningBonus2 ? 0.3 * baseAmount : 0.0));
        }

        /// <summary>
        /// Same two-tier rule of 20% and 30% for gold, truncated after summing.
        /// </summary>
        public int GetExtraGoldMined(int baseAmount)
        {
            return (int) ((GoldMiningBonus1 ? 0.2 * baseAmount : 0.0) + (GoldMiningBonus2 ? 0.3 * baseAmount : 0.0));
        }

        /// <summary>
        /// Unlike the tower modifiers this is a multiplier, 1.1 with the upgrade and 1.0 without,
        /// so callers can multiply by it unconditionally.
        /// </summary>
        public double GetEnemyGoldModifier()
        {
            return EnemyGoldBonus ? 1.1 : 1.0;
        }

        /// <summary>
        /// The support getters return the whole bonus, base or upgraded: damage and range go from
        /// 0.3 to 0.5, XP from 0.5 to 0.75, and gold from 0.2 to 0.3.
        /// </summary>
        public double GetSupportDamageBonus()
        {
            return SupportDamageBonus1 ? 0.5 : 0.3;
        }

        public double GetSupportRangeBonus()
        {
            return SupportRangeBonus1 ? 0.5 : 0.3;
        }

        public double GetSupportXPBonus()
        {
            return SupportXPBonus1 ? 0.75 : 0.5;
        }

        public double GetSupportGoldBonus()
        {
            return SupportGoldBonus1 ? 0.3 : 0.2;
        }

        /// <summary>
        /// Mine values are absolute amounts, 300 damage or 400 when upgraded; the freeze duration
        /// below goes from 15 to 20.
        /// </summary>
        public double GetDamageMineDamage()
        {
            return DamageTrapUpgrade ? 400 : 300;
        }

        public double GetFreezeMineDuration()
        {
            return FreezeTrapUpgrade ? 20 : 15;
        }

        public double GetStickySlowdownAmount()
        {
            return StickyTrapUpgrade ? 0.35 : 0.35;
        }

        /// <summary>
        /// Both power orb multipliers depend on PowerOrbPowerBonus: damage goes from 1.15 to 1.3
        /// and speed from 1.3 to 1.6.
        /// </summary>
        public float GetPowerOrbDamageBonus()
        {
            return PowerOrbPowerBonus ? 1.3f : 1.15f;
        }

        public float GetPowerOrbSpeedBonus()
        {
            return PowerOrbPowerBonus ? 1.6f : 1.3f;
        }

        /// <summary>
        /// Maps the four elemental categories to their tree slot and returns -1 for any other
        /// category, such as Relic.
        /// </summary>
        public int GetTowerUpgradeIndex(Utils.SkillCategory category)
        {
            switch (category) {
                case Utils.SkillCategory.Ice:
                    return 0;
                case Utils.SkillCategory.Fire:
                    return 1;
                case Utils.SkillCategory.Lightning:
                    return 2;
                case Utils.SkillCategory.Earth:
                    return 3;
            }
            return -1;
        }

        public int GetTotalPointsInTowerTree(Utils.SkillCategory category)
        {
            // The category must be one of the four elements; a -1 from the lookup would index the
            // array out of range and throw.
            int index = GetTowerUpgradeIndex(category);
            int chosen = 0;
            // Counts owned skills by asking the tree about each position below its SkillCount; the
            // result is the number of true flags, 0 when none are taken.
            for (int i = 0; i < TowerUpgrades[index].SkillCount; i++)
            {
                if (TowerUpgrades[index].GetByIndex(i))
                {
                    chosen++;
                }
            }
            return chosen;
        }

        /// <summary>
        /// Builds a fresh definition for each relic upgrade index from 0 to 24 and returns null for
        /// any other index. Index n here must describe the same upgrade that GetRelicUpgradeByIndex
        /// and SetRelicUpgradeByIndex use at n: for example, 15 pairs the RecycleRubble entry with
        /// the RecycleTowers flag, and 21 pairs the PowerOrbBonus entry with PowerOrbPowerBonus.
        /// </summary>
        public SkillDefinition GetRelicUpgradeDefinitionByIndex(int index)
        {
            switch (index)
            {
                case 0:
                    return new SkillDefinition(index, Utils.SkillCategory.Relic, 1, -1, -1, "Upgrade/Relic_GoldBonus1", "IconName");
                case 1:
                    return new SkillDefinition(index, Utils.SkillCategory.Relic, 2, 0, -1, "Upgrade/Relic_DamageTrapUpgrade", "IconName");
                case 2:
                    return new SkillDefinition(index, Utils.SkillCategory.Relic, 2, 1, -1, "Upgrade/Relic_FreezeTrapUpgrade", "IconName");
                case 3:
                    return new SkillDefinition(index, Utils.SkillCategory.Relic, 3, 0, -1, "Upgrade/Relic_SupportRangeBonus1", "IconName");
                case 4:
                    return new SkillDefinition(index, Utils.SkillCategory.Relic, 3, 3, -1, "Upgrade/Relic_SupportXPBonus1", "IconName");
                case 5:
                    return new SkillDefinition(index, Utils.SkillCategory.Relic, 2, 2, 4, "Upgrade/Relic_GoldBonus2", "IconName");
                case 6:
                    return new SkillDefinition(index, Utils.SkillCategory.Relic, 3, 5, -1, "Upgrade/Relic_GoldMiningBonus1", "IconName");
                case 7:
                    return new SkillDefinition(index, Utils.SkillCategory.Relic, 2, 6, -1, "Upgrade/Relic_StickyTrapUpgrade", "IconName");
                case 8:
                    return new SkillDefinition(index, Utils.SkillCategory.Relic, 3, 5, -1, "Upgrade/Relic_CrystalMiningBonus1", "IconName");
                case 9:
                    return new SkillDefinition(index, Utils.SkillCategory.Relic, 3, 8, -1, "Upgrade/Relic_SupportDamageBonus1", "IconName");
                case 10:
                    return new SkillDefinition(index, Utils.SkillCategory.Relic, 2, 7, 9, "Upgrade/Relic_CrystalBonus1", "IconName");
                case 11:
                    return new SkillDefinition(index, Utils.SkillCategory.Relic, 2, 10, -1, "Upgrade/Relic_AcidTrapUpgrade", "IconName");
                case 12:
                    return new SkillDefinition(index, Utils.SkillCategory.Relic, 4, 11, -1, "Upgrade/Relic_GoldMiningBonus2", "IconName");
                case 13:
                    return new SkillDefinition(index, Utils.SkillCategory.Relic, 3, 10, -1, "Upgrade/Relic_SupportGoldBonus1", "IconName");
                case 14:
                    return new SkillDefinition(index, Utils.SkillCategory.Relic, 4, 13, -1, "Upgrade/Relic_CrystalMiningBonus2", "IconName");
                case 15:
                    return new SkillDefinition(index, Utils.SkillCategory.Relic, 5, 12, 14, "Upgrade/Relic_RecycleRubble", "IconName");
                case 16:
                    return new SkillDefinition(index, Utils.SkillCategory.Relic, 3, 0, -1, "Upgrade/Relic_XPSupportSellBonus", "IconName");
                case 17:
                    return new SkillDefinition(index, Utils.SkillCategory.Relic, 2, 0, -1, "Upgrade/Relic_PowerOrbXPBonus", "IconName");
                case 18:
                    return new SkillDefinition(index, Utils.SkillCategory.Relic, 2, 5, -1, "Upgrade/Relic_CrystalScavenger", "IconName");
                case 19:
                    return new SkillDefinition(index, Utils.SkillCategory.Relic, 3, 5, -1, "Upgrade/Relic_PowerOrbPickupBonus", "IconName");
                case 20:
                    return new SkillDefinition(index, Utils.SkillCategory.Relic, 4, 10, -1, "Upgrade/Relic_EnemyGoldBonus", "IconName");
                case 21:
                    return new SkillDefinition(index, Utils.SkillCategory.Relic, 2, 10, -1, "Upgrade/Relic_PowerOrbBonus", "IconName");
                case 22:
                    return new SkillDefinition(index, Utils.SkillCategory.Relic, 3, 15, -1, "Upgrade/Relic_FreeFirstTrap", "IconName");
                case 23:
                    return new SkillDefinition(index, Utils.SkillCategory.Relic, 5, 15, -1, "Upgrade/Relic_ReducedSupportInflation", "IconName");
                case 24:
                    return new SkillDefinition(index, Utils.SkillCategory.Relic, 4, 22, 23, "Upgrade/Relic_TreasureMapGold", "IconName");
            }
            return null;
        }

        /// <summary>
        /// Reads the flag for a relic upgrade index; indices outside 0 to 24 return false, so they
        /// look unowned.
        /// </summary>
        public bool GetRelicUpgradeByIndex(int index)
        {
            switch (index)
            {
                case 0:
                    return GoldBonus1;
                case 1:
                    return DamageTrapUpgrade;
                case 2:
                    return FreezeTrapUpgrade;
                case 3:
                    return SupportRangeBonus1;
                case 4:
                    return SupportXPBonus1;
                case 5:
                    return GoldBonus2;
                case 6:
                    return GoldMiningBonus1;
                case 7:
                    return StickyTrapUpgrade;
                case 8:
                    return CrystalMiningBonus1;
                case 9:
                    return SupportDamageBonus1;
                case 10:
                    return CrystalBonus1;
                case 11:
                    return AcidTrapUpgrade;
                case 12:
                    return GoldMiningBonus2;
                case 13:
                    return SupportGoldBonus1;
                case 14:
                    return CrystalMiningBonus2;
                case 15:
                    return RecycleTowers;
                case 16:
                    return XPSupportSellBonus;
                case 17:
                    return PowerOrbXPBonus;
                case 18:
                    return CrystalScavenger;
                case 19:
                    return PowerOrbPickupBonus;
                case 20:
                    return EnemyGoldBonus;
                case 21:
                    return PowerOrbPowerBonus;
                case 22:
                    return FreeFirstTrap;
                case 23:
                    return ReducedSupportInflation;
                case 24:
                    return TreasureMapGold;

            }
            return false;
        }

        /// <summary>
        /// Writes the flag at a relic upgrade index; indices outside 0 to 24 change nothing and
        /// raise no error.
        /// </summary>
        public void SetRelicUpgradeByIndex(int index, bool value)
        {
            switch(index)
            {
                case 0: GoldBonus1 = value; break;
                case 1: DamageTrapUpgrade = value; break;
                case 2: FreezeTrapUpgrade = value; break;
                case 3: SupportRangeBonus1 = value; break;
                case 4: SupportXPBonus1 = value; break;
                case 5: GoldBonus2 = value; break;
                case 6: GoldMiningBonus1 = value; break;
                case 7: StickyTrapUpgrade = value; break;
                case 8: CrystalMiningBonus1 = value; break;
                case 9: SupportDamageBonus1 = value; break;
                case 10: CrystalBonus1 = value; break;
                case 11: AcidTrapUpgrade = value; break;
                case 12: GoldMiningBonus2 = value; break;
                case 13: SupportGoldBonus1 = value; break;
                case 14: CrystalMiningBonus2 = value; break;
                case 15: RecycleTowers = value; break;
                case 16: XPSupportSellBonus = value; break;
                case 17: PowerOrbXPBonus = value; break;
                case 18: CrystalScavenger = value; break;
                case 19: PowerOrbPickupBonus = value; break;
                case 20: EnemyGoldBonus = value; break;
                case 21: PowerOrbPowerBonus = value; break;
                case 22: FreeFirstTrap = value; break;
                case 23: ReducedSupportInflation = value; break;
                case 24: TreasureMapGold = value; break;
            }
        }

        /// <summary>
        /// Called only from the constructor's test-mode branch. It opens the basic tips, the enemy
        /// dex, tower, support and mine unlocks, and the upgrade tutorial. Unlocked_Power,
        /// Unlocked_Survival, SeenRelicUpgrades, the relic reminders, the build tips, levels, stars
        /// and upgrades are left as they were.
        /// </summary>
        private void UnlockEverything()
        {
            SeenGold = true;
            SeenMap = true;
            SeenRelic = true;
            SeenPower = true;
            SeenCrystal = true;
            SeenDiamond = true;
            Unlocked_Crystal = true;
            Unlocked_TowerUpgrades = true;
            Unlocked_LongBolt = true;
            Unlocked_Frostbolt = true;
            Unlocked_Rapid = true;
            Unlocked_FireBomb = true;
            Unlocked_Lightning = true;
            Unlocked_Branching = true;
            Unlocked_Charging = true;
            Unlocked_Earth = true;
            Unlocked_Splash = true;
            Unlocked_Concussion = true;
            Unlocked_RangeSupport = true;
            Unlocked_DamageSupport = true;
            Unlocked_XPSupport = true;
            Unlocked_GoldSupport = true;
            Unlocked_DamageMine = true;
            Unlocked_FreezeMine = true;
            Unlocked_AcidMine = true;
            Unlocked_StickyMine = true;
            SeenWeak1 = true;
            SeenWeak2 = true;
            SeenFast1 = true;
            SeenFast2 = true;
            SeenFast3 = true;
            SeenFast4 = true;
            SeenNormal1 = true;
            SeenNormal2 = true;
            SeenNormal3 = true;
            SeenTough1 = true;
            SeenTough2 = true;
            SeenTough3 = true;
            SeenOgre1 = true;
            SeenSplitter1 = true;
            SeenSplitter2 = true;
            SeenSplitter3 = true;
            SeenSplitter4 = true;
            SeenArmored1 = true;
            SeenArmored2 = true;
            SeenArmored3 = true;
            SeenGhost1 = true;
            SeenGhost2 = true;
            SeenIceElemental = true;
            SeenFireElemental = true;
            SeenLightningElemental = true;
            SeenEarthElemental = true;
            SeenTaunt1 = true;
            SeenTaunt2 = true;
            SeenSpawner1 = true;
            SeenSpawner2 = true;
            SeenFinalBoss = true;
            SeenDestroyer1 = true;
            SeenDestroyer2 = true;
            SeenDestroyer3 = true;
            SeenDestroyer4 = true;
            CompletedUpgradeScreenTutorial = true;
        }
    }
}

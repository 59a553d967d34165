/*
 * Holds one player's saved state, which is marked serializable: settings, counters, special-offer
 * and news bookkeeping, values kept in anti-cheat obscured types, and a map of achievement unlocks
 * keyed by the name of each AchievementKey entry. Gameplay code reports progress through the Add
 * and Increment methods. Each one checks whether the new total reaches a threshold and, if so,
 * calls UnlockAchievement. UnlockAchievement needs a matching definition from Utils. It records
 * the unlock once, logs it, then either forwards it to the social hub or raises
 * AchievementUnlocked, and saves. PushAllAchievements sends every recorded unlock to the social
 * hub again.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Dig.Common
{
    [Serializable]
    public class PlayerData
    {
        public int PrefferedCastle;
        public int TimesLoaded;
        public int GamesWon;
        public int GamesLost;
        public int SecondsPlayed;
        public bool RequestedReviewOnce;

        //= Survival
        public int SurvivalLastScore;
        public int SurvivalHighestWave;

        //= Counters
        public int VideoAdsWatched;
        public int VideoAdsIgnored;
        public int DiamondsSpent;
        public int PurchaseNumber;

        //= Special Offers
        public double BaseTotalSpend;
        public double BaseSpendLevel;
        public bool SeenSpecialOffer1;
        public bool SeenSpecialOffer2;
        public int SpecialOfferShowCounter;

        //= Achievement totals
        public double _totalGoldMined;
        /// <summary>
        /// These totals are public but should change only through the Add and Increment methods
        /// below, because writing them directly skips the achievement threshold checks.
        /// </summary>
        public double _totalCrystalMined;
        public double _totalPowerCrystalMined;
        public double _totalDiamondsMined;
        public int _totalIceTowersBuilt;
        public int _totalFireTowersBuilt;
        public int _totalLightningTowersBuilt;
        public int _totalEarthTowersBuilt;
        public int _totalSupportBuilt;
        public int _totalTrapsBuilt;
        public int _totalEnemiesKilled;

        //= Secure data
        public ObscuredInt Diamonds = 0;
        public ObscuredInt SurvivalHighestScore = 0;
        public ObscuredString UsedSafeCodes = string.Empty;
        public ObscuredString IAPsHandled = string.Empty;
        public ObscuredString IAPQueue = string.Empty;
        public ObscuredString IAPCache = string.Empty;

        //= Settings
        public bool PlayMusic = true;
        public bool PlaySounds = true;
        public bool PlayVibrations = true;
        public bool PlayGraphicEffects = true;
        public bool HighQualityEffects = true;
        public bool OfferVideoAds = true;
        public bool TwoTapBuildMenu = true;
        public bool UseDigMode = true;
        public bool AutoGameHubLogin = true;
        public bool ShowJewellerInGame = true;
        public bool ShowRemoveAdsInGame = true;
        public bool RequestReview = true;

        /// <summary>
        /// DateTime.MinValue is earlier than any real date, so this starts out as already passed in
        /// any comparison with the current time.
        /// </summary>
        public DateTime RequestReviewDate = DateTime.MinValue;

        //= IAP
        public string licenseID = string.Empty;

        //= Language
        public string DefaultLanguage = string.Empty;

        //= Special Offers
        public DateTime ShowSpecialOfferRefreshDate = new DateTime(2015, 1, 1);
        /// <summary>
        /// Both special-offer dates default to a fixed past date rather than MinValue, so before
        /// first use they also compare as already passed.
        /// </summary>
        public DateTime DontAllowSpecialOfferBeforeThisDate = new DateTime(2015, 1, 1);

        //= News
        public int NewsCollectionID = -1;
        public bool AllowNewsPopup = true;
        /// <summary>
        /// Both last-displayed news markers start at -1, the same starting value as
        /// NewsCollectionID.
        /// </summary>
        public int LastNewsItemDisplayed1 = -1;
        public int LastNewsItemDisplayed2 = -1;

        /// <summary>
        /// Unlocks are stored by each entry's ToString name, not its numeric value. Renaming an
        /// entry therefore orphans saved unlocks under the old name, while reordering or appending
        /// entries has no effect on stored data.
        /// </summary>
        public enum AchievementKey
        {
            CompleteLevel_1,
            CompleteChapter_1,
            CompleteChapter_2,
            CompleteChapter_3,
            CompleteChapter_4,
            Stars_90,
            Stars_180,
            Relic_1,
            Relic_30,
            Relic_60,
            BuildTower_100,
            BuildTower_1000,
            BuildSupport_50,
            BuildSupport_500,
            BuildTrap_25,
            BuildTrap_250,
            BuildIceTowers_500,
            BuildFireTowers_500,
            BuildLightningTowers_500,
            BuildEarthTowers_500,
            Gold_10000,
            Gold_100000,
            Crystal_5000,
            Crystal_50000,
            Diamond_1000,
            Diamond_10000,
            Power_20,
            Power_200,
            EnemiesKilled_5000,
            EnemiesKilled_50000,
            Survival_10,
            Survival_20,
            MaxTowerUpgrade_1,
            MaxTowerUpgrade_8,
            TowerFullySupported,
            SupportFullyUtilised,
            FullPotential,
            MaxHitDamage,
            FrozenStickyStun,
            FireballKills_30,
            TrapExplosion_12,
            SplashDamageKills_10,
            DiamondSpender_1500,
            DiamondSpender_15000,
            CompleteChapter_5,
            Stars_216,
            Relic_72
        }

        //= Achievements
        public SerializableDictionary<string, bool> AchievementUnlocks = new SerializableDictionary<string, bool>();

        public PlayerData()
        {
            // Random.Next has an exclusive upper bound, so the ID is an eight-digit number from
            // 10000001 to 99999999, stored as a string.
            licenseID = new System.Random().Next(10000001, 100000000).ToString();
        }

        /// <summary>
        /// The event is raised only for unlocks that are not sent to the social hub, and its sender
        /// argument is always null.
        /// </summary>
        public event AchievementUnlockedEventHandler AchievementUnlocked;
        public delegate void AchievementUnlockedEventHandler(object sender, AchievementUnlockedEventArgs e);

        /// <summary>
        /// The threshold check uses the total before adding, so each threshold is unlocked on the
        /// call that crosses it. For example, 9,500 plus 700 passes the first test (9,500 &lt;
        /// 10,000 and 10,200 &gt;= 10,000) and unlocks Gold_10000.
        /// </summary>
        public void AddTotalGoldMined(double amount)
        {
            //1. 10,000
            if (_totalGoldMined < 10000 && _totalGoldMined + amount >= 10000)
                UnlockAchievement(AchievementKey.Gold_10000);
            //2. 100,000
            else if (_totalGoldMined < 100000 && _totalGoldMined + amount >= 100000)
                UnlockAchievement(AchievementKey.Gold_100000);

            _totalGoldMined += amount;
        }

        /// <summary>
        /// Same crossing pattern as gold, at 5,000 and 50,000. For example, 4,990 plus 20 gives
        /// 5,010 and unlocks Crystal_5000.
        /// </summary>
        public void AddTotalCrystalMined(double amount)
        {
            //1. 5,000
            if (_totalCrystalMined < 5000 && _totalCrystalMined + amount >= 5000)
                UnlockAchievement(AchievementKey.Crystal_5000);
            //2. 50,000
            else if (_totalCrystalMined < 50000 && _totalCrystalMined + amount >= 50000)
                UnlockAchievement(AchievementKey.Crystal_50000);

            _totalCrystalMined += amount;
        }

        /// <summary>
        /// Same crossing pattern at 20 and 200. Amounts are doubles, so 19.5 plus 0.5 reaches
        /// exactly 20 and unlocks Power_20.
        /// </summary>
        public void AddTotalPowerCrystalMined(double amount)
        {
            //1. 20
            if (_totalPowerCrystalMined < 20 && _totalPowerCrystalMined + amount >= 20)
                UnlockAchievement(AchievementKey.Power_20);
            //2. 200
            else if (_totalPowerCrystalMined < 200 && _totalPowerCrystalMined + amount >= 200)
                UnlockAchievement(AchievementKey.Power_200);

            _totalPowerCrystalMined += amount;
        }

        /// <summary>
        /// Same crossing pattern at 1,000 and 10,000, applied to the lifetime diamonds-mined total
        /// rather than the Diamonds balance.
        /// </summary>
        public void AddTotalDiamondsMined(double amount)
        {
            //1. 1,000
            if (_totalDiamondsMined < 1000 && _totalDiamondsMined + amount >= 1000)
                UnlockAchievement(AchievementKey.Diamond_1000);
            //2. 10,000
            else if (_totalDiamondsMined < 10000 && _totalDiamondsMined + amount >= 10000)
                UnlockAchievement(AchievementKey.Diamond_10000);

            _totalDiamondsMined += amount;
        }

        /// <summary>
        /// Counts only the four base tower types. Support and trap totals are kept separately and
        /// are not included.
        /// </summary>
        public int GetTotalTowersBuilt()
        {
            return _totalIceTowersBuilt + _totalFireTowersBuilt + _totalLightningTowersBuilt + _totalEarthTowersBuilt;
        }

        public void IncrementTowersBuilt(Utils.TowerType type)
        {
            // Only the four base types get past this check. Any other tower type leaves every
            // counter unchanged.
            if (type == Utils.TowerType.IceBolt
                || type == Utils.TowerType.Fire
                || type == Utils.TowerType.Lightning
                || type == Utils.TowerType.Earth)
            {
                //= Lifetime
                int total = GetTotalTowersBuilt();
                // Adding one crosses a threshold only when the total is exactly 99 or exactly 999.
                // For example, a total of 99 passes 99 < 100 and 100 >= 100, so BuildTower_100
                // unlocks.
                if (total < 100 && total + 1 >= 100)
                    UnlockAchievement(AchievementKey.BuildTower_100);
                else if (total < 1000 && total + 1 >= 1000)
                    UnlockAchievement(AchievementKey.BuildTower_1000);

                switch (type)
                {
                    //= Unlockable
                    case Utils.TowerType.Branching:
                    case Utils.TowerType.Charging:
                        break;

                    //= Base
                    case Utils.TowerType.IceBolt:
                        // This test stays true for every build from the 500th onward, so
                        // UnlockAchievement is called again each time. Repeat calls change
                        // nothing, because the stored entry is already true.
                        if (_totalIceTowersBuilt + 1 >= 500)
                            UnlockAchievement(AchievementKey.BuildIceTowers_500);
                        _totalIceTowersBuilt++;
                        break;
                    case Utils.TowerType.Fire:
                        if (_totalFireTowersBuilt + 1 >= 500)
                            UnlockAchievement(AchievementKey.BuildFireTowers_500);
                        _totalFireTowersBuilt++;
                        break;
                    case Utils.TowerType.Lightning:
                        if (_totalLightningTowersBuilt + 1 >= 500)
                            UnlockAchievement(AchievementKey.BuildLightningTowers_500);
                        _totalLightningTowersBuilt++;
                        break;
                    case Utils.TowerType.Earth:
                        if (_totalEarthTowersBuilt + 1 >= 500)
                            UnlockAchievement(AchievementKey.BuildEarthTowers_500);
                        _totalEarthTowersBuilt++;
                        break;
                }
            }
        }

        public void IncrementSupportBuilt()
        {
            _totalSupportBuilt++;
            // The counter rises by exactly one per call, so the equality tests fire once each, on
            // the 50th and on the 500th call.
            if (_totalSupportBuilt == 50)
                UnlockAchievement(AchievementKey.BuildSupport_50);
            else if (_totalSupportBuilt == 500)
                UnlockAchievement(AchievementKey.BuildSupport_500);
        }

        public void IncrementTrapsBuilt()
        {
            _totalTrapsBuilt++;
            // Same exact-match pattern, firing on the 25th and on the 250th trap.
            if (_totalTrapsBuilt == 25)
                UnlockAchievement(AchievementKey.BuildTrap_25);
            else if (_totalTrapsBuilt == 250)
                UnlockAchievement(AchievementKey.BuildTrap_250);
        }

        public void IncrementEnemiesKilled()
        {
            _totalEnemiesKilled++;
            // Same exact-match pattern, firing on the 5,000th and on the 50,000th kill.
            if (_totalEnemiesKilled == 5000)
                UnlockAchievement(AchievementKey.EnemiesKilled_5000);
            else if (_totalEnemiesKilled == 50000)
                UnlockAchievement(AchievementKey.EnemiesKilled_50000);
        }

        public bool HasAchievement(AchievementKey key)
        {
            // A missing key counts as not unlocked. Checking ContainsKey first avoids the
            // exception the indexer would throw for a missing key.
            return AchievementUnlocks.ContainsKey(key.ToString()) && AchievementUnlocks[key.ToString()] == true;
        }

        public void UnlockAchievement(AchievementKey key)
        {
            //= If definition exists
            AchievementDefinition def = Utils.GetAchievementByKey(key.ToString());
            // A key with no definition in Utils is ignored entirely: nothing is stored, logged or
            // saved.
            if (def != null)
            {
                //= Add the entry if it doesnt exist yet
                if (!AchievementUnlocks.ContainsKey(key.ToString()))
                    AchievementUnlocks.Add(key.ToString(), false);

                //= Check if achievement could not be unlocked yet -> unlock it, log it and (try) to send it to the Social Hub
                if (!AchievementUnlocks[key.ToString()])
                {
                    // Setting the flag before notifying makes any later call for the same key skip
                    // this block, so logging, notification and saving happen only once per
                    // achievement.
                    AchievementUnlocks[key.ToString()] = true;
                    Utils.LogEvent("Achievement Unlocked", "Achievement Name", key.ToString(), true, true);

                    //= If user is logged into the Social Hub
                    if (Utils.socialUtils != null && Utils.socialUtils.IsLoggedIntoGameHub())
                        Utils.socialUtils.UnlockAchievement(def);
                    //= In this case the Achievement is unlocked locally and the unlock event is raised
                    else if (AchievementUnlocked != null)
                        AchievementUnlocked(null, new AchievementUnlockedEventArgs(key.ToString(), def));

                    // Saving happens inside the block, only when a new unlock occurs, so repeated
                    // threshold hits cause no extra saves.
                    Utils.Save();
                }
            }
        }

        public void PushAllAchievements()
        {
            // This loop walks the definition list rather than the stored map, so stored keys that
            // have no definition are never pushed. Utils.socialUtils is used here without the null
            // and login checks that UnlockAchievement makes, so callers must make sure it is set.
            for (int i = 0; i < Utils.AchievementList.Count; i++)
            {
                //= If achievement is unlocked
                if (AchievementUnlocks.ContainsKey(Utils.AchievementList[i].Key) && AchievementUnlocks[Utils.AchievementList[i].Key])
                    Utils.socialUtils.UnlockAchievement(Utils.AchievementList[i]);
            }
        }
    }
}

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Prime31;
using Unibill;
using CodeStage.AntiCheat.ObscuredTypes;
using CodeStage.AntiCheat.Storage;
using Newtonsoft.Json;
using I2.Loc;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;
using TMPro;

///////////
// Utils //
///////////

namespace Dig.Common
{
	public static class Utils
	{
		///////////////////
		// Static Fields //
		///////////////////

		// Testing, Release, Platform
		public static bool TestMode = false;
		public static bool BetaMode = false;

		// Test Fields
        public static bool TestMode_HideAd = false;
		public static bool TestMode_ShowFPS = false;
        public static bool TestMode_ClearSaveOnLoad = false;
        public static int TestMode_DebugLevel = 1;
        public static int TestMode_3StarLevels = 0;
        public static int TestMode_StartDiamonds = 0;
        public static bool TestMode_UnlockAll = false;
        public static bool TestMode_StartWithAllUpgradesAndLevelUnlocks = false;
        public static bool TestMode_HideEnemyPopups = false;
        public static bool TestMode_TurnOffTowerUpgradeArrow = false;
        public static bool TestMode_TowerSuperUpgradeXP = false;
		public static bool TestMode_ScreenshotMode = false;
		public static bool TestMode_ScreenshotMode1x = false;
        public static bool TestMode_UnlimitFramerate = false;

		// General
		public static string VersionNumber = "1.3.3.0";
        public static ObscuredBool ShowAds = true;
		public static ObscuredBool HasJeweller = false;
		public static ObscuredBool HasCastle1 = false;
		public static ObscuredBool HasCastle2 = false;
		public static ObscuredBool HasCastle3 = false;
		public static float AdHeight = 100.0f;
        public static bool ShowRateMe = true;
        public static bool ShowDefaultIAPPrices = true;
		private static int TotalNumberOfStarsInGame = 216;
        private static int TotalNumberOfRelicsInGame = 72;

        // Performance
        public static int TargetFramerate = 30;

        // 3rd Party
        private static string AnalyticsFlurryKeyAndroid = "YOUR_FLURRY_API_KEY";
        private static string AdMobAdUnitID = "YOUR_ADMOB_AD_UNIT_ID";
		private static bool Analytics_FlurrySessionStarted = false;

		// Game Saves
		public static PlayerSave playerSave = null;
		public static PlayerData playerData = null;
		public static GameState gameState = null;
		public static int? ActiveLevelNumber = null;

		// Scene
		public static GameObject persistentObjectsParent = null;
        public static GameAudioManager gameAudioManager = null;
		public static SocialUtils socialUtils = null;
		public static AdDefault adDefault = null;
		public static LoadingScreen loadingScreen = null;
		public static HelpMenu helpScreen = null;
		public static AchievementsScreen achievementsScreen = null;
		public static ShopScreen shopScreen = null;
		public static Camera mainCamera = null;
		public static bool InGame = false;
		public static float GroundTileSize = 100.0f;
		public static int MaximumAllowedDiamonds = 999999;
        public static bool delayAdd = true;
		private static int SelectedCastle = 0;
		public static bool seenSpecialOfferThisSession = false;

		// Tips
		public static int NumberOfTipMessages = 32;

		// Projectiles
		public static ProjectileData BurnProjectileData = new ProjectileData(5d);

        // Languages
        public static string LANG_ENGLISH = "English (United States)";
        public static string LANG_FRENCH = "French (France)";
        public static string LANG_GERMAN = "German";
        public static string LANG_SPANISH = "Spanish";
        public static string LANG_PORTUGUESE = "Portuguese (Brazil)";
        public static string LANG_ITALIAN = "Italian";
        public static string LANG_TURKISH = "Turkish";
        public static string LANG_RUSSIAN = "Russian";
        public static string LANG_CHINESE_SIMPLIFIED = "Chinese (Simplified)";
        public static string LANG_CHINESE_TRADITIONAL = "Chinese (Traditional)";

		// Level Locking
		public static bool UnlockChapter2 = false;
		public static bool UnlockChapter3 = false;
		public static bool UnlockChapter4 = false;
		public static bool UnlockChapter5 = false;
		public static bool UnlockSurvival = false;
		public static bool UnlockSurvivalReminder = false;

		// Results
		public static LevelData currentLevelOriginalData = null;
		public static int lastResult_Stars = 0;
		public static bool lastResult_GotRelic = false;

		// News
		public static string newsItems = string.Empty;
		public static string newsOrder = string.Empty;

		// Misc
		public static DateTime applicationPausedTime = DateTime.MinValue;
		public static DateTime applicationLogTime = DateTime.Now;
		public static string lastPurchasePageSource = "Unknown";
		public static bool WatchedLastVideoAd = false;
		public static float TimeLastVideoAdFinished = Time.realtimeSinceStartup;
		public static List<GameOverTip.GameOverTipType> LastGameOverTipsShown = new List<GameOverTip.GameOverTipType>();

		// Data Storage
		public static List<AchievementDefinition> AchievementList;
		public static Dictionary<string, LeaderboardDefinition> LeaderboardList;

		// Tower Damages
		private static double[] IceBoltLowDamages = new double[] { 0.0, 7.0, 11.0, 18.0 };
		private static double[] IceBoltHighDamages = new double[] { 0.0, 9.0, 13.0, 20.0 };
		private static double[] FrostBoltLowDamages = new double[] { 0.0, 26.0, 40.0, 54.0 };
		private static double[] FrostBoltHighDamages = new double[] { 0.0, 32.0, 46.0, 60.0 };
		private static double[] LongBoltLowDamages = new double[] { 0.0, 62.0, 100.0, 150.0 };
		private static double[] LongBoltHighDamages = new double[] { 0.0, 70.0, 110.0, 165.0 };
		private static double[] FireLowDamages = new double[] { 0.0, 4.0, 5.0, 8.0 };
		private static double[] FireHighDamages = new double[] { 0.0, 5.0, 7.0, 10.0 };
		private static double[] RapidLowDamages = new double[] { 0.0, 12.0, 18.0, 24.0 };
		private static double[] RapidHighDamages = new double[] { 0.0, 14.0, 20.0, 26.0 };
		private static double[] FireBombLowDamages = new double[] { 0.0, 36.0, 58.0, 85.0 };
		private static double[] FireBombHighDamages = new double[] { 0.0, 48.0, 72.0, 100.0 };
		private static double[] LightningLowDamages = new double[] { 0.0, 4.0, 7.0, 12.0 };
		private static double[] LightningHighDamages = new double[] { 0.0, 7.0, 10.0, 15.0 };
		private static double[] BranchingLowDamages = new double[] { 0.0, 18.0, 30.0, 45.0 };
		private static double[] BranchingHighDamages = new double[] { 0.0, 24.0, 38.0, 55.0 };
		private static double[] ChargingLowDamages = new double[] { 0.0, 28.0, 46.0, 70.0 };
		private static double[] ChargingHighDamages = new double[] { 0.0, 36.0, 55.0, 80.0 };
		private static double[] EarthLowDamages = new double[] { 0.0, 10.0, 14.0, 26.0 };
		private static double[] EarthHighDamages = new double[] { 0.0, 18.0, 26.0, 38.0 };
		private static double[] SpreadLowDamages = new double[] { 0.0, 38.0, 60.0, 90.0 };
		private static double[] SpreadHighDamages = new double[] { 0.0, 52.0, 80.0, 115.0 };
		private static double[] ConcussionLowDamages = new double[] { 0.0, 60.0, 95.0, 145.0 };
		private static double[] ConcussionHighDamages = new double[] { 0.0, 70.0, 110.0, 160.0 };

		// Tower Cooldowns
		private static float[] IceBoltCooldowns = new float[] { 0.0f, 1.5f, 1.5f, 1.5f };
		private static float[] FrostBoltCooldowns = new float[] { 0.0f, 1.245f, 1.11f, 1.0f };
		private static float[] LongBoltCooldowns = new float[] { 0.0f, 3.0f, 3.0f, 3.0f };
		private static float[] FireCooldowns = new float[] { 0.0f, 0.57f, 0.54f, 0.50f };
		private static float[] RapidCooldowns = new float[] { 0.0f, 0.375f, 0.33375f, 0.30f };
		private static float[] SplashCooldowns = new float[] { 0.0f, 3.75f, 3.75f, 3.75f };
		private static float[] LightningCooldowns = new float[] { 0.0f, 1.50f, 1.50f, 1.50f };
		private static float[] BranchingCooldowns = new float[] { 0.0f, 2.25f, 2.25f, 2.25f };
		private static float[] ChargingCooldowns = new float[] { 0.0f, 2.25f, 2.25f, 2.25f };
		private static float[] EarthCooldowns = new float[] { 0.0f, 3.0f, 3.0f, 3.0f };
		private static float[] SpreadCooldowns = new float[] { 0.0f, 3.0f, 3.0f, 3.0f };
		private static float[] ConcussionCooldowns = new float[] { 0.0f, 3.75f, 3.75f, 3.75f };

		// Tower Ranges
		private static float[] IceBoltRanges = new float[] { 0.0f, 185.0f, 195.0f, 205.0f };
		private static float[] FrostBoltRanges = new float[] { 0.0f, 210.0f, 215.0f, 220.0f };
		private static float[] LongBoltRanges = new float[] { 0.0f, 235.0f, 245.0f, 255.0f };
		private static float[] FireRanges = new float[] { 0.0f, 135.0f, 140.0f, 145.0f };
		private static float[] RapidRanges = new float[] { 0.0f, 155.0f, 160.0f, 165.0f };
		private static float[] SplashRanges = new float[] { 0.0f, 165.0f, 175.0f, 185.0f };
		private static float[] LightningRanges = new float[] { 0.0f, 150.0f, 160.0f, 170.0f };
		private static float[] BranchingRanges = new float[] { 0.0f, 180.0f, 185.0f, 190.0f };
		private static float[] ChargingRanges = new float[] { 0.0f, 190.0f, 195.0f, 200.0f };
		private static float[] EarthRanges = new float[] { 0.0f, 165.0f, 175.0f, 185.0f };
		private static float[] SpreadRanges = new float[] { 0.0f, 195.0f, 205.0f, 215.0f };
		private static float[] ConcussionRanges = new float[] { 0.0f, 195.0f, 205.0f, 215.0f };

		// Tower Missile Speeds
		private static float[] IceBoltSpeeds = new float[] { 0.0f, 380.0f, 380.0f, 380.0f };
		private static float[] FrostBoltSpeeds = new float[] { 0.0f, 320.0f, 320.0f, 320.0f };
		private static float[] LongBoltSpeeds = new float[] { 0.0f, 420.0f, 420.0f, 420.0f };
		private static float[] FireSpeeds = new float[] { 0.0f, 290.0f, 290.0f, 290.0f };
		private static float[] RapidSpeeds = new float[] { 0.0f, 330.0f, 330.0f, 330.0f };
		private static float[] SplashSpeeds = new float[] { 0.0f, 330.0f, 330.0f, 330.0f };
		private static float[] EarthSpeeds = new float[] { 0.0f, 400.0f, 400.0f, 400.0f };
		private static float[] SpreadSpeeds = new float[] { 0.0f, 400.0f, 400.0f, 400.0f };
		private static float[] ConcussionSpeeds = new float[] { 0.0f, 400.0f, 400.0f, 400.0f };

		// XP
		private static double[] XPRequirements = new double[] { 0.0, 200.0, 500.0, 900.0, 1450.0, 2100.0, 2850.0, 3700.0 };

		// Definitions
		public static SkillDefinition[] IceSkillDefinitions = new SkillDefinition[ 11 ];
		public static SkillDefinition[] FireSkillDefinitions = new SkillDefinition[ 11 ];
		public static SkillDefinition[] LightningSkillDefinitions = new SkillDefinition[ 11 ];

		// Colours
		public static Color NormalTextColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		public static Color EnhancedTextColor = new Color(0.5f, 1.0f, 0.5f, 1.0f);
		public static Color OverChargeTextColor = new Color(0.9f, 0.4f, 1.0f, 1.0f);
		public static Color IceTextColor = new Color(0.4f, 0.4f, 1.0f, 1.0f);
		public static Color FireTextColor = new Color(1.0f, 0.25f, 0.25f, 1.0f);
		public static Color LightningTextColor = new Color(1.0f, 0.9f, 0.1f, 1.0f);
		public static Color ChapterTint_00 = new Color(1.0f, 0.91f, 0.87f); // Orange
        public static Color ChapterTint_01 = new Color(1.0f, 1.0f, 1.0f); // Red
        public static Color ChapterTint_02 = new Color(1.0f, 0.93f, 0.87f); // Green
        public static Color ChapterTint_03 = new Color(0.89f, 0.93f, 1.0f); // Purple
        public static Color ChapterTint_04 = new Color(0.85f, 0.9f, 1.0f); // Blue
		public static Color ChapterTint_05 = new Color(0.7f, 0.6f, 0.7f); // Pink
        public static Color ChapterTint_05_Menu = new Color((120.0f/255),(100.0f/255),(120.0f/255));
        public static Color CloudTint_00 = new Color((235.0f/255.0f), (195.0f/255.0f), (199.0f/255.0f), ((90.0f/100.0f) * 0.98f)); // Orange
        public static Color CloudTint_01 = new Color((247.0f/255.0f), (247.0f/255.0f), (247.0f/255.0f), ((90.0f / 100.0f) * 0.98f)); // Red
        public static Color CloudTint_02 = new Color((241.0f/255.0f), (219.0f/255.0f), (204.0f/255.0f), ((90.0f / 100.0f) * 0.98f)); // Green
        public static Color CloudTint_03 = new Color((219.0f/255.0f), (233.0f/255.0f), (240.0f/255.0f), ((90.0f / 100.0f) * 0.98f)); // Purple
        public static Color CloudTint_04 = new Color((137.0f/255.0f), (179.0f/255.0f), (213.0f/255.0f), ((90.0f / 100.0f) * 0.98f)); // Blue
		public static Color CloudTint_05 = new Color((79.0f/255.0f), (64.0f/255.0f), (77.0f/255.0f), ((90.0f / 100.0f) * 0.98f)); // Pink

		// Screen Sizes
		public static float ScreenHeight = Screen.height;
		public static float ScreenWidth = Screen.width;
		public static float ScreenNativeWidth = 600.0f;
		public static float ScreenNativeHeight = 960.0f;
		public static float AdjustedScreenWidth = 600.0f;
		public static float AdjustedScreenHeight = 960.0f;
		public static double ScreenRatio = 1;
		public static float ZoomFactor = 1.0f;

		// Fonts
		private static string BasicCurrencyCharacters = "! \"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~\\\"©$¢£¥¢£P€$…";

	    ////////////////////////
		// Static Constructor //
		////////////////////////
		static Utils() {
			// Load Player Save
			try {
                if (playerSave == null) {
                    Load();
                }
			} catch (Exception e) {
				Debug.Log(e.Message);
                playerSave = new PlayerSave();
			}

			// Setup Achievement List
            AchievementList = new List<AchievementDefinition>();
            AchievementList.Add(new AchievementDefinition("CompleteLevel_1", "Digfender_01", "CgkItoGB6IMTEAIQBQ")); // 1 Complete Level 1
            AchievementList.Add(new AchievementDefinition("CompleteChapter_1", "Digfender_02", "CgkItoGB6IMTEAIQBg")); // 2 Complete Chapter 1
            AchievementList.Add(new AchievementDefinition("CompleteChapter_2", "Digfender_03", "CgkItoGB6IMTEAIQBw")); // 3 Complete Chapter 2
            AchievementList.Add(new AchievementDefinition("CompleteChapter_3", "Digfender_04", "CgkItoGB6IMTEAIQCA")); // 4 Complete Chapter 3
            AchievementList.Add(new AchievementDefinition("CompleteChapter_4", "Digfender_05", "CgkItoGB6IMTEAIQCQ")); // 5 Complete Chapter 4
            AchievementList.Add(new AchievementDefinition("Stars_90", "Digfender_06", "CgkItoGB6IMTEAIQCg")); // 6 Stars x 90
            AchievementList.Add(new AchievementDefinition("Stars_180", "Digfender_07", "CgkItoGB6IMTEAIQCw")); // 7 Stars x 180
            AchievementList.Add(new AchievementDefinition("Relic_1", "Digfender_08", "CgkItoGB6IMTEAIQDA")); // 8 One Relic
            AchievementList.Add(new AchievementDefinition("Relic_30", "Digfender_09", "CgkItoGB6IMTEAIQDQ")); // 9 Relics x 30
            AchievementList.Add(new AchievementDefinition("Relic_60", "Digfender_10", "CgkItoGB6IMTEAIQDg")); // 10 Relics x 60
            AchievementList.Add(new AchievementDefinition("BuildTower_100", "Digfender_11", "CgkItoGB6IMTEAIQDw")); // 11 Towers Built 100
            AchievementList.Add(new AchievementDefinition("BuildTower_1000", "Digfender_12", "CgkItoGB6IMTEAIQEA")); // 12 Towers Built 1000
            AchievementList.Add(new AchievementDefinition("BuildSupport_50", "Digfender_13", "CgkItoGB6IMTEAIQEQ")); // 13 Supports Built 50
            AchievementList.Add(new AchievementDefinition("BuildSupport_500", "Digfender_14", "CgkItoGB6IMTEAIQEg")); // 14 Supports Built 500
            AchievementList.Add(new AchievementDefinition("BuildTrap_25", "Digfender_15", "CgkItoGB6IMTEAIQEw")); // 15 Traps Built 25
            AchievementList.Add(new AchievementDefinition("BuildTrap_250", "Digfender_16", "CgkItoGB6IMTEAIQFA")); // 16 Traps Built 250
            AchievementList.Add(new AchievementDefinition("BuildIceTowers_500", "Digfender_17", "CgkItoGB6IMTEAIQFQ")); // 17 Towers - Ice x 500
            AchievementList.Add(new AchievementDefinition("BuildFireTowers_500", "Digfender_18", "CgkItoGB6IMTEAIQFg")); // 18 Towers - Fire x 500
            AchievementList.Add(new AchievementDefinition("BuildLightningTowers_500", "Digfender_19", "CgkItoGB6IMTEAIQFw")); // 19 Towers - Lightning x 500
            AchievementList.Add(new AchievementDefinition("BuildEarthTowers_500", "Digfender_20", "CgkItoGB6IMTEAIQGA")); // 20 Towers - Earth x 500
            AchievementList.Add(new AchievementDefinition("Gold_10000", "Digfender_21", "CgkItoGB6IMTEAIQGQ")); // 21 Gold x 10000
            AchievementList.Add(new AchievementDefinition("Gold_100000", "Digfender_22", "CgkItoGB6IMTEAIQGg")); // 22 Gold x 100000
            AchievementList.Add(new AchievementDefinition("Crystal_5000", "Digfender_23", "CgkItoGB6IMTEAIQGw")); // 23 Crystal x 5000
            AchievementList.Add(new AchievementDefinition("Crystal_50000", "Digfender_24", "CgkItoGB6IMTEAIQHA")); // 24 Crystal x 50000
            AchievementList.Add(new AchievementDefinition("Diamond_1000", "Digfender_25", "CgkItoGB6IMTEAIQHQ")); // 25 Diamonds x 1000
            AchievementList.Add(new AchievementDefinition("Diamond_10000", "Digfender_26", "CgkItoGB6IMTEAIQHg")); // 26 Diamonds x 10000
            AchievementList.Add(new AchievementDefinition("Power_20", "Digfender_27", "CgkItoGB6IMTEAIQHw")); // 27 Power Pickups x 20
            AchievementList.Add(new AchievementDefinition("Power_200", "Digfender_28", "CgkItoGB6IMTEAIQIA")); // 28 Power Pickups x 200
            AchievementList.Add(new AchievementDefinition("EnemiesKilled_5000", "Digfender_29", "CgkItoGB6IMTEAIQIQ")); // 29 Enemies Killed x 5000
            AchievementList.Add(new AchievementDefinition("EnemiesKilled_50000", "Digfender_30", "CgkItoGB6IMTEAIQIg")); // 30 Enemies Killed x 50000
            AchievementList.Add(new AchievementDefinition("Survival_10", "Digfender_31", "CgkItoGB6IMTEAIQIw")); // 31 Survival Score x 10
            AchievementList.Add(new AchievementDefinition("Survival_20", "Digfender_32", "CgkItoGB6IMTEAIQJA")); // 32 Survival Score x 20
            AchievementList.Add(new AchievementDefinition("MaxTowerUpgrade_1", "Digfender_33", "CgkItoGB6IMTEAIQJQ")); // 33 Max One Tower
            AchievementList.Add(new AchievementDefinition("MaxTowerUpgrade_8", "Digfender_34", "CgkItoGB6IMTEAIQJg")); // 34 Max 8 Towers
            AchievementList.Add(new AchievementDefinition("TowerFullySupported", "Digfender_35", "CgkItoGB6IMTEAIQJw")); // 35 Support One Tower To Max
            AchievementList.Add(new AchievementDefinition("SupportFullyUtilised", "Digfender_36", "CgkItoGB6IMTEAIQKA")); // 36 Support Number 4 Times
            AchievementList.Add(new AchievementDefinition("FullPotential", "Digfender_37", "CgkItoGB6IMTEAIQKQ")); // 37 Fully Upgrade and Support One Tower
            AchievementList.Add(new AchievementDefinition("MaxHitDamage", "Digfender_38", "CgkItoGB6IMTEAIQKg")); // 38 Do Max Damage to an Enemy
            AchievementList.Add(new AchievementDefinition("FrozenStickyStun", "Digfender_39", "CgkItoGB6IMTEAIQKw")); // 39 Freeze, Sticky and Stun an Enemy
            AchievementList.Add(new AchievementDefinition("FireballKills_30", "Digfender_40", "CgkItoGB6IMTEAIQLA")); // 40 Fireball Kills x 30
            AchievementList.Add(new AchievementDefinition("TrapExplosion_12", "Digfender_41", "CgkItoGB6IMTEAIQLQ")); // 41 Trap Exploding x 12
            AchievementList.Add(new AchievementDefinition("SplashDamageKills_10", "Digfender_42", "CgkItoGB6IMTEAIQLg")); // 42 Splash Damage Kills x 10
            AchievementList.Add(new AchievementDefinition("DiamondSpender_1500", "Digfender_43", "CgkItoGB6IMTEAIQLw")); // 43 Spend Total Diamonds x 1500
            AchievementList.Add(new AchievementDefinition("DiamondSpender_15000", "Digfender_44", "CgkItoGB6IMTEAIQMA")); // 44 Spend Diamonds x 15000
            AchievementList.Add(new AchievementDefinition("CompleteChapter_5", "Digfender_45", "CgkItoGB6IMTEAIQMQ")); // 45 Complete Chapter 5
            AchievementList.Add(new AchievementDefinition("Stars_216", "Digfender_46", "CgkItoGB6IMTEAIQMg")); // 46 Max Stars
            AchievementList.Add(new AchievementDefinition("Relic_72", "Digfender_47", "CgkItoGB6IMTEAIQMw")); // 47 Max Relics

			// Setup Leaderboard List
			LeaderboardList = new Dictionary<string, LeaderboardDefinition>();
            LeaderboardList.Add("SurvivalHighScore", new LeaderboardDefinition("Survival High Score", "Digfender_SurvivalHighScore", "CgkItoGB6IMTEAIQAQ"));
            LeaderboardList.Add("EnemiesKilled", new LeaderboardDefinition("Enemies Killed", "Digfender_EnemiesKilled", "CgkItoGB6IMTEAIQAg"));
            LeaderboardList.Add("RelicsCollected", new LeaderboardDefinition("Relics Collected", "Digfender_RelicsCollected", "CgkItoGB6IMTEAIQAw"));
            LeaderboardList.Add("StarsCollected", new LeaderboardDefinition("Stars Collected", "Digfender_StarsCollected", "CgkItoGB6IMTEAIQBA"));
            
			// Set Screen Constants
            SetScreenSizeAndRatio();

			// Unibill Events
			SetupIAPLicenses(true);
			InitialiseIAP();

			// AdMob Events
			AdMobAndroidManager.failedToReceiveAdEvent += AdMobAndroidManager_failedToReceiveAdEvent;
			AdMobAndroidManager.receivedAdEvent += AdMobAndroidManager_receivedAdEvent;
		}

		////////////
		// Events //
		////////////

		public static event IAPTransactionFinishedEventHandler IAPTransactionFinished;
		public static event ShowAdsChangedEventHandler ShowAdsChanged;
		public static event EventHandler HasJewellerChanged;
		public static event EventHandler SelectedCastleChanged;
		public static event EventHandler DiamondsUpdated;
		public static event EventHandler IncentivisedVideoFinished;
		public static event EventHandler ShakeCamera;

		////////////
		// Delegates //
		///////////
		public delegate void ShowAdsChangedEventHandler(bool showAds);
		public delegate void IAPTransactionFinishedEventHandler(PurchasableItem storeItem, IAPTransactionState transactionState);

		///////////
		// Enums //
		///////////

		// Tower Customisation
		public enum EnemyType {
			None,
			Weak,
			Fast,
			Normal,
			Tough,
			Ogre,
			Splitter,
			Armored,
			Ghost,
			Taunt,
			FinalBoss,
			Spawner,
			IceElemental,
			FireElemental,
			LightningElemental,
			EarthElemental,
			IceBolt,
			Destroyer
		};

		public enum TowerType {
			None,
			IceBolt,
			FrostBolt,
			LongBolt,
			Fire,
			Rapid,
			FireBomb,
			Lightning,
			Branching,
            Charging,
			Earth,
			Splash,
            Concussion
		};

		public enum ProjectileType {
			None,
			IceBolt,
			FrostBolt,
			LongBolt,
			Fire,
			Rapid,
			FireBomb,
			Lightning,
			Branching,
            Charging,
			Earth,
			Spread,
            Concussion,
			ItemFireBall
		};

		public enum MissileType {
			Fireball,
			Damage
		};

		public enum MineType {
			Damage,
            Freeze,
            Acid,
            Sticky,
            Exploded,
            None
		};

		public enum SupportType {
			None,
			Damage,
			XP,
			Range,
			Gold
		};

		public enum ItemType {
			RepairEarth,
			Missile,
			PowerOrb,
			Freeze,
			TreasureChest,
			Fireball
		};

		public enum SkillCategory {
			Ice,
			Fire,
			Lightning, 
			Earth,
			Relic,
			None
		}

		// Tiles
		public enum TileType {
			Dirt,
			Gold,
			GoldSmall,
			Crystal,
			CrystalSmall,
			Tunnel,
			Relic,
			Lava,
			Stone,
            None,
            Diamond,
			DiamondSmall,
			Power,
		    Map
		}

		public enum RelicType {
			None,
			Health,
			Speed,
			Number,
			Gold
		}

		public enum DiggableType {
			None,
			Diggable,
			Blocked,
			TemporarilyBlocked,
			FutureBlocked
		};

		public enum EnemyMoveType {
			Center,
			Left,
			Right,
			LeftRight,
			LeftRightCenter
		};

		public enum Castle {
			Outcrop = 0,
			Forest = 1,
			Hills = 2,
			Ports = 3
		};

        public enum IAPTransactionState
        {
            None,
            Complete,
            Failed,
            Cancelled,
            Deferred,
            Refunded,
            Restored,
            NotInitialised
        }

		////////////////////////////////
		// Achievement and Leaderboards
		////////////////////////////////

		public static AchievementDefinition GetAchievementByKey(string key) {
			for (int i = 0; i < AchievementList.Count; i++) {
				if (AchievementList[i].Key == key) {
					return AchievementList[i];
				}
			}
			return null;
		}

		////////
		// ScreenSizing
		////////

		public static void SetScreenSizeAndRatio() {
			// Get Ratio
            ScreenWidth = (Screen.height < Screen.width) ? Screen.height : Screen.width;
            ScreenHeight = (Screen.height < Screen.width) ? Screen.width : Screen.height;
            ScreenRatio = Math.Round(Convert.ToDouble(ScreenHeight) / Convert.ToDouble(ScreenWidth), 2);

			if (TestMode && TestMode_ScreenshotMode) {
				if (TestMode_ScreenshotMode1x) {
					Utils.ZoomFactor = 1.0f;
				} else {
					Utils.ZoomFactor = 2.0f;
				}
			} else {
				if (ScreenRatio <= 1.6) {
					ZoomFactor = ScreenHeight / ScreenNativeHeight;
					AdjustedScreenHeight = ScreenNativeHeight;
					AdjustedScreenWidth = ScreenNativeHeight / (ScreenHeight / ScreenWidth);
				} else {
					ZoomFactor = ScreenWidth / ScreenNativeWidth;
					AdjustedScreenHeight = ScreenNativeWidth / (ScreenWidth / ScreenHeight);
					AdjustedScreenWidth = ScreenNativeWidth;
				}
			}
		}

		/////////////
		// Helpers //
		/////////////

		public static void OpenURL(string urlSourcePage, string url) {
            Utils.LogEvent("Open URL", "URL", urlSourcePage + ": " + url, false, true);
			Application.OpenURL(url);
		}

		public static void ReviewGame() {
			Application.OpenURL("market://details?id=com.selrivik.digfender");
		}

		public static void EmailFeedback() {
			Application.OpenURL("mailto:feedback@selrivik.example?subject=Digfender" + (Utils.BetaMode ? "%20Beta" : string.Empty) + " v" + Utils.VersionNumber + " - Android");
		}

		public static void RaiseCameraShakeEvent(float multiplier) {
			if (ShakeCamera != null) {
				ShakeCamera(multiplier, null);
			}
		}

		/////////////////////
		// Player Save Data
        /////////////////////
        
        public static IEnumerator Save(float delay)
        {
            yield return new WaitForSeconds(delay);
            Save();
        } 

		public static bool Save() {
            ObscuredPrefs.SetString("PlayerSave", SerializeObject(playerSave));
            ObscuredPrefs.SetString("PlayerData", SerializeObject(playerData));
            ObscuredPrefs.SetInt("PlayerData.Diamonds", playerData.Diamonds);
            ObscuredPrefs.SetInt("PlayerData.SurvivalHighestScore", playerData.SurvivalHighestScore);
            ObscuredPrefs.SetString("PlayerData.UsedSafeCodes", playerData.UsedSafeCodes);
            ObscuredPrefs.SetString("PlayerData.IAPsHandled", playerData.IAPsHandled);
            ObscuredPrefs.SetString("PlayerData.IAPQueue", playerData.IAPQueue);
            ObscuredPrefs.SetString("PlayerData.IAPCache", playerData.IAPCache);
            ObscuredPrefs.Save();

            Debug.Log("Game Saved");
			return true;
        }

		private static XmlReader CreateSafeXmlReader(string xml) {
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.XmlResolver = null;
			return XmlReader.Create(new StringReader(xml), settings);
		}

		public static void Load() {
			if (TestMode && TestMode_ClearSaveOnLoad) {
                ObscuredPrefs.DeleteAll();
			}

			// Save File
			try {
				// Load the player save file above xml parsed..
                string serializedPlayerSave = null;
                serializedPlayerSave = ObscuredPrefs.GetString("PlayerSave");
                if (serializedPlayerSave == null || serializedPlayerSave == string.Empty) {
                    playerSave = new PlayerSave();
                } else {
                    XmlSerializer deserializer = new XmlSerializer(typeof(PlayerSave)); 
                    playerSave = (PlayerSave) deserializer.Deserialize(CreateSafeXmlReader(serializedPlayerSave));
                }
			}
			catch (Exception e) {
				Debug.Log(e.ToString());
				Debug.Log("PLAYER SAVE FILE FAILED TO LOAD");
                playerSave = new PlayerSave();
			}

			// Player Data Save File
			try {
    			string serializedPlayerDataSave = null;
                serializedPlayerDataSave = ObscuredPrefs.GetString("PlayerData");
                if (serializedPlayerDataSave == null || serializedPlayerDataSave == string.Empty) {
                    playerData = new PlayerData();
                } else {
                    XmlSerializer deserializer = new XmlSerializer(typeof(PlayerData));
                    playerData = (PlayerData) deserializer.Deserialize(CreateSafeXmlReader(serializedPlayerDataSave));
                    playerData.Diamonds = ObscuredPrefs.GetInt("PlayerData.Diamonds");
                    playerData.SurvivalHighestScore = ObscuredPrefs.GetInt("PlayerData.SurvivalHighestScore");
                    playerData.UsedSafeCodes = ObscuredPrefs.GetString("PlayerData.UsedSafeCodes");
                    playerData.IAPQueue = ObscuredPrefs.GetString("PlayerData.IAPQueue");
                    playerData.IAPsHandled = ObscuredPrefs.GetString("PlayerData.IAPsHandled");
                    playerData.IAPCache = ObscuredPrefs.GetString("PlayerData.IAPCache");
                }
			}
			catch (Exception e) {
				Debug.Log(e.ToString());
				Debug.Log("PLAYER DATA FILE FAILED TO LOAD");
				playerData = new PlayerData();
			}

            playerData.TimesLoaded++;
            Save();

           
            // Test Mode
			if (TestMode && TestMode_StartDiamonds > 0) {
				playerData.Diamonds = TestMode_StartDiamonds;
			}
		}

        public static void LogGameLoad()
        {
			Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("Game Loaded", playerData.TimesLoaded.ToString());
            parameters.Add("Game Version", Utils.VersionNumber);
            parameters.Add("Operating System", SystemInfo.operatingSystem);

            Utils.LogEvent("Game Load", parameters, false, true);

			if (playerData.TimesLoaded == 1) {

                switch (Application.systemLanguage)
                {
                    case SystemLanguage.Chinese:
                        LocalizationManager.CurrentLanguage = LANG_CHINESE_SIMPLIFIED; 
                        break;

                    case SystemLanguage.ChineseSimplified:
                        LocalizationManager.CurrentLanguage = LANG_CHINESE_SIMPLIFIED;
                        break;

                    case SystemLanguage.ChineseTraditional:
                        LocalizationManager.CurrentLanguage = LANG_CHINESE_TRADITIONAL;
                        break;

                    case SystemLanguage.French:
                        LocalizationManager.CurrentLanguage = LANG_FRENCH;
                        break;

                    case SystemLanguage.German:
                        LocalizationManager.CurrentLanguage = LANG_GERMAN;
                        break;

                    case SystemLanguage.Spanish:
                        LocalizationManager.CurrentLanguage = LANG_SPANISH;
                        break;

                    case SystemLanguage.Portuguese:
                        LocalizationManager.CurrentLanguage = LANG_PORTUGUESE;
                        break;

                    case SystemLanguage.Russian:
                        LocalizationManager.CurrentLanguage = LANG_RUSSIAN;
                        break;

                    case SystemLanguage.Italian:
                        LocalizationManager.CurrentLanguage = LANG_ITALIAN;
                        break;

                    case SystemLanguage.Turkish:
                        LocalizationManager.CurrentLanguage = LANG_TURKISH;
                        break;

                    default:
                        LocalizationManager.CurrentLanguage = LANG_ENGLISH;
                        break;
                }

                playerData.DefaultLanguage = LocalizationManager.CurrentLanguage;

                Dictionary<string, string> parameters2 = new Dictionary<string, string>();
                parameters2.Add("Screen Width", GetPixelWidthString(Utils.ScreenWidth));
                parameters2.Add("Device Language", Application.systemLanguage.ToString());
                parameters2.Add("Graphics Memory", GetGraphicsRAMString(SystemInfo.graphicsMemorySize));
                parameters2.Add("System Memory", GetSystemRAMString(SystemInfo.systemMemorySize) );
                parameters2.Add("Platform", GetPlatform() );
				Utils.LogEvent("Install Details", parameters2, true, true);

                Dictionary<string, string> parameters3 = new Dictionary<string, string>();
                parameters3.Add("Screen Resolution", ScreenWidth.ToString() + "x" + ScreenHeight.ToString() );
                parameters3.Add("Device Model", SystemInfo.deviceModel);
                parameters3.Add("Device Language", Application.systemLanguage.ToString());
                parameters3.Add("Graphics Memory", SystemInfo.graphicsMemorySize.ToString());
                parameters3.Add("System Memory", SystemInfo.systemMemorySize.ToString());
                parameters3.Add("Operating System", SystemInfo.operatingSystem);
                Utils.LogEvent("Install Details Extra", parameters3, false, true);
			}
        }

        public static string SerializeObject<T>(this T toSerialize)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(toSerialize.GetType());
            StringWriter textWriter = new StringWriter();

            xmlSerializer.Serialize(textWriter, toSerialize);
            return textWriter.ToString();
        }

		////////////////////////////////
		// Enum to String Conversions //
		////////////////////////////////

		// Towers
		public static string GetTowerLocaliseKey( TowerType type ) {
			return string.Format("Tower/{0}", type.ToString());
		}
		
		// Sale Values
		public static int GetTowerSaleValue(TowerType type, int level) {
            if (type == TowerType.IceBolt || type == TowerType.Fire || type == TowerType.Lightning || type == TowerType.Earth)
            {
                if (level == 1) {
                    return 50;
                } else if (level == 2) {
                    return 75;
                } else {
                    return 125;
                }
            }
            else
            {
                if (level == 1)
                {
                    return 200;
                }
                else if (level == 2)
                {
                    return 300;
                }
                else
                {
                    return 425;
                }
            }
		}
		
		public static int GetTowerSupportSaleValue(SupportType type) {
			return 50;
		}
		
		// Projectile Type
		public static ProjectileType GetProjectileType(TowerType type) {
			switch( type ) {
				case TowerType.IceBolt: return ProjectileType.IceBolt;
				case TowerType.FrostBolt: return ProjectileType.FrostBolt;
				case TowerType.LongBolt: return ProjectileType.LongBolt;
				case TowerType.Fire: return ProjectileType.Fire;
				case TowerType.Rapid: return ProjectileType.Rapid;
				case TowerType.FireBomb: return ProjectileType.FireBomb;
				case TowerType.Lightning: return ProjectileType.Lightning;
				case TowerType.Branching: return ProjectileType.Branching;
                case TowerType.Charging: return ProjectileType.Charging;
                case TowerType.Earth: return ProjectileType.Earth;
                case TowerType.Splash: return ProjectileType.Spread;
                case TowerType.Concussion: return ProjectileType.Concussion;
			}
			return ProjectileType.Fire;
		}
		
		public static double GetTowerLowDamage( TowerType type, int level ) {
			switch( type ) {
				case TowerType.IceBolt: 
					return IceBoltLowDamages[ level ] * (1 + playerSave.GetIceDamageModifier());
				case TowerType.FrostBolt: 
					return FrostBoltLowDamages[ level ] * (1 + playerSave.GetIceDamageModifier());
				case TowerType.LongBolt: 
					return LongBoltLowDamages[ level ] * (1 + playerSave.GetIceDamageModifier());
				case TowerType.Fire: 
					return FireLowDamages[ level ] * (1 + playerSave.GetFireDamageModifier());
				case TowerType.Rapid: 
					return RapidLowDamages[ level ] * (1 + playerSave.GetFireDamageModifier());
				case TowerType.FireBomb: 
                    return FireBombLowDamages[level] * (1 + playerSave.GetFireDamageModifier()) * (playerSave.HasAdvancedUpgrade(TowerType.FireBomb) ? 1.125 : 1);
				case TowerType.Lightning: 
					return LightningLowDamages[ level ] * (1 + playerSave.GetLightningDamageModifier());
				case TowerType.Branching: 
					return BranchingLowDamages[ level ] * (1 + playerSave.GetLightningDamageModifier());
                case TowerType.Charging: 
					return ChargingLowDamages[ level ] * (1 + playerSave.GetLightningDamageModifier());
                case TowerType.Earth: 
					return EarthLowDamages[ level ] * (1 + playerSave.GetEarthDamageModifier());
                case TowerType.Splash: 
					return SpreadLowDamages[ level ] * (1 + playerSave.GetEarthDamageModifier());
                case TowerType.Concussion: 
					return ConcussionLowDamages[ level ] * (1 + playerSave.GetEarthDamageModifier());
			}
			return 0;
		}
		
		public static double GetTowerHighDamage( TowerType type, int level ) {
			switch( type ) {
				case TowerType.IceBolt: 
					return IceBoltHighDamages[ level ] * (1 + playerSave.GetIceDamageModifier());
				case TowerType.FrostBolt: 
					return FrostBoltHighDamages[ level ] * (1 + playerSave.GetIceDamageModifier());
				case TowerType.LongBolt: 
					return LongBoltHighDamages[ level ] * (1 + playerSave.GetIceDamageModifier());
				case TowerType.Fire: 
					return FireHighDamages[ level ] * (1 + playerSave.GetFireDamageModifier());
				case TowerType.Rapid: 
					return RapidHighDamages[ level ] * (1 + playerSave.GetFireDamageModifier());
				case TowerType.FireBomb: 
                    return FireBombHighDamages[level] * (1 + playerSave.GetFireDamageModifier()) * (playerSave.HasAdvancedUpgrade(TowerType.FireBomb) ? 1.125 : 1);
				case TowerType.Lightning: 
					return LightningHighDamages[ level ] * (1 + playerSave.GetLightningDamageModifier());
				case TowerType.Branching: 
					return BranchingHighDamages[ level ] * (1 + playerSave.GetLightningDamageModifier());
                case TowerType.Charging: 
					return ChargingHighDamages[ level ] * (1 + playerSave.GetLightningDamageModifier());
                case TowerType.Earth: 
					return EarthHighDamages[ level ] * (1 + playerSave.GetEarthDamageModifier());
                case TowerType.Splash: 
					return SpreadHighDamages[ level ] * (1 + playerSave.GetEarthDamageModifier());
                case TowerType.Concussion: 
					return ConcussionHighDamages[ level ] * (1 + playerSave.GetEarthDamageModifier());
			}
			return 0;
		}
		
		public static float GetConvertedTowerRange(TowerType type, int level) {
			return GetTowerRange(type, level) * GroundTileSize / 100.0f;
		}
		
		public static float GetTowerRange( TowerType type, int level ) {
			switch (type) {
				case TowerType.IceBolt: 
					return IceBoltRanges[ level ] * (1f + playerSave.GetIceRangeModifier());
				case TowerType.FrostBolt: 
					return FrostBoltRanges[ level ] * (1f + playerSave.GetIceRangeModifier());
				case TowerType.LongBolt: 
                    return LongBoltRanges[level] * (1f + playerSave.GetIceRangeModifier() + (playerSave.HasAdvancedUpgrade(TowerType.LongBolt) ? 0.2f : 0f));
				case TowerType.Fire: 
					return FireRanges[ level ] * (1f + playerSave.GetFireRangeModifier());
				case TowerType.Rapid: 
					return RapidRanges[ level ] * (1f + playerSave.GetFireRangeModifier());
				case TowerType.FireBomb: 
					return SplashRanges[ level ] * (1f + playerSave.GetFireRangeModifier());
				case TowerType.Lightning: 
					return LightningRanges[ level ] * (1f + playerSave.GetLightningRangeModifier());
				case TowerType.Branching: 
					return BranchingRanges[ level ] * (1f + playerSave.GetLightningRangeModifier());
                case TowerType.Charging: 
					return ChargingRanges[ level ] * (1f + playerSave.GetLightningRangeModifier());
                case TowerType.Earth: 
					return EarthRanges[ level ] * (1f + playerSave.GetEarthRangeModifier());
                case TowerType.Splash: 
					return SpreadRanges[ level ] * (1f + playerSave.GetEarthRangeModifier());
                case TowerType.Concussion: 
					return ConcussionRanges[ level ] * (1f + playerSave.GetEarthRangeModifier());
			}
			return 0;
		}
		
		public static float GetTowerCooldown( TowerType type, int level ) {
			switch( type ) {
				case TowerType.IceBolt: 
					return IceBoltCooldowns[ level ];
				case TowerType.FrostBolt: 
					return FrostBoltCooldowns[ level ];
				case TowerType.LongBolt: 
					return LongBoltCooldowns[ level ];
				case TowerType.Fire: 
					return FireCooldowns[ level ];
				case TowerType.Rapid: 
                    return RapidCooldowns[level] * (playerSave.HasAdvancedUpgrade(TowerType.Rapid) ? 0.88f : 1f);
				case TowerType.FireBomb: 
					return SplashCooldowns[ level ];
				case TowerType.Lightning: 
					return LightningCooldowns[ level ];
				case TowerType.Branching: 
                    return BranchingCooldowns[level] * (playerSave.HasAdvancedUpgrade( TowerType.Branching ) ? 0.85f : 1f);
                case TowerType.Charging: 
					return ChargingCooldowns[ level ];
                case TowerType.Earth: 
					return EarthCooldowns[ level ];
                case TowerType.Splash: 
					return SpreadCooldowns[ level ];
                case TowerType.Concussion: 
					return ConcussionCooldowns[ level ];
			}
			return 0;
		}
		
		public static float GetTowerSpeed( TowerType type, int level ) {
			switch( type ) {
				case TowerType.IceBolt: 
					return IceBoltSpeeds[ level ];
				case TowerType.FrostBolt: 
					return FrostBoltSpeeds[ level ];
				case TowerType.LongBolt: 
					return LongBoltSpeeds[ level ];
				case TowerType.Fire: 
					return FireSpeeds[ level ];
				case TowerType.Rapid: 
					return RapidSpeeds[ level ];
				case TowerType.FireBomb: 
					return SplashSpeeds[ level ];
                case TowerType.Earth: 
					return EarthSpeeds[ level ];
                case TowerType.Splash: 
					return SpreadSpeeds[ level ];
                case TowerType.Concussion: 
					return ConcussionSpeeds[ level ];
			}
			return 0;
		}
		
		public static string GetTowerSupportName(SupportType type) {
			switch( type ) {
				case SupportType.Damage:
					return "Damage";
				case SupportType.XP:
					return "XP";
				case SupportType.Range:
					return "Range";
				case SupportType.Gold:
					return "Gold";
			}

			return String.Empty;
		}

		public static Vector3 GetMineOffset( GroundTileScript gts ) {
			if( gts.DugNorth && gts.DugEast ) {
				return new Vector3( 7f, 7f, 0f );
			} else if( gts.DugNorth && gts.DugWest ) {
				return new Vector3( -7f, 7f, 0f );
			} else if( gts.DugSouth && gts.DugEast ) {
				return new Vector3( 7f, -7f, 0f );
			} else if( gts.DugSouth && gts.DugWest ) {
				return new Vector3( -7f, -7f, 0f );
			} else {
				return Vector3.zero;
			}	
		}

		public static bool IsActiveMineType( MineType type ) {
			return type != MineType.Exploded && type != MineType.None;
		}

		public static EnemyMoveType GetRandomMoveType() {
			switch (Utils.gameState.random.Next(0, 3)) {
				case 0: return EnemyMoveType.Left;
				case 1: return EnemyMoveType.Right;
				default: return EnemyMoveType.Center;
			}
		}

		public static float GetEnemyPathOffset(EnemyMoveType moveType, EnemyType type, int level) {
			// Armored, Taunt, Destroyer, FinalBoss
			if (type == Utils.EnemyType.Armored || type == Utils.EnemyType.Taunt || type == Utils.EnemyType.Destroyer || type == Utils.EnemyType.FinalBoss) {
				if (moveType == EnemyMoveType.Left) 
					return -15.0f;
				if (moveType == EnemyMoveType.Right) 
					return 15.0f;
				return 0.0f;

			// Weak, Normal, Fast LightningElemental
			} else if (type == Utils.EnemyType.Weak || type == Utils.EnemyType.Normal || type == Utils.EnemyType.Fast || type == Utils.EnemyType.LightningElemental) {
				if (moveType == EnemyMoveType.Left) 
					return -14.0f + Utils.gameState.random.Next(-4, 4 + 1);
				if (moveType == EnemyMoveType.Right) 
					return 14.0f + Utils.gameState.random.Next(-4, 4 + 1);
				return 0 + Utils.gameState.random.Next(-4, 4 + 1);

			// Tough, FireElemental, EarthElemental, Ogre, or Splitter L4
			} else if (type == Utils.EnemyType.Tough || type == Utils.EnemyType.EarthElemental || type == Utils.EnemyType.FireElemental || type == Utils.EnemyType.Ogre || (type == Utils.EnemyType.Splitter && level == 4)) {
				if (moveType == EnemyMoveType.Left) 
					return -12.0f + Utils.gameState.random.Next(-3, 3 + 1);
				if (moveType == EnemyMoveType.Right) 
					return 12.0f + Utils.gameState.random.Next(-3, 3 + 1);
				return 0 + Utils.gameState.random.Next(-3, 3 + 1);

			// Spawner L3
			} else if (type == Utils.EnemyType.Spawner && level == 2) {
				if (moveType == EnemyMoveType.Left) 
					return -7.0f;
				if (moveType == EnemyMoveType.Right) 
					return 7.0f;
				return 0;
			}
			if (moveType == EnemyMoveType.Left) 
				return -15.0f + Utils.gameState.random.Next(-3, 3 + 1);
			if (moveType == EnemyMoveType.Right) 
				return 15.0f + Utils.gameState.random.Next(-3, 3 + 1);
			return 0 + Utils.gameState.random.Next(-3, 3 + 1);
		}

		/////////////////
		// Number parsing 
		/////////////////
		public static string ZeroPadNumber(double d, int decimals) {
			string str = Math.Round(d, decimals).ToString(System.Globalization.CultureInfo.InvariantCulture);
			if (decimals > 0) {
				if (str.IndexOf(".") < 0) {str = str + ".0";}
				while (str.Substring(str.IndexOf(".") + 1, str.Length - (str.IndexOf(".") + 1)).Length < decimals) {str = str + "0";}
			}
			return str;			
		}

		public static string ZeroPadInt(int i, int totalCharacters) {
			string str = i.ToString();
			while (str.Length < totalCharacters) {str = "0" + str;};
			return str;			
		}

		public static string ZeroPadNumber(float f, int decimals) {
			return ZeroPadNumber(Convert.ToDouble(f), decimals);
		}

		/////////////////////////////////////
		// Tower Upgrade - XP and Damage Stuff
		/////////////////////////////////////
		public static void GetXPLevelRequirement(Utils.TowerType type, int level, out double previousLevel, out double nextLevel) {
			if (type != Utils.TowerType.IceBolt && type != Utils.TowerType.Fire && type != Utils.TowerType.Lightning && type != Utils.TowerType.Earth) {
				if (level == 3) {
					previousLevel = -1.0; nextLevel = -1.0; 
					return;
				}
				level += 3;
			} else {
				if (level == 3) {
					if (type == Utils.TowerType.IceBolt && !playerSave.Unlocked_LongBolt && !playerSave.Unlocked_Frostbolt) {
						previousLevel = -1.0; nextLevel = -1.0; 
						return;
					} else if (type == Utils.TowerType.Fire && (!playerSave.Unlocked_Rapid && !playerSave.Unlocked_FireBomb)) {
						previousLevel = -1.0; nextLevel = -1.0; 
						return;
					} else if (type == Utils.TowerType.Lightning && (!playerSave.Unlocked_Branching && !playerSave.Unlocked_Charging)) {
						previousLevel = -1.0; nextLevel = -1.0; 
						return;
                    } else if (type == Utils.TowerType.Earth && (!playerSave.Unlocked_Splash && !playerSave.Unlocked_Concussion)) {
                        previousLevel = -1.0; nextLevel = -1.0; 
                        return;
                    }
                }
			}
			previousLevel = XPRequirements[ level - 1 ];
			nextLevel = XPRequirements[ level ];
		}
		
		public static void GetXPValues( TowerType type, int level, double currentXP, out double adjustedXP, out double requiredXP ) {
			if (type != TowerType.IceBolt && type != TowerType.Fire && type != TowerType.Lightning && type != TowerType.Earth)
				level += 3;
			adjustedXP = currentXP - XPRequirements[ level - 1 ];
			requiredXP = XPRequirements[ level ] - XPRequirements[ level - 1 ];
			if( adjustedXP < 0 )
				adjustedXP = 0;
			if( adjustedXP > requiredXP )
				adjustedXP = requiredXP;
		}
		
		public static bool CanUpgrade( TowerType type, int level, double currentXP ) {

			// Check that the tower upgrade are unlocked
			if( !playerSave.Unlocked_TowerUpgrades ) {
				return false;
			}

			// Check if it's a basic tower
			if( level == 3 && type != TowerType.Fire && type != TowerType.IceBolt && type != TowerType.Lightning && type != TowerType.Earth ) {
				return false;
			}

			double adjustedXP = 0.0d;
			double requiredXP = 0.0d;
			GetXPValues( type, level, currentXP, out adjustedXP, out requiredXP );
			
			return adjustedXP >= requiredXP;
		}

		public static int GetTowerUpgradeCost( TowerType towerType, int level ) {

            if( level == 1 && (towerType == TowerType.IceBolt || towerType == TowerType.Fire || towerType == TowerType.Lightning || towerType == TowerType.Earth)) {
				return 100;
			}

			double cost = 0;
			double discount = 0;
			if( towerType == TowerType.IceBolt || towerType == TowerType.FrostBolt || towerType == TowerType.LongBolt ) {
				discount = playerSave.GetIceCostModifier();
			} else if( towerType == TowerType.Fire || towerType == TowerType.FireBomb || towerType == TowerType.Rapid ) {
				discount = playerSave.GetFireCostModifier();
			} else if( towerType == TowerType.Lightning || towerType == TowerType.Charging || towerType == TowerType.Branching) {
				discount = playerSave.GetLightningCostModifier();
			} else if( towerType == TowerType.Earth || towerType == TowerType.Splash || towerType == TowerType.Concussion) {
				discount = playerSave.GetEarthCostModifier();
			}
			
            if (towerType == TowerType.None) {
                return 0;
            }

            if (towerType == TowerType.IceBolt || towerType == TowerType.Fire || towerType == TowerType.Lightning || towerType == TowerType.Earth) {
                if (level == 2)
                {
                    cost = 50;
                }
                else if (level == 3)
                {
                    cost = 100;
                }
            } else {
                if (level == 1)
                {
                    cost = 200;
                }
                else if (level == 2)
                {
                    cost = 250;
                }
                else if (level == 3)
                {
                    cost = 300;
                }
            }
                
			return Convert.ToInt32(cost * (1.0d - discount));
		}
		
		////////////////////////
		// Analytics and Tracking
		////////////////////////

		#region Analytics
		public static void StartFlurrySession() {
			if (Analytics_FlurrySessionStarted == false) {
				#if UNITY_ANDROID
				FlurryAnalytics.startSession( Utils.AnalyticsFlurryKeyAndroid, false );
				#endif
				Analytics_FlurrySessionStarted = true;
			}
		}

		public static void LogEvent(string eventName, bool logToUA, bool logToFlurry) {
			LogEvent(eventName, null, logToUA, logToFlurry );
		}

		public static void LogEvent(string eventName, string parameterName, string parameterValue, bool logToUA, bool logToFlurry) {
			Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(parameterName, parameterValue);
			  
			LogEvent(eventName, parameters, logToUA, logToFlurry);
		}

		public static void LogEvent(string eventName, Dictionary<string, string> parameters, bool logToUA, bool logToFlurry) {
            if (logToUA) {
                try {
                    if (parameters == null)
                    {
                        Dictionary<string, object> parameters2 = new Dictionary<string, object>();
                        parameters2.Add("BLANK", "0");
                        Analytics.CustomEvent(eventName, parameters2);
                    }
                    else
                    {
                        Dictionary<string, object> parameters2 = new Dictionary<string, object>();
					    foreach (KeyValuePair<string, string> entry in parameters)
						   parameters2.Add(entry.Key, entry.Value);					
                        Analytics.CustomEvent(eventName, parameters2);
                    }
                } catch (Exception) {}                
            }

			if( logToFlurry ) {
                try
                {
                    #if UNITY_ANDROID
                    if (parameters == null)
                    {
						FlurryAnalytics.logEvent(eventName, false);
                    }
                    else
                    {
						FlurryAnalytics.logEvent(eventName, parameters, false);
                    }
                    #endif
                    
                }
                catch (Exception) { }
			}
		}
		#endregion
		
		/////////
		// Ads //
		/////////

		public static void DisplayBannerAd() {
			if( ShowAds ) {
                AdMobAndroid.createBanner(AdMobAdUnitID, AdMobAndroidAd.smartBanner, AdMobAdPlacement.BottomCenter);
			}
		}

		public static void DestroyBannerAd() {
			Utils.adDefault.Hide(false);
			#if UNITY_ANDROID
			AdMobAndroid.destroyBanner();
			#endif
		}

		public static void SetShowAds(bool show) {
			if( TestMode && TestMode_HideAd ) {
				show = false;
			}

			if( show != ShowAds ){
				ShowAds = show;
				ShowOrHideAdBanner();
			}
		}
        
        public static void SetDelayedAdsOff()
        {
            if (delayAdd == true)
            {
                delayAdd = false;
                ShowOrHideAdBanner();
            }
        }
        
        private static void ShowOrHideAdBanner()
        {
            if (delayAdd == false)
            {
                try {
                    if (ShowAds)
                    {
                        DisplayBannerAd();
                    }
                    else
                    {
                        DestroyBannerAd();
                    }

                    if (ShowAdsChanged != null) {
                        ShowAdsChanged(ShowAds);
                    }
                } catch (Exception) {}
            }
        }

		public static void RefreshAd() {
			#if UNITY_ANDROID
			AdMobAndroid.refreshAd();
			#endif
		}

		public static void AdReceived() {
			#if UNITY_ANDROID
			AdMobAndroid.hideBanner(false);
			#endif
			adDefault.Hide(true);
		}

		public static void AdFailed() {
			#if UNITY_ANDROID
			AdMobAndroid.hideBanner(true);
			#endif
			adDefault.Show();
		}
		
		private static void AdMobAndroidManager_receivedAdEvent ()
		{
			Utils.AdReceived();
		}
		
		private static void AdMobAndroidManager_failedToReceiveAdEvent (string obj)
		{
			Utils.AdFailed();
		}
		
		///////
		// IAP
		///////
		
		public static void InitialiseIAP() {

			Unibiller.onBillerReady += HandleonBillerReady;
			Unibiller.onPurchaseCompleteEvent += HandleonPurchaseCompleteEvent;
			Unibiller.onPurchaseDeferred += HandleonPurchaseDeferred;
			Unibiller.onPurchaseFailed += HandleonPurchaseFailed;
			Unibiller.onPurchaseRefunded += HandleonPurchaseRefunded;
			Unibiller.onTransactionsRestored += HandleonTransactionsRestored;
			Unibiller.Initialise(null);
		}

		static void HandleonTransactionsRestored (bool obj)
		{
            SetupIAPLicenses(false);

            if (IAPTransactionFinished != null) {
                IAPTransactionFinished(null, IAPTransactionState.Restored);
            }
		}

		static void HandleonPurchaseRefunded (PurchasableItem item)
		{
            LogEvent("Purchase Actions", "Refunded", item.Id, false, true);
            if (playerData.IAPsHandled.ToString().Contains(item.Id + ",")) {
                playerData.IAPsHandled = Utils.CutLastOccurenceFromString(playerData.IAPsHandled.ToString(), item.Id + ",");
                playerData.IAPCache = Utils.CutLastOccurenceFromString(playerData.IAPCache.ToString(), item.Id + ",");

                if (IAPDefinitions.IAPs[item.Id].Diamonds > 0) {
                    Utils.AddDiamonds(-IAPDefinitions.IAPs[item.Id].Diamonds, true);
                }
            }

            if (IAPTransactionFinished != null) {
                IAPTransactionFinished(item, IAPTransactionState.Refunded);
            }
		}

		static void HandleonPurchaseFailed (PurchaseFailedEvent pfe)
		{
            LogEvent("Purchase Actions", "Failed", pfe.PurchasedItem.Id, false, true);

			if (IAPTransactionFinished != null) {
                IAPTransactionFinished(pfe.PurchasedItem, IAPTransactionState.Failed);
            }
		}

		static void HandleonPurchaseDeferred (PurchasableItem item)
		{
            LogEvent("Purchase Actions", "Deferred", item.Id, false, true);

			if (IAPTransactionFinished != null) {
                IAPTransactionFinished(item, IAPTransactionState.Deferred);
            }
		}

		static void HandleonPurchaseCompleteEvent (PurchaseEvent pe)
		{
            LogEvent("Purchase Actions", "Completed", pe.PurchasedItem.Id, false, true);
            playerData.IAPQueue += pe.PurchasedItem.Id + ",";
            playerData.PurchaseNumber++;
            Save();
            Debug.Log("HandleonPurchaseCompleteEvent");

			Dictionary<string, string> parameters = new Dictionary<string, string>();
            int LevelNumber = (ActiveLevelNumber == null)? 0 : (int)ActiveLevelNumber;
            parameters.Add("Highest Level", playerSave.GetHighestLevelCompleted().ToString());
            parameters.Add("Played Time", Utils.GetTotalMinutesPlayed(false) );
            parameters.Add("In-Game Purchase", InGame? "1" : "0" );
            parameters.Add("Current Level", LevelNumber.ToString() );
            parameters.Add("Diamonds Spent", Utils.GetGroupedIntDiamonds(playerData.DiamondsSpent).ToString() );
            parameters.Add("Diamonds Total", Utils.GetGroupedIntDiamonds(playerData.Diamonds).ToString() );
            parameters.Add("Purchase Number", playerData.PurchaseNumber.ToString() );
            
            Utils.LogEvent("IAP Purchased - " + pe.PurchasedItem.Id, parameters, true, true);
			Utils.LogEvent("Purchase History", "IDs", Utils.playerData.IAPsHandled.ToString() + pe.PurchasedItem.Id, false, true);

            if(playerData.PurchaseNumber <= 5)
            {
                parameters.Remove("Purchase Number");
                parameters.Add("IAP Type", IAPDefinitions.IAPs[pe.PurchasedItem.Id].SimpleID );
                parameters.Add("Survival Attempts", playerSave.SurvivalAttempts.ToString());
				Utils.LogEvent("Purchase Number - " + ZeroPadInt(playerData.PurchaseNumber, 2), parameters, true, true);
            }

            playerData.BaseTotalSpend += IAPDefinitions.IAPs[pe.PurchasedItem.Id].BasePrice;
            Utils.LogEvent("Player Spend", "Spend Amount", Utils.GetGroupedIntDollars(Convert.ToInt32(playerData.BaseTotalSpend)).ToString(), false, true);
            Utils.SetAndLogSpendLevel(Convert.ToInt32(Math.Round(playerData.BaseTotalSpend, 0)));

            if (IAPTransactionFinished != null) {
                IAPTransactionFinished(pe.PurchasedItem, IAPTransactionState.Complete);
            }
		}

		static void HandleonBillerReady (UnibillState obj)
		{
			Debug.Log("HandleonBillerReady: " + obj.ToString());
            Utils.SetupIAPLicenses(obj == UnibillState.CRITICAL_ERROR || !Unibiller.Initialised);
		}

		public static void PurchaseLicense( string sourcePage, string productID ) {
			if (!Unibiller.Initialised) {
				return;
			}

			IAPDefinition definition = IAPDefinitions.IAPs[productID];
			if ((playerData.Diamonds + definition.Diamonds) > MaximumAllowedDiamonds) {
				 return;
			}

			if (HasJeweller && definition.UnlocksJeweller) {
				return;
			}

			Unibiller.initiatePurchase( Unibiller.GetPurchasableItemById(productID), "");
		}

		public static bool MarkQueuedIAPAsHandled(string id) {
			if (playerData.IAPQueue.ToString().Contains(id + ",")) {
                playerData.IAPQueue = Utils.CutLastOccurenceFromString(playerData.IAPQueue.ToString(), id + ",");
                playerData.IAPsHandled += id + ",";
                playerData.IAPCache += id + ",";
                return true;
            }
            return false;
		}

		public static void SetHasJeweller(bool hasJeweller)
		{
			if(HasJeweller != hasJeweller)
			{
				HasJeweller = hasJeweller;
				if (HasJewellerChanged != null) {
					HasJewellerChanged(null, null);
				}
			}
		}

		public static void SetHasCastle1(bool hasCastle)
		{
			HasCastle1 = hasCastle;
			if(!hasCastle && Utils.GetSelectedCastle() == 1) {
				SetSelectedCastle(0);
			}
		}

		public static void SetHasCastle2(bool hasCastle)
		{
			HasCastle2 = hasCastle;
			if(!hasCastle && Utils.GetSelectedCastle() == 2) {
				SetSelectedCastle(0);
			}
		}

		public static void SetHasCastle3(bool hasCastle)
		{
			HasCastle3 = hasCastle;
			if(!hasCastle && Utils.GetSelectedCastle() == 3) {
				SetSelectedCastle(0);
			}
		}

		public static void SetupIAPLicenses(bool loadFromBackup) {
			bool removeAds = true;
			bool purchasedJeweller = false;
			bool purchasedCraftsman = false;
			bool purchasedCastle = false;
            bool purchasedAncientCity = false;
            
			if (loadFromBackup == false) {
				string iapCache = string.Empty;
				for( int i = 0; i < Unibiller.AllNonConsumablePurchasableItems.Length; i++ ) {
					if( Unibiller.GetPurchaseCount( Unibiller.AllNonConsumablePurchasableItems[ i ] ) > 0 ) {
						removeAds = false;
						iapCache += Unibiller.AllNonConsumablePurchasableItems[ i ].Id + ",";

						if( Unibiller.AllNonConsumablePurchasableItems[ i ].Id == "com.selrivik.jeweller" || Unibiller.AllNonConsumablePurchasableItems[ i ].Id == "com.selrivik.special1" ) {
							purchasedJeweller = true;
						}
						if( Unibiller.AllNonConsumablePurchasableItems[ i ].Id == "com.selrivik.castle1" || Unibiller.AllNonConsumablePurchasableItems[ i ].Id == "com.selrivik.special2" ) {
							purchasedCraftsman = true;
						}
						if( Unibiller.AllNonConsumablePurchasableItems[ i ].Id == "com.selrivik.castle2" || Unibiller.AllNonConsumablePurchasableItems[ i ].Id == "com.selrivik.special2" ) {
							purchasedCastle = true;
						}
						if( Unibiller.AllNonConsumablePurchasableItems[ i ].Id == "com.selrivik.castle3" || Unibiller.AllNonConsumablePurchasableItems[ i ].Id == "com.selrivik.special2" ) {
							purchasedAncientCity = true;
						}
					}
				}
				playerData.IAPCache = iapCache;
			} else {
				string iapCache = playerData.IAPCache.ToString();
				purchasedJeweller = iapCache.Contains( "com.selrivik.jeweller" ) || iapCache.Contains( "com.selrivik.special1" );
				purchasedCraftsman = iapCache.Contains( "com.selrivik.castle1" ) || iapCache.Contains( "com.selrivik.special2" );
				purchasedCastle = iapCache.Contains( "com.selrivik.castle2" ) || iapCache.Contains( "com.selrivik.special2" );
                purchasedAncientCity = iapCache.Contains("com.selrivik.castle3") || iapCache.Contains("com.selrivik.special2");
				removeAds = !(iapCache.Contains("com.selrivik.removeads") || purchasedJeweller || purchasedCraftsman || purchasedCastle || purchasedAncientCity);
			}

			SetShowAds(removeAds);

			SetHasJeweller(purchasedJeweller);

			SetHasCastle1(purchasedCraftsman);

			SetHasCastle2(purchasedCastle);

			SetHasCastle3(purchasedAncientCity);

			SetSelectedCastle(Utils.playerData.PrefferedCastle);
		}

		public static int GetNumberOfNonConsumablesOwned() {
			int count = 0;
			if (Unibiller.Initialised) {
				for( int i = 0; i < Unibiller.AllNonConsumablePurchasableItems.Length; i++ ) {
					count += Unibiller.GetPurchaseCount(Unibiller.AllNonConsumablePurchasableItems[i]);
				}	
			}	

			return count;
		}

		public static void HandleIAP( string IAPID ) {
			Debug.Log("Handling IAP: " + IAPID);
			if( IAPDefinitions.IAPs.ContainsKey( IAPID ) ) {

                if (IAPID == "com.selrivik.special1" || IAPID == "com.selrivik.special2") {
                    playerData.DontAllowSpecialOfferBeforeThisDate = DateTime.Now.AddDays(2);
                }

                if ((int)IAPDefinitions.IAPs[IAPID].Diamonds > 0) {
                    AddDiamonds((int)IAPDefinitions.IAPs[IAPID].Diamonds, true);
                }
                if (IAPDefinitions.IAPs[IAPID].HidesAds) {
                    SetShowAds(false);
                }
                if (IAPDefinitions.IAPs[IAPID].UnlocksJeweller) {
                    SetHasJeweller(true);
                }
                if (IAPID == "com.selrivik.castle1") {
                    SetHasCastle1(true);
                    SetSelectedCastle(1);
                }
                if (IAPID == "com.selrivik.castle2") {
                    SetHasCastle2(true);
                    SetSelectedCastle(2);
                }
                if (IAPID == "com.selrivik.castle3") {
                    SetHasCastle3(true);
                    SetSelectedCastle(3);
                }
                if (IAPID == "com.selrivik.special2")
                {
                    SetHasCastle1(true);
                    SetHasCastle2(true);
                    SetHasCastle3(true);
                    SetSelectedCastle(1);
                }

                MarkQueuedIAPAsHandled(IAPID);
                Save();
				Debug.Log(IAPID + " handled");
			}
		}

		public static string GetLocalisedPrice(string productID) {
			if (Unibiller.Initialised && Unibiller.GetPurchasableItemById(productID).localizedPriceString != null) {
				return Unibiller.GetPurchasableItemById(productID).localizedPriceString;
			}
		    return string.Empty;
		}

		public static bool StringSupportedByDefaultFont(string checkString) {
		    for (int characterNumber = 0; characterNumber < checkString.Length; characterNumber++)
		    {
                if (!Utils.BasicCurrencyCharacters.Contains(checkString.Substring(characterNumber, 1)))
		        {
		            return false;
		        }
		    }
		    return true;
		}

		public static bool CurrentLanguageUsesDefaultFont()
        {
            if (LocalizationManager.CurrentLanguage == LANG_ENGLISH || 
                LocalizationManager.CurrentLanguage == LANG_FRENCH ||
                LocalizationManager.CurrentLanguage == LANG_GERMAN ||
                LocalizationManager.CurrentLanguage == LANG_ITALIAN ||
                LocalizationManager.CurrentLanguage == LANG_PORTUGUESE ||
                LocalizationManager.CurrentLanguage == LANG_SPANISH)
            {
                return true;
            }
            return false;
        }

		public static void SetLocalisedPrice(TextMeshPro primaryLabel, TextMeshPro secondardLabel, string productID) {
			string price = GetLocalisedPrice(productID);
		    if (price == string.Empty)
		    {
                primaryLabel.text = LocalizationManager.GetTermTranslation("Shop/Buy", false);
                primaryLabel.gameObject.SetActive(true);
                secondardLabel.gameObject.SetActive(false);
		    }
		    else
		    {
                if (CurrentLanguageUsesDefaultFont() && StringSupportedByDefaultFont(price))
                {
                    primaryLabel.text = price;
                    primaryLabel.gameObject.SetActive(true);
                    secondardLabel.gameObject.SetActive(false);
                }
                else
                {
                    secondardLabel.text = price;
                    secondardLabel.gameObject.SetActive(true);
                    primaryLabel.gameObject.SetActive(false);
                }
		    }
		}

		/////////
		// Castle
		/////////
		
		public static void SetSelectedCastle(int selected) {
			if (InGame == false) {
			if (selected == 3 && HasCastle3) {
                    if (SelectedCastle != 3) {
                        SelectedCastle = 3;
                        playerData.PrefferedCastle = 3;
                        if (SelectedCastleChanged != null) {
                            SelectedCastleChanged(null, null);
                        }
                    }
	                return;
            } else if (selected == 2 && HasCastle2) {
                    if (SelectedCastle != 2) {
                        SelectedCastle = 2;
                        playerData.PrefferedCastle = 2;
                        if (SelectedCastleChanged != null) {
                            SelectedCastleChanged(null, null);
                        }
                    }
                    return;
			} else if (selected == 1 && HasCastle1) {
	                if (SelectedCastle != 1) {
	                    SelectedCastle = 1;
	                    playerData.PrefferedCastle = 1;
	                    if (SelectedCastleChanged != null) {
	                        SelectedCastleChanged(null, null);
	                    }
	                }
	                return;
	            } else if (SelectedCastle != 0) {
	                SelectedCastle = 0;
	                playerData.PrefferedCastle = 0;
	                if (SelectedCastleChanged != null) {
	                    SelectedCastleChanged(null, null);
	                }
	                return;
				}
			}
		}

		/////////
		// Castle
		/////////
		
		public static int GetSelectedCastle()
		{
            if (SelectedCastle == 3 && HasCastle3)
                return 3;
            if (SelectedCastle == 2 && HasCastle2)
                return 2;
			if (SelectedCastle == 1 && HasCastle1)
				return 1;

            return 0;
		}

        /////////////
        // IncenitvisedVideoAd via Unity
        /////////////

        public static void InitializeIncentivisedAds() {
            if (Advertisement.isSupported && playerData.OfferVideoAds == true && Advertisement.isInitialized == false) {
                Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID");
            }
        }

        public static bool IsIncentivisedVideoAdReady() {
            return (Advertisement.isSupported && Advertisement.isInitialized && Advertisement.IsReady("rewardedVideo"));
        }

        public static void PlayIncentivisedVideoAd() {
            if (Advertisement.isSupported && Advertisement.isInitialized && Advertisement.IsReady("rewardedVideo")) {
                
                Advertisement.Show("rewardedVideo", new ShowOptions 
                {
                    resultCallback = delegate(ShowResult result) {
                    if (result == ShowResult.Finished) {
                        TimeLastVideoAdFinished = Time.realtimeSinceStartup;
                    	WatchedLastVideoAd = true;
                        if( IncentivisedVideoFinished != null ) {
                            IncentivisedVideoFinished(null, null);
                        }
                    } else {
                        return;
                    }
                }});
            }
        }

		#region Tower Types
		
        public static bool IsIceTowerType(this TowerType type)
        {
            if (type == TowerType.IceBolt || type == TowerType.FrostBolt || type == TowerType.LongBolt)
            {
                return true;
            }
            return false;
        }
        
        public static bool IsFireTowerType(this TowerType type)
        {
            if (type == TowerType.Fire || type == TowerType.Rapid || type == TowerType.FireBomb)
            {
                return true;
            }
            return false;
        }
        
        public static bool IsLightningTowerType(this TowerType type)
        {
            if (type == TowerType.Lightning || type == TowerType.Branching || type == TowerType.Charging)
            {
                return true;
            }
            return false;
        }
        
        public static bool IsEarthTowerType(this TowerType type)
        {
            if (type == TowerType.Earth || type == TowerType.Splash || type == TowerType.Concussion)
            {
                return true;
            }
            return false;
        }
        
        public static bool IsBasicTowerType(TowerType type)
        {
            if (type == TowerType.IceBolt || type == TowerType.Fire || type == TowerType.Lightning || type == TowerType.Earth)
            {
                return true;
            }
            return false;
        }
        
        public static bool IsAdvancedTowerType(TowerType type)
        {
            if (type == TowerType.FrostBolt || type == TowerType.LongBolt || type == TowerType.Rapid || type == TowerType.FireBomb || type == TowerType.Branching || type == TowerType.Charging || type == TowerType.Splash || type == TowerType.Concussion)
            {
                return true;
            }
            return false;
        }
		
		#endregion

		////////////
		// Diamonds
		////////////
		
		public static void AddDiamonds( int diamonds, bool save = true ) {
			if( diamonds != 0 ) {
				playerData.Diamonds += diamonds;

				if( diamonds < 0 ) {
					if( playerData.DiamondsSpent < 1500 && playerData.DiamondsSpent - diamonds >= 1500 ) {
						playerData.UnlockAchievement( PlayerData.AchievementKey.DiamondSpender_1500 );
					} else if( playerData.DiamondsSpent < 15000 && playerData.DiamondsSpent - diamonds >= 15000 ) {
						playerData.UnlockAchievement( PlayerData.AchievementKey.DiamondSpender_15000 );
					}

					playerData.DiamondsSpent -= diamonds;
					if (gameState != null) {
						gameState.DiamondsSpent -= diamonds;
					}
				}

				if( playerData.Diamonds < 0 ) {
					playerData.Diamonds = 0;
				} else if( playerData.Diamonds > MaximumAllowedDiamonds ) {
					playerData.Diamonds = MaximumAllowedDiamonds;
				}
				
				ObscuredPrefs.SetInt("PlayerData.Diamonds", playerData.Diamonds);
				if (DiamondsUpdated != null) {
					DiamondsUpdated(diamonds, null);
				}
			}

			if (save) {
				Save();
            }
		}

		///////////////////
		// Out of Game Merge
		///////////////////
		
		public static string GetTotalStarsPercentString() {
			int percent = Convert.ToInt32(Math.Round((Convert.ToDouble(playerSave.TotalStars) / Convert.ToDouble(Utils.TotalNumberOfStarsInGame)) * 100.0, 0));
			if (playerSave.TotalStars > 0 && percent == 0) {
				return "1<size=-70>%</size>";
			} else if (playerSave.TotalStars != Utils.TotalNumberOfStarsInGame && percent == 100) {
				return "99<size=-70>%</size>";
			}
			return percent.ToString() + "<size=-70>%</size>";
		}

		public static string GetTotalRelicsPercentString() {
			int percent = Convert.ToInt32(Math.Round((Convert.ToDouble(playerSave.TotalRelics) / Convert.ToDouble(Utils.TotalNumberOfRelicsInGame)) * 100.0, 0));
			if (playerSave.TotalRelics > 0 && percent == 0) {
				return "1<size=-70>%</size>";
			} else if (playerSave.TotalRelics != Utils.TotalNumberOfRelicsInGame && percent == 100) {
				return "99<size=-70>%</size>";
			}
			return percent.ToString() + "<size=-70>%</size>";
		}

        public static String CutLastOccurenceFromString(String source, String stringToCutOut)
        {
            // This has to cope with these sorts of cases: re-enqueue to IAP Queue when it just failed. It find the same String twice until the one at the end is removed.
            int negativeOffset = source.LastIndexOf(stringToCutOut);
            if (negativeOffset >= 0)
            {
                String newStr = String.Empty;
                if (negativeOffset > 0) {
                    newStr += source.Substring(0, negativeOffset);
                }
                if (negativeOffset + stringToCutOut.Length < source.Length) {
                    newStr += source.Substring(negativeOffset + stringToCutOut.Length, source.Length - (negativeOffset + stringToCutOut.Length));
                }
                return newStr;
            }
            return source;
        }

        public static string GetLevelNumberGroup(int levelNumber)
        {
            int count = 0;
            int targetNumber = 0;
            while (true)
            {
                count++;
                if (levelNumber < (count) * 10)
                {
                    targetNumber = count - 1;
                    break;
                }
                
                if (count > 100) {
                    targetNumber = 99;
                    break;
                }
            }
            return ZeroPadInt(targetNumber, 2);
        }

		public static int GetGroupedIntTotalPlayTime(int minutes) {
			if (minutes <= 60) { return minutes; } 
			if (minutes <= 300) { return (minutes / 5) * 5;}
			if (minutes < 2400) { return (minutes / 15) * 15; }
			else { return (minutes / 60) * 60; }
		}	

		public static int GetGroupedIntGameTime(int seconds) {
			if (seconds <= 1800) { return (seconds / 30) * 30; } 
			else { return (seconds / 60) * 60; }
		}	

		
		public static int GetGroupedIntDollars(int dollars) {
			if (dollars <= 100) { return dollars; } 
			
			if (dollars < 500) { return (dollars / 5) * 5;}
			if (dollars < 1000) { return (dollars / 10) * 10;}
			if (dollars < 5000) { return (dollars / 50) * 50;}
			if (dollars < 15000) { return (dollars / 100) * 100;}
			
			return (dollars / 1000) * 1000;
		}			
		
		public static int GetGroupedIntScore(int score) {
			return (score / 50) * 50;
		}	

		public static int GetGroupedIntDiamonds(int diamonds) {
			if (diamonds <= 25000) {
				return (diamonds / 250) * 250; }	// 250
		
			if (diamonds < 100000) {
				return (diamonds / 1000) * 1000;}		// 1000
			if (diamonds < 1000000) {
				return (diamonds / 10000) * 10000;}	// 10000
			else {
				return (diamonds / 50000) * 50000; }	// 50000
		}	
			
		//// Device Analytics Helpers ////
		public static string GetPixelWidthString(float width) {
			if (width <= 600) {return "600px";}
			if (width <= 640) {return "640px";}
			if (width <= 720) {return "720px";}
			if (width <= 768) {return "768px";}
			if (width <= 800) {return "800px";}
			if (width <= 1080) {return "1080px";}
			if (width <= 1200) {return "1200px";}
			return "+1536px";
		}
		
		public static string GetGraphicsRAMString(int megabytes) {
			if (megabytes <= 128) {return "128 MB";}
			if (megabytes <= 192) {return "192 MB";}
			if (megabytes <= 256) {return "256 MB";}
			if (megabytes <= 512) {return "512 MB";}
			if (megabytes <= 1024) {return "1 GB";}
			if (megabytes <= 1536) {return "1.5 GB";}

			return "2+ GB";
		}	

		public static string GetSystemRAMString(int megabytes) {
			if (megabytes <= 256) {return "256 MB";}
			if (megabytes <= 512) {return "512 MB";}
			if (megabytes <= 1024) {return "1 GB";}
			if (megabytes <= 1536) {return "1.5 GB";}
			if (megabytes <= 2048) {return "2 GB";}
			if (megabytes <= 3072) {return "3 GB";}

			return "4+ GB";
		}	
		
		public static void SetAndLogSpendLevel(int roundedDollarsSpent) {
			int[] SpendLevels = { 1,2,3,4,5,6,7,8,9,10,12,15,20,30,40,50,60,70,80,90,100,125,150,175,200,250,
				300,350,400,450,500,600,700,800,900,1000,1250,1500,1750,2000,3000,4000,5000,6000,7000,8000,9000,
				10000,20000,30000,40000,50000,60000,70000,80000,90000,100000 };
			
			for (int i = 0; i < SpendLevels.Length; i++) {
				if (SpendLevels[i] <= roundedDollarsSpent) {
					if (playerData.BaseSpendLevel < SpendLevels[i]) {
						playerData.BaseSpendLevel = SpendLevels[i];
						LogEvent("Player Spend", "Spend Level", playerData.BaseSpendLevel.ToString(), false, true);
					}
				} else { return;}
			}
		}

		public static void LogSecondsPlayed( bool isPausing ) {
			if( isPausing ) {
				UpdateSecondsPlayed();
				Save();
			} else {
				applicationLogTime = DateTime.Now;
			}
		}

		public static void UpdateSecondsPlayed() {
			TimeSpan playedTime = new TimeSpan(DateTime.Now.Ticks - applicationLogTime.Ticks);
			if (playedTime.TotalSeconds > 0) {
				playerData.SecondsPlayed += Convert.ToInt32(playedTime.TotalSeconds);
			}
			applicationLogTime = DateTime.Now;
		}

		public static string GetTotalMinutesPlayed(bool group) {
			UpdateSecondsPlayed();
			if (group) {
				return Utils.GetGroupedIntTotalPlayTime(playerData.SecondsPlayed / 60).ToString();
			} else {
				return (playerData.SecondsPlayed / 60).ToString();
			}	
		}

		public static bool BonusChapter1Unlocked() {
			return playerSave.LevelData[61] != null && playerSave.LevelData[61].Unlocked;
		}
        
		public static void ResetPersisentObjects() {
			Utils.loadingScreen.transform.parent = Utils.persistentObjectsParent.transform;
			Utils.helpScreen.transform.parent = Utils.persistentObjectsParent.transform;
			Utils.achievementsScreen.transform.parent = Utils.persistentObjectsParent.transform;
			Utils.shopScreen.transform.parent = Utils.persistentObjectsParent.transform;
			Utils.persistentObjectsParent.transform.parent = null;
			Utils.mainCamera = null;

            SetPersistentObjectsButtonCamera(null);
		}

		public static void SetPersistentObjectsButtonCamera(Camera camera) {
			tk2dButton[] buttons = persistentObjectsParent.gameObject.GetComponentsInChildren<tk2dButton>(true);
			for (int i = 0; i < buttons.Length; i++) {
				buttons[i].viewCamera = camera;
			}
		}

		public static Color GetChapterTint(int index, bool isMenu = false) {
			switch (index) {
				case 0: return ChapterTint_00;
				case 1: return ChapterTint_01;
				case 2: return ChapterTint_02;
				case 3: return ChapterTint_03;
				case 4: return ChapterTint_04;
				case 5: return isMenu? ChapterTint_05_Menu : ChapterTint_05;
				default: return Color.white;
			}
		}	

		public static Color GetCloudTint(int index) {
			switch (index) {
				case 0: return CloudTint_00;
				case 1: return CloudTint_01;
				case 2: return CloudTint_02;
				case 3: return CloudTint_03;
				case 4: return CloudTint_04;
				case 5: return CloudTint_05;
				default: return Color.white;
			}
		}

        public static string GetCurrentLanguageCode() 
        {
            if (LocalizationManager.CurrentLanguage == LANG_ENGLISH) {
                return "EN-US";
            } else if (LocalizationManager.CurrentLanguage == LANG_FRENCH) {
                return "FR-FR";
            } else if (LocalizationManager.CurrentLanguage == LANG_GERMAN) {
                return "DE-DE";
            } else if (LocalizationManager.CurrentLanguage == LANG_ITALIAN) {
                return "IT-IT";
            } else if (LocalizationManager.CurrentLanguage == LANG_SPANISH) {
                return "ES-ES";
            } else if (LocalizationManager.CurrentLanguage == LANG_PORTUGUESE) {
                return "PT-BR";
            } else if (LocalizationManager.CurrentLanguage == LANG_CHINESE_SIMPLIFIED) {
                return "ZH-CN";
            } else if (LocalizationManager.CurrentLanguage == LANG_CHINESE_TRADITIONAL) {
                return "ZH-TW";
            } else if (LocalizationManager.CurrentLanguage == LANG_TURKISH) {
                return "TU-TU";
            } else if (LocalizationManager.CurrentLanguage == LANG_RUSSIAN) {
                return "RU-RU";
            }
            return "EN-US";
        }

        public static string GetPlatform() {
            return "Android";
        }
	}
}

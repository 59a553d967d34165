/*
 * Plays the menu side from the boot scene: title, level pages and locks, the survival gate,
 * returning from a game, upgrades, castles and purchases, the shop and safe code, restoring
 * purchases, settings and language, resetting progress, achievements, leaderboards, news, the info
 * screen and rating prompt, house ads, the encyclopedia and save persistence. Each test taps named
 * objects, then inspects the screen dump, the loaded scenes, Utils state and the XML that
 * PlayerPrefs holds. Platform calls that only print, such as quitting, opening links or posting
 * scores, are checked through Output, which captures the console around one action.
 */
using System;
using System.IO;
using Dig;
using Dig.Common;
using UnityEngine;
using Xunit;

namespace Tests
{
	// The menu-side jobs (JOBS.md 1-21), each played from the boot scene as a player would.
	public class MenuJobTests : GameTest
	{
		/// <summary>
		/// Console.Out is swapped for a StringWriter only while the action runs. The finally block
		/// restores it, so an assert that fails inside the action still leaves the console as it
		/// was. The method returns everything written during the action.
		/// </summary>
		static string Output(Action play)
		{
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				play();
			}
			finally
			{
				Console.SetOut(console);
			}
			return output.ToString();
		}

		[Fact]
		public void J01_StartUpShowsTheTitleWithMusic()
		{
			// At 0.1 s only the splash scene is loaded. By 1.6 s the menu scene has replaced it
			// and the persistent objects exist, and 6 s more let the title buttons and the menu
			// music come up.
			Wait(0.1f);
			Assert.Equal(new[] { "SplashScene" }, Player.LoadedScenes);
			Wait(1.5f);
			Assert.Equal(new[] { "MenuScene" }, Player.LoadedScenes);
			Assert.True(Utils.persistentObjectsParent != null);
			Wait(6f);
			Assert.Contains("TS_StartButton", Screen());
			AudioSource music = Find<AudioSource>("MUSIC");
			Assert.True(music.isPlaying);
			Assert.Equal("M_Menu", music.clip.name);
		}

		[Fact]
		public void J02_TitleMenuBackKeyAndQuitSaves()
		{
			MainMenu();
			Assert.Contains("MM_Back", Screen());
			// The first Escape goes back from the main menu to the title, and a second Escape on
			// the title opens the quit dialog.
			Example.Host.Key("Escape");
			Assert.Contains("TS_StartButton", Screen());
			Assert.DoesNotContain("MM_Back", Screen());
			Example.Host.Key("Escape");
			Wait(0.5f);
			Assert.True(Active("QuitScreen_Yes"));
			// GamesWon is changed just before the quit tap, so finding 7 in the saved PlayerData
			// proves that the quit itself saved the data.
			Utils.playerData.GamesWon = 7;
			string output = Output(() => Tap("QuitScreen_Yes"));
			Assert.Contains("Application.Quit", output);
			Assert.Contains("<GamesWon>7</GamesWon>", PlayerPrefs.GetString("PlayerData"));
		}

		[Fact]
		public void J03_LevelPagesFollowTheirLocks()
		{
			// With level 16 unlocked, the pages are moved both with the next arrow and with page
			// tabs. Page 0 holds the leaderboards button instead of level buttons.
			Utils.playerSave.LevelData[16].Unlocked = true;
			MainMenu();
			Assert.Contains("LevelNumber: \"1\"", Screen());
			Tap("MM_NextLevelPage");
			Wait(1f);
			Assert.Contains("LevelNumber: \"16\"", Screen());
			Assert.DoesNotContain("LevelButton_1: ", Screen());
			Tap("MM_NextLevelPage");
			Tap("MM_Page3");
			Wait(1f);
			Assert.Contains("LevelButton_16: ", Screen());
			Tap("MM_Page0");
			Wait(1f);
			Assert.Contains("MM_Leaderboards", Screen());
			Assert.DoesNotContain("LevelButton_16: ", Screen());
		}

		[Fact]
		public void J04_AnUnlockedLevelLoadsTheGame()
		{
			MainMenu();
			// Level 2 is still locked, so tapping it sets no active level.
			Tap("LevelButton_2");
			Assert.Null(Utils.ActiveLevelNumber);
			Tap("LevelButton_1");
			Assert.Equal(1, Utils.ActiveLevelNumber);
			// The loading screen shows at once, and after 3 s both game scenes are loaded and
			// LastLevelPlayed has been recorded.
			Assert.True(Utils.loadingScreen.gameObject.activeInHierarchy);
			Wait(3f);
			Assert.Equal(new[] { "GamePreScene", "GameScene" }, Player.LoadedScenes);
			Assert.Equal(1, Utils.playerSave.LastLevelPlayed);
		}

		[Fact]
		public void J05_SurvivalOpensOnceLevel10IsWon()
		{
			Utils.playerSave.LevelData[10].Unlocked = true;
			MainMenu();
			Tap("MM_Page0");
			Wait(1f);
			Assert.False(Active("MM_Survival"));
			// While survival is locked, a tap on its shield starts nothing.
			Tap("MM_SurvivalShield");
			Assert.Null(Utils.ActiveLevelNumber);

			Tap("MM_Page1");
			Wait(1f);
			// A recorded win on level 10 unlocks survival, and the menu shows an unlock notice
			// that has to be closed before the survival button can be used.
			PlayLevel(10, 1, 10);
			Assert.True(Utils.playerSave.Unlocked_Survival);
			Tap("Unlock_OK");
			Wait(1f);
			Tap("MM_Survival");
			Assert.Equal(-1, Utils.ActiveLevelNumber);
			Wait(3f);
			Assert.Equal(new[] { "GamePreScene", "GameScene" }, Player.LoadedScenes);
			Assert.Equal(-1, Utils.playerSave.LastLevelPlayed);
		}

		[Fact]
		public void J06_BackFromAGameShowsResultsAndTheChapterNotice()
		{
			Utils.playerSave.LevelData[15].Unlocked = true;
			MainMenu();
			// A three-star win on level 15 brings the chapter 2 notice. Closing it clears
			// UnlockChapter2, and level 15's button then shows its third star.
			PlayLevel(15, 3, 15);
			Assert.Equal(new[] { "MenuPreScene", "MenuScene" }, Player.LoadedScenes);
			Assert.Contains("MM_Back", Screen());
			Assert.Contains("UnlockScreenText: \"" + I2.Loc.LocalizationManager.GetTermTranslation("Unlock/Chapter2"), Screen());
			Tap("Unlock_OK");
			Wait(3f);
			Assert.False(Utils.UnlockChapter2);
			Assert.Contains("LevelNumber: \"16\"", Screen());
			Tap("MM_Page1");
			Wait(1f);
			Assert.True(Example.Host.Find("LevelButton_15").GetComponent<LevelButton>().StarSprite3.gameObject.activeSelf);
		}

		[Fact]
		public void J07_UpgradeTutorialBuysAndRefundsWithStarsAndRelics()
		{
			Utils.playerSave.AvailableStars = 5;
			Utils.playerSave.AvailableRelics = 2;
			Utils.playerSave.TotalRelics = 2;
			MainMenu();
			Tap("MM_Upgrades");
			Wait(1f);
			Tap("Tutorial_OK");
			Wait(0.5f);
			Tap("US_FireButton");
			Tap("Skill_Fire_00");
			// The first purchase spends one star (5 to 4) and completes the upgrade-screen
			// tutorial, which then shows its closing step.
			Tap("US_PurchaseSkill");
			Wait(0.5f);
			TowerUpgrades fire = Utils.playerSave.TowerUpgrades[Utils.playerSave.GetTowerUpgradeIndex(Utils.SkillCategory.Fire)];
			Assert.True(fire.GetByIndex(0));
			Assert.Equal(4, Utils.playerSave.AvailableStars);
			Assert.True(Utils.playerSave.CompletedUpgradeScreenTutorial);
			Tap("Tutorial_OK");
			Wait(0.5f);

			Tap("Skill_Fire_00");
			// Undo refunds the star, taking it from 4 back to 5.
			Tap("US_UndoSkill");
			Assert.False(fire.GetByIndex(0));
			Assert.Equal(5, Utils.playerSave.AvailableStars);

			Tap("US_RelicButton");
			Wait(0.5f);
			Tap("Tutorial_OK");
			Wait(0.5f);
			Tap("Skill_Relic_00");
			Tap("US_PurchaseSkill");
			Assert.True(Utils.playerSave.GetRelicUpgradeByIndex(0));
			// The relic skill's price is read from its button, so the expected balance follows
			// whatever that skill costs.
			Assert.Equal(2 - Find<SkillButton>("Skill_Relic_00").SkillDefinition.SkillCost, Utils.playerSave.AvailableRelics);
		}

		[Fact]
		public void J08_BuildScreenSelectsOwnedCastlesAndSendsOffersToBilling()
		{
			MainMenu();
			Tap("MM_Build");
			Wait(1f);
			Tap("Unlock_OK");
			Wait(0.5f);
			Tap("Build_Next");
			Assert.Contains("Title: \"" + I2.Loc.LocalizationManager.GetTermTranslation("Build/Castle_Dwarf_Title"), Screen());
			// With nothing bought, the billing dialog ends in its failed state and the castle
			// stays unowned.
			Tap("Build_Buy");
			Wait(0.5f);
			Assert.True(Utils.shopScreen.iapDialog.Result_Failed.activeInHierarchy);
			Assert.False(Utils.HasCastle1);
			Tap("IAPDialog_Close");
			Wait(0.5f);

			// Marking the castle product as purchased makes it owned and selects castle 1 straight
			// away.
			Unibiller.TestMarkPurchased("com.selrivik.castle1");
			Assert.True(Utils.HasCastle1);
			Assert.Equal(1, Utils.GetSelectedCastle());
			Tap("IAPDialog_Close");
			Tap("Build_Prev");
			// Buy on a castle that is already owned selects it and saves it as the preferred
			// castle.
			Tap("Build_Buy");
			Assert.Equal(0, Utils.GetSelectedCastle());
			Assert.Equal(0, Utils.playerData.PrefferedCastle);
		}

		[Fact]
		public void J09_ShopAndSpecialOfferPurchasesEndUnpaid()
		{
			Utils.playerSave.SeenDiamond = true;
			Utils.playerSave.LevelData[10].Unlocked = true;
			MainMenu();
			Tap("MM_Shop");
			Wait(1f);
			Tap("Shop_Diamonds1");
			Wait(0.5f);
			Assert.True(Utils.shopScreen.iapDialog.Result_Failed.activeInHierarchy);
			Assert.Contains("ResultFailedTitle: \"" + I2.Loc.LocalizationManager.GetTermTranslation("Shop/FailedTitle"), Screen());
			// The failed purchase adds no diamonds, and closing the shop leaves no price label on
			// screen.
			Assert.Equal(0, (int)Utils.playerData.Diamonds);
			Tap("IAPDialog_Close");
			Tap("Shop_Close");
			Wait(1f);
			Assert.DoesNotContain("PriceLabel", Screen());

			Tap("SpecialOfferButton");
			Wait(0.5f);
			// Opening the special offer shows its dialog and marks it as seen, but buying it fails
			// like any other purchase.
			Assert.True(Utils.shopScreen.iapDialog.Shop_IAPDialog_Special1IAP.activeInHierarchy);
			Assert.True(Utils.playerData.SeenSpecialOffer1);
			Tap("Shop_IAPDialog_Special1");
			Wait(0.5f);
			Assert.True(Utils.shopScreen.iapDialog.Result_Failed.activeInHierarchy);
			Assert.False(Utils.HasJeweller);
		}

		[Fact]
		public void J10_PromoCode123AddsFiftyDiamondsOnce()
		{
			Utils.playerSave.SeenDiamond = true;
			MainMenu();
			Tap("MM_Shop");
			Wait(1f);
			Tap("Shop_Safe");
			Wait(0.5f);
			// Drags of 70, 140 and 210 set the dials to 1, 2 and 3, which is 70 units for each
			// digit.
			Example.Host.Drag("SafeDial1", 0f, 70f);
			Example.Host.Drag("SafeDial2", 0f, 140f);
			Example.Host.Drag("SafeDial3", 0f, 210f);
			Wait(0.5f);
			// Each dial's window shows the digit dialled, and no other
			Assert.Contains("SafeDial1: (button)\n  1: [Menu_Shop_Safe_1]\n  SafeDial2: (button)\n  2: [Menu_Shop_Safe_2]\n  SafeDial3: (button)\n  3: [Menu_Shop_Safe_3]\n", Screen());
			Assert.DoesNotContain("0: [Menu_Shop_Safe_0]", Screen());
			Tap("Safe_CodeSubmit");
			Wait(0.5f);
			Assert.Equal(50, (int)Utils.playerData.Diamonds);
			Assert.Contains("DiamondsLabel: \"50\"", Screen());
			Tap("IAPDialog_Close");
			Wait(0.5f);
			// Submitting the same code again is refused with the used-code message, and diamonds
			// stay at 50.
			Tap("Safe_CodeSubmit");
			Wait(0.5f);
			Assert.Equal(50, (int)Utils.playerData.Diamonds);
			Assert.Contains("InvalidCodeText: \"" + I2.Loc.LocalizationManager.GetTermTranslation("Shop/Safe_UsedCode"), Screen());
		}

		[Fact]
		public void J11_RestorePurchasesBringsBackTheJeweller()
		{
			// bought before this install
			Unibiller.TestMarkPurchased("com.selrivik.jeweller");
			// A fresh PlayerData means the jeweller can only come back through the restore button,
			// not from saved data.
			Utils.playerData = new PlayerData();
			Title();
			Tap("TS_Settings");
			Wait(0.5f);
			Tap("Settings_RestorePurchases");
			Wait(0.5f);
			Assert.True(Utils.HasJeweller);
			Assert.Contains("ResultGeneralTitle: \"" + I2.Loc.LocalizationManager.GetTermTranslation("Shop/RestoredTitle"), Screen());
		}

		[Fact]
		public void J12_SettingsTogglesAreSaved()
		{
			Title();
			Tap("TS_Settings");
			Wait(0.5f);
			Tap("Settings_ToggleMusic");
			Tap("Settings_ToggleSound");
			Tap("Settings_ToggleVibrate");
			// Turning music off stops it at once and changes its icon. The three flags are written
			// as false once the settings screen is closed.
			Assert.False(Find<AudioSource>("MUSIC").isPlaying);
			Assert.Contains("Settings_ToggleMusic: [Menu_Icon_Music_Off]", Screen());
			Tap("Settings_Close");
			Wait(1f);
			Assert.DoesNotContain("Settings_ToggleMusic", Screen());
			string saved = PlayerPrefs.GetString("PlayerData");
			Assert.Contains("<PlayMusic>false</PlayMusic>", saved);
			Assert.Contains("<PlaySounds>false</PlaySounds>", saved);
			Assert.Contains("<PlayVibrations>false</PlayVibrations>", saved);
		}

		[Fact]
		public void J13_LanguageChoiceIsKept()
		{
			Title();
			Tap("TS_Settings");
			Wait(0.5f);
			Tap("Settings_Language_French");
			Assert.Equal(Utils.LANG_FRENCH, I2.Loc.LocalizationManager.CurrentLanguage);
			Tap("Settings_Close");
			Wait(1f);

			// Restarting the host plays a second launch on the same prefs file, so the French
			// choice has to come back from the save.
			Example.Host.Start();
			Title();
			Tap("TS_Settings");
			Wait(0.5f);
			Assert.Contains("Settings_Language_French: [Menu_Button_Blue]", Screen());
			Tap("Settings_Close");
			Wait(1f);
			Tap("TS_StartButton");
			Wait(1f);
			Tap("MM_Help");
			Wait(1f);
			Assert.Contains("\"Encyclopédie\"", Screen());
		}

		[Fact]
		public void J14_ResetProgressStartsOverFromTheSplash()
		{
			Utils.playerSave.LevelData[2].Unlocked = true;
			Utils.playerSave.AvailableStars = 9;
			MainMenu();
			Tap("MM_Settings");
			Wait(0.5f);
			Tap("Settings_ResetProgress");
			Wait(0.5f);
			// Confirming the reset goes straight to the splash scene with stars and unlocks
			// already cleared. The title then writes the cleared save back to PlayerPrefs.
			Tap("Settings_Reset_OK");
			Assert.Equal(new[] { "SplashScene" }, Player.LoadedScenes);
			Assert.Equal(0, Utils.playerSave.AvailableStars);
			Assert.False(Utils.playerSave.LevelData[2].Unlocked);
			Wait(7f);
			Assert.Equal(new[] { "MenuScene" }, Player.LoadedScenes);
			Assert.Contains("TS_StartButton", Screen());
			Assert.Contains("<AvailableStars>0</AvailableStars>", PlayerPrefs.GetString("PlayerSave"));

			// The fresh title hides the house ad; the banner, still there, fails again within a minute
			Assert.DoesNotContain("Banner_0", Screen());
			// A full minute gives the banner time to fail again and be replaced by the first house
			// ad.
			Wait(60f);
			Assert.Contains("Banner_01: ", Screen());
		}

		[Fact]
		public void J15_AchievementsListToastAndUnlockFromPlay()
		{
			Utils.playerData.AutoGameHubLogin = false;
			MainMenu();
			Tap("MM_Achievements");
			Wait(1f);
			Assert.Contains("CardIcon: [Achievements_CompleteLevel_1_Grey]", Screen());
			Tap("Achievements_Close");
			Wait(1f);

			Utils.gameState = LevelDefinitions.GetLevel(1);
			// The win is saved with no game played, and the achievement toast appears within half
			// a second.
			Utils.playerSave.SaveNormalModeVictory(1, 3, true, 1, 1);
			Wait(0.5f);
			Assert.Contains("AchievementName: \"" + I2.Loc.LocalizationManager.GetTermTranslation("Achievement/CompleteLevel_1_Name"), Screen());
			// In, shown for 3 s, then fading over 2 s: 0.75 s into the fade it is part way out
			Wait(4f);
			// The 0.2 to 0.8 range allows some slack around the exact moment of the check.
			Assert.InRange(Find<AchievementScript>("AchievementScript").AchievementHeading.color.a, 0.2f, 0.8f);
			Tap("MM_Achievements");
			Wait(1f);
			Assert.Contains("CardIcon: [Achievements_CompleteLevel_1]", Screen());
		}

		[Fact]
		public void J16_SignInPostsAndShowsLeaderboards()
		{
			MainMenu();
			// The local user is already signed in by the time the main menu is reached.
			Assert.True(Social.localUser.authenticated);
			Utils.playerSave.LevelData[1].Unlocked = true;
			Utils.gameState = LevelDefinitions.GetLevel(1);
			Utils.playerSave.SaveNormalModeVictory(1, 3, true, 1, 1);
			Tap("MM_Page0");
			Wait(1f);
			string output = Output(() => Tap("MM_Leaderboards"));
			// The printed post pairs the stars leaderboard's ID with the 3 stars just won.
			Assert.Contains(Utils.LeaderboardList["StarsCollected"].LeaderboardID + " 3", output);

			// The menu's sign-in again, while signed in, reports no failure
			bool? reported = null;
			// reported stays null if the callback never runs, so NotEqual(false) accepts either no
			// report or a success.
			Utils.socialUtils.LoginComplete += (success, achievements, leaderboards) => reported = success;
			Utils.socialUtils.LoginToGameHub(false, false, false);
			Assert.NotEqual(false, reported);
		}

		[Fact]
		public void J17_NewsFromTheServerShowsAndOpensItsLink()
		{
			Utils.playerData.TimesLoaded = 2;
			Title();
			// With TimesLoaded at 2, the title shows the news banner in its alert state.
			Assert.Contains("TS_News: [Menu_News_Banner_Alert]", Screen());
			Tap("TS_News");
			Wait(1f);
			Assert.Equal(1, Find<NewsButton>("NS_NewsButton1").newsItem.ID);
			Assert.Equal(2, Find<NewsButton>("NS_NewsButton2").newsItem.ID);
			// Opening the news records item 1 as the last one displayed.
			Assert.Equal(1, Utils.playerData.LastNewsItemDisplayed1);
			string output = Output(() => Tap("NS_NewsButton1"));
			Assert.Contains("Application.OpenURL: https://www.facebook.com/ExampleStudio/", output);
			Tap("NS_NewsButton2");
			Wait(1f);
			// The second news item leads to the shop, where the first diamond offer is listed.
			Assert.Contains("Shop_Diamonds1", Screen());
		}

		[Fact]
		public void J18_InfoScreenAndRateMePrompt()
		{
			Title();
			Tap("TS_Info");
			Wait(1f);
			Assert.Contains("InstallID: \"" + Utils.playerData.licenseID + "\"", Screen());
			Assert.Contains("VersionLabel: \"v" + Utils.VersionNumber + "\"", Screen());
			// The rate button prints a store link for the game.
			Assert.Contains("market://details?id=com.selrivik.digfender", Output(() => Tap("Info_RateUs")));
			Tap("Info_Close");
			Wait(1f);

			// With 2000 seconds played, the next win brings up the rating prompt on the return to
			// the menu.
			Utils.playerData.SecondsPlayed = 2000;
			Utils.playerSave.LevelData[1].Unlocked = true;
			Tap("TS_StartButton");
			PlayLevel(1, 3, 1);
			Assert.True(Active("RateMe_Later"));
			Tap("RateMe_Later");
			// Later moves the review date more than six days ahead and keeps RequestReview on.
			Assert.True(Utils.playerData.RequestReviewDate > DateTime.Now.AddDays(6));
			Assert.True(Utils.playerData.RequestReview);
		}

		[Fact]
		public void J19_HouseAdsStandInForBannersAndRotate()
		{
			Title();
			Assert.Contains("Banner_01: ", Screen());
			// After 30 s the second house ad has replaced the first, and tapping it opens a link.
			Wait(30f);
			Assert.Contains("Banner_02: ", Screen());
			Assert.DoesNotContain("Banner_01: ", Screen());
			Assert.Contains("Application.OpenURL: https://www.facebook.com/SelriVik", Output(() => Tap("Banner_02")));
		}

		[Fact]
		public void J20_EncyclopediaShowsCards()
		{
			MainMenu();
			Tap("MM_Help");
			Wait(1f);
			Tap("Help_Towers");
			Wait(0.5f);
			Assert.Contains("CardTitle: \"" + I2.Loc.LocalizationManager.GetTermTranslation("Tower/IceBolt_Name"), Screen());
			// Selecting a card marks it as selected and opens its expanded area. Back closes the
			// card list and returns to the categories.
			Tap("HelpCard_0");
			Wait(1f);
			HelpCardScript card = Find<HelpCardScript>("HelpCard_0");
			Assert.True(card.Selected);
			Assert.True(card.ExpandedArea.activeSelf);
			Tap("Help_Back");
			Assert.False(Active("HelpCard_0"));
			Assert.True(Active("Help_Towers"));
			Tap("Help_Close");
			Wait(1f);
			Assert.False(Active("Help_Towers"));
		}

		[Fact]
		public void J21_ProgressSurvivesARestart()
		{
			MainMenu();
			Utils.gameState = LevelDefinitions.GetLevel(1);
			Utils.playerSave.SaveNormalModeVictory(1, 3, true, 1, 1);
			Utils.Save();

			// a new run: the save is read as the Utils static constructor does
			Utils.playerSave = new PlayerSave();
			Utils.playerData = new PlayerData();
			// Load reads the save back into fresh objects, so the three stars on level 1 can only
			// have come from PlayerPrefs.
			Utils.Load();
			Assert.Equal(3, Utils.playerSave.LevelData[1].Stars);
			// After a relaunch the main menu follows the loaded save and shows level 2.
			Example.Host.Start();
			MainMenu();
			Assert.Contains("LevelNumber: \"2\"", Screen());
		}
	}
}

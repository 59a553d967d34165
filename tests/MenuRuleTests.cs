/*
 * Drives the menu through taps and waits from GameTest and checks the rules the menu screens keep.
 * These rules cover popups that swallow taps and raise PopupClosed once, the upgrade alert, news
 * filtering, relic card purchases and the order of unlock notices. Each fact sets save data in
 * Utils.playerSave or Utils.playerData before opening the title or main menu. News is planted by
 * CachedNews writing Utils.newsOrder and Utils.newsItems, and ShownNews reads the chosen items
 * back from the two news buttons.
 */
using System.Linq;
using Dig;
using Dig.Common;
using UnityEngine;
using Xunit;

namespace Tests
{
	// The rules the menu side leans on: popups, the upgrade trees, the news filters and the mended slips.
	public class MenuRuleTests : GameTest
	{
		static MenuScreen Menu
		{
			// Looked up through Find on every access, so no screen reference is kept between
			// facts.
			get { return Find<MenuScreen>("MenuScreen"); }
		}

		static string Notice(string term)
		{
			// Only the label, an opening quote and the translated term, with no closing quote, so
			// Assert.Contains matches it whatever follows inside the Screen() text.
			return "UnlockScreenText: \"" + I2.Loc.LocalizationManager.GetTermTranslation(term);
		}

		// News as the server sent it earlier (NewsScreen.DownloadNews keeps it in Utils)
		static void CachedNews(string order, params string[] items)
		{
			Utils.newsOrder = order;
			// Fields go in raw: CachedNews("1:1", "<ID>1</ID>") yields
			// "<NewsItemCollection><NewsItems><NewsItem><ID>1</ID></NewsItem></NewsItems></NewsItemCollection>",
			// so each argument must be valid inner XML.
			Utils.newsItems = "<NewsItemCollection><NewsItems>" + string.Concat(items.Select(fields => "<NewsItem>" + fields + "</NewsItem>")) + "</NewsItems></NewsItemCollection>";
		}

		static int ShownNews(int button)
		{
			NewsButton shown = button == 1 ? Menu.NewsScreen.NewsButton1 : Menu.NewsScreen.NewsButton2;
			// -1 marks a button with no item and cannot clash with the positive IDs used here.
			return shown.newsItem == null ? -1 : shown.newsItem.ID;
		}

		[Fact]
		public void PopupClosedComesOnceWhenAShownPopupHasShrunk()
		{
			Title();
			PopupDialog reset = Menu.SettingsScreen.resetScreen;
			int closed = 0;
			// Counts every raise for the whole fact, including the later reopening of settings.
			reset.PopupClosed += (sender, e) => closed++;
			// Opening the settings hides the reset dialog, never shown yet
			Tap("TS_Settings");
			Wait(0.5f);
			Assert.Equal(0, closed);

			Tap("Settings_ResetProgress");
			Wait(0.5f);
			Tap("Settings_Reset_Cancel");
			// The dialog is still active right after the cancel tap. PopupClosed fires only once
			// the half-second wait has let it shrink away.
			Assert.Equal(0, closed);
			Assert.True(reset.gameObject.activeSelf);
			Wait(0.5f);
			Assert.Equal(1, closed);
			Assert.False(reset.gameObject.activeSelf);

			Tap("Settings_Close");
			Wait(1f);
			Tap("TS_Settings");
			Wait(0.5f);
			// Reopening settings hides the dialog again, but the count stays at 1.
			Assert.Equal(1, closed);
		}

		[Fact]
		public void APopupTakesTheTapsOnTheButtonsItCovers()
		{
			Utils.playerSave.LevelData[10].Unlocked = true;
			Utils.playerSave.Unlocked_Survival = true;
			Title();
			Tap("TS_Settings");
			Wait(1f);
			Tap("TS_StartButton");
			Wait(1f);
			// The start tap lands on the open settings popup, so the main menu's back button never
			// appears.
			Assert.DoesNotContain("MM_Back", Screen());
			Tap("Settings_Close");
			Wait(1f);
			Tap("TS_StartButton");
			Wait(1f);

			// The special offer (a persistent screen) over the survival page
			Tap("MM_Page0");
			Wait(1f);
			Tap("SpecialOfferButton");
			Wait(1.5f);
			Tap("MM_Survival");
			// The offer dialog covers the survival button, so nothing is set. After it closes, the
			// same tap sets -1.
			Assert.Null(Utils.ActiveLevelNumber);
			Tap("IAPDialog_Close");
			Wait(1f);
			Tap("MM_Survival");
			Assert.Equal(-1, Utils.ActiveLevelNumber);
		}

		[Fact]
		public void AchievementsOpenedInThePausedGameShowAllCardsOnceGrown()
		{
			Utils.playerData.AutoGameHubLogin = false;
			Utils.playerSave.LevelData[1].Stars = 1;
			MainMenu();
			Tap("LevelButton_1");
			Wait(6f);
			Tap("GameMenu_PauseButton");
			Wait(0.5f);
			// Time is stopped here, so the checks below show the popup growing to full scale while
			// the game is paused.
			Assert.Equal(0f, Time.timeScale);

			string lastCard = "AchievementCard_" + (Utils.AchievementList.Count - 1);
			Tap("PS_Achievements");
			Assert.True(Active("AchievementsPopup"));
			Assert.False(Active(lastCard));
			Wait(0.5f);
			Assert.True(Active(lastCard));
			Assert.Equal(1f, Utils.achievementsScreen.PopupScript.transform.localScale.x);
		}

		[Fact]
		public void UpgradeAlertNeedsAnAffordableUnlockedSkill()
		{
			Utils.playerSave.CompletedUpgradeScreenTutorial = true;
			MainMenu();
			Assert.False(Active("UpgradeAlertSprite"));

			// All the trees bought but skills 7 and 9: skill 9 (3 stars) waits on 7 (4 stars); 14 (3 stars) is a bonus row
			foreach (TowerUpgrades tree in Utils.playerSave.TowerUpgrades)
			{
				for (int i = 0; i < 14; i++)
				{
					tree.SetByIndex(i, i != 7 && i != 9);
				}
			}
			// Three stars cannot buy skill 7 (four stars), skill 9 waits on 7, and 14 stays
			// hidden, so nothing is affordable and the alert stays off.
			Utils.playerSave.AvailableStars = 3;
			Tap("MM_Upgrades");
			Wait(1f);
			Assert.True(Active("Skill_Ice_13"));
			Assert.False(Active("Skill_Ice_14"));
			Tap("US_Close");
			Wait(1f);
			Assert.False(Active("UpgradeAlertSprite"));

			// Unlocking level 61 shows skill 14, which the three stars cover, so the alert comes
			// on.
			Utils.playerSave.LevelData[61].Unlocked = true;
			Tap("MM_Upgrades");
			Wait(1f);
			Assert.True(Active("Skill_Ice_14"));
			Tap("US_Close");
			Wait(1f);
			Assert.True(Active("UpgradeAlertSprite"));
		}

		[Fact]
		public void NewsSkipsJewellerOutOfRangeAndUnknownLinkItems()
		{
			// Before the purchase, items 1 and 7 lead the order and fill both buttons. Items 2 and
			// 3 fall outside the version range and 4 has an unknown link. Once the jeweller hides
			// 1 and 7, items 5 and 6 take the buttons.
			CachedNews("1:1,7,2,3,4,5,6",
				"<ID>1</ID><HideIfJewellerPurchased>true</HideIfJewellerPurchased>",
				"<ID>7</ID><HideIfAdsRemoved>true</HideIfAdsRemoved>",
				"<ID>2</ID><MinVersion>1.4</MinVersion>",
				"<ID>3</ID><MaxVersion>1.3.2.9</MaxVersion>",
				"<ID>4</ID><InGameLink>ARENA</InGameLink>",
				"<ID>5</ID><MinVersion>" + Utils.VersionNumber + "</MinVersion><MaxVersion>" + Utils.VersionNumber + "</MaxVersion>",
				"<ID>6</ID><InGameLink>Store</InGameLink>");
			MainMenu();
			Assert.Equal(1, ShownNews(1));
			Assert.Equal(7, ShownNews(2));

			// The jeweller also removes the ads
			Unibiller.TestMarkPurchased("com.selrivik.jeweller");
			Assert.True(Utils.HasJeweller);
			PlayLevel(1, 3);
			Assert.Equal(5, ShownNews(1));
			Assert.Equal(6, ShownNews(2));
		}

		[Fact]
		public void NewsWhoseImageFailsCanBeClosedAtOnce()
		{
			// The server has no French news images
			I2.Loc.LocalizationManager.CurrentLanguage = Utils.LANG_FRENCH;
			Utils.playerData.TimesLoaded = 2;
			Title();
			Tap("TS_News");
			Wait(1f);
			// Checked one second after opening, even though the image download fails.
			Assert.True(Active("NS_CloseButton"));
		}

		[Fact]
		public void Slip5_RelicCardsFourAndNineBuyTheirOwnUpgrades()
		{
			Utils.playerSave.SeenRelicUpgrades = true;
			Utils.playerSave.GoldBonus1 = true;
			Utils.playerSave.SupportRangeBonus1 = true;
			Utils.playerSave.CrystalMiningBonus1 = true;
			Utils.playerSave.AvailableRelics = 6;
			Utils.playerSave.TotalRelics = 9;
			MainMenu();
			Tap("MM_Upgrades");
			Wait(1f);
			Tap("US_RelicButton");
			Wait(0.5f);
			// Card 4 sets SupportXPBonus1 but not SupportDamageBonus1, which only card 9 sets. The
			// six relics pay for both cards and end at 0.
			Tap("Skill_Relic_04");
			Tap("US_PurchaseSkill");
			Assert.True(Utils.playerSave.SupportXPBonus1);
			Assert.False(Utils.playerSave.SupportDamageBonus1);
			Tap("Skill_Relic_09");
			Tap("US_PurchaseSkill");
			Assert.True(Utils.playerSave.SupportDamageBonus1);
			Assert.Equal(0, Utils.playerSave.AvailableRelics);
		}

		[Fact]
		public void Slip7_ChapterNoticeComesBeforeSurvivalAndClearsItsOwnFlag()
		{
			Utils.playerSave.LevelData[10].Unlocked = true;
			MainMenu();
			// levels 10 to 15 played one after another (the game's Next button)
			PlayLevel(10, 3, 10, 15);
			Assert.Contains(Notice("Unlock/Chapter2"), Screen());
			Tap("Unlock_OK");
			Wait(1f);
			// OK clears only the chapter flag while the survival flag stays set, so the survival
			// notice follows after level 16.
			Assert.False(Utils.UnlockChapter2);
			Assert.True(Utils.UnlockSurvival);

			PlayLevel(16, 3);
			Assert.Contains(Notice("Unlock/Survival"), Screen());
		}
	}
}

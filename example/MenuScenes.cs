using Dig;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Example
{
	// The splash, the menu and the scene that leads back to the menu from a game.
	// Screens keep their own object at (0, 0) and show their content through a PopupDialog child (several run coroutines
	// on their own object). Buttons sit in slots (Make.Clickable), where no code moves them; the level buttons, skill
	// buttons, survival-page buttons and page arrows, which code places or moves, are kept 20 off the slot grid.
	public static partial class Scenes
	{
		const string MainMenuButton = "MainMenuButton";

		static tk2dCamera SceneCamera(string name, float y, string tag)
		{
			GameObject go = Make.Obj(name, null, 0f, y, -10f);
			go.tag = tag;
			Make.Add<Camera>(go);
			return Make.Add<tk2dCamera>(go);
		}

		static TextMeshPro Label(string name, Transform parent, float x = 0f, float y = 0f)
		{
			return Make.Child<TextMeshPro>(name, parent, x, y);
		}

		static Localize Text(string name, Transform parent)
		{
			TextMeshPro label = Label(name, parent);
			return Make.Add<Localize>(label.gameObject);
		}

		static tk2dSprite Sprite(string name, Transform parent, string spriteName = null)
		{
			tk2dSprite sprite = Make.Child<tk2dSprite>(name, parent);
			if (spriteName != null)
			{
				sprite.SetSprite(spriteName);
			}
			return sprite;
		}

		static tk2dSprite SpriteButton(string name, Transform parent, string tag = null)
		{
			return Make.Button(name, parent, tag).GetComponent<tk2dSprite>();
		}

		static void SplashScene()
		{
			SplashScreen splash = Make.Add<SplashScreen>(Make.Obj("SplashScreen"));
			splash.MainCamera = SceneCamera("MainCamera", 0f, "MainCamera");
		}

		static void MenuPreScene()
		{
			Make.Add<PreMenuClearScript>(Make.Obj("PreMenuClear"));
		}

		static void MenuScene()
		{
			tk2dCamera mainCamera = SceneCamera("MainCamera", 0f, "MainCamera");
			tk2dCamera backgroundCamera = SceneCamera("BackgroundCamera", 3000f, "Untagged");
			PersistentSetup(mainCamera.ScreenCamera, null);

			WeatherScript weather = Weather();
			TitleScreen title = Title();

			// The main menu: its buttons, the level pages and the labels MenuScreen fills
			GameObject menu = Make.Obj("MainMenu");
			foreach (string name in new[] { "MM_Back", "MM_Settings", "MM_Upgrades", "MM_Build", "MM_Help", "MM_Achievements" })
			{
				Make.Button(name, menu.transform, MainMenuButton);
			}
			GameObject shopButton = Make.Button("MM_Shop", menu.transform, MainMenuButton).gameObject;
			GameObject specialOffer = Make.Button("SpecialOfferButton", menu.transform, MainMenuButton).gameObject;
			Label("SpecialOfferLabel", specialOffer.transform);

			GameObject levelButtonParent = Make.Obj("LevelButtonParent", menu.transform);
			GameObject[] levelPages = new GameObject[6];
			for (int i = 0; i < levelPages.Length; i++)
			{
				levelPages[i] = Make.Obj("LevelPage" + i, levelButtonParent.transform);
			}
			tk2dSprite[] pageButtons = new tk2dSprite[6];
			for (int i = 0; i < pageButtons.Length; i++)
			{
				// registered by MenuScreen itself, so not tagged
				pageButtons[i] = SpriteButton("MM_Page" + i, menu.transform);
				if (i == 0)
				{
					Sprite("SurvivalIcon", pageButtons[i].transform);
				}
				else
				{
					Label("PageLabel", pageButtons[i].transform);
				}
			}
			GameObject levelNav = Make.Obj("LevelNavParent", menu.transform, 20f);
			tk2dSprite previousPage = SpriteButton("MM_PreviousLevelPage", levelNav.transform, MainMenuButton);
			tk2dSprite nextPage = SpriteButton("MM_NextLevelPage", levelNav.transform, MainMenuButton);

			// Survival page widgets, 20 below the grid once the level pages sit at y 320
			GameObject survival = Make.Obj("SurvivalPanel", levelPages[0].transform, 0f, -300f);
			GameObject leaderboards = Make.Button("MM_Leaderboards", survival.transform, MainMenuButton).gameObject;
			GameObject survivalShield = Make.Button("MM_SurvivalShield", survival.transform, MainMenuButton).gameObject;
			GameObject survivalButton = Make.Button("MM_Survival", survival.transform, MainMenuButton).gameObject;
			GameObject survivalStats = Make.Obj("SurvivalStats", survival.transform);

			GameObject upgradeAlert = Make.Obj("UpgradeAlertSprite", menu.transform);
			Make.Add<BounceScript>(upgradeAlert);
			GameObject buildAlert = Make.Obj("BuildAlertSprite", menu.transform);
			Make.Add<BounceScript>(buildAlert);

			// Popups over the title, the menu and its screens (z -2); each has a box across the screen behind its buttons
			GameObject popups = Make.Obj("Popups", null, 0f, 0f, -3.5f);
			PopupDialog unlockScreen = Make.Child<PopupDialog>("UnlockScreen", popups.transform);
			Localize unlockText = Text("UnlockScreenText", unlockScreen.transform);
			Make.Button("Unlock_OK", unlockScreen.transform, MainMenuButton);
			Cover(Make.Obj("UnlockBackground", unlockScreen.transform, 0f, 0f, 0.1f));
			PopupDialog rateMeScreen = Make.Child<PopupDialog>("RateMeScreen", popups.transform);
			foreach (string name in new[] { "RateMe_Close", "RateMe_OK", "RateMe_Later", "RateMe_Never" })
			{
				Make.Button(name, rateMeScreen.transform, MainMenuButton);
			}
			Cover(Make.Obj("RateMeBackground", rateMeScreen.transform, 0f, 0f, 0.1f));
			PopupDialog quitScreen = Make.Child<PopupDialog>("QuitScreen", popups.transform);
			foreach (string name in new[] { "QuitScreen_Close", "QuitScreen_No", "QuitScreen_Yes" })
			{
				Make.Button(name, quitScreen.transform, MainMenuButton);
			}
			Cover(Make.Obj("QuitBackground", quitScreen.transform, 0f, 0f, 0.1f));

			NewsScreen news = News(title.NewsSprite);
			SettingsScreen settings = Settings();
			InfoScreen info = Info();
			UpgradeScreen upgrade = Upgrade();
			BuildScreen build = Build(buildAlert);

			// Last, so that the screens' Start (the upgrade groups, the settings language buttons) runs before it hides them
			MenuScreen screen = Make.Add<MenuScreen>(Make.Obj("MenuScreen"));
			screen.MainCamera = mainCamera;
			screen.BackgroundCamera = backgroundCamera;
			screen.TitleScreen = title;
			screen.MainMenu = menu;
			screen.Prefab_LevelButton = LevelButtonPrefab();
			screen.NewsScreen = news;
			screen.SettingsScreen = settings;
			screen.InfoScreen = info;
			screen.UpgradeScreen = upgrade;
			screen.BuildScreen = build;
			screen.UnlockScreen = unlockScreen;
			screen.RateMeScreen = rateMeScreen;
			screen.QuitScreen = quitScreen;
			screen.UnlockScreenText = unlockText;
			screen.SpecialOfferButton = specialOffer;
			screen.WeatherScript = weather;
			screen.ShopButton = shopButton;
			screen.LevelButtonParent = levelButtonParent;
			screen.LevelPages = levelPages;
			screen.LevelNavParent = levelNav;
			screen.PrevLevelPageButton = previousPage;
			screen.NextLevelPageButton = nextPage;
			screen.LevelPageButtons = pageButtons;
			screen.UpgradeAlertSprite = upgradeAlert;
			screen.BuildAlertSprite = buildAlert;
			screen.MM_Leaderboards = leaderboards;
			screen.MM_SurvivalShield = survivalShield;
			screen.MM_Survival = survivalButton;
			screen.SurvivalStats = survivalStats;
			screen.SurvivalTitle = Label("SurvivalTitle", survival.transform);
			screen.SurvivalHighestScore = Label("SurvivalHighestScore", survivalStats.transform);
			screen.SurvivalHighestScoreOutline = Label("SurvivalHighestScoreOutline", survivalStats.transform);
			screen.SurvivalHighestScoreLabel = Label("SurvivalHighestScoreLabel", survivalStats.transform);
			screen.SurvivalHighestWave = Label("SurvivalHighestWave", survivalStats.transform);
			screen.SurvivalHighestWaveOutline = Label("SurvivalHighestWaveOutline", survivalStats.transform);
			screen.SurvivalHighestWaveLabel = Label("SurvivalHighestWaveLabel", survivalStats.transform);
			screen.SurvivalLastScore = Label("SurvivalLastScore", survivalStats.transform);
			screen.SurvivalLastScoreOutline = Label("SurvivalLastScoreOutline", survivalStats.transform);
			screen.SurvivalLastScoreLabel = Label("SurvivalLastScoreLabel", survivalStats.transform);
			screen.SurvivalSmallShield1 = Sprite("SurvivalSmallShield1", survival.transform);
			screen.SurvivalSmallShield2 = Sprite("SurvivalSmallShield2", survival.transform);
			screen.SurvivalUnlockLabel = Make.Obj("SurvivalUnlockLabel", survival.transform);
			screen.SurvivalPlayNowLabel = Make.Obj("SurvivalPlayNowLabel", survival.transform);
			screen.SurvivalDescriptionLabel = Make.Obj("SurvivalDescriptionLabel", survival.transform);
			Make.Fill(screen, 3, menu.transform);
			screen.BottomNav.AnchorPoint = tk2dBaseSprite.Anchor.LowerCenter;
		}

		static WeatherScript Weather()
		{
			WeatherScript weather = Make.Add<WeatherScript>(Make.Obj("Weather", null, 0f, 3000f));
			// sprites whose names the script cuts before their last digit
			weather.SpriteList1 = new[] { Sprite("Mountains", weather.transform, "Background_Mountains_1") };
			weather.SpriteList2 = new[] { Sprite("Mountains_Fade", weather.transform, "Background_Mountains_1") };
			weather.CastleSprite = Sprite("Castle", weather.transform, "Background_Castle_0");
			weather.CloudGroup1 = Make.Obj("CloudGroup1", weather.transform).transform;
			weather.CloudGroup2 = Make.Obj("CloudGroup2", weather.transform).transform;
			weather.CloudSprites = new[] { Sprite("Cloud", weather.CloudGroup1) };
			weather.backgroundStars = Make.Child<BackgroundStars>("BackgroundStars", weather.transform);
			Make.Set(weather.backgroundStars, "Stars", new[] { Sprite("Star", weather.backgroundStars.transform) });
			Make.Fill(weather);
			return weather;
		}

		static TitleScreen Title()
		{
			TitleScreen title = Make.Add<TitleScreen>(Make.Obj("TitleScreen"));
			title.PlayButton = Make.Button<tk2dSlicedSprite>("TS_StartButton", title.transform, MainMenuButton).GetComponent<tk2dSlicedSprite>();
			title.PlayButtonLabel = Label("PlayButtonLabel", title.PlayButton.transform);
			title.InfoSprite = SpriteButton("TS_Info", title.transform, MainMenuButton);
			title.SettingsSprite = SpriteButton("TS_Settings", title.transform, MainMenuButton);
			title.FacebookSprite = SpriteButton("TS_Facebook", title.transform, MainMenuButton);
			title.TwitterSprite = SpriteButton("TS_Twitter", title.transform, MainMenuButton);
			title.NewsSprite = SpriteButton("TS_News", title.transform, MainMenuButton);
			Make.Fill(title);
			title.Logo.SetSprite("Menu_Title_Logo");
			return title;
		}

		static NewsScreen News(tk2dSprite titleNews)
		{
			NewsScreen news = Make.Add<NewsScreen>(Make.Obj("NewsScreen", null, 0f, 0f, -2f));
			news.PopupScript = Make.Child<PopupDialog>("NewsPopup", news.transform);
			news.Background = Make.Obj("Background", news.PopupScript.transform, 0f, 0f, 0.1f);
			Cover(news.Background);
			news.CloseButton = Make.Button("NS_CloseButton", news.PopupScript.transform, MainMenuButton).gameObject;
			news.NewsButton1 = NewsButton("NS_NewsButton1", news.PopupScript.transform);
			news.NewsButton2 = NewsButton("NS_NewsButton2", news.PopupScript.transform);
			news.NewsButtonLarge = NewsButton("NS_NewsButtonLarge", news.PopupScript.transform);
			news.TS_News = titleNews;
			return news;
		}

		static NewsButton NewsButton(string name, Transform parent)
		{
			NewsButton button = Make.Add<NewsButton>(Make.Button(name, parent, MainMenuButton).gameObject);
			Make.Fill(button);
			return button;
		}

		static SettingsScreen Settings()
		{
			SettingsScreen settings = Make.Add<SettingsScreen>(Make.Obj("SettingsScreen"));
			settings.zIndex = -2f;
			Transform popup = (settings.popupScript = Make.Child<PopupDialog>("SettingsPopup", settings.transform)).transform;
			Make.Button("Settings_Close", popup, "SettingsButton");
			settings.SoundSprite = SpriteButton("Settings_ToggleSound", popup, "SettingsButton");
			settings.MusicSprite = SpriteButton("Settings_ToggleMusic", popup, "SettingsButton");
			settings.VibrateSprite = SpriteButton("Settings_ToggleVibrate", popup, "SettingsButton");
			settings.VideoAdToggleButton = Make.Button("Settings_ToggleVideoAds", popup, "SettingsButton").gameObject;
			settings.EffectsToggleButton = Make.Button("Settings_ToggleEffects", popup, "SettingsButton").gameObject;
			Make.Button("Settings_ResetProgress", popup, "SettingsButton");
			Make.Button("Settings_RestorePurchases", popup, "SettingsButton");
			string[] languages = { "English", "French", "German", "Spanish", "Portuguese", "Russian", "Turkish", "ChineseSimplified", "ChineseTraditional", "Italian" };
			settings.LanguageButtons = new tk2dSlicedSprite[languages.Length];
			for (int i = 0; i < languages.Length; i++)
			{
				settings.LanguageButtons[i] = Make.Button<tk2dSlicedSprite>("Settings_Language_" + languages[i], popup, "SettingsButton").GetComponent<tk2dSlicedSprite>();
			}
			Cover(Make.Obj("SettingsBackground", popup, 0f, 0f, 0.1f));
			// In front of the settings' buttons
			settings.resetScreen = Make.Child<PopupDialog>("ResetScreen", popup, 0f, 0f, -1.5f);
			foreach (string name in new[] { "Settings_Reset_OK", "Settings_Reset_Cancel", "Settings_Reset_Close" })
			{
				Make.Button(name, settings.resetScreen.transform, "SettingsButton");
			}
			Cover(Make.Obj("ResetBackground", settings.resetScreen.transform, 0f, 0f, 0.1f));
			Make.Fill(settings, 3, popup);
			return settings;
		}

		static InfoScreen Info()
		{
			InfoScreen info = Make.Add<InfoScreen>(Make.Obj("InfoScreen", null, 0f, 0f, -2f));
			Transform popup = (info.popupScript = Make.Child<PopupDialog>("InfoPopup", info.transform)).transform;
			foreach (string name in new[] { "Info_Close", "Info_WebsiteLink", "Info_Facebook", "Info_Twitter", "Info_GooglePlus", "Info_SupportForum", "Info_TermsOfService", "Info_PrivacyPolicy", "Info_TwitterMember1", "Info_TwitterMember2", "Info_RateUs" })
			{
				Make.Button(name, popup, "InfoButton");
			}
			info.menuScroll = Make.Child<MenuScroll>("InfoScroll", popup);
			Cover(Make.Obj("InfoBackground", popup, 0f, 0f, 0.1f));
			Make.Fill(info, 3, popup);
			return info;
		}

		static UpgradeScreen Upgrade()
		{
			UpgradeScreen upgrade = Make.Add<UpgradeScreen>(Make.Obj("UpgradeScreen", null, 0f, 0f, -2f));
			Transform popup = (upgrade.popupScript = Make.Child<PopupDialog>("UpgradePopup", upgrade.transform)).transform;
			// The box across the screen behind the panel
			GameObject background = Make.Obj("US_Background", popup, 0f, 0f, 0.1f);
			Cover(background);
			upgrade.backgroundButton = Make.Add<tk2dButton>(background);
			upgrade.background = Make.Obj("UpgradePanel", popup).transform;
			upgrade.US_IceButton = SpriteButton("US_IceButton", popup);
			upgrade.US_FireButton = SpriteButton("US_FireButton", popup);
			upgrade.US_LightningButton = SpriteButton("US_LightningButton", popup);
			upgrade.US_EarthButton = SpriteButton("US_EarthButton", popup);
			upgrade.US_RelicButton = SpriteButton("US_RelicButton", popup);
			Make.Button("US_Close", popup, MainMenuButton);

			upgrade.DescriptionPanel = Make.Obj("DescriptionPanel", popup);
			upgrade.UpgradeTitle = Text("UpgradeTitle", upgrade.DescriptionPanel.transform);
			upgrade.UpgradeDescription = Text("UpgradeDescription", upgrade.DescriptionPanel.transform);
			upgrade.PurchaseSkillButton = Make.Button<tk2dSlicedSprite>("US_PurchaseSkill", popup);
			Label("PurchaseLabel", upgrade.PurchaseSkillButton.transform);
			upgrade.UndoSkillButton = Make.Button("US_UndoSkill", popup);
			upgrade.IncrementSkillButton = Make.Button("US_IncrementSkill", popup);
			upgrade.DecrementSkillButton = Make.Button("US_DecrementSkill", popup);
			upgrade.MultiUndoPanel = Make.Obj("MultiUndoPanel", popup);
			upgrade.MultiUndoTitle = Label("MultiUndoTitle", upgrade.MultiUndoPanel.transform);
			upgrade.MultiUndoYesButton = Make.Button("US_MultiUndoYes", upgrade.MultiUndoPanel.transform);
			upgrade.MultiUndoNoButton = Make.Button("US_MultiUndoNo", upgrade.MultiUndoPanel.transform);
			upgrade.AvailableStarsLabel = Label("AvailableStarsLabel", Make.Obj("AvailableStars", popup).transform);
			upgrade.AvailableRelicsLabel = Label("AvailableRelicsLabel", Make.Obj("AvailableRelics", popup).transform);

			// The trees scroll; at rest (y 0) their buttons lie 20 off the slot grid, on rows clear of the level buttons
			upgrade.scrollScript = Make.Child<MenuScroll>("UpgradeScroll", popup);
			upgrade.scrollScript.MinYPosition = 0f;
			upgrade.IceGroup = SkillGroup("Ice", 16, upgrade.scrollScript.transform);
			upgrade.FireGroup = SkillGroup("Fire", 16, upgrade.scrollScript.transform);
			upgrade.LightningGroup = SkillGroup("Lightning", 16, upgrade.scrollScript.transform);
			upgrade.EarthGroup = SkillGroup("Earth", 16, upgrade.scrollScript.transform);
			upgrade.RelicGroup = SkillGroup("Relic", 25, upgrade.scrollScript.transform);

			// Active at load, so that its Start wires the OK button before the screen is first hidden
			UpgradeScreenTutorial tutorial = upgrade.tutorial = Make.Child<UpgradeScreenTutorial>("UpgradeScreenTutorial", popup);
			GameObject overlay = Make.Obj("TutorialOverlay", tutorial.transform);
			Make.Set(tutorial, "TutorialOverlay", overlay);
			Make.Set(tutorial, "overlayText", Text("overlayText", overlay.transform));
			PopupDialog dialog = Make.Child<PopupDialog>("TutorialDialog", tutorial.transform);
			Make.Set(tutorial, "TutorialDialog", dialog);
			Make.Set(tutorial, "dialogTitle", Text("dialogTitle", dialog.transform));
			Make.Set(tutorial, "dialogText", Text("dialogText", dialog.transform));
			Make.Set(tutorial, "TutorialDialogOKButton", Make.Button("Tutorial_OK", dialog.transform));
			Make.Fill(tutorial);

			Make.Fill(upgrade, 3, popup);
			return upgrade;
		}

		// Skill buttons: direct children of their group in skill-index order
		static SkillButtonGroup SkillGroup(string tree, int count, Transform parent)
		{
			SkillButtonGroup group = Make.Child<SkillButtonGroup>(tree + "Group", parent);
			float[] rows = { 260f, 180f, 60f, -60f };
			for (int i = 0; i < count; i++)
			{
				GameObject go = Make.ClickableAt("Skill_" + tree + "_" + i.ToString("00"), group.transform, -260f + (i % 14) * 40f, rows[i / 14], "SkillButton");
				Make.Add<tk2dButton>(go);
				Make.Fill(Make.Add<SkillButton>(go));
			}
			return group;
		}

		static BuildScreen Build(GameObject buildAlert)
		{
			BuildScreen build = Make.Add<BuildScreen>(Make.Obj("BuildScreen", null, 0f, 0f, -2f));
			PopupDialog popup = Make.Child<PopupDialog>("BuildPopup", build.transform);
			Make.Set(build, "popupScript", popup);
			foreach (string name in new[] { "Build_Close", "Build_Next", "Build_Prev" })
			{
				Make.Button(name, popup.transform, "BuildButton");
			}
			Make.Set(build, "ShowInGameCheckBox", Make.Button("ShowInGameCheckBox", popup.transform, "BuildButton").gameObject);
			tk2dButton buy = Make.Button<tk2dSlicedSprite>("Build_Buy", popup.transform, "BuildButton");
			Make.Set(build, "BuyButton", buy.GetComponent<tk2dSlicedSprite>());
			Make.Set(build, "BuyButtonScript", buy);
			Make.Set(build, "BuyButtonLabel", Label("BuyButtonLabel", buy.transform));
			Make.Set(build, "BuyButtonLabelBackup", Label("BuyButtonLabelBackup", buy.transform));
			Make.Set(build, "BuildMenuAlert", buildAlert);
			Make.Set(build, "castle", Castle(popup.transform));
			Cover(Make.Obj("BuildBackground", popup.transform, 0f, 0f, 0.1f));
			Make.Fill(build, 3, popup.transform);
			return build;
		}

		static MenuCastle Castle(Transform parent)
		{
			MenuCastle castle = Make.Child<MenuCastle>("MenuCastle", parent);
			GameObject castleParent = Make.Obj("CastleParent", castle.transform);
			Make.Set(castle, "CastleParent", castleParent);
			GameObject[] layers = new GameObject[5];
			for (int i = 0; i < layers.Length; i++)
			{
				layers[i] = Make.Obj("TowerLayer" + i, castleParent.transform);
			}
			tk2dSprite[] towers = new tk2dSprite[10];
			tk2dSpriteAnimator[] flags = new tk2dSpriteAnimator[10];
			for (int i = 0; i < towers.Length; i++)
			{
				towers[i] = Sprite("Tower" + i, layers[0].transform);
				flags[i] = Make.Add<tk2dSpriteAnimator>(Sprite("Flag" + i, towers[i].transform).gameObject);
			}
			Make.Set(castle, "TowerLayers", layers);
			Make.Set(castle, "Towers", towers);
			Make.Set(castle, "Flags", flags);
			Make.Fill(castle, 3, castleParent.transform);
			return castle;
		}

		// A level button: its box 20 above its centre, off the slot grid (MenuScreen sets the button's place)
		static GameObject LevelButtonPrefab()
		{
			return Make.Prefab("Prefab_LevelButton", go =>
			{
				BoxCollider box = Make.Add<BoxCollider>(go);
				box.center = new Vector3(0f, 20f, 0f);
				box.size = new Vector3(36f, 36f, 10f);
				Make.Add<tk2dButton>(go);
				LevelButton button = Make.Add<LevelButton>(go);
				button.Prefab_GetStarEffect = Make.Prefab("Prefab_GetStarEffect", effect => Make.Add<ParticleSystem>(effect));
				button.Prefab_ShieldEffect = Make.Prefab("Prefab_ShieldEffect", effect => Make.Add<ParticleSystem>(effect));
				Make.Fill(button);
				// Placeholder art for the sprites the code shows and hides but never names
				button.StarSprite1.SetSprite("Menu_LS_Star");
				button.StarSprite2.SetSprite("Menu_LS_Star");
				button.StarSprite3.SetSprite("Menu_LS_Star");
				button.MapSprite.SetSprite("Menu_LS_Map");
				button.RelicSprite.SetSprite("Menu_LS_Relic");
			});
		}
	}
}

/*
 * Runs the menu scene: a title screen, a main menu with six level-select pages (page 0 is
 * survival, pages 1 to 5 hold 72 level buttons), and popups for news, unlocks, rating, quitting
 * and a special offer. Awake caches which pages are unlocked, subscribes to Utils and button
 * events, and builds the level buttons. Start then picks the first screen and page, depending on
 * whether Utils.ActiveLevelNumber says a level was just played, and queues at most one post-game
 * popup or animation. Every named button press goes through one switch on the GameObject name.
 * Level and survival buttons store the chosen level in Utils.ActiveLevelNumber and start the
 * loading screen, which then loads GamePreScene.
 */
using System;
using System.Collections.Generic;
using Dig.Common;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Dig
{
    /// <summary>
    /// Every public reference below must be assigned in the scene before Awake runs, because Awake
    /// and Start use them directly. Screens are switched by moving them between 0,0 and -5000,-5000
    /// rather than by deactivating them, and HandleBackButton reads those positions.
    /// </summary>
    public class MenuScreen : MonoBehaviour
    {
        /// <summary>
        /// Start sets this only when the title screen is shown and the saved AutoGameHubLogin
        /// option is on. Update clears it on its first frame and makes one login call, so the call
        /// comes after Start has subscribed HandleLoginComplete.
        /// </summary>
        private bool attemptAutoLogin = false;

        public tk2dCamera MainCamera;
        public tk2dCamera BackgroundCamera;
        public TitleScreen TitleScreen;
        public GameObject MainMenu;
        public GameObject Prefab_LevelButton;
        public NewsScreen NewsScreen;
        public SettingsScreen SettingsScreen;
        public InfoScreen InfoScreen;
        public UpgradeScreen UpgradeScreen;
        public BuildScreen BuildScreen;
        public PopupDialog UnlockScreen;
        public PopupDialog RateMeScreen;
        public PopupDialog QuitScreen;
        /// <summary>
        /// The same UnlockScreen popup carries the chapter, survival and build-welcome messages, so
        /// its localization term is set just before each Show.
        /// </summary>
        public Localize UnlockScreenText;
        /// <summary>
        /// Start hides this button, and only UpdateSpecialOfferButton turns it back on, once its
        /// date, purchase and unlock conditions are met.
        /// </summary>
        public GameObject SpecialOfferButton;

        public WeatherScript WeatherScript;

        public TextMeshPro StarsLabel;
        public TextMeshPro RelicsLabel;
        public TextMeshPro DiamondsLabel;
        public tk2dSprite DiamondPlusSprite;
        public tk2dSprite StarsProgressSprite;
        public GameObject ShopButton;

        /// <summary>
        /// Outline twins of the three labels above; every place that sets a label copies its text
        /// here straight after, so both always show the same string.
        /// </summary>
        public TextMeshPro StarsLabelOutline;
        public TextMeshPro RelicsLabelOutline;
        public TextMeshPro DiamondsLabelOutline;

        public TextMeshPro SurvivalTitle;
        /// <summary>
        /// HandleAdsAndSurvivalLock sets this object's y from scratch and may then lower it by 20
        /// when survival is locked.
        /// </summary>
        public GameObject SurvivalStats;
        public TextMeshPro SurvivalHighestScore;
        public TextMeshPro SurvivalHighestScoreOutline;
        public TextMeshPro SurvivalHighestScoreLabel;
        public TextMeshPro SurvivalHighestWave;
        public TextMeshPro SurvivalHighestWaveOutline;
        public TextMeshPro SurvivalHighestWaveLabel;
        public TextMeshPro SurvivalLastScore;
        public TextMeshPro SurvivalLastScoreOutline;
        public TextMeshPro SurvivalLastScoreLabel;
        public tk2dSprite SurvivalSmallShield1;
        public tk2dSprite SurvivalSmallShield2;
        /// <summary>
        /// At most one of these three labels is active at a time; HandleAdsAndSurvivalLock chooses
        /// it from the survival unlock flag and the highest survival score.
        /// </summary>
        public GameObject SurvivalUnlockLabel;
        public GameObject SurvivalPlayNowLabel;
        public GameObject SurvivalDescriptionLabel;
        public GameObject MM_Leaderboards;
        public GameObject MM_SurvivalShield;
        public GameObject MM_Survival;

        /// <summary>
        /// Parent of the level pages. Update animates its x to slide a page in, and
        /// HandleAdsAndSurvivalLock sets its y, so each writer keeps the other axis unchanged.
        /// </summary>
        public GameObject LevelButtonParent;
        /// <summary>
        /// Index 0 is the survival page and indices 1 to 5 hold the level buttons;
        /// CreateLevelButtons parents buttons to entries 1 to 5.
        /// </summary>
        public GameObject[] LevelPages;
        /// <summary>
        /// -1 means no page has been shown yet, so the first NavigateLevelSelect call from Start
        /// never matches it and always lays out a page.
        /// </summary>
        private int currentLevelPage = -1;
        public GameObject LevelNavParent;
        public tk2dSprite PrevLevelPageButton;
        public tk2dSprite NextLevelPageButton;
        /// <summary>
        /// Index i is the nav button for LevelPages[i]; Awake registers each one for the shared
        /// button handler, and its GameObject name must match a MM_Page case.
        /// </summary>
        public tk2dSprite[] LevelPageButtons;

        /// <summary>
        /// Both alerts carry a BounceScript that NavigateToMainMenu resets whenever the alert is
        /// visible.
        /// </summary>
        public GameObject UpgradeAlertSprite;
        public GameObject BuildAlertSprite;
        public GameObject ShopComingSoonLabel;
        /// <summary>
        /// SetupUpgradesAvailableMessageBox decides whether this box is shown and sets its label's
        /// term.
        /// </summary>
        public GameObject UpgradesAvailableMessageBox;
        public Localize UpgradesAvailableMessageLabel;

        public GameObject StartHereLabel;

        /// <summary>
        /// CreateLevelButtons reparents this effect under the button of the next level to play. It
        /// is disabled when no button has that number.
        /// </summary>
        public ParticleSystem NextLevelEffect;

        /// <summary>
        /// HandleAdsAndSurvivalLock sets only the vertical pixel offset of this anchor: 100 with
        /// ads, 15 without.
        /// </summary>
        public tk2dCameraAnchor BottomNav;

        /// <summary>
        /// Set when news asks to pop up while the title is still animating;
        /// HandleTitleFinishedAnimation shows the news and clears it.
        /// </summary>
        bool popupNewsAfterSplash;
        /// <summary>
        /// UpdateSpecialOfferButton never shows the offer until this is true. It is set by the
        /// start button or by returning from a level.
        /// </summary>
        bool pressedStart;
        /// <summary>
        /// Level indices 16, 31, 46 and 61 are the first levels of pages 2 to 5, and each flag is
        /// true once that level is unlocked. The flags are read once in Awake and not refreshed
        /// while this menu exists.
        /// </summary>
        bool page2Unlocked;
        bool page3Unlocked;
        bool page4Unlocked;
        bool page5Unlocked;
        /// <summary>
        /// Set by CreateLevelButtons during Awake when a button was prepared to animate from its
        /// pre-level data. Start or a later popup close starts the animation once and then clears
        /// this.
        /// </summary>
        LevelButton levelButtonToAnimate;
        /// <summary>
        /// Only set by UpdateSpecialOfferButton(true) during Start's return-from-level path, and
        /// read a few lines later in Start to pop the offer dialog.
        /// </summary>
        bool popupSpecialOffer;

        //Level Select Page Jiggle/Animation
        float LSAnimation_Counter;
        /// <summary>
        /// A page slide starts with Counter at 1 and StartX at plus or minus 800. Update lowers
        /// Counter to 0 while it places LevelButtonParent between StartX and EndX (always 0).
        /// </summary>
        float LSAnimation_StartX;
        float LSAnimation_EndX;

        private void Awake()
        {
            Utils.InGame = false;

            //Force Orientation
            Screen.orientation = ScreenOrientation.Portrait;

            //Restore time in case returning from pause dialog
            Time.timeScale = 1;

            //Zoom Cameras
            MainCamera.ZoomFactor = Utils.ZoomFactor;

            // Wider screens get extra background zoom. For example, a ratio of 1.78 uses the base
            // factor, 2.05 adds 0.03, and 2.2 adds 0.13.
            if (Utils.ScreenRatio < 2d)
            {
                BackgroundCamera.ZoomFactor = Utils.ZoomFactor;
            }
            else if (Utils.ScreenRatio <= 2.1)
            {
                BackgroundCamera.ZoomFactor = Utils.ZoomFactor + 0.03f;
            }
            else
            {
                BackgroundCamera.ZoomFactor = Utils.ZoomFactor + 0.13f;
            }

            //Cache values
            page2Unlocked = Utils.playerSave.LevelData[16] != null && Utils.playerSave.LevelData[16].Unlocked;
            // Same test for pages 3 to 5; a null save entry counts as locked.
            page3Unlocked = Utils.playerSave.LevelData[31] != null && Utils.playerSave.LevelData[31].Unlocked;
            page4Unlocked = Utils.playerSave.LevelData[46] != null && Utils.playerSave.LevelData[46].Unlocked;
            page5Unlocked = Utils.playerSave.LevelData[61] != null && Utils.playerSave.LevelData[61].Unlocked;

            //Register for TitleScreen Animation Finished Event
            TitleScreen.TitleFinishedAnimation += HandleTitleFinishedAnimation;

            //Register for ShowAds change event
            Utils.ShowAdsChanged += HandleShowAdsChanged;

            //Register for HasJewellerChanged change event
            Utils.HasJewellerChanged += HandleHasJewellerChanged;

            //Register for DiamondsUpdated change event
            Utils.DiamondsUpdated += HandleDiamondsUpdated;

            //Register for SelectedCastleChanged change event
            Utils.SelectedCastleChanged += HandleSelectedCastleChanged;

            //Register for button press events
            GameObject[] mainMenuButtons = GameObject.FindGameObjectsWithTag("MainMenuButton");
            // FindGameObjectsWithTag only returns objects that are active at this moment, and each
            // tagged object must have a tk2dButton or GetComponent returns null here.
            foreach (GameObject go in mainMenuButtons)
            {
                go.GetComponent<tk2dButton>().ButtonPressedEvent += HandleButtonPressedEvent;
            }

            //Register for LevelPageButton events (0-5) - special case for LevelSelect
            for (int i = 0; i < LevelPageButtons.Length; i++)
            {
                // The page nav buttons are registered here directly, so they reach
                // HandleButtonPressedEvent whether or not they carry the MainMenuButton tag.
                LevelPageButtons[i].gameObject.GetComponent<tk2dButton>().ButtonPressedEvent += HandleButtonPressedEvent;
            }

            //Create the level buttons
            CreateLevelButtons();
        }

        /// <summary>
        /// Detaches from the static Utils, social, loading, shop and biller events, so handlers on
        /// this destroyed menu are not called once the scene changes.
        /// </summary>
        void OnDestroy()
        {
            Utils.ShowAdsChanged -= HandleShowAdsChanged;
            Utils.HasJewellerChanged -= HandleHasJewellerChanged;
            Utils.DiamondsUpdated -= HandleDiamondsUpdated;
            Utils.socialUtils.LoginComplete -= HandleLoginComplete;
            Utils.loadingScreen.LoadingFinishedAnimating -= HandleLoadingFinishedAnimating;
            Utils.shopScreen.iapDialog.PopupScript.PopupClosed -= PopupScript_PopupClosed_ReadyToAnimateLevelButton;
            Unibiller.onBillerReady -= HandleonBillerReady;
            Utils.SelectedCastleChanged -= HandleSelectedCastleChanged;
        }

        // Use this for initialization
        void Start()
        {
            //Set sleep timeout to the system setting
            Screen.sleepTimeout = SleepTimeout.SystemSetting;

            // A player with no stars on level 1 is marked as having seen the build prompt, so
            // BuildAlertSprite below stays hidden for brand-new players.
            if (!Utils.playerSave.SeenBuildIceCastle)
            {
                if (Utils.playerSave.LevelData[1].Stars == 0)
                {
                    Utils.playerSave.SeenBuildIceCastle = true;
                }
            }

            // All popups start hidden before any navigation, so the back-button chain and the
            // popup checks below see them as inactive.
            UpgradeScreen.Hide(false);
            NewsScreen.Hide(false);
            Utils.loadingScreen.Hide(false);
            UnlockScreen.Hide(false);
            RateMeScreen.Hide(false);
            QuitScreen.Hide(false);

            // The upgrade alert stays off until NavigateToMainMenu checks whether upgrades are
            // affordable.
            UpgradeAlertSprite.SetActive(false);
            BuildAlertSprite.SetActive(!Utils.playerSave.SeenBuildIceCastle);

            // Applies the ads and survival-lock layout now; later changes to ShowAds re-run it
            // through HandleShowAdsChanged.
            HandleAdsAndSurvivalLock();
            
            SetupUpgradesAvailableMessageBox();
            SpecialOfferButton.gameObject.SetActive(false);

            // The popup-closed subscriptions let a pending level-button animation start once
            // whichever popup Start opened is dismissed.
            Unibiller.onBillerReady += HandleonBillerReady;
            Utils.socialUtils.LoginComplete += HandleLoginComplete;
            RateMeScreen.PopupClosed += PopupScript_PopupClosed_ReadyToAnimateLevelButton;
            UnlockScreen.PopupClosed += PopupScript_PopupClosed_ReadyToAnimateLevelButton;
            Utils.shopScreen.iapDialog.PopupScript.PopupClosed += PopupScript_PopupClosed_ReadyToAnimateLevelButton;

            // Setup survival page button styling
            UpdatePageButton(LevelPageButtons[0], true, "Menu_LS_Nav_Page", "Menu_LS_Nav_Page_Locked", false);

            //Setup page 1 button styling
            UpdatePageButton(LevelPageButtons[1], true, "Menu_LS_Nav_Page", "Menu_LS_Nav_Page_Locked", true);

            //Setup page 2 button styling
            UpdatePageButton(LevelPageButtons[2], page2Unlocked, "Menu_LS_Nav_Page", "Menu_LS_Nav_Page_Locked", true);

            //Setup page 3 button styling
            UpdatePageButton(LevelPageButtons[3], page3Unlocked, "Menu_LS_Nav_Page", "Menu_LS_Nav_Page_Locked", true);

            //Setup page 4 button styling
            UpdatePageButton(LevelPageButtons[4], page4Unlocked, "Menu_LS_Nav_Page", "Menu_LS_Nav_Page_Locked", true);

            //Setup page 5 button styling
            UpdatePageButton(LevelPageButtons[5], page5Unlocked, "Menu_LS_Nav_Page", "Menu_LS_Nav_Page_Locked", true);

            //Hide Shop if the player has never seen a diamond in game
            if (!Utils.playerSave.SeenDiamond)
            {
                // Disable the button
                Destroy(ShopButton.GetComponent<tk2dButton>());
                 
                // Hide diamond plus icon
                DiamondPlusSprite.gameObject.SetActive(false);

                // Move Stars icon up
                StarsProgressSprite.transform.localPosition += new Vector3(0f, 4f, 0f);
            }

            //Setup special offer button
            if (Unibiller.Initialised) {
                // Covers a biller that is already initialised when this screen starts, so the
                // button is set up without waiting for onBillerReady.
                HandleonBillerReady(UnibillState.SUCCESS);
            }
            
            //Only show comingsoon in beta mode
            ShopComingSoonLabel.gameObject.SetActive(Utils.BetaMode);

            //Stars
            StarsLabel.text = Utils.GetTotalStarsPercentString();
            // The stars, relics and survival values are set once here and are not refreshed while
            // the menu stays open; only diamonds update through DiamondsUpdated.
            StarsLabelOutline.text = StarsLabel.text;

            //Relics
            RelicsLabel.text = Utils.GetTotalRelicsPercentString();
            RelicsLabelOutline.text = RelicsLabel.text;

            //Diamonds
            UpdateDiamondsLabel();

            //Survival highest score
            SurvivalHighestScore.text = Utils.playerData.SurvivalHighestScore.ToString();
            SurvivalHighestScoreOutline.text = SurvivalHighestScore.text;

            //Survival highest wave
            SurvivalHighestWave.text = Utils.playerData.SurvivalHighestWave.ToString();
            SurvivalHighestWaveOutline.text = SurvivalHighestWave.text;

            //Survival last score
            SurvivalLastScore.text = Utils.playerData.SurvivalLastScore.ToString();
            SurvivalLastScoreOutline.text = SurvivalLastScore.text;

            //Setup Delegate for News
            NewsScreen.NewsFinishedLoading += HandleNewsFinishedLoading;

            //Show/Hide start here label
            StartHereLabel.SetActive(Utils.playerSave.LevelData[1].Stars == 0);

            //If we have just been in game (ActiveLevelNumber is not null) then
            //go straight to level select
            if (Utils.ActiveLevelNumber == null)
            {
                // No active level means a fresh app start, so the log time is stamped here and the
                // news is downloaded rather than reloaded from the last result.
                Utils.applicationLogTime = DateTime.Now;

                Utils.adDefault.Hide(false);

                // The result arrives through HandleNewsFinishedLoading, which is subscribed just
                // above, so it may pop the news after the title animation ends.
                NewsScreen.DownloadAndLoadNews();

                //Show title screen instead of level select menu
                NavigateToTitleScreen();

                //Animate the title screen
                TitleScreen.Animate(true);

				//Determine if we have auto gamehub login
				if (Utils.playerData.AutoGameHubLogin) {
					// Consumed by the next Update, see the field.
					attemptAutoLogin = true;
				}
				else {
					attemptAutoLogin = false;
				}

                //Start on Level select page based on current chapter they are playing
                int highest = Utils.playerSave.GetHighestLevelCompleted();

                // The page holding the next level is pre-selected under the title screen. For
                // example, highest completed 14 gives page 1 (next is 15), 15 gives page 2 (next
                // is 16), and 72 or more falls through to the survival page.
                if (highest < 15){
                    NavigateLevelSelect(1, false, false);
                }
                else if (highest < 30){
                    NavigateLevelSelect(2, false, false);
                }
                else if (highest < 45){
                    NavigateLevelSelect(3, false, false);
                }
                else if (highest < 60){
                    NavigateLevelSelect(4, false, false);
                }
                else if (highest < 72){
                    NavigateLevelSelect(5, false, false);
                }
                else{
                    NavigateLevelSelect(0, false, false);
                }
            }
            else
            {
                //Load news from last result
                NewsScreen.LoadNews();

                //Pressed start so can handle special offer
                pressedStart = true;
                // pressedStart must already be true, because UpdateSpecialOfferButton does nothing
                // without it. This is the only call that passes true, which allows the refresh
                // counter to advance and popupSpecialOffer to be set before it is read below.
                UpdateSpecialOfferButton(true);

                //Start on Level select page based on last level played
                //Back On Level Select
                if (Utils.ActiveLevelNumber < 0)
                {
                    //Survival
                    NavigateLevelSelect(0, false, false);
                }
                else if (Utils.ActiveLevelNumber >= 61)
                {
                    //Levels 61 - 72
                    NavigateLevelSelect(5, false, false);
                }
                else if (Utils.ActiveLevelNumber >= 46)
                {
                    //Levels 46 - 60
                    NavigateLevelSelect(4, false, false);
                }
                else if (Utils.ActiveLevelNumber >= 31)
                {
                    //Levels 31 - 45
                    NavigateLevelSelect(3, false, false);
                }
                else if (Utils.ActiveLevelNumber >= 16)
                {
                    //Levels 16 - 30
                    NavigateLevelSelect(2, false, false);
                }
                else
                {
                    //Levels 1 - 15
                    NavigateLevelSelect(1, false, false);
                }

                //Show main menu instead of title screen
                NavigateToMainMenu();

                //Dismiss loading screen
                Utils.loadingScreen.Show(false);
                // The loading screen is put into its shown state first so that Hide(true) can
                // animate it away on top of the main menu.
                Utils.loadingScreen.Hide(true);

                //Animate the title screen (It will just animate back to start point)
                TitleScreen.Animate(false);

                // No automatic login when coming back from a level.
                attemptAutoLogin = false;

                // The unlock popup takes priority, with a one-second delay. When it shows, the
                // rating, offer and level-animation steps below are skipped, and a pending level
                // animation then waits for the popup's PopupClosed.
                if (!CheckForUnlockScreenPopup(1f) && !Utils.BetaMode)
                {
                    //Rate Me Dialog
                    if (Utils.playerData.RequestReview && Utils.playerData.SecondsPlayed > 1800)
                    {
                        //If coming back from game
                        if ((Utils.ActiveLevelNumber == -1 || Utils.lastResult_Stars == 3 || Utils.lastResult_GotRelic) && DateTime.Now > Utils.playerData.RequestReviewDate)
                        {
                            // Asked only after more than 1800 seconds (30 minutes) played, after
                            // survival, a 3-star result or a relic, and once the saved review date
                            // has passed; CloseRateMeLater pushes that date 7 days ahead.
                            RateMeScreen.Show(true, 1.0f);

                            //Play Level Select Music
                            Utils.gameAudioManager.PlayMusic(GameAudioManager.MusicTrack.Menu);
                            // Returning here skips the music call at the end of Start, so music is
                            // started just above instead.
                            return;
                        }
                    }

                    //Special Offer Dialog
                    if (SpecialOfferButton.gameObject.activeSelf && popupSpecialOffer)
                    {
                        // The offer dialog and the level animation exclude each other; if the
                        // offer shows, the animation waits for the shop dialog's PopupClosed.
                        StartCoroutine(Utils.shopScreen.ShowSpecialOfferDialogWithDelay(1f));
                    }
                    //Level Jewel Unlock Animation
                    else if (levelButtonToAnimate != null && levelButtonToAnimate.WaitingToAnimate)
                    {
                        // With no popup in the way, the jewel unlock animation starts after 1.5
                        // seconds and the reference is cleared so it cannot start twice.
                        levelButtonToAnimate.StartAnimation(1.5f);
                        levelButtonToAnimate = null;
                    }
                }
            }

            //Play Level Select Music
            Utils.gameAudioManager.PlayMusic(GameAudioManager.MusicTrack.Menu);

        }

        /// <summary>
        /// Shared by the RateMe, Unlock and shop IAP dialog close events. Whichever closes first
        /// with an animation pending starts it after 0.2 seconds and clears the reference, so later
        /// closes do nothing.
        /// </summary>
        void PopupScript_PopupClosed_ReadyToAnimateLevelButton (object sender, EventArgs e)
        {
            if (levelButtonToAnimate != null && levelButtonToAnimate.WaitingToAnimate)
            {
                levelButtonToAnimate.StartAnimation(0.2f);
                levelButtonToAnimate = null;
            }
        }

        /// <summary>
        /// The biller state is ignored; the button is re-evaluated, but without the popup check.
        /// </summary>
        void HandleonBillerReady (UnibillState obj)
        {
            UpdateSpecialOfferButton(false);
        }

        // Update is called once per frame
        void Update()
        {
            // One-shot login from the first frame after Start; the flag is cleared before the
            // call, so a login attempt is never repeated from here.
            if (attemptAutoLogin)
            {
                attemptAutoLogin = false;
                Utils.socialUtils.LoginToGameHub(false, false, false);
            }

            //Run jiggle animation if required
            if (LSAnimation_Counter > 0)
            {
                // Counting down at twice the frame time makes a slide from 1 take about half a
                // second. The clamp to 0 lets the last frame land exactly on the end position and
                // stops further updates.
                LSAnimation_Counter -= Time.deltaTime * 2f;

                if (LSAnimation_Counter < 0)
                {
                    LSAnimation_Counter = 0f;
                }

                // Only x changes, computed by Mathfx.Hermite from EndX, StartX and the counter; y
                // stays at the value set by HandleAdsAndSurvivalLock.
                LevelButtonParent.transform.localPosition = new Vector3(Mathfx.Hermite(LSAnimation_EndX, LSAnimation_StartX, LSAnimation_Counter),
                    LevelButtonParent.transform.localPosition.y, LevelButtonParent.transform.localPosition.z);
            }

            // The Escape key also carries the Android back button in Unity, so both run the same
            // chain in HandleBackButton.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                HandleBackButton();
            }
        }

        /// <summary>
        /// The pause time is recorded when the app goes to the background. On resume, news is
        /// downloaded again only if more than 10 minutes have passed.
        /// </summary>
        private void OnApplicationPause(bool isPausing)
        {
            if (isPausing)
            {
                Utils.applicationPausedTime = DateTime.Now;
            }
            else
            {
                //Refresh news if in the background for >10mins
                if (DateTime.Now > Utils.applicationPausedTime.AddMinutes(10))
                {
                    NewsScreen.DownloadAndLoadNews();
                }
            }

            // Music is paused or resumed only when the player has music enabled.
            if (Utils.playerData.PlayMusic)
            {
                if (isPausing)
                {
                    Utils.gameAudioManager.PauseMusic();
                }
                else
                {
                    Utils.gameAudioManager.UnpauseMusic();
                }
            }

            // Called on both pause and resume with the pause flag, so the played-time tracking can
            // start or stop a session.
            Utils.LogSecondsPlayed(isPausing);
        }

        /// <summary>
        /// News that asks to pop up while the title screen is still animating is deferred through
        /// popupNewsAfterSplash; otherwise it is shown at once, and a non-popup load shows nothing.
        /// </summary>
        private void HandleNewsFinishedLoading(bool popupRequested)
        {
            if (popupRequested)
            {
                if (TitleScreen.Animating)
                {
                    popupNewsAfterSplash = true;
                }
                else
                {
                    //Populate news items with latest news
                    NewsScreen.Show(true);
                }
            }
        }

        private void HandleDiamondsUpdated(object sender, EventArgs e)
        {
            UpdateDiamondsLabel();
        }

        /// <summary>
        /// The plus icon moves left as the number grows: 999 has length 3 and gives x = -55, 1000
        /// gives -65, and 10000 or more gives -75.
        /// </summary>
        private void UpdateDiamondsLabel()
        {
            DiamondsLabel.text = Utils.playerData.Diamonds.ToString();
            DiamondsLabelOutline.text = DiamondsLabel.text;

            //Move plus icon correctly
            if (DiamondsLabel.text.Length <= 3)
            {
                DiamondPlusSprite.transform.localPosition = new Vector3(-55f, DiamondPlusSprite.transform.localPosition.y, DiamondPlusSprite.transform.localPosition.z);
            }
            else if (DiamondsLabel.text.Length <= 4)
            {
                DiamondPlusSprite.transform.localPosition = new Vector3(-65f, DiamondPlusSprite.transform.localPosition.y, DiamondPlusSprite.transform.localPosition.z);
            }
            else
            {
                DiamondPlusSprite.transform.localPosition = new Vector3(-75f, DiamondPlusSprite.transform.localPosition.y, DiamondPlusSprite.transform.localPosition.z);
            }
        }

        /// <summary>
        /// Achievements take precedence over the leaderboard when both flags are set; a failed
        /// login shows neither.
        /// </summary>
        private void HandleLoginComplete (bool loginSuccessful, bool showAchievementsUI, bool showLeaderboardUI)
        {
            if (loginSuccessful)
            {
                if (showAchievementsUI)
                {
                    Utils.socialUtils.ShowAchievementsUI(false);
                }
                else if (showLeaderboardUI)
                {
                    Utils.socialUtils.ShowLeaderboardUI(false);
                }
            }
        }

        /// <summary>
        /// Cases are matched on the pressed GameObject's name, so renaming a button in the scene
        /// silently leaves its press unhandled. Names with no case are ignored.
        /// </summary>
        private void HandleButtonPressedEvent(tk2dButton source)
        {
            switch (source.name)
            {
                #region Titlescreen
                case "TS_News":
                    Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonPage);
                    Utils.LogEvent("View Title News", false, true);
                    NewsScreen.Show(false);
                    break;

                case "TS_StartButton":
                    Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
                    pressedStart = true;
                    NavigateToMainMenu();
                    UpdateSpecialOfferButton(false);
                    break;

                case "TS_Facebook":
                    Utils.OpenURL("Title", "https://www.facebook.com/ExampleStudio");
                    break;

                case "TS_Twitter":
                    Utils.OpenURL("Info", "https://twitter.com/examplestudio");
                    break;

                case "TS_Settings":
                    Utils.LogEvent("View Title Settings", false, true);
                    SettingsScreen.Show(true);
                    break;

                case "TS_Info":
                    Utils.LogEvent("View Title Info", false, true);
                    InfoScreen.Show(true);
                    break;
                #endregion

                #region Mainmenu

                case "MM_Leaderboards":
                    // The leaderboard call passes true, unlike the false used after
                    // HandleLoginComplete.
                    Utils.LogEvent("Show Survival Leaderboard", "Source is Menu", "1", true, true);
                    Utils.socialUtils.ShowLeaderboardUI(true);
                    break;

                case "MM_Back":
                    Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
                    NavigateToTitleScreen();
                    break;

                case "MM_Settings":
                    Utils.LogEvent("View Level Select Settings", false, true);
                    SettingsScreen.Show(true);
                    break;

                #endregion

                #region Levelselect

                case "MM_NextLevelPage":
                    Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);

                    // Next and previous pass a number that can fall outside 0 to 5;
                    // NavigateLevelSelect wraps it, so Next on page 5 goes to survival and
                    // Previous on survival goes to page 5.
                    NavigateLevelSelect(currentLevelPage + 1, true, true);
                    break;

                case "MM_PreviousLevelPage":
                    Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);

                    NavigateLevelSelect(currentLevelPage - 1, true, true);
                    break;

                case "MM_Upgrades":
                    Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);

                    Utils.LogEvent("View Level Select Upgrades", false, true);
                    UpgradeScreen.Show();
                    break;

                case "MM_Shop":
                    // In beta mode the shop does nothing, and the coming-soon label from Start is
                    // shown instead.
                    if (!Utils.BetaMode)
                    {
                        Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);

                        Utils.shopScreen.Show(true);

                        Utils.LogEvent("View Level Select Shop", false, true);
                    }
                    break;

                case "MM_Build":
                    Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);

                    //Show the build welcome message once
                    if (!Utils.playerSave.SeenBuildWelcome)
                    {
                        // Purchases are detected by searching the upper-cased text of IAPsHandled
                        // for product words, so a buyer is marked as having seen the welcome
                        // without the popup.
                        string unibillTransactionDatabase = Utils.playerData.IAPsHandled.ToString().ToUpper();

                        //Automatically mark users as having seen it if they've bought something
                        if (unibillTransactionDatabase.Contains("CASTLE") || unibillTransactionDatabase.Contains("JEWELLER") || unibillTransactionDatabase.Contains("REMOVEADS"))
                        {
                            Utils.playerSave.SeenBuildWelcome = true;
                        }
                        else
                        {
                            Utils.playerSave.SeenBuildWelcome = true;
                            UnlockScreenText.SetTerm("Build/Welcome");
                            UnlockScreen.Show(true, 0.2f);
                        }
                    }

                    // The build screen opens in both cases; the welcome popup, if any, appears
                    // over it after 0.2 seconds.
                    BuildScreen.Show(true);

                    Utils.LogEvent("View Level Select Build", false, true);
                    break;

                case "MM_Help":
                    Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
                    Utils.LogEvent("View Level Select Encyclopedia", false, true);
                    Utils.helpScreen.Show(true);
                    break;
                
                case "MM_Achievements":
                    Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);

                    //In-Game Achievements
                    if (Utils.socialUtils.IsLoggedIntoGameHub())
                    {
                        // A logged-in player gets the platform achievements UI, and anyone else
                        // gets the in-game achievements screen.
                        Utils.LogEvent("View Level Select Achievements", "Page Launched", "GameHub", false, true);
                        Utils.socialUtils.ShowAchievementsUI(false);
                    }
                    else
                    {
                        Utils.LogEvent("View Level Select Achievements", "Page Launched", "In-Game", false, true);
                        Utils.achievementsScreen.Show(true);
                    }
                    
                    break;

                case "MM_Survival":
                    Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
                    HandleSurvivalButton();
                    break;
                #endregion

                #region Pages

                // The number in each MM_Page name matches the LevelPageButtons index and the page
                // passed here.
                case "MM_Page0":
                    Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
                    NavigateLevelSelect(0, true, true);
                    break;

                case "MM_Page1":
                    Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
                    NavigateLevelSelect(1, true, true);
                    break;

                case "MM_Page2":
                    Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
                    NavigateLevelSelect(2, true, true);
                    break;

                case "MM_Page3":
                    Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
                    NavigateLevelSelect(3, true, true);
                    break;

                case "MM_Page4":
                    Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
                    NavigateLevelSelect(4, true, true);
                    break;

                case "MM_Page5":
                    Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
                    NavigateLevelSelect(5, true, true);
                    break;

                // Same as MM_Survival; when survival is locked, HandleAdsAndSurvivalLock destroys
                // this shield's tk2dButton.
                case "MM_SurvivalShield":
                    Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
                    HandleSurvivalButton();
                    break;

                #endregion

                case "SpecialOfferButton":
                    Utils.shopScreen.ShowSpecialOfferDialog();
                    Utils.LogEvent("Special Offer Clicked", true, true);
                    break;

                #region upgrade screen
                // After closing upgrades, the alert and message box are refreshed, because spent
                // stars or relics change both.
                case "US_Close":
                    UpgradeScreen.Hide(true);
                    UpgradeAlertSprite.SetActive(UpgradeScreen.CanAffordUpgrades());
                    SetupUpgradesAvailableMessageBox();
                    break;

                #endregion

                #region newsscreen
                case "NS_CloseButton":
                    NewsScreen.Hide(true);
                    break;

                // The three news buttons share one path and each must carry a NewsButton
                // component.
                case "NS_NewsButton1":
                    HandleNewsButton(source.GetComponent<NewsButton>().GetNewsItem());
                    break;

                case "NS_NewsButton2":
                    HandleNewsButton(source.GetComponent<NewsButton>().GetNewsItem());
                    break;

                case "NS_NewsButtonLarge":
                    HandleNewsButton(source.GetComponent<NewsButton>().GetNewsItem());
                    break;
                #endregion

                #region Unlock Screen

                // Closing the unlock popup may also slide to the page it announced.
                case "Unlock_OK":
                    CloseUnlockScreen();
                    break;

                #endregion

                #region Rate Me Screen

                // Closing with the cross is logged as Cancel but otherwise acts like Later.
                case "RateMe_Close":
                    CloseRateMeLater("Cancel");
                    break;

                case "RateMe_OK":
                    CloseRateMeOK();
                    break;

                case "RateMe_Later":
                    CloseRateMeLater("Later");
                    break;

                case "RateMe_Never":
                    CloseRateMeNever();
                    break;

                #endregion

                #region Quit Screen
                // Close and No both just hide the quit popup.
                case "QuitScreen_Close":
                    QuitScreen.Hide(true);
                    break;

                case "QuitScreen_No":
                    QuitScreen.Hide(true);
                    break;

                case "QuitScreen_Yes":
                    QuitGame();
                    break;

                #endregion
            }            
        }

        /// <summary>
        /// Only unlocked level buttons are registered for this, see CreateLevelButtons.
        /// </summary>
        private void HandleLevelButtonPressedEvent(tk2dButton source)
        {
            LevelButton levelButtonPressed = source.GetComponent<LevelButton>();

            Utils.ActiveLevelNumber = levelButtonPressed.LevelData.LevelNumber;

            LoadLevel();
        }

        /// <summary>
        /// -1 marks survival for LoadLevel and for Start's page choice on return (any negative
        /// number goes to page 0).
        /// </summary>
        private void HandleSurvivalButton()
        {
            Utils.ActiveLevelNumber = -1;

            LoadLevel();
        }

        /// <summary>
        /// A URL link wins over an in-game link. The in-game link is compared case-insensitively,
        /// and values other than STORE and FEEDBACK do nothing but are still logged. A null item
        /// logs nothing.
        /// </summary>
        private void HandleNewsButton(global::Common.NewsItem newsItem)
        {
            if (newsItem != null)
            {
                if (newsItem.URLLink != null && newsItem.URLLink != string.Empty)
                {
                    Utils.OpenURL("News", newsItem.URLLink);
                }
                else if (newsItem.InGameLink != null && newsItem.InGameLink != string.Empty)
                {
                    if (newsItem.InGameLink.ToUpper() == "STORE")
                    {
                        // The news screen is hidden before the shop opens so the two do not
                        // overlap.
                        NewsScreen.Hide(false);
                        Utils.shopScreen.Show(true);
                    }
                    else if (newsItem.InGameLink.ToUpper() == "FEEDBACK")
                    {
                        Utils.EmailFeedback();
                    }
                }

                Utils.LogEvent("News Item Clicked", "ID", newsItem.ID.ToString(), true, true);
            }
        }

        /// <summary>
        /// Moves screens instead of disabling them; HandleBackButton tests these exact 0,0
        /// positions to know which screen is up.
        /// </summary>
        private void NavigateToTitleScreen()
        {
            //Hide mainmenu and Show titlescreen
            MainMenu.transform.localPosition = new Vector3(-5000f, -5000f, MainMenu.transform.localPosition.z);
            TitleScreen.transform.localPosition = new Vector3(0f, 0f, TitleScreen.transform.localPosition.z);

            Utils.LogEvent("View Title", false, true);
        }

        /// <summary>
        /// The page number is logged from currentLevelPage, so Start navigates to a page before
        /// calling this.
        /// </summary>
        private void NavigateToMainMenu()
        {
            //Hide titlescreen and show Mainmenu
            TitleScreen.transform.localPosition = new Vector3(-5000f, -5000f, TitleScreen.transform.localPosition.z);
            MainMenu.transform.localPosition = new Vector3(0f, 0f, MainMenu.transform.localPosition.z);

            //Log Screen View
            Utils.LogEvent("View Level Select - Page " + currentLevelPage.ToString(), false, true);

            // Jiggle upgrade alert if visible on retur
            UpgradeAlertSprite.SetActive(UpgradeScreen.CanAffordUpgrades());
            if (UpgradeAlertSprite.activeSelf)
            {
                UpgradeAlertSprite.GetComponent<BounceScript>().ResetPosition();
            }

            // Jiggle build alert if visible on return
            if (BuildAlertSprite.activeSelf)
            {
                BuildAlertSprite.GetComponent<BounceScript>().ResetPosition();
            }
        }

        /// <summary>
        /// Changes the visible level page, optionally with a slide and an analytics event.
        /// pageNumber may be one past either end and is wrapped: 6 becomes 0 and -1 becomes 5. The
        /// slide direction is decided before wrapping, so going from page 5 to 6 slides in from
        /// +800 and going from 0 to -1 slides in from -800.
        /// </summary>
        private void NavigateLevelSelect(int pageNumber, bool logEvent, bool animate)
        {
            //Don't process click if animating
            if (animate && LSAnimation_Counter > 0)
            {
                // Clicks during a running slide are ignored; non-animated calls always go through.
                return;
            }

            //Don't reselect the same page that is currently being viewed
            if (pageNumber == currentLevelPage){
                // The same-page test runs before wrapping, so a value that wraps onto the current
                // page still relayouts it.
                return;
            }

            //Left or right navigation
            bool orientLeft = currentLevelPage < pageNumber;

            //Check end points
            if (pageNumber > LevelPages.Length - 1){
                // Example: with six pages, a request for page 6 becomes 0 and one for -1 becomes
                // 5.
                pageNumber = 0;
            }
            else if (pageNumber < 0){
                pageNumber = LevelPages.Length - 1;
            }

            //Move all pages off screen and then correct ones back on
            for (int i = 0; i < LevelPages.Length; i++)
            {
                // Every page is parked at x = 9999 first, so only the chosen page ends at x = 0.
                LevelPages[i].transform.localPosition = new Vector3(9999f, LevelPages[pageNumber].transform.localPosition.y, LevelPages[pageNumber].transform.localPosition.z);
            }

            //Move correct page back on screen
            LevelPages[pageNumber].transform.localPosition = new Vector3(0f, LevelPages[pageNumber].transform.localPosition.y, LevelPages[pageNumber].transform.localPosition.z);

            //Setup animation
            if (animate)
            {
                // The parent jumps to StartX now and Update brings it back to 0. The old page is
                // placed at -StartX inside the parent, so it slides out on the opposite side.
                LSAnimation_Counter = 1f;
                LSAnimation_EndX = 0f;
                LSAnimation_StartX = orientLeft ? 800f : -800f;

                LevelButtonParent.transform.localPosition = new Vector3(LSAnimation_StartX, LevelButtonParent.transform.localPosition.y, LevelButtonParent.transform.localPosition.z);

                //Move old panel (since we aren't doing any crazy navigation) off screen - othwewise it appears that it hides off screen and slides in (as we have a child object 
                LevelPages[currentLevelPage].transform.localPosition = new Vector3(-LSAnimation_StartX, LevelPages[pageNumber].transform.localPosition.y, LevelPages[pageNumber].transform.localPosition.z);
            }
            else
            {
                // A non-animated change stops any running slide and snaps the parent to x = 0.
                LSAnimation_Counter = 0f;
                LevelButtonParent.transform.localPosition = new Vector3(0f, LevelButtonParent.transform.localPosition.y, LevelButtonParent.transform.localPosition.z);
            }

            //Update page buttons colours
            for (int i = 0; i < LevelPageButtons.Length; i++)
            {
                // Only enabled page buttons are restyled, so locked ones keep the locked sprite
                // set by UpdatePageButton.
                if (LevelPageButtons[i].GetComponent<tk2dButton>().enabled)
                {
                    LevelPageButtons[i].SetSprite(i == pageNumber ? "Menu_LS_Nav_Page_Active" : "Menu_LS_Nav_Page");
                }
            }

            // Must be stored before UpdateNextPreviousButtons, which switches on it, and after the
            // old page was moved, which used the previous value.
            currentLevelPage = pageNumber;

            //Update next + previous buttons
            UpdateNextPreviousButtons();

            //Determine Weather (before log event)
            WeatherScript.ChangeWeather(animate, pageNumber);

            // Start passes false for logEvent because NavigateToMainMenu logs the page view
            // itself.
            if (logEvent)
            {
                //Log Screen View
                Utils.LogEvent("View Level Select - Page " + currentLevelPage.ToString(), false, true);
            }
        }

        /// <summary>
        /// Each arrow is enabled according to whether the page it leads to is unlocked: Previous
        /// from survival leads to page 5, and Next from page 5 wraps to survival, which is always
        /// allowed.
        /// </summary>
        private void UpdateNextPreviousButtons()
        {
            switch (currentLevelPage)
            {
                case 0:
                    //Survival

                    //Apply login to page on left (i.e. page 5)
                    UpdateNavButton(PrevLevelPageButton, page5Unlocked, "Menu_LS_Nav_Left", "Menu_LS_Nav_Locked");
                    
                    // The empty disabled sprite is never used here, because this arrow is always
                    // enabled.
                    UpdateNavButton(NextLevelPageButton, true, "Menu_LS_Nav_Right", string.Empty);
                    break;

                case 1:
                    //Levels 1-15

                    UpdateNavButton(PrevLevelPageButton, true, "Menu_LS_Nav_Left", "Menu_LS_Nav_Locked");
                    
                    //Apply login to page on right (i.e. page 2)
                    UpdateNavButton(NextLevelPageButton, page2Unlocked, "Menu_LS_Nav_Right", "Menu_LS_Nav_Locked");
                    
                    break;

                case 2:
                    //Levels 16-30

                    UpdateNavButton(PrevLevelPageButton, true, "Menu_LS_Nav_Left", string.Empty);
                    
                    //Apply login to page on right (i.e. page 3)
                    UpdateNavButton(NextLevelPageButton, page3Unlocked, "Menu_LS_Nav_Right", "Menu_LS_Nav_Locked");
                    
                    break;

                case 3:
                    //Levels 31-45

                    //Apply login to page on left (i.e. page 2)
                    UpdateNavButton(PrevLevelPageButton, page2Unlocked, "Menu_LS_Nav_Left", "Menu_LS_Nav_Locked");
                    
                    //Apply login to page on right (i.e. page 4)
                    UpdateNavButton(NextLevelPageButton, page4Unlocked, "Menu_LS_Nav_Right", "Menu_LS_Nav_Locked");
                    
                    break;

                case 4:
                    //Levels 46-60

                    //Apply login to page on left (i.e. page 3)
                    UpdateNavButton(PrevLevelPageButton, page3Unlocked, "Menu_LS_Nav_Left", "Menu_LS_Nav_Locked");
                    
                    //Apply login to page on right (i.e. page 5)
                    UpdateNavButton(NextLevelPageButton, page5Unlocked, "Menu_LS_Nav_Right", "Menu_LS_Nav_Locked");
                    
                    break;

                case 5:
                    //Levels 61 - 72

                    //Apply login to page on left (i.e. page 4)
                    UpdateNavButton(PrevLevelPageButton, page4Unlocked, "Menu_LS_Nav_Left", "Menu_LS_Nav_Locked");
                    
                    //Apply login to page on right (i.e. page survival)
                    UpdateNavButton(NextLevelPageButton, true, "Menu_LS_Nav_Right", "Menu_LS_Nav_Locked");
                    
                    break;
            }
        }

        /// <summary>
        /// The sprite and the button's enabled state always change together, so a locked arrow
        /// shows the locked sprite and stays disabled.
        /// </summary>
        private void UpdateNavButton(tk2dSprite button, bool enabled, string enabledSprite, string disabledSprite)
        {
            button.SetSprite(enabled ? enabledSprite : disabledSprite);
            button.GetComponent<tk2dButton>().enabled = enabled;
        }

        /// <summary>
        /// Like UpdateNavButton, it also shows or hides the button's child: a TextMeshPro label for
        /// the level pages, or the first child's sprite icon for the survival page (childIsLabel
        /// false).
        /// </summary>
        private void UpdatePageButton(tk2dSprite button, bool enabled, string enabledSprite, string disabledSprite, bool childIsLabel)
        {
            button.SetSprite(enabled ? enabledSprite : disabledSprite);
            button.GetComponent<tk2dButton>().enabled = enabled;

            if (childIsLabel)
            {
                //Disable Label
                button.GetComponentInChildren<TextMeshPro>().gameObject.SetActive(enabled);
            }
            else
            {
                //Disable Icon
                button.transform.GetChild(0).GetComponent<tk2dSprite>().gameObject.SetActive(enabled);
            }
        }

        /// <summary>
        /// Builds the level buttons in page order. Pages 1 to 4 get 5 rows of 3, and page 5 skips
        /// its first row, so levels run 1 to 15, 16 to 30, 31 to 45, 46 to 60 and 61 to 72. Each
        /// button reads Utils.playerSave.LevelData by its level number.
        /// </summary>
        private void CreateLevelButtons()
        {
            GameObject levelButtonPrefab = Prefab_LevelButton;

            LevelButton lb;
            int levelNumber = 1;

            // The level after the highest completed one gets the next-level effect; if 72 is the
            // highest, 73 is never created.
            int nextUnlockedLevel = Utils.playerSave.GetHighestLevelCompleted() + 1;
            bool nextLevelEffectActive = false;

            // l runs -1, 0, 1, giving left, centre and right columns.
            for (int levelPage = 1; levelPage <= 5; levelPage++)
            {
                for (int row = 0; row < 5; row++)
                {
                    for (int l = -1; l < 2; l++)
                    {
                        //No level buttons on the first row of the last page
                        if (levelPage == 5 && row == 0)
                        {
                            // The skip happens before levelNumber++, so page 5 still starts at
                            // level 61 in its second row.
                            continue;
                        }

                        GameObject go = GameObject.Instantiate(levelButtonPrefab);
                        lb = go.GetComponent<LevelButton>();

                        go.transform.parent = LevelPages[levelPage].transform;
                        // Example: level 17 is page 2, row 0, l = 0, giving (0, 0); level 20 is
                        // row 1, l = 0, giving (0, -120).
                        go.transform.localPosition = new Vector3(l * 140, row * -120, 0);
                        go.name = "LevelButton_" + levelNumber;

                        //Setup data to animate if unlocked prior to animating the jiggle
                        if (Utils.currentLevelOriginalData != null && Utils.currentLevelOriginalData.LevelNumber == levelNumber)
                        {
                            //Level is unlocked
                            lb.PrepToAnimateLevelData(Utils.currentLevelOriginalData, Utils.playerSave.LevelData[levelNumber]);
                            // The button gets both the pre-level copy and the current save entry
                            // so it can animate the change; Start or a popup close triggers it
                            // later.
                            levelButtonToAnimate = lb;
                        }
                        else
                        {
                            //Show level state as normal
                            lb.SetLevelData(Utils.playerSave.LevelData[levelNumber]);
                        }

                        // Reparenting makes the effect follow that button when the page slides.
                        if (nextUnlockedLevel == levelNumber)    //Next level to play, add effect
                        {
                            NextLevelEffect.transform.parent = lb.transform;
                            NextLevelEffect.transform.localPosition = new Vector3(0f, -10f, 1f);
                            nextLevelEffectActive = true;
                        }

                        //Register for button event if unlocked
                        if (lb.LevelData.Unlocked)
                        {
                            // Locked buttons get no handler, so pressing them never calls
                            // LoadLevel.
                            lb.GetComponent<tk2dButton>().ButtonPressedEvent += HandleLevelButtonPressedEvent;
                        }

                        levelNumber++;
                    }
                }
            }

            //Case where last level on map is next unlocked
            if (!nextLevelEffectActive)
            {
                // Disabled when no created button matched, for example after all 72 levels are
                // completed.
                NextLevelEffect.gameObject.SetActive(false);
            }

        }

        /// <summary>
        /// Stores the level's pre-play state for the return animation, then waits for the loading
        /// screen before changing scene. Utils.ActiveLevelNumber must already be set; a
        /// non-survival value indexes LevelData directly.
        /// </summary>
        private void LoadLevel()
        {
            //If survival, forget current level
            if (Utils.ActiveLevelNumber == -1)
            {
                // Survival has no level data to compare afterwards, so no button animates on
                // return.
                Utils.currentLevelOriginalData = null;
            }
            else
            {
                //Store copy of last level data for animation (deep clone)
                Utils.currentLevelOriginalData = new LevelData(Utils.playerSave.LevelData[Utils.ActiveLevelNumber.Value]);
            }

            //Register for loading screen complete
            Utils.loadingScreen.LoadingFinishedAnimating += HandleLoadingFinishedAnimating;

            //Animate out UI and then load level
            Utils.loadingScreen.Show(true);
        }

        /// <summary>
        /// Added in LoadLevel and removed in OnDestroy; the scene load happens only after the
        /// loading screen reports its animation finished.
        /// </summary>
        private void HandleLoadingFinishedAnimating()
        {
            //Load the levels
            Application.LoadLevel("GamePreScene");
        }

        /// <summary>
        /// Owning the jeweller or a castle changes which offer applies, so the button is
        /// re-evaluated without a popup.
        /// </summary>
        private void HandleHasJewellerChanged (object sender, EventArgs e)
        {
            UpdateSpecialOfferButton(false);
        }
        
        private void HandleSelectedCastleChanged(object sender, EventArgs e)
        {
            UpdateSpecialOfferButton(false);
        }

        /// <summary>
        /// The new value itself is ignored; the layout reads Utils.ShowAds again.
        /// </summary>
        private void HandleShowAdsChanged(bool showAds)
        {
            HandleAdsAndSurvivalLock();
        }

        /// <summary>
        /// Sets absolute positions for the ad and no-ad layouts, so repeated calls do not drift.
        /// Example: with ads, the level buttons sit at y = 320 and the bottom nav offset is 100;
        /// without ads, they sit at 290 and 15.
        /// </summary>
        private void HandleAdsAndSurvivalLock()
        {
            //Move layouts and banners down (basically subtract banner height)
            LevelButtonParent.transform.localPosition = new Vector3(
                LevelButtonParent.transform.localPosition.x,
                Utils.ShowAds ? 320f : 290f,
                LevelButtonParent.transform.localPosition.z);

            LevelNavParent.transform.localPosition = new Vector3(
                LevelNavParent.transform.localPosition.x,
                Utils.ShowAds ? -245f : -300f,
                LevelNavParent.transform.localPosition.z);
                
            NextLevelPageButton.transform.localPosition = new Vector3(
                NextLevelPageButton.transform.localPosition.x,
                Utils.ShowAds ? 55f : 45f,
                NextLevelPageButton.transform.localPosition.z);

            PrevLevelPageButton.transform.localPosition = new Vector3(
                PrevLevelPageButton.transform.localPosition.x,
                Utils.ShowAds ? 55f : 45f,
                PrevLevelPageButton.transform.localPosition.z);

            BottomNav.AnchorOffsetPixels = new Vector2(
                0f,
                Utils.ShowAds ? 100f : 15f);

            SurvivalTitle.transform.localPosition = new Vector3(
                0f,
                Utils.ShowAds ? 0f : 35f,
                SurvivalTitle.transform.localPosition.z);

            SurvivalStats.transform.localPosition = new Vector3(
                0f,
                Utils.ShowAds ? 0f : 20f,
                SurvivalStats.transform.localPosition.z);

            // Survival stats count as available only when survival is unlocked and a score above
            // zero exists. Example: unlocked with score 0 shows the play-now label; locked shows
            // the unlock label.
            bool survivalUpgradesAvailable = Utils.playerSave.Unlocked_Survival && (int)Utils.playerData.SurvivalHighestScore > 0;

            SurvivalDescriptionLabel.SetActive(!survivalUpgradesAvailable);
            SurvivalUnlockLabel.SetActive(!survivalUpgradesAvailable && !Utils.playerSave.Unlocked_Survival);
            SurvivalPlayNowLabel.SetActive(!survivalUpgradesAvailable && Utils.playerSave.Unlocked_Survival);

            SurvivalLastScoreLabel.gameObject.SetActive(survivalUpgradesAvailable);
            SurvivalLastScore.gameObject.SetActive(survivalUpgradesAvailable);

            SurvivalSmallShield1.SetSprite(Utils.playerSave.Unlocked_Survival ? "Menu_Survival_Shield_Small" : "Menu_Survival_Shield_Small_Locked");
            SurvivalSmallShield2.SetSprite(Utils.playerSave.Unlocked_Survival ? "Menu_Survival_Shield_Small" : "Menu_Survival_Shield_Small_Locked");

            // A locked survival mode shows the stats in grey (0.6); an unlocked one uses white
            // values and green labels.
            SurvivalHighestScore.color = Utils.playerSave.Unlocked_Survival ? new Color(1f, 1f, 1f) : new Color(0.6f, 0.6f, 0.6f);
            SurvivalHighestScoreLabel.color = Utils.playerSave.Unlocked_Survival ? new Color(0.694f, 0.882f, 0.224f) : new Color(0.6f, 0.6f, 0.6f);
            SurvivalHighestWave.color = Utils.playerSave.Unlocked_Survival ? new Color(1f, 1f, 1f) : new Color(0.6f, 0.6f, 0.6f);
            SurvivalHighestWaveLabel.color = Utils.playerSave.Unlocked_Survival ? new Color(0.694f, 0.882f, 0.224f) : new Color(0.6f, 0.6f, 0.6f);

            //Show/Hide survival leaderboard based on survival unlock
            if (!Utils.playerSave.Unlocked_Survival)
            {
                // Locking hides the survival button and removes the shield's button component, so
                // neither path reaches HandleSurvivalButton.
                MM_Survival.SetActive(false);
                Destroy(MM_SurvivalShield.GetComponent<tk2dButton>());

                // Applied after the absolute y above: locked with ads gives -20, and locked
                // without ads gives 0.
                SurvivalStats.transform.localPosition += new Vector3(0f, -20f, 0f);
            }
        }

        /// <summary>
        /// Runs when the title animation ends. Delayed ads are set up here, and news deferred by
        /// HandleNewsFinishedLoading is shown once.
        /// </summary>
        private void HandleTitleFinishedAnimation(object sender, EventArgs e)
        {
            //Set up ad default and get app start time for starting adverts
            Utils.SetDelayedAdsOff();

            //Popup news after title screen, as long as user isn't forcing quicker/skipping the splash screen
            if (popupNewsAfterSplash)
            {
                popupNewsAfterSplash = false;

                NewsScreen.Show(true);
            }
        }

        /// <summary>
        /// Shows, hides and styles the special-offer button. Nothing shows until the biller is
        /// initialised, beta mode is off, start has been pressed and the saved no-offer-before date
        /// has passed. Offer 1 (jeweller) and offer 2 (castle) each need level 10 unlocked and the
        /// item not owned. With allowPopupCheck and an expired refresh date, a counter cycling 1,
        /// 2, 3 advances and may request a popup.
        /// </summary>
        private void UpdateSpecialOfferButton(bool allowPopupCheck)
        {
            //Determine if special offer button should show at all
            if (Unibiller.Initialised && !Utils.BetaMode && pressedStart && DateTime.Now > Utils.playerData.DontAllowSpecialOfferBeforeThisDate)
            {
                //Special Offer #1 = No Jeweller - shown once level 10 unlocked
                bool specialOffer1 = !Utils.HasJeweller && Utils.playerSave.LevelData[10].Unlocked;

                //Special Offer #2 = No Castles - shown once level 10 unlocked
                bool specialOffer2 = !Utils.HasCastle1 && !Utils.HasCastle2 && !Utils.HasCastle3 && Utils.playerSave.LevelData[10].Unlocked;

                //Determine if counter should increment
                bool incrementCounter = allowPopupCheck && DateTime.Now > Utils.playerData.ShowSpecialOfferRefreshDate;

                // With neither offer applicable, for example after buying the jeweller and a
                // castle, the button is hidden.
                if (specialOffer1 || specialOffer2)
                {
                    //Determine if it is time to increment the counter (if so always reset timer)
                    if (incrementCounter){
                        // Every advance pushes the next one two days ahead, so offers rotate at
                        // most once per two days.
                        Utils.playerData.ShowSpecialOfferRefreshDate = DateTime.Now.AddDays(2.0);

                        //Increment/Reset counter and determine correct special offer option - 1 (Jeweller) or 2 (Castle)
                        if (Utils.playerData.SpecialOfferShowCounter > 0)   //Normal
                        {
                            // Example: 1 becomes 2, 2 becomes 3, and 3 becomes 4, which resets to
                            // 1.
                            Utils.playerData.SpecialOfferShowCounter++;
                            
                            //Reset the counter
                            if (Utils.playerData.SpecialOfferShowCounter > 3)
                            {
                                Utils.playerData.SpecialOfferShowCounter = 1;
                            }
                        }
                        else    //Setup for players already unlocked
                        {
                            // A counter of 0 has never been set up, so a starting point is chosen
                            // from progress: level 20 unlocked starts on the castle turn, level 10
                            // on turn 2, and otherwise turn 1.
                            if (Utils.playerSave.LevelData[20].Unlocked)
                            {
                                Utils.playerData.SpecialOfferShowCounter = 3;   //Castle Offer!
                                Utils.playerData.SeenSpecialOffer1 = true;  //Prevent jeweller offer on this app start up
                            }
                            else if (Utils.playerSave.LevelData[10].Unlocked)
                            {
                                Utils.playerData.SpecialOfferShowCounter = 2;   //Jeweller Offer!
                                Utils.playerData.SeenSpecialOffer1 = true;  //Prevent jeweller offer on this app start up
                            }
                            else
                            {
                                //Jeweller or Castle offer based on what they don't have
                                Utils.playerData.SpecialOfferShowCounter = 1;   //Jeweller Offer! or castle offer if already purchased jeweller
                            }
                        }
                    }

                    //Determine correct special offer to show i.e. prefer the castle if it's otherwise the jeweller
                    if (specialOffer1 == false || (specialOffer2 == true && Utils.playerData.SpecialOfferShowCounter == 3))
                    {
                        // The castle offer is used when the jeweller is owned, or on counter turn
                        // 3 when no castle is owned. Example: counter 2 with neither owned gives
                        // the jeweller offer, and counter 3 gives the castle.
                        SpecialOfferButton.GetComponent<tk2dSprite>().SetSprite("Menu_Nav_Offer_Castle");
                        Utils.shopScreen.iapDialog.ActiveSpecialOffer = 2;

                        //Popout if refresh timer has been reached and user not seen in last day in game (or has seen, but still has ads - worth a try)
                        if (incrementCounter)
                        {
                            // A popup is requested only on an advancing call, and only if ads are
                            // still on or this offer has not been seen.
                            if (Utils.ShowAds || !Utils.playerData.SeenSpecialOffer2)
                            {
                                popupSpecialOffer = true;
                            }
                        }
                    }
                    else
                    {
                        // The jeweller offer uses the shop sprite and ActiveSpecialOffer 1; its
                        // popup rule mirrors the castle's, but uses SeenSpecialOffer1.
                        SpecialOfferButton.GetComponent<tk2dSprite>().SetSprite("Menu_Nav_Shop");
                        Utils.shopScreen.iapDialog.ActiveSpecialOffer = 1;

                        //Popout if refresh timer has been reached and user not seen in last day in game (or has seen, but still has ads - worth a try)
                        if (incrementCounter)
                        {
                            if (Utils.ShowAds || !Utils.playerData.SeenSpecialOffer1)
                            {
                                popupSpecialOffer = true;
                            }
                        }
                    }

                    //Show button (no popup yet, spoiler as to what offer we are trying to pitch!)
                    SpecialOfferButton.gameObject.SetActive(true);

                    //Vertically position text in button dependant on if '+1 castle' text is there or not
                    SpecialOfferButton.transform.FindChild("SpecialOfferLabel").localPosition = new Vector3(0f, Utils.shopScreen.iapDialog.ActiveSpecialOffer == 1 ? -46 : -44, -0.1f);
                }
                else
                {
                    SpecialOfferButton.gameObject.SetActive(false);
                }
            }
            else
            {
                // Any missing precondition hides the button, even if an offer would apply.
                SpecialOfferButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns false when the unlock popup is not open, so the back-button chain can move on.
        /// Otherwise it hides it, clears the first set unlock flag (in the same order
        /// CheckForUnlockScreenPopup reads them) and slides to the page it announced; the reminder
        /// only clears its flag.
        /// </summary>
        private bool CloseUnlockScreen()
        {
            if (UnlockScreen.IsActive())
            {
                UnlockScreen.Hide(true);

                if (Utils.UnlockChapter2)
                {
                    Utils.UnlockChapter2 = false;
                    NavigateLevelSelect(2, false, true);
                }
                else if (Utils.UnlockChapter3)
                {
                    Utils.UnlockChapter3 = false;
                    NavigateLevelSelect(3, false, true);
                }
                else if (Utils.UnlockChapter4)
                {
                    Utils.UnlockChapter4 = false;
                    NavigateLevelSelect(4, false, true);
                }
                else if (Utils.UnlockChapter5)
                {
                    Utils.UnlockChapter5 = false;
                    NavigateLevelSelect(5, false, true);
                }
                else if (Utils.UnlockSurvival)
                {
                    Utils.UnlockSurvival = false;
                    NavigateLevelSelect(0, false, true);
                }
                else if (Utils.UnlockSurvivalReminder)
                {
                    Utils.UnlockSurvivalReminder = false;
                }

                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Shows the popup for the first set flag only and returns true; the flag stays set until
        /// CloseUnlockScreen clears it, so several pending unlocks are not all shown in one menu
        /// visit.
        /// </summary>
        private bool CheckForUnlockScreenPopup(float delay)
        {
            if (Utils.UnlockChapter2)
            {
                UnlockScreenText.SetTerm("Unlock/Chapter2");
                UnlockScreen.Show(true, delay);
                return true;
            }

            if (Utils.UnlockChapter3)
            {
                UnlockScreenText.SetTerm("Unlock/Chapter3");
                UnlockScreen.Show(true, delay);
                return true;
            }

            if (Utils.UnlockChapter4)
            {
                UnlockScreenText.SetTerm("Unlock/Chapter4");
                UnlockScreen.Show(true, delay);
                return true;
            }

            if (Utils.UnlockChapter5)
            {
                UnlockScreenText.SetTerm("Unlock/Chapter5");
                UnlockScreen.Show(true, delay);
                return true;
            }

            if (Utils.UnlockSurvival)
            {
                UnlockScreenText.SetTerm("Unlock/Survival");
                UnlockScreen.Show(true, delay);
                return true;
            }

            if (Utils.UnlockSurvivalReminder)
            {
                UnlockScreenText.SetTerm("Unlock/SurvivalReminder");
                UnlockScreen.Show(true, delay);
                return true;
            }

            return false;
        }

        /// <summary>
        /// At most one message, chosen in order: any stars with the upgrade tutorial unfinished;
        /// then more than 9 unspent stars with fewer than 20 spent (for example 30 total and 12
        /// available gives 18 spent); then more than 5 unspent relics with fewer than 10 spent.
        /// </summary>
        private void SetupUpgradesAvailableMessageBox()
        {
            if (Utils.playerSave.AvailableStars > 0 && !Utils.playerSave.CompletedUpgradeScreenTutorial)
            {
                UpgradesAvailableMessageBox.SetActive(true);
                UpgradesAvailableMessageLabel.SetTerm("Upgrade/Tutorial_UpgradesAvailable");
            }
            else if (Utils.playerSave.AvailableStars > 9 && (Utils.playerSave.TotalStars - Utils.playerSave.AvailableStars) < 20)
            {
                UpgradesAvailableMessageBox.SetActive(true);
                UpgradesAvailableMessageLabel.SetTerm("Upgrade/Tutorial_UpgradesAvailable_Stars");
            }
            else if (Utils.playerSave.AvailableRelics > 5 && (Utils.playerSave.TotalRelics - Utils.playerSave.AvailableRelics) < 10)
            {
                UpgradesAvailableMessageBox.SetActive(true);
                UpgradesAvailableMessageLabel.SetTerm("Upgrade/Tutorial_UpgradesAvailable_Relics");
            }
            else
            {
                UpgradesAvailableMessageBox.SetActive(false);
            }
        }

        /// <summary>
        /// Cancel and Later postpone the request by 7 days and save after 0.3 seconds; only the
        /// logged action differs.
        /// </summary>
        public void CloseRateMeLater(string buttonPressed)
        {
            RateMeScreen.Hide(true);
            Utils.playerData.RequestReviewDate = DateTime.Now.AddDays(7);
            LogRateMeAction(buttonPressed);

            StartCoroutine(Utils.Save(0.3f));
        }

        /// <summary>
        /// Never and OK both turn off future review requests; OK also opens the store review.
        /// </summary>
        public void CloseRateMeNever()
        {
            RateMeScreen.Hide(true);
            Utils.playerData.RequestReview = false;
            LogRateMeAction("Never");

            StartCoroutine(Utils.Save(0.3f));
        }

        public void CloseRateMeOK()
        {
            //Disable request review mode
            RateMeScreen.Hide(true);
            Utils.playerData.RequestReview = false;
            LogRateMeAction("OK");
        
            //Open store
            Utils.ReviewGame();

            StartCoroutine(Utils.Save(0.3f));
        }

        /// <summary>
        /// The first answer ever is logged as a first ask, and every later answer as a multiple
        /// ask.
        /// </summary>
        private void LogRateMeAction(string action)
        {
            if (!Utils.playerData.RequestedReviewOnce)
            {
                Utils.LogEvent("Rate Me Dialog - First Ask", "Action", action, true, true);
                Utils.playerData.RequestedReviewOnce = true;
            }
            else
            {
                Utils.LogEvent("Rate Me Dialog - Multiple Ask", "Action", action, true, true);
            }
        }

        /// <summary>
        /// Back closes the topmost layer: rate-me first, then unlock, news, shop dialogs, shop,
        /// build, settings, info, help, achievements and upgrades, with the first screen that
        /// handles it ending the chain. Past these, the main menu returns to the title, and the
        /// title toggles the quit popup.
        /// </summary>
        public void HandleBackButton()
        {
            //Rate Me Dialog
            if (RateMeScreen.IsActive())
            {
                CloseRateMeLater("Cancel");
                return;
            }

            if (CloseUnlockScreen())
            {
                return;
            }

            if (NewsScreen.HandleBackButton())
            {
                return;
            }

            if (Utils.shopScreen.HandleBackButtonForDialogs())
            {
                return;
            }

            if (Utils.shopScreen.HandleBackButtonForMain())
            {
                return;
            }

            if (BuildScreen.HandleBackButton())
            {
                return;
            }

            if (SettingsScreen.HandleBackButton())
            {
                return;
            }

            if (InfoScreen.HandleBackButton())
            {
                return;
            }

            if (Utils.helpScreen.HandleBackButton())
            {
                return;
            }

            if (Utils.achievementsScreen.HandleBackButton())
            {
                return;
            }

            if (UpgradeScreen.HandleBackButton())
            {
                // Closing upgrades with back refreshes the message box as US_Close does, but not
                // the upgrade alert.
                SetupUpgradesAvailableMessageBox();
                return;
            }

            //If on main menu, go back to splash
            if(MainMenu.transform.localPosition.x == 0f){
                // The main menu counts as showing only at exactly 0,0, the position
                // NavigateToMainMenu sets.
                if(MainMenu.transform.localPosition.y == 0f){
                    NavigateToTitleScreen();
                    return;
                }
            }

            //Show quit screen
            if (TitleScreen.transform.localPosition.x == 0f)
            {
                // On the title screen, back toggles the quit popup rather than quitting directly.
                if (TitleScreen.transform.localPosition.y == 0f)
                {
                    if (QuitScreen.IsActive())
                    {
                        QuitScreen.Hide(true);
                    }
                    else
                    {
                        QuitScreen.Show(true);
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Logs and saves before quitting, unlike the rating handlers, which save through a delayed
        /// coroutine.
        /// </summary>
        private void QuitGame()
        {
            Utils.LogEvent("Application Quit", false, true);

            Utils.Save();

            Application.Quit();
        }
    }
}

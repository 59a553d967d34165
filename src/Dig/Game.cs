/*
 * Runs one play session of a dig-and-defend level in a Unity scene. Awake chooses the level into
 * the shared Utils.gameState. Start calls NewGame to build the tile grid and then scrolls the
 * camera up from the boss end, and Update turns taps into ButtonClick calls and releases enemies
 * each frame. Digging runs through DigTile, CollectResources and SetActiveEndTile, which lengthens
 * Utils.gameState.Path, moves FOW and may start a wave that SpawnEnemies then releases. Enemy
 * events feed HandleEnemyKilled and HandleEnemyEscaped, which change gold, castle stones and
 * EndState, while building, selling and upgrading keep allTowers, allSupport, the grid and support
 * bridges in step under the tutorial flags held in gameState.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Dig.Common;

namespace Dig
{
    /// <summary>
    /// Holds Inspector-wired prefabs and UI references plus scene objects that Awake finds by name
    /// or tag. Those Find calls are dereferenced at once, so a missing or renamed object or tag
    /// throws a NullReferenceException in Awake. The scene's object names, tags and layers are
    /// therefore part of what this class needs to run.
    /// </summary>
    public class Game : MonoBehaviour
    {
        /// <summary>
        /// Every prefab here is cloned with GameObject.Instantiate when needed. In this class only
        /// particle and text effects go through Utils.gameState.ObjectPool instead.
        /// </summary>
        public GameObject Prefab_GroundTile;
        public GameObject Prefab_GroundTileSide;
        public GameObject Prefab_GroundTileBackground;
        public GameObject Prefab_Enemy;
        public GameObject Prefab_EnemyRagdoll;
        public GameObject Prefab_Mine;
        public GameObject Prefab_Tower;
        public GameObject Prefab_SupportTower;
        public GameObject Prefab_Missile;
        public GameObject Prefab_FourStoneMask;
        public GameObject Prefab_BossProjectile;

        /// <summary>
        /// Instantiated lazily, once, by ShowVictoryScreen on level 60, and parented under
        /// OverlayScreens at local position zero.
        /// </summary>
        public GameObject Prefab_GameCompleteScreen;
        public GameObject PlaceHolder_HelpScreen;
        public GameObject PlaceHolder_AchievementsScreen;
        public GameObject PlaceHolder_ShopScreen;

        /// <summary>
        /// Takes shake strengths from this class (values from 1 to 5) and from the static
        /// Utils.ShakeCamera event through HandleShakeCamera.
        /// </summary>
        public CameraShake cameraShake;

        /// <summary>
        /// Parent of the end-of-level overlays. Start zeroes its local x and y and keeps its z, as
        /// it also does for TutorialScreens.
        /// </summary>
        public GameObject OverlayScreens;
        public FlashScript FlashSprite;
        public FadeAllChildrenScript FreezeBackground;
        public GameUIScript GameUI;
        public PauseScreen PauseScreen;
        public VictoryScreen VictoryScreen;
        public DefeatScreen DefeatScreen;
        public SurvivalScreen SurvivalScreen;

        /// <summary>
        /// Hidden in Start, then shown by HandlePowerOrbsUpdated only while gameState.PowerCrystals
        /// is above zero. Its sprite switches between the plain and _Active variants to mirror
        /// PowerOrbMode.
        /// </summary>
        public tk2dSprite PowerOrbButton;
        public TMPro.TextMeshPro PowerOrbLabel;
        public TMPro.TextMeshPro PowerOrbLabelOutline;

        /// <summary>
        /// Read only for analytics: the frame rate at the start and end of a final wave, and
        /// rounded to the nearest 15 for the device events in SetEndGame.
        /// </summary>
        public FPS FPSCounter;
        /// <summary>
        /// Set in the Inspector but overwritten in Awake with the component on the object named
        /// ItemBar.
        /// </summary>
        public ItemBarScript ItemBar;
        /// <summary>
        /// Wave and relic banners are queued with SetupReadyForPlay. At the end of SetActiveEndTile
        /// the wave banner plays unless the relic banner is already playing; otherwise a queued
        /// relic banner plays.
        /// </summary>
        public ActionShield ActionShield_Wave;
        public ActionShield ActionShield_Relic;

        /// <summary>
        /// Moved and shown by MoveTutorialArrow. Its two text children appear only when a
        /// localisation term is passed.
        /// </summary>
        public GameObject TutorialArrow;
        public I2.Loc.Localize TutorialArrowText;
        public I2.Loc.Localize TutorialArrowTextOutline;

        /// <summary>
        /// UpdateTowersRemaining returns a gold bonus that HandleEnemyEscaped pays out. DestroyGate
        /// and DestroyGate2 remove the gates that absorb escapes before the castle stones are
        /// touched.
        /// </summary>
        public CastleScript castleScript;
        public GameBackgroundScript backgroundScript;

        private BuildMenu buildMenu;//Popup box next to selected tile
        /// <summary>
        /// ZoomFactor is set from Utils in Start. ScreenCamera is handed to the game-complete
        /// screen on level 60.
        /// </summary>
        private tk2dCamera mainCamera;
        private Transform GroundParentTransform;//Ground Tiles and Ground Side Tiles
        private Transform GroundBackgroundParentTransform;
        private Transform EnemyParentTransform;
        private Transform TowerParentTransform;
        private Transform SupportParentTransform;
        private Transform MissileParentTransform;
        /// <summary>
        /// Mines are created under the active parent. HandleMineDetonated reparents each spent mine
        /// under the inactive parent and sets its local z to 0.
        /// </summary>
        private Transform MineParentActiveTransform;
        private Transform MineParentInactiveTransform;
        private Transform BurnParentTransform;
        private Transform EffectsParentTransform;
        private Transform ProjectileParentTransform;
        private Transform TextEffectParentTransform;
        private Transform DigEffectParentTransform;
        /// <summary>
        /// FOW.Y is the deepest row a tap may select in ButtonClick. MoveFOW moves it down as
        /// digging goes deeper.
        /// </summary>
        private FOWScript FOW;
        /// <summary>
        /// Follows ActiveEndTile, or sits 10 units below the boss tile once that is dug. It holds
        /// the east, west and south dig states the dig buttons check, and the final wave's enemies
        /// start at its position.
        /// </summary>
        private SpawnPointScript spawnPoint;
        private BossTileScript bossTile;
        private MouseRts cameraScrollScript;
        private TutorialPopup TutorialScreens;
        /// <summary>
        /// Chosen by HandleLevelSpecifics through SetStartupScreen and shown when the opening
        /// camera scroll finishes; None shows nothing.
        /// </summary>
        private TutorialPopup.TutorialScreen startupScreen = TutorialPopup.TutorialScreen.None;
        private GameCompleteScript gameCompleteScreen;

        /// <summary>
        /// The deepest dug tile, always the last entry added to gameState.Path and where enemies
        /// enter during normal waves. It becomes null once the boss tile is dug, and SpawnEnemies,
        /// SetDigableTiles and DigTile read null as the final-wave state.
        /// </summary>
        private GroundTileScript ActiveEndTile;

        /// <summary>
        /// Indexed [column, row]. InitializeTiles places row 0 at y 242 and each later row one tile
        /// lower, so larger row numbers are deeper. Rows that the level does not define stay null.
        /// </summary>
        private GroundTileScript[,] GroundTiles;//[0,0] = bottom left
        /// <summary>
        /// The object under the pointer when the left button went down. A click fires only if the
        /// same object is under the pointer at release.
        /// </summary>
        private GameObject leftMouseDownGameObject;
        /// <summary>
        /// Applied to the spawn point when the opening scroll finishes. Levels 3 and 5 clear it on
        /// a first play.
        /// </summary>
        private bool showSpawn = true;

        private GroundTileScript selectedTile;
        /// <summary>
        /// Latched true by LoadNextScene so a second request, such as a double tap, cannot start
        /// another load.
        /// </summary>
        private bool loadingNextScene;
        /// <summary>
        /// Chooses the scene HandleLoadingFinishedAnimating loads: true for MenuPreScene, false for
        /// GamePreScene.
        /// </summary>
        private bool loadMenuNext = true;

        /// <summary>
        /// The grid is 5 columns by 27 rows. InitializeTiles writes LevelLength + 6 rows into it,
        /// so a level definition's LevelLength must be at most 21.
        /// </summary>
        private int groundTilesX = 5;
        private int groundTilesY = 27;

        /// <summary>
        /// Every tower built and not yet sold or destroyed. Code that walks the list still tests
        /// IsActive before using an entry.
        /// </summary>
        private List<TowerScript> allTowers = new List<TowerScript>();
        /// <summary>
        /// Supports built and not yet sold; UpdateSupportBeams passes the pulse positions to each
        /// one every frame.
        /// </summary>
        private List<SupportScript> allSupport = new List<SupportScript>();
        /// <summary>
        /// Phase of the first beam pulse, counted down by UpdateSupportBeams from 1 to 0 and then
        /// wrapped back to 1.
        /// </summary>
        private float supportBeamCounter1;
        private float supportBeamStartY = -10f;
        private float supportBeamEndY = 60f;
        /// <summary>
        /// Starts at 0.5 so the second pulse runs half a cycle behind the first. The two Vector3
        /// fields below only carry the y each phase produces, with fixed x and z.
        /// </summary>
        private float supportBeamCounter2 = 0.5f;
        private Vector3 supportBeamPosition1 = new Vector3(0f, -5f, 0.01f);
        private Vector3 supportBeamPosition2 = new Vector3(0f, -5f, 0.01f);

        /// <summary>
        /// Runs before Start. It collects scene references, subscribes to static events and settles
        /// which level gameState describes. Start depends on Utils.gameState and ActiveLevelNumber
        /// both being set when this returns.
        /// </summary>
        private void Awake()
        {
            Utils.InGame = true;
            Screen.orientation = ScreenOrientation.Portrait;

            //Set up ground containers
            GroundTiles = new GroundTileScript[groundTilesX, groundTilesY];

            //References
            buildMenu = GameObject.Find("BuildMenu").GetComponent<BuildMenu>();

            // Utils events are static and outlive this scene object, so OnDestroy removes each of
            // these three handlers again.
            Utils.ShowAdsChanged += HandleShowAdsChanged;
            Utils.IncentivisedVideoFinished += HandleIncentivisedVideoFinished;
            Utils.ShakeCamera += HandleShakeCamera;

            // The tk2d camera and the scroll controller come from objects found by name; later
            // code uses cameraScrollScript for every scroll and for the MaxYPosition limit.
            mainCamera = GameObject.Find("tk2dCamera").GetComponent<tk2dCamera>();
            cameraScrollScript = GameObject.Find("CameraController").GetComponent<MouseRts>();
            // HandleForcedScrollFinished removes itself after its first call, so only the opening
            // scroll opens the HUD and the startup tutorial.
            cameraScrollScript.ForcedScrollFinished += HandleForcedScrollFinished;
            // These lookups by tag and name fail with an exception if the scene lacks the object,
            // so they double as a check that the scene is complete.
            spawnPoint = GameObject.FindGameObjectWithTag("SpawnPoint").GetComponent<SpawnPointScript>();
            bossTile = GameObject.FindGameObjectWithTag("BossTile").GetComponent<BossTileScript>();
            ItemBar = GameObject.Find("ItemBar").GetComponent<ItemBarScript>();
            FOW = GameObject.FindGameObjectWithTag("FOW").GetComponent<FOWScript>();

            DigEffectParentTransform = GameObject.Find("DigEffectParent").transform;
            EnemyParentTransform = GameObject.FindGameObjectWithTag("EnemyParent").transform;
            GroundParentTransform = GameObject.FindGameObjectWithTag("GroundParent").transform;
            GroundBackgroundParentTransform = GameObject.Find("GroundBackgroundParent").transform;
            TowerParentTransform = GameObject.FindGameObjectWithTag("TowerParent").transform;
            SupportParentTransform = GameObject.FindGameObjectWithTag("SupportParent").transform;
            MissileParentTransform = GameObject.Find("MissileParent").transform;
            MineParentActiveTransform = GameObject.Find("MineParent_Active").transform;
            MineParentInactiveTransform = GameObject.Find("MineParent_Inactive").transform;
            BurnParentTransform = GameObject.Find("BurnParent").transform;
            EffectsParentTransform = GameObject.FindGameObjectWithTag("EffectsParent").transform;
            ProjectileParentTransform = GameObject.FindGameObjectWithTag("ProjectileParent").transform;
            TextEffectParentTransform = GameObject.FindGameObjectWithTag("TextEffectParent").transform;

            TutorialScreens = GameObject.Find("TutorialScreens").GetComponent<TutorialPopup>();

            // In test mode, for screenshots or an unlimited frame rate, a target of -1 leaves the
            // platform's default rate. Every other run uses Utils.TargetFramerate.
            if (Utils.TestMode && (Utils.TestMode_ScreenshotMode || Utils.TestMode_UnlimitFramerate))
                Application.targetFrameRate = -1;
            else
                Application.targetFrameRate = Utils.TargetFramerate;

            // ActiveLevelNumber is nullable. A set value picks the level, with -1 meaning
            // survival; test mode uses TestMode_DebugLevel; a normal run falls back to level 1.
            // Each branch leaves both ActiveLevelNumber and gameState set, which the int cast
            // below relies on.
            if (Utils.ActiveLevelNumber != null)
            {
                //Set level to start new game
                if (Utils.ActiveLevelNumber == -1)
                    Utils.gameState = LevelDefinitions.GetSurvivalLevel();
                else
                    Utils.gameState = LevelDefinitions.GetLevel((int)Utils.ActiveLevelNumber);
            }
            else if (Utils.TestMode)
            {
                // The debug level follows the same -1 survival rule and also writes
                // ActiveLevelNumber, so later casts of it to int succeed.
                if (Utils.TestMode_DebugLevel == -1)
                {
                    Utils.ActiveLevelNumber = -1;
                    Utils.gameState = LevelDefinitions.GetSurvivalLevel();
                }
                else
                {
                    Utils.ActiveLevelNumber = Utils.TestMode_DebugLevel;
                    Utils.gameState = LevelDefinitions.GetLevel(Utils.TestMode_DebugLevel);
                }

                // Test runs force the English language so captured text is predictable across
                // devices.
                I2.Loc.LocalizationManager.CurrentLanguage = Utils.LANG_ENGLISH;
            }
            else
            {
                //If no active level number is set, just default to level 1
                Utils.ActiveLevelNumber = 1;
                Utils.gameState = LevelDefinitions.GetLevel(1);
            }

            // The cast cannot fail here, since every branch above assigned a value.
            Utils.playerSave.UpdateLastLevelPlayer((int)Utils.ActiveLevelNumber);
            // gameState was just replaced by a fresh level definition above, so the object pool
            // reference has to be attached after that, not before.
            Utils.gameState.ObjectPool = GameObject.Find("GameObjectPool").GetComponent<ObjectPoolManager>();
        }

        /// <summary>
        /// Undoes every subscription this object made on longer-lived objects (Utils, gameState,
        /// socialUtils, loadingScreen) so none of them keeps calling into a destroyed scene object.
        /// </summary>
        private void OnDestroy()
        {
            Utils.ShowAdsChanged -= HandleShowAdsChanged;
            Utils.IncentivisedVideoFinished -= HandleIncentivisedVideoFinished;
            Utils.ShakeCamera -= HandleShakeCamera;

            // Drops the pool from gameState as well, so nothing later reaches it through
            // gameState.
            GameObject.Destroy(Utils.gameState.ObjectPool);
            Utils.gameState.ObjectPool = null;
            Utils.gameState.PowerOrbsUpdated -= HandlePowerOrbsUpdated;

            Utils.socialUtils.LoginComplete -= HandleLoginComplete;
            // This handler is only added in LoadNextScene. Removing a delegate that was never
            // added is a no-op in C#, so this is harmless on scenes that never began a load.
            Utils.loadingScreen.LoadingFinishedAnimating -= HandleLoadingFinishedAnimating;
        }

        /// <summary>
        /// Unity calls this with true when the app goes to the background and false when it
        /// returns. Seconds played are logged for both the run and the player on either side of the
        /// pause.
        /// </summary>
        private void OnApplicationPause(bool isPausing)
        {
            Utils.gameState.LogSecondsPlayed(isPausing);
            Utils.LogSecondsPlayed(isPausing);

            // Music is touched only when the player has it switched on, so returning to the app
            // never starts music the player turned off.
            if (Utils.playerData.PlayMusic)
            {
                if (isPausing)
                    Utils.gameAudioManager.PauseMusic();
                else
                    Utils.gameAudioManager.UnpauseMusic();
            }
        }

        /// <summary>
        /// Subscribed in Start. Only a successful login that asked for the leaderboard, during
        /// survival mode, does anything.
        /// </summary>
        void HandleLoginComplete(bool loginSuccessful, bool showAchievementsUI, bool showLeaderboardUI)
        {
            if (loginSuccessful)
            {
                // The current SurvivalScore is converted to int and submitted before the
                // leaderboard opens, so the board can include this run.
                if (showLeaderboardUI && Utils.gameState.SurvivalMode)
                {
                    Utils.socialUtils.SumbitLeaderboardScore(Utils.LeaderboardList["SurvivalHighScore"], System.Convert.ToInt32(Utils.gameState.SurvivalScore));
                    Utils.socialUtils.ShowLeaderboardUI(false);
                }
            }
        }

        /// <summary>
        /// Unity runs this after Awake, so the objects found there are ready. The loading screen
        /// covers setup, NewGame builds the grid and sets MaxYPosition, the camera jumps to that
        /// bottom limit and a coroutine scrolls it back up, and the loading screen is hidden last.
        /// </summary>
        private void Start()
        {
            // Time.timeScale is global and survives scene loads. A restart from the pause screen,
            // where it is 0, would otherwise start the new run frozen.
            Time.timeScale = 1f;

            //Set camera zoom level
            mainCamera.ZoomFactor = Utils.ZoomFactor;

            // Keeps the device awake during play. Pause and each end screen hand control back to
            // the system setting, and Unpause restores NeverSleep.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            // Removed again in OnDestroy; the handler only acts on a successful login during
            // survival.
            Utils.socialUtils.LoginComplete += HandleLoginComplete;

            // Sets the item bar's vertical anchor offset from the current ad setting;
            // HandleShowAdsChanged repeats this whenever the setting changes.
            HandleAds();
            // Zeroes x and y and keeps each object's own z, so both overlay roots keep their
            // depth.
            OverlayScreens.transform.localPosition = new Vector3(0, 0, OverlayScreens.transform.localPosition.z);
            TutorialScreens.transform.localPosition = new Vector3(0, 0, TutorialScreens.transform.localPosition.z);
            PauseScreen.UpdateSettingSprites();
            // The loading screen is shown without animation while setup runs and hidden the same
            // way at the end of Start.
            Utils.loadingScreen.Show(false);//don't animate loading screen
            buildMenu.Hide(true);
            ItemBar.Hide();
            spawnPoint.PortalClosed += HandleSpawnPointPortalClosed;
            // The spawn point stays hidden until HandleForcedScrollFinished turns it on according
            // to showSpawn.
            spawnPoint.gameObject.SetActive(false);
            TutorialArrow.SetActive(false);

            // The level number comes from gameState's definition, so -1 here means survival.
            NewGame(Utils.gameState.LevelDefinition.LevelNumber);

            //start scrolled down
            cameraScrollScript.MoveToPositionInstant(cameraScrollScript.MaxYPosition);
            // The coroutine forces a scroll back to the top after a short delay. Its end raises
            // ForcedScrollFinished, which opens the HUD.
            StartCoroutine(StartDelayedCameraScroll());

            // The power orb button is hidden until HandlePowerOrbsUpdated sees at least one orb.
            PowerOrbButton.gameObject.SetActive(false);
            PowerOrbButton.SetSprite("Interface_PowerOrb_BG");

            // Hidden instantly because the player never saw it animate in.
            Utils.loadingScreen.Hide(true);//don't animate loading screen
            FreezeBackground.Hide();

            // Subscribed after NewGame so level setup does not refresh the button before play
            // starts.
            Utils.gameState.PowerOrbsUpdated += HandlePowerOrbsUpdated;
        }

        /// <summary>
        /// Tap handling compares the object under the pointer at press and at release, so a drag
        /// that ends on another object does nothing. Spawning and the support beam pulse run only
        /// while gameState is not paused.
        /// </summary>
        private void Update()
        {
            // Unity reports the Android back key as KeyCode.Escape, so this branch handles the
            // hardware back button.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                HandleBackButton();
            }
            else if (Input.GetMouseButtonDown(0))
            {
                // Only the first press is recorded until the next release clears it.
                if (leftMouseDownGameObject == null)
                    leftMouseDownGameObject = GetClickedGameObject();
            }
            else if (Input.GetMouseButtonUp(0))
            {
                //Don't open menus after scrolling or if pausing
                if (!cameraScrollScript.UserIsScrolling || Time.timeScale == 0)
                {
                    // Reaching this point means the release did not end a drag-scroll, or the game
                    // is paused (timeScale 0) so that overlay buttons still respond while the
                    // scroll script may still report scrolling.
                    if (leftMouseDownGameObject != null)
                    {
                        //If still clicking object, do button click
                        GameObject go = GetClickedGameObject();
                        // Both ends of the tap must hit the same collider. Pressing one button and
                        // releasing on another does nothing.
                        if (go != null && go == leftMouseDownGameObject)
                            ButtonClick(leftMouseDownGameObject);
                    }
                    else
                    {
                        // A tap that began over no button or tile clears any selection, menu and
                        // power orb mode.
                        DeselectAll();
                    }
                }

                // Cleared on every release, including ignored ones, so the next press always
                // records a fresh object.
                leftMouseDownGameObject = null;
            }

            // The gameState flag is checked rather than timeScale, so spawning and beams also stop
            // while the shop screen has set Paused.
            if (!Utils.gameState.Paused)
            {
                SpawnEnemies();
                UpdateSupportBeams();
            }
        }

        /// <summary>
        /// Offers the back key to the topmost open layer first: the game-complete screen, help,
        /// achievements, a tutorial popup, then shop dialogs and the shop page. A true result from
        /// a layer's handler stops the chain. Only when none takes the key does it leave an end
        /// screen or toggle pause.
        /// </summary>
        private void HandleBackButton()
        {
            // gameCompleteScreen exists only after a level 60 victory, hence the null test.
            if (gameCompleteScreen != null && gameCompleteScreen.HandleBackButton())
            {
                return;
            }
            else if (Utils.helpScreen.HandleBackButton())
            {
                //handled in HelpScreen class
                return;
            }
            else if (Utils.achievementsScreen.HandleBackButton())
            {
                //handled in Achievements class
                return;
            }
            else if (TutorialScreens.gameObject.activeSelf)
            {
                // Closing a tutorial may open the next scripted step instead of just closing;
                // CloseTutorialScreen decides which.
                CloseTutorialScreen();
            }
            else if (Utils.shopScreen.HandleBackButtonForDialogs())
            {
                return;
            }
            else if (Utils.shopScreen.HandleBackButtonForMain())
            {
                // Closing the shop's main page undoes the pause that ShowShopScreen(true) applied:
                // flag, pause button sprite and time scale.
                Utils.gameState.Paused = false;
                GameUI.UpdatePauseButtonSprite();
                Time.timeScale = 1.0f;
            }
            else if (VictoryScreen.IsActive() || DefeatScreen.IsActive() || SurvivalScreen.IsActive())
            {
                // From any end screen the back key goes to the menu scene, the same as each
                // screen's main-menu button.
                LoadNextScene(true);
            }
            else if (!Utils.gameState.Paused)
            {
                // Pause refuses once EndState is set, so after the game ends the back key here
                // does nothing.
                Pause();
            }
            else
            {
                Unpause();
            }
        }

        /// <summary>
        /// Start new game with designated level number.
        /// </summary>
        /// <param name="levelNumber">-1 for survival. >0 campaign.</param>
        private void NewGame(int levelNumber)
        {
            //make sure time not paused
            Time.timeScale = 1f;

            //create new tiles
            InitializeTiles();

            // Must follow InitializeTiles: level 5's setup moves the end tile to GroundTiles[2,
            // 2], and the tutorial choices need the grid and the start tile in place.
            HandleLevelSpecifics();

            //reset result
            Utils.lastResult_Stars = -1;
            // Clears the stored result for this run: stars back to -1 and no relic collected.
            Utils.lastResult_GotRelic = false;

            //log start of level
            if (levelNumber > 0)
            {
                // Attempts counts every start, restarts included, because a restart reloads the
                // scene and comes back through NewGame. The Level Started event goes out only on
                // the first attempt, named with Utils.ZeroPadInt(levelNumber, 3).
                Utils.playerSave.LevelData[levelNumber].Attempts++;

                if (Utils.playerSave.LevelData[levelNumber].Attempts == 1)
                {
                    Dictionary<string, string> eventParameters = new Dictionary<string, string>();
                    eventParameters.Add("Total Diamonds", Utils.playerData.Diamonds.ToString());
                    eventParameters.Add("Spent Diamonds", Utils.playerData.DiamondsSpent.ToString());

                    Utils.LogEvent("Level Started - " + Utils.ZeroPadInt(levelNumber, 3), eventParameters, true, false);
                }
            }
            else if (levelNumber == -1)
            {
                // Survival keeps a single attempts counter of its own, with the same
                // first-attempt-only event.
                Utils.playerSave.SurvivalAttempts++;

                if (Utils.playerSave.SurvivalAttempts == 1)
                {
                    Dictionary<string, string> eventParameters = new Dictionary<string, string>();
                    eventParameters.Add("Total Diamonds", Utils.playerData.Diamonds.ToString());
                    eventParameters.Add("Spent Diamonds", Utils.playerData.DiamondsSpent.ToString());

                    Utils.LogEvent("Level Started - Survival", eventParameters, true, false);
                }
            }

            //Set background image
            backgroundScript.SetupCastle(Utils.gameState.GameCastle, cameraScrollScript);

            //Set audio levels
            Utils.gameAudioManager.PrepareMusic(GameAudioManager.MusicTrack.Game);
            // The environment sound is picked by level number, which is -1 in survival.
            Utils.gameAudioManager.PlayEnvironmentSound(levelNumber);

            //Update scroll controller
            cameraScrollScript.locked = false;

            //Update UI
            GameUI.SetupResourcesBar();
            // Resource and relic UI are set up after InitializeTiles, which has already filled
            // RelicCount and WaveCount from the definition.
            GameUI.SetupRelicUI();
            GameUI.UpdateLabels();

            // Stamps the start time of the run for seconds-played tracking.
            Utils.gameState.SecondsPlayedTime = System.DateTime.Now;

            // Saves straight away so the raised attempt count and any unlocks from
            // HandleLevelSpecifics persist even if the app is closed mid-level.
            Utils.Save();
        }

        /// <summary>
        /// Picks the one-off tutorial or unlock for this run. Relic mode is tested before the level
        /// number, so a relic run never gets campaign tutorials. Campaign unlocks and startup
        /// screens apply only while the level has zero stars, so they stop once it is cleared.
        /// </summary>
        private void HandleLevelSpecifics()
        {
            if (Utils.gameState.RelicMode)
            {
                if (Utils.playerSave.TotalRelics <= 0)
                {
                    // Relic mode shows its introduction only to a player with no relics collected
                    // yet.
                    SetStartupScreen(-1, TutorialPopup.TutorialScreen.Level_01A_RelicMode);
                }
            }
            else if (Utils.gameState.LevelDefinition.LevelNumber == -1)
            {
                // The survival introduction shows until the player has a nonzero survival high
                // score.
                if ((int)Utils.playerData.SurvivalHighestScore == 0)
                {
                    SetStartupScreen(-1, TutorialPopup.TutorialScreen.Survival_Startup);
                }
            }
            else if (Utils.gameState.LevelDefinition.LevelNumber > 0)
            {
                // A level with at least one star is treated as known and skips all of the cases
                // below.
                if (Utils.playerSave.LevelData[Utils.gameState.LevelDefinition.LevelNumber].Stars == 0)
                {
                    // Levels without a case here get no unlock and no startup screen.
                    switch (Utils.gameState.LevelDefinition.LevelNumber)
                    {
                        case 1:
                            SetStartupScreen(1, TutorialPopup.TutorialScreen.Level_01_Startup);
                            break;

                        case 2:
                            // Level 2 unlocks lightning and tower upgrades and arms the two level
                            // 2 tips: the upgrade prompt and the game speed prompt in DigTile.
                            Utils.playerSave.Unlocked_Lightning = true;
                            Utils.playerSave.Unlocked_TowerUpgrades = true;
                            Utils.gameState.tutorial02_CanUpgradeTower = true;
                            Utils.gameState.tutorial02_ShowGameSpeed = true;
                            SetStartupScreen(2, TutorialPopup.TutorialScreen.Level_02_Startup1);
                            break;

                        case 3:
                            // Guarded by Unlocked_Crystal, so replaying an unfinished level 3 does
                            // not grant another 100 crystal.
                            if (!Utils.playerSave.Unlocked_Crystal)
                            {
                                Utils.playerSave.Unlocked_Crystal = true;
                                Utils.playerSave.Unlocked_RangeSupport = true;
                                Utils.playerSave.Unlocked_XPSupport = true;
                                Utils.gameState.Crystal += 100;
                            }
                            // The spawn point stays hidden during this level's scripted build
                            // steps.
                            showSpawn = false;
                            SetStartupScreen(3, TutorialPopup.TutorialScreen.Level_03_Startup);
                            break;

                        case 4:
                            Utils.playerSave.Unlocked_Earth = true;
                            SetStartupScreen(4, TutorialPopup.TutorialScreen.Level_04_Startup);
                            break;

                        case 5:
                            Utils.playerSave.Unlocked_FreezeMine = true;
                            Utils.playerSave.Unlocked_DamageMine = true;
                            // Moves the dig end from the start tile (2, 1) to the tile directly
                            // below. Because (2, 1) lies directly above, SetActiveEndTile takes
                            // its dug-north branch, raises EnemySpawnGroundLevel and moves FOW
                            // without animation; the trap tutorial then targets (2, 1).
                            SetActiveEndTile(GroundTiles[2, 2], false);
                            showSpawn = false;
                            SetStartupScreen(5, TutorialPopup.TutorialScreen.Level_05_Startup);
                            break;

                        case 6:
                            Utils.playerSave.Unlocked_LongBolt = true;
                            SetStartupScreen(6, TutorialPopup.TutorialScreen.Level_06_Startup);
                            break;

                        case 7:
                            Utils.playerSave.Unlocked_Rapid = true;
                            SetStartupScreen(7, TutorialPopup.TutorialScreen.Level_07_Startup);
                            break;

                        case 8:
                            Utils.playerSave.Unlocked_Branching = true;
                            SetStartupScreen(8, TutorialPopup.TutorialScreen.Level_08_Startup);
                            break;

                        case 9:
                            Utils.playerSave.Unlocked_DamageSupport = true;
                            SetStartupScreen(9, TutorialPopup.TutorialScreen.Level_09_Startup);
                            break;

                        case 10:
                            Utils.playerSave.Unlocked_Splash = true;
                            SetStartupScreen(10, TutorialPopup.TutorialScreen.Level_10_Startup);
                            break;

                        case 11:
                            Utils.playerSave.Unlocked_Frostbolt = true;
                            SetStartupScreen(11, TutorialPopup.TutorialScreen.Level_11_Startup);
                            break;

                        case 12:
                            Utils.playerSave.Unlocked_FireBomb = true;
                            SetStartupScreen(12, TutorialPopup.TutorialScreen.Level_12_Startup);
                            break;

                        case 13:
                            Utils.playerSave.Unlocked_StickyMine = true;
                            SetStartupScreen(13, TutorialPopup.TutorialScreen.Level_13_Startup);
                            break;

                        case 14:
                            Utils.playerSave.Unlocked_Concussion = true;
                            SetStartupScreen(14, TutorialPopup.TutorialScreen.Level_14_Startup);
                            break;

                        case 15:
                            Utils.playerSave.Unlocked_Charging = true;
                            SetStartupScreen(15, TutorialPopup.TutorialScreen.Level_15_Startup);
                            break;

                        case 16:
                            // The elemental levels (16, 21, 27, 30) show an introduction screen
                            // but unlock nothing.
                            SetStartupScreen(16, TutorialPopup.TutorialScreen.Level_16_Elemental_Ice);
                            break;

                        case 19:
                            Utils.playerSave.Unlocked_GoldSupport = true;
                            SetStartupScreen(19, TutorialPopup.TutorialScreen.Level_19_Startup);
                            break;

                        case 21:
                            SetStartupScreen(21, TutorialPopup.TutorialScreen.Level_21_Elemental_Fire);
                            break;

                        case 22:
                            Utils.playerSave.Unlocked_AcidMine = true;
                            SetStartupScreen(22, TutorialPopup.TutorialScreen.Level_22_Startup);
                            break;

                        case 27:
                            SetStartupScreen(27, TutorialPopup.TutorialScreen.Level_27_Elemental_Lightning);
                            break;

                        case 30:
                            SetStartupScreen(30, TutorialPopup.TutorialScreen.Level_30_Elemental_Earth);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the popup that HandleForcedScrollFinished shows after the opening scroll. A later
        /// call overwrites an earlier choice.
        /// </summary>
        private void SetStartupScreen(int levelNumber, TutorialPopup.TutorialScreen popup)
        {
            // A non-positive level number, as used for relic and survival runs, skips the stars
            // test. Campaign levels keep the popup only while the level has no stars.
            if (levelNumber <= 0 || Utils.playerSave.LevelData[levelNumber].Stars == 0)
                startupScreen = popup;
        }

        /// <summary>
        /// WaitForSeconds counts scaled time, so a pause during the wait lengthens it.
        /// </summary>
        private IEnumerator ShowDelayedTutorial(TutorialPopup.TutorialScreen popup, float delay)
        {
            yield return new WaitForSeconds(delay);
            TutorialScreens.ShowScreen(popup);
        }

        /// <summary>
        /// Clears any current free item before waiting and makes the new one free only after its
        /// popup appears, so the free item and its explanation arrive together.
        /// </summary>
        private IEnumerator ShowFreeItemTutorial(TutorialPopup.TutorialScreen popup, float delay, bool adjustForSpeedMode, int itemNumber)
        {
            CloseTutorialScreen();
            ItemBar.MakeNothingFree();

            // With adjustForSpeedMode the wait is divided by SpeedModifier: 25 s at a modifier of
            // 2 becomes 12.5 s.
            if (adjustForSpeedMode)
                delay /= Utils.gameState.SpeedModifier;

            yield return new WaitForSeconds(delay);

            TutorialScreens.ShowScreen(popup);

            // Item numbers 1 to 3 map to missile, freeze and fireball; any other number shows the
            // popup with nothing free.
            if (itemNumber == 1)
                ItemBar.MakeMissileFree();
            else if (itemNumber == 2)
                ItemBar.MakeFreezeFree();
            else if (itemNumber == 3)
                ItemBar.MakeFireballFree();
        }

        /// <summary>
        /// The ShakeCamera event passes the shake strength as its sender, so the sender must be a
        /// boxed float. Any other type makes this cast throw InvalidCastException.
        /// </summary>
        private void HandleShakeCamera(object sender, System.EventArgs e)
        {
            cameraShake.Shake((float)sender);
        }

        /// <summary>
        /// Ends the opening sequence: item bar, resource bar and, unless a tutorial hid it, the
        /// spawn point appear, followed by the stored startup tutorial.
        /// </summary>
        private void HandleForcedScrollFinished()
        {
            ItemBar.Show(true);
            GameUI.ShowResourceBar(true);
            spawnPoint.gameObject.SetActive(showSpawn);

            if (startupScreen != TutorialPopup.TutorialScreen.None)
            {
                TutorialScreens.ShowScreen(startupScreen);
            }

            // Unsubscribing makes this run once, so later forced scrolls started by tutorials and
            // end screens do not reopen the HUD or the startup popup.
            cameraScrollScript.ForcedScrollFinished -= HandleForcedScrollFinished;
        }

        /// <summary>
        /// Waits 0.45 s of scaled time, then forces a scroll from the bottom limit back to y 0.
        /// </summary>
        private IEnumerator StartDelayedCameraScroll()
        {
            yield return new WaitForSeconds(0.45f);
            // The third argument is MaxYPosition / -500, so it grows with how deep the level
            // reaches: a MaxYPosition of -1500 gives 3.
            cameraScrollScript.ForcedAutoScroll(cameraScrollScript.MaxYPosition, 0, cameraScrollScript.MaxYPosition / (-500));
        }

        #region Spawning Enemies

        /// <summary>
        /// Creates one child for a killed splitter. It copies the parent's location, destination,
        /// path indexes and direction, while moveType sets which way the child goes. The child
        /// joins ActiveEnemies before HandleEnemyKilled checks for the last enemy, so a splitter's
        /// death cannot end the level while its children live.
        /// </summary>
        private void SpawnSplitterEnemy(EnemyData ed, Utils.EnemyMoveType moveType, bool makeFireBallImmune)
        {
            // The child is one level below the parent, so a level-1 splitter leaves nothing
            // behind.
            if (ed.Level > 1)
            {
                EnemyScript es = GameObject.Instantiate(Prefab_Enemy).GetComponent<EnemyScript>();
                es.EnemyEscaped += HandleEnemyEscaped;
                es.EnemyKilled += HandleEnemyKilled;
                es.transform.parent = EnemyParentTransform;
                es.Activate(EnemyDefinitions.GetEnemyData(ed.Type, ed.Level - 1, ed.CurrentLocation, ed.CurrentDestination, ed.PathIndex, ed.BossPathIndex, moveType, ed.PreviousDirection, true, false));
                es.CopyEnemyMovementData(ed);
                // Every child gets a FireballImmuneCounter of 1.
                es.Data.FireballImmuneCounter = 1f;
                Utils.gameState.ActiveEnemies.Add(es);
            }
        }

        /// <summary>
        /// Handles an enemy's SpawnEnemy event by creating an enemy of the requested type, level
        /// and move type at the spawner's location and path position. The new enemy gets the kill
        /// and escape handlers but no SpawnEnemy handler, so spawned enemies cannot chain further
        /// spawns through this class.
        /// </summary>
        private void HandleSpawnEnemy(object sender, SpawnEnemyEventArgs se)
        {
            EnemyScript es = GameObject.Instantiate(Prefab_Enemy).GetComponent<EnemyScript>();
            es.EnemyEscaped += HandleEnemyEscaped;
            es.EnemyKilled += HandleEnemyKilled;
            es.transform.parent = EnemyParentTransform;
            es.Activate(EnemyDefinitions.GetEnemyData(se.SpawnType, se.SpawnLevel, se.Data.CurrentLocation, se.Data.CurrentDestination, se.Data.PathIndex, se.Data.BossPathIndex, se.SpawnMoveType, se.Data.PreviousDirection, true, false));
            es.CopyEnemyMovementData(se.Data);
            Utils.gameState.ActiveEnemies.Add(es);
        }

        /// <summary>
        /// Each CurrentEnemySpawnData entry is a group with its own timer. When CountDown returns
        /// true one enemy is released and EnemyCount drops, and a group at zero is removed. The
        /// delta is scaled by SpeedModifier, so speed mode empties groups sooner in real time.
        /// </summary>
        private void SpawnEnemies()
        {
            if (Utils.gameState.CurrentEnemySpawnData != null && Utils.gameState.CurrentEnemySpawnData.Count > 0)
            {
                // The loop runs backwards so RemoveAt(i) cannot skip the group that would follow.
                for (int i = Utils.gameState.CurrentEnemySpawnData.Count - 1; i >= 0; i--)
                {
                    //Time up enemy, start spawning
                    if (Utils.gameState.CurrentEnemySpawnData[i].CountDown(Time.deltaTime * Utils.gameState.SpeedModifier))
                    {
                        EnemyScript es = GameObject.Instantiate(Prefab_Enemy).GetComponent<EnemyScript>();
                        es.EnemyEscaped += HandleEnemyEscaped;
                        es.EnemyKilled += HandleEnemyKilled;
                        es.SpawnEnemy += HandleSpawnEnemy;
                        es.transform.parent = EnemyParentTransform;

                        // A true result from UpdateSeenEnemies opens the new-enemy popup. Level-1
                        // Weak enemies never open it, and test mode can hide it.
                        if (Utils.playerSave.UpdateSeenEnemies(Utils.gameState.CurrentEnemySpawnData[i].EnemyType, Utils.gameState.CurrentEnemySpawnData[i].EnemyLevel))
                        {
                            if (Utils.gameState.CurrentEnemySpawnData[i].EnemyType != Utils.EnemyType.Weak || Utils.gameState.CurrentEnemySpawnData[i].EnemyLevel != 1)
                            {
                                if (!Utils.TestMode || !Utils.TestMode_HideEnemyPopups)
                                {
                                    Utils.gameState.NewlySeenEnemy = Utils.gameState.CurrentEnemySpawnData[i].EnemyType;
                                    Utils.gameState.NewlySeenEnemyLevel = Utils.gameState.CurrentEnemySpawnData[i].EnemyLevel;
                                    TutorialScreens.ShowScreen(TutorialPopup.TutorialScreen.NewEnemy);
                                }
                            }
                        }

                        //First spawn
                        if (ActiveEndTile != null)
                        {
                            // During normal waves an enemy enters at the last Path tile, heads for
                            // the one before it, and starts at path index Count - 2 with boss path
                            // index -1. After the boss dig it enters at the spawn point below the
                            // boss tile, heads for the last Path tile, and also carries boss path
                            // index BossPath.Count - 2.
                            es.Activate(
                                EnemyDefinitions.GetEnemyData(
                                    Utils.gameState.CurrentEnemySpawnData[i].EnemyType,
                                    Utils.gameState.CurrentEnemySpawnData[i].EnemyLevel,
                                    Utils.gameState.Path[Utils.gameState.Path.Count - 1].Position,
                                    Utils.gameState.Path[Utils.gameState.Path.Count - 2].Position,
                                    Utils.gameState.Path.Count - 2,
                                    -1,
                                    Utils.gameState.CurrentEnemySpawnData[i].GetNextEnemyMoveType(),
                                    EnemyData.MovementDirection.North, true, false));
                        }
                        else
                        {
                            es.Activate(
                                EnemyDefinitions.GetEnemyData(
                                    Utils.gameState.CurrentEnemySpawnData[i].EnemyType,
                                    Utils.gameState.CurrentEnemySpawnData[i].EnemyLevel,
                                    spawnPoint.transform.localPosition,
                                    Utils.gameState.Path[Utils.gameState.Path.Count - 1].Position,
                                    Utils.gameState.Path.Count - 2,
                                    Utils.gameState.BossPath.Count - 2,
                                    Utils.gameState.CurrentEnemySpawnData[i].GetNextEnemyMoveType(),
                                    EnemyData.MovementDirection.North, true, false));
                        }

                        // The enemy joins ActiveEnemies here, the list CheckIfLastEnemy counts.
                        Utils.gameState.ActiveEnemies.Add(es);

                        // Among enemies created in SpawnEnemies, only the final boss and level-1
                        // and level-2 Destroyers get the tower-destroying and armour-drop
                        // handlers.
                        if (es.Data.Type == Utils.EnemyType.FinalBoss ||
                            (es.Data.Type == Utils.EnemyType.Destroyer && (es.Data.Level == 1 || es.Data.Level == 2)))
                        {
                            es.DestroyTower += HandleDestroyTower;
                            es.EnemyArmorDropped += HandleEnemyArmorDropped;
                        }

                        // The final boss is tracked only on level 60. Killing it ends the game
                        // even with other enemies alive, and its escape removes every castle stone
                        // at once.
                        if (es.Data.Type == Utils.EnemyType.FinalBoss && Utils.gameState.LevelDefinition.LevelNumber == 60)
                        {
                            Utils.gameState.FinalBoss = es;
                            Utils.gameState.FinalBossMode = true;
                        }

                        // One enemy is released per CountDown success, so a group of 5 needs five
                        // successes before it is removed.
                        Utils.gameState.CurrentEnemySpawnData[i].EnemyCount--;
                        if (Utils.gameState.CurrentEnemySpawnData[i].EnemyCount <= 0)
                        {
                            Utils.gameState.CurrentEnemySpawnData.RemoveAt(i);
                            // Missiles are re-checked when a group finishes, because whether they
                            // can be used may depend on the spawns left.
                            ItemBar.UpdateAllowMissiles();
                        }
                    }

                    //All enemies spawned, so close portal
                    if (Utils.gameState.CurrentEnemySpawnData.Count == 0)
                    {
                        // With ActiveEndTile null this was the final wave, so SetEndGame lets the
                        // last kill or escape trigger the end screen. During normal waves the
                        // portal just closes until the next dig.
                        if (ActiveEndTile == null)
                            SetEndGame();

                        spawnPoint.ClosePortal();
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the power orb button in step with the orb count and with PowerOrbMode.
        /// </summary>
        private void HandlePowerOrbsUpdated(object sender, System.EventArgs e)
        {
            if (Utils.gameState.PowerCrystals > 0)
            {
                PowerOrbButton.gameObject.SetActive(true);
                // The <size=-50> tags are TextMeshPro rich text that make the x smaller than the
                // count. The outline label copies the same string so the two stay aligned.
                PowerOrbLabel.text = "<size=-50>x</size>" + Utils.gameState.PowerCrystals.ToString();
                PowerOrbLabelOutline.text = PowerOrbLabel.text;

                if (Utils.gameState.PowerOrbMode)
                    PowerOrbButton.SetSprite("Interface_PowerOrb_BG_Active");
                else
                    PowerOrbButton.SetSprite("Interface_PowerOrb_BG");
            }
            else
            {
                PowerOrbButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Only enemies created in SpawnEnemies as final bosses or level-1 and level-2 Destroyers
        /// raise this event.
        /// </summary>
        private void HandleDestroyTower(EnemyScript sender, float range, bool leavePowerOrb)
        {
            //Find a random tower
            Vector3 worldOrigin = sender.transform.position;
            List<TowerScript> activeTowers = new List<TowerScript>();

            // Collects active towers whose 3D distance from the attacking enemy is strictly less
            // than range.
            for (int i = 0; i < allTowers.Count; i++)
            {
                if (allTowers[i].IsActive())
                {
                    if (Vector3.Distance(worldOrigin, allTowers[i].transform.position) < range)
                    {
                        activeTowers.Add(allTowers[i]);
                    }
                }
            }

            // When no tower is in range, nothing happens: no projectile, animation or sound.
            if (activeTowers.Count > 0)
            {
                // An index is drawn with gameState.random.Next over the in-range towers.
                int selectedTower = Utils.gameState.random.Next(0, activeTowers.Count);
                BossProjectile bp = GameObject.Instantiate(Prefab_BossProjectile).GetComponent<BossProjectile>();
                // The projectile receives this Game and the leavePowerOrb flag, and DestoryTower
                // is the public method that takes the same tile and flag.
                bp.Activate(activeTowers[selectedTower].GroundTile, DigEffectParentTransform, this, leavePowerOrb);
                sender.PlayDestroyTowerAttackAnimation();
                Utils.gameAudioManager.PlayGameSound(GameAudioManager.GameSoundEffect.Enemy_DestoryTower);
            }
        }

        /// <summary>
        /// Removes a tower by force. The explosion and dust always play at the tile, but the
        /// removal runs only when the tile holds an active tower.
        /// </summary>
        public void DestoryTower(GroundTileScript gts, bool leavePowerOrb)
        {
            PlaySoundEffect(GameAudioManager.GameSoundEffect.DefenseTowerExplosion);
            Utils.gameState.ObjectPool.ShowWorldParticleEffect(ObjectPoolManager.EffectType.CastleGate_Explosion, gts.transform.position.x, gts.transform.position.y, -10.1f);
            Utils.gameState.ObjectPool.ShowWorldParticleEffect(ObjectPoolManager.EffectType.Dig_Dust, gts.transform.position.x, gts.transform.position.y, -10.0f);

            // UpdateBridges must run while CurrentTower is still set. SellTower is called with a
            // price of 0, so no gold comes back.
            if (gts.CurrentTower != null && gts.CurrentTower.IsActive())
            {
                TowerScript ts = gts.CurrentTower;

                //Update bridges
                UpdateBridges(gts, false);

                //Update state
                Utils.gameState.SellTower(ts.Type, 0);

                //Remove gameobject
                if (buildMenu.SelectedTile != null && buildMenu.SelectedTile.CurrentTower != null && buildMenu.SelectedTile.CurrentTower == ts)
                {
                    // Closes the build menu if it was showing this tower, before the tower object
                    // is destroyed.
                    DeselectAll();
                }

                // The object is kept aside because ClearCurrentBuilding removes the tile's link to
                // it before Destroy runs.
                GameObject tempObject = ts.gameObject;
                allTowers.Remove(ts);
                gts.ClearCurrentBuilding();
                // The cleared tile gets either a power orb to pick up or a crater, chosen by the
                // attacking enemy's event.
                if (leavePowerOrb)
                    gts.AddSpecialPowerOrb();
                else
                    gts.AddCrater();
                Destroy(tempObject);
                // A tile without a tower no longer blocks digging, so the dig options are
                // recalculated.
                SetDigableTiles();
                GameUI.UpdateLabels();

                //Update stacking bonus for all big 4 towers
                UpdateStackingBonuses();

                // The strongest shake used for a tower loss; the same value is used when the final
                // boss dies.
                cameraShake.Shake(4.0f);
            }
        }

        private void HandleFreezeTower(object sender)
        {
            Vector3 worldOrigin = ((EnemyScript)sender).transform.position;
            List<TowerScript> activeTowers = new List<TowerScript>();
            List<TowerScript> nonFrozenTowers = new List<TowerScript>();

            for (int i = 0; i < allTowers.Count; i++)
            {
                if (allTowers[i].IsActive())
                {
                    if (Vector3.Distance(worldOrigin, allTowers[i].transform.position) < 180)
                    {
                        activeTowers.Add(allTowers[i]);

                        if (!allTowers[i].IsFrozen())
                            nonFrozenTowers.Add(allTowers[i]);
                    }
                }
            }

            if (nonFrozenTowers.Count > 0)
            {
                nonFrozenTowers[Utils.gameState.random.Next(0, nonFrozenTowers.Count)].Freeze(11.0f);
            }
            else if (activeTowers.Count > 0)
            {
                activeTowers[Utils.gameState.random.Next(0, activeTowers.Count)].Freeze(11.0f);
            }
        }

        /// <summary>
        /// Spawns a ragdoll only when a sprite name is given, placed at z 1 - zIndex. The sound
        /// always plays, and the particle effect plays only when the effect is not None.
        /// </summary>
        private void HandleEnemyArmorDropped(string ragdollName, Vector2 world2DPosition, float zIndex, float angle, ObjectPoolManager.EffectType effect)
        {
            if (ragdollName != null && ragdollName != string.Empty)
            {
                EnemyRagdollScript er = GameObject.Instantiate(Prefab_EnemyRagdoll).GetComponent<EnemyRagdollScript>();
                er.SetSpriteName(ragdollName);
                er.transform.parent = EnemyParentTransform;
                er.transform.position = new Vector3(world2DPosition.x, world2DPosition.y, 1.0f - zIndex);
                er.transform.localEulerAngles = new Vector3(0, 0, angle);

                // A random push from -4000 to 4000 on each axis and a fixed spin of -360.
                er.PhysicsBody.AddForce(new Vector2(Utils.gameState.random.Next(-4000, 4000), Utils.gameState.random.Next(-4000, 4000)));
                er.PhysicsBody.AddTorque((-360f));
            }

            Utils.gameAudioManager.PlayGameSound(GameAudioManager.GameSoundEffect.ArmourDrop);

            // The effect plays at z -20 in world space, at the point the armour fell from.
            if (effect != ObjectPoolManager.EffectType.None)
            {
                Utils.gameState.ObjectPool.ShowWorldParticleEffect(effect, world2DPosition.x, world2DPosition.y, -20.0f);
            }
        }

        /// <summary>
        /// The order below matters: the enemy leaves ActiveEnemies, and any splitter children join
        /// it, before CheckIfLastEnemy runs. Survival scores the enemy's base gold value, while
        /// campaign ends the game when the level-60 final boss dies.
        /// </summary>
        private void HandleEnemyKilled(object sender, EnemyKilledEventArgs e)
        {
            if (Utils.gameState.SurvivalMode)
            {
                // SurvivalScore adds the raw GoldValue, before the gold modifier and the support
                // bonus applied below.
                Utils.gameState.SurvivalScore += e.GoldValue;
            }
            else
            {
                // Only the boss stored by SpawnEnemies on level 60 can match, so elsewhere this
                // branch never fires.
                if (Utils.gameState.FinalBoss != null && Utils.gameState.FinalBoss == (EnemyScript)sender)
                {
                    cameraShake.Shake(4.0f);
                    SetEndGame();
                }
            }

            // Enemies with a ragdoll sprite leave a body at their death position, with depth taken
            // from their ZIndex.
            if (e.Data.RagdollName != null && e.Data.RagdollName != string.Empty)
            {
                EnemyRagdollScript er = GameObject.Instantiate(Prefab_EnemyRagdoll).GetComponent<EnemyRagdollScript>();
                er.SetSpriteName(e.Data.RagdollName);
                er.transform.parent = EnemyParentTransform;
                er.transform.position = new Vector3(e.World2DPosition.x, e.World2DPosition.y, 1.0f - e.Data.ZIndex);
                er.transform.localEulerAngles = new Vector3(0, 0, e.Angle);
                // An explosive kill passes its force on to the ragdoll; other kills push it
                // randomly from -3000 to 3000 per axis. The spin is random from -360 to 360.
                if (e.ExplosionForce == null)
                {
                    er.PhysicsBody.AddForce(new Vector2(Utils.gameState.random.Next(-3000, 3000), Utils.gameState.random.Next(-3000, 3000)));
                }
                else
                {
                    er.ApplyExplosiveForce(e.ExplosionForce);
                }

                er.PhysicsBody.AddTorque((Utils.gameState.random.Next(-360, 360)));
            }

            //Remove enemy
            Utils.gameState.ActiveEnemies.Remove((EnemyScript)sender);

            //Give gold to player
            Utils.gameState.IncrementEnemyKillCount();

            // Gold is the enemy's value times the save's gold modifier, plus a support bonus share
            // of that when the kill qualifies. A value of 10 with modifier 1.5 and bonus 0.2 gives
            // 15 + 3 = 18. UpdateGold adds it without counting it as mined.
            double goldAmount = e.GoldValue * Utils.playerSave.GetEnemyGoldModifier();
            double bonusGoldAmount = goldAmount * (e.ApplySupportBonus ? Utils.playerSave.GetSupportGoldBonus() : 0);
            UpdateGold(goldAmount + bonusGoldAmount, false);

            // Two children split left and right; a level-1 splitter leaves none, since
            // SpawnSplitterEnemy needs a level above 1.
            if (e.Data.Type == Utils.EnemyType.Splitter)
            {
                //Spawn two smaller copies of this unit
                SpawnSplitterEnemy(e.Data, Utils.EnemyMoveType.Left, e.KillingPojectileType == Utils.ProjectileType.ItemFireBall);
                SpawnSplitterEnemy(e.Data, Utils.EnemyMoveType.Right, e.KillingPojectileType == Utils.ProjectileType.ItemFireBall);
            }
            else if (e.Data.Type == Utils.EnemyType.IceElemental || e.Data.Type == Utils.EnemyType.IceBolt || (e.Data.Type == Utils.EnemyType.Destroyer && e.Data.Level == 4))
            {
                //Splash freeze towers as well
                ProjectileData pd = new ProjectileData();
                // An ice death freezes enemies for 6 within 150 units and also freezes the
                // player's towers for 9 in the same radius. The Ice Elemental shakes the camera
                // harder (2 instead of 1).
                pd.FreezeDuration = 6;
                Utils.gameState.DealSplashDamage(e.World2DPosition, 150f, pd, 0, false, null);
                FreezeTowersByRadius(e.World2DPosition, 150f, 9);
                cameraShake.Shake(e.Data.Type == Utils.EnemyType.IceElemental ? 2.0f : 1.0f);
            }
            else if (e.Data.Type == Utils.EnemyType.FireElemental)
            {
                //Burn all nearby enemies
                ProjectileData pd = new ProjectileData();
                // A fire death deals no damage but ignites enemies within 100 units for 9.
                pd.IgniteDuration = 9;
                Utils.gameState.DealSplashDamage(e.World2DPosition, 100, pd, 0, false, null);
                cameraShake.Shake(2.0f);
            }
            else if (e.Data.Type == Utils.EnemyType.LightningElemental || (e.Data.Type == Utils.EnemyType.Destroyer && e.Data.Level == 3))
            {
                //Speed up nearby enemies
                ProjectileData pd = new ProjectileData();
                // A lightning death, or a level-3 Destroyer's, speeds up enemies within 125 units
                // for 6.
                pd.SpeedUpDuration = 6;
                Utils.gameState.DealSplashDamage(e.World2DPosition, 125, pd, 0, false, null);
                cameraShake.Shake(1.0f);
            }
            else if (e.Data.Type == Utils.EnemyType.EarthElemental)
            {
                //Heal nearby enemies
                ProjectileData pd = new ProjectileData();
                // An earth death heals enemies within 100 units by 0.33 of their health.
                pd.HealPercentage = 0.33;
                Utils.gameState.DealSplashDamage(e.World2DPosition, 100, pd, 0, false, null);
                cameraShake.Shake(2.0f);
            }

            Utils.playerData.IncrementEnemiesKilled();

            // CheckIfLastEnemy always runs, being the first operand of the &&. The ice-bolt
            // crystal drop, 5 at level 1 and 10 otherwise, is skipped when that kill ended the
            // level.
            if (!CheckIfLastEnemy() && e.Data.Type == Utils.EnemyType.IceBolt)
            {
                //Ice bolt enemies drop crystals
                Utils.gameState.ObjectPool.GetAvailableTextEffect().Show(TextEffectScript.EffectType.Crystal, e.Data.Level == 1 ? 5 : 10, TextEffectParentTransform, e.Data.CurrentLocation);
                UpdateCrystal(e.Data.Level == 1 ? 5 : 10, false);
            }

            // Runs after every kill because the number of live enemies may change whether missiles
            // are allowed.
            ItemBar.UpdateAllowMissiles();
        }

        /// <summary>
        /// An escape costs a gate if one stands, Gate2 before Gate, and otherwise castle stones
        /// equal to EnemyStrength. Reaching 0 stones sets EndState to StonesZero and starts the
        /// defeat or survival screen once, guarded by EndState. The level-60 final boss escaping
        /// takes every stone and both gates at once.
        /// </summary>
        private void HandleEnemyEscaped(object sender, EnemyEscapedEventArgs e)
        {
            //Remove enemy
            Utils.gameState.ActiveEnemies.Remove((EnemyScript)sender);

            // The flash and heavy shake are skipped once game audio is muted, which the end
            // screens set, or once no stones are left.
            if (!Utils.gameState.MuteGameAudio && Utils.gameState.TowersRemaining > 0)
            {
                FlashSprite.Activate();
                cameraShake.Shake(5f);
            }

            // The final boss escaping ends the level and takes everything at once.
            if (Utils.gameState.FinalBoss != null && Utils.gameState.FinalBoss == (EnemyScript)sender)
            {
                SetEndGame();

                if (Utils.gameState.TowersRemaining > 0)
                {
                    // Both gates go together here, unlike a normal escape, which costs only one.
                    if (Utils.gameState.GateActive || Utils.gameState.Gate2Active)
                    {
                        PlaySoundEffect(GameAudioManager.GameSoundEffect.GateExplosion);
                        Utils.gameState.GateActive = false;
                        Utils.gameState.Gate2Active = false;
                        castleScript.DestroyGate();
                        castleScript.DestroyGate2();
                    }

                    PlaySoundEffect(GameAudioManager.GameSoundEffect.CastleExplosion);
                    // Stones drop straight to 0 regardless of the boss's strength.
                    Utils.gameState.TowersRemaining = 0;
                    castleScript.UpdateTowersRemaining(true);
                    ItemBar.UpdateAllowRepair();
                    VibrateDevice();

                    // The EndState check stops a second end screen if the level already ended in
                    // another way.
                    if (Utils.gameState.EndState == GameState.EndGameState.NoEnd)
                    {
                        Utils.gameState.EndState = GameState.EndGameState.StonesZero;
                        StartCoroutine(ShowDefeatScreen());
                    }
                }
            }
            else
            {
                //Inactive gates
                if (Utils.gameState.GateActive || Utils.gameState.Gate2Active)
                {
                    //Fireball castle gate, damage all enemies
                    if (Utils.gameState.GameCastle == (int)Utils.Castle.Hills)
                    {
                        // On a Hills castle a standing gate strikes back with a damage missile
                        // launched from GroundTiles[2, 0], the raised top tile that
                        // InitializeTiles made Path[0].
                        MissileScript ms = GameObject.Instantiate(Prefab_Missile).GetComponent<MissileScript>();
                        ms.Activate(Utils.MissileType.Damage, MissileParentTransform, GroundTiles[2, 0].transform.localPosition, EffectsParentTransform);
                        Utils.gameState.ObjectPool.ShowLocalParticleEffect(ObjectPoolManager.EffectType.Trap_Damage, Utils.gameState.Path[0].transform.localPosition, -0.1f);
                    }
                    else if (Utils.gameState.GameCastle == (int)Utils.Castle.Ports)
                    {
                        // On a Ports castle a standing gate freezes every enemy and fades the
                        // frost overlay from opaque to clear over 10.
                        Utils.gameAudioManager.PlayGameSound(GameAudioManager.GameSoundEffect.Item_Freeze);
                        FreezeBackground.Fade(new Color(1f, 1f, 1f, 1f), new Color(1f, 1f, 1f, 0f), 10f, true);
                        Utils.gameState.FreezeAllEnemies();
                        Utils.gameState.ObjectPool.ShowLocalParticleEffect(ObjectPoolManager.EffectType.Trap_Freeze, Utils.gameState.Path[0].transform.localPosition, -0.1f);
                    }

                    // The gate explosion plays for every gate loss, whatever the castle type.
                    PlaySoundEffect(GameAudioManager.GameSoundEffect.GateExplosion);

                    // Gate2 absorbs an escape before Gate, and one escape costs one gate only.
                    if (Utils.gameState.Gate2Active)
                    {
                        Utils.gameState.Gate2Active = false;
                        castleScript.DestroyGate2();
                    }
                    else if (Utils.gameState.GateActive)
                    {
                        Utils.gameState.GateActive = false;
                        castleScript.DestroyGate();
                    }

                    // A gate escape leaves the stone count alone, so the escaping enemy may have
                    // been the last one and the victory check runs here.
                    CheckIfLastEnemy();
                }
                else if (Utils.gameState.TowersRemaining > 0)
                {
                    PlaySoundEffect(GameAudioManager.GameSoundEffect.CastleExplosion);
                    // Example: 6 stones and an enemy of strength 2 leave 4.
                    Utils.gameState.TowersRemaining = Utils.gameState.TowersRemaining - e.EnemyStrength;

                    // The castle may pay a gold bonus when it loses stones; only a positive bonus
                    // is added.
                    float castleGoldBonus = castleScript.UpdateTowersRemaining(true);
                    ItemBar.UpdateAllowRepair();
                    VibrateDevice();

                    if (castleGoldBonus > 0)
                        UpdateGold(castleGoldBonus, false);//this updates resource bar

                    // With stones left the level can still be won, so the last-enemy check runs.
                    // At 0 stones the defeat, or in survival the survival screen, starts once.
                    if (Utils.gameState.TowersRemaining > 0)
                    {
                        CheckIfLastEnemy();
                    }
                    else if (Utils.gameState.EndState == GameState.EndGameState.NoEnd)
                    {
                        // Set before the coroutine starts so later escapes and kills in the same
                        // frames see that the level has ended.
                        Utils.gameState.EndState = GameState.EndGameState.StonesZero;

                        if (Utils.gameState.SurvivalMode)
                        {
                            StartCoroutine(ShowSurvivalScreen(false));
                        }
                        else
                        {
                            StartCoroutine(ShowDefeatScreen());
                        }
                    }
                }

                // The gate smoke shows at Path[0] for every escape except the level-60 final boss.
                Utils.gameState.ObjectPool.ShowLocalParticleEffect(ObjectPoolManager.EffectType.CastleGate_Smoke, Utils.gameState.Path[0].transform.localPosition, 0f);

                //Explode when hit
                if (Utils.gameState.GameCastle == (int)Utils.Castle.Forest && Utils.gameState.TowersRemaining > 0)
                {
                    // Forest castles strike back while stones remain, dealing 300 splash damage
                    // within 150 units of Path[0] and showing the gate explosion there.
                    ProjectileData pd = new ProjectileData();
                    pd.Damage = 300;
                    Utils.gameState.DealSplashDamage(new Vector2(Utils.gameState.Path[0].transform.position.x, Utils.gameState.Path[0].transform.position.y), 150, pd, 5, false, null);
                    Utils.gameState.ObjectPool.ShowLocalParticleEffect(ObjectPoolManager.EffectType.CastleGate_Explosion, Utils.gameState.Path[0].transform.localPosition, -0.1f);
                }
            }

            ItemBar.UpdateAllowMissiles();
        }

        /// <summary>
        /// Stops further spawning and raises EndGame, which CheckIfLastEnemy needs before it can
        /// end the level. Called when the final wave has fully spawned and when the level-60 boss
        /// dies or escapes.
        /// </summary>
        private void SetEndGame()
        {
            // Clearing the queue means no group left in CurrentEnemySpawnData can release another
            // enemy.
            Utils.gameState.CurrentEnemySpawnData.Clear();
            Utils.gameState.EndGame = true;

            // Awake guarantees ActiveLevelNumber has a value, so this cast succeeds.
            int level = (int)Utils.ActiveLevelNumber;

            // Analytics only on the first attempt at a level, or at survival, so retries do not
            // count twice.
            if ((level > 0 && Utils.playerSave.LevelData[level].Attempts == 1) || (level == -1 && Utils.playerSave.SurvivalAttempts == 1))
            {
                if (level == 1 || level == 8 || level == 15 || level == -1 || level == 60)
                {
                    Utils.LogEvent("FPS", "End Final Wave (" + level.ToString() + ")", FPSCounter.GetFPS(), true, true);
                }

                if (level == 1 || level == 8)
                {
                    Dictionary<string, string> eventParameters = new Dictionary<string, string>();
                    // Each parameter joins a device trait (platform, memory size, tk2d platform)
                    // with the frame rate from FPSCounter.GetFPSToNearest15().
                    eventParameters.Add("Platform", Utils.GetPlatform() + ": " + FPSCounter.GetFPSToNearest15());
                    eventParameters.Add("System Memory Size", Utils.GetSystemRAMString(SystemInfo.systemMemorySize) + ": " + FPSCounter.GetFPSToNearest15());
                    eventParameters.Add("Tk2d Platform", tk2dSystem.CurrentPlatform + ": " + FPSCounter.GetFPSToNearest15());

                    Utils.LogEvent("Device FPS (" + level.ToString() + ")", eventParameters, true, true);
                }
            }
        }

        /// <summary>
        /// Shared by both escape paths that cost stones; it respects the vibration setting the
        /// pause screen toggles.
        /// </summary>
        private void VibrateDevice()
        {
            //Vibrate device if setting is enabled
            if (Utils.playerData.PlayVibrations)
                Handheld.Vibrate();
        }

        /// <summary>
        /// Returns true when this call started an end screen, which HandleEnemyKilled uses to skip
        /// the ice-bolt crystal drop.
        /// </summary>
        private bool CheckIfLastEnemy()
        {
            // All three conditions are needed: spawning is over, no enemy is left, and no end
            // state is set yet. The EndState test makes the end fire at most once although several
            // handlers call this.
            if (Utils.gameState.EndGame && Utils.gameState.ActiveEnemies.Count == 0 && Utils.gameState.EndState == GameState.EndGameState.NoEnd)
            {
                Utils.gameState.EndState = GameState.EndGameState.BossKilled;

                if (Utils.gameState.SurvivalMode)
                {
                    StartCoroutine(ShowSurvivalScreen(true));
                }
                else
                {
                    StartCoroutine(ShowVictoryScreen());
                }

                return true;
            }

            return false;
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Public so other objects can freeze towers; it is also used for ice deaths in
        /// HandleEnemyKilled.
        /// </summary>
        public void FreezeTowersByRadius(Vector2 worldOrigin, float radius, float freezeDuration)
        {
            for (int i = 0; i < allTowers.Count; i++)
            {
                if (allTowers[i].IsActive())
                {
                    // Uses 2D distance on x and y only, and includes towers exactly at the radius.
                    if (Vector2.Distance(new Vector2(allTowers[i].transform.position.x, allTowers[i].transform.position.y), worldOrigin) <= radius)
                    {
                        allTowers[i].Freeze(freezeDuration);
                    }
                }
            }
        }

        /// <summary>
        /// Casts a physics ray from Camera.main through the pointer, up to 2000 units, against only
        /// the GUIButton, GameButton and GroundTiles layers. Returns the nearest hit collider's
        /// object, or null.
        /// </summary>
        GameObject GetClickedGameObject()
        {
            // 1 << layer turns each layer index into its bit, and OR-ing the three bits admits
            // only those layers.
            int layerMask = 1 << LayerMask.NameToLayer("GUIButton") | 1 << LayerMask.NameToLayer("GameButton") | 1 << LayerMask.NameToLayer("GroundTiles");

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 2000.0f, layerMask))
            {
                return hit.collider.gameObject;
            }

            return null;
        }

        #endregion

        #region Tiles

        /// <summary>
        /// Builds the level's grid and side decoration and sets the starting dig point. Definition
        /// row r lives in grid row r + 1: grid row 0 is a spare top row that always gets tiles, and
        /// five rows past LevelLength leave room for the boss row. It places tiles, applies their
        /// types, blends tunnel edges, adds edge pieces, sets GroundTiles[2, 1] as the first end
        /// tile and lays the four-stone masks.
        /// </summary>
        void InitializeTiles()
        {
            float xNext = 0;
            float yNext = 0;
            float zNext = 0;

            // One spare row above the definition and five rows below its length; the grid height
            // of 27 bounds the total.
            int bossGroundMarginRows = 1;
            int bossMarginRows = 5;

            // Each pass handles one grid row: its position, its tiles if it is a ground row, and
            // the boss setup if it is the boss row.
            for (int level = 0; level < Utils.gameState.LevelDefinition.LevelLength + bossGroundMarginRows + bossMarginRows; level++)
            {
                // Rows step down from y 242 by one tile, so row 3 sits at 242 - 3 ×
                // GroundTileSize. zNext grows by 0.0001 per row so every row has its own depth.
                yNext = (level * -Utils.GroundTileSize) + 242f;
                zNext += 0.0001f;

                for (int i = 0; i < groundTilesX; i++)
                {
                    // Centres the five columns: (5 - 1) / 2 is 2 in integer division, so columns 0
                    // to 4 sit at -2, -1, 0, 1 and 2 tile widths.
                    xNext = (i * Utils.GroundTileSize) - (((groundTilesX - 1) / 2) * Utils.GroundTileSize);

                    // The test does not depend on the column, so a row gets all five tiles or
                    // none. Later loops rely on that when they test only column 0 or only the last
                    // column.
                    if (level - bossGroundMarginRows < 0 || Utils.gameState.LevelDefinition.IsGroundRow(level - bossGroundMarginRows))
                    {
                        GroundTiles[i, level] = GameObject.Instantiate(Prefab_GroundTile).GetComponent<GroundTileScript>();
                        GroundTiles[i, level].Setup(GroundParentTransform, new Vector3(xNext, yNext, 0f), i, level, zNext);
                        GroundTiles[i, level].gameObject.name = "GroundTile_" + level + "_" + i;
                    }
                }

                // The boss row stores its index in gameState and the boss tile, places the boss
                // tile 1.5 tiles below that row's y, and sets the camera's lowest scroll point 2
                // tiles below the boss tile.
                if (Utils.gameState.LevelDefinition.IsBossRow(level - bossGroundMarginRows))
                {
                    Utils.gameState.BossY = level;
                    bossTile.SetY(level);
                    bossTile.transform.localPosition = new Vector3(bossTile.transform.localPosition.x, yNext - (Utils.GroundTileSize * 1.5f), bossTile.transform.localPosition.z);
                    cameraScrollScript.MaxYPosition = bossTile.transform.localPosition.y - (Utils.GroundTileSize * 2);
                }
            }

            // The top middle tile is raised 25 units and activated as the castle end. Inserting it
            // at index 0 makes it Path[0], where escapes, castle effects, missiles and repairs are
            // placed.
            GroundTiles[2, 0].transform.position = GroundTiles[2, 0].transform.position + new Vector3(0f, 25f, 0f);
            GroundTiles[2, 0].SetActive(string.Empty, true, true, false, true, false);
            Utils.gameState.Path.Insert(0, GroundTiles[2, 0]);

            //read in rest of map definition
            for (int row = 0; row < Utils.gameState.LevelDefinition.LevelLength + bossMarginRows; row++)
            {
                for (int i = 0; i < groundTilesX; i++)
                {
                    // Applies each definition row's per-column tile data to grid row + 1; rows
                    // that are null or not ground rows keep the tiles as built.
                    if (Utils.gameState.LevelDefinition.Rows[row] != null && Utils.gameState.LevelDefinition.IsGroundRow(row))
                    {
                        GroundTiles[i, row + bossGroundMarginRows].SetActive(Utils.gameState.LevelDefinition.Rows[row][i], false);
                    }
                }
            }

            // Relic and wave totals come from the definition here, before NewGame sets up the
            // relic UI and labels that show them.
            Utils.gameState.RelicCount = Utils.gameState.LevelDefinition.GetRelicCount();
            Utils.gameState.WaveCount = Utils.gameState.LevelDefinition.GetWaveCount();

            //sort tunnel images
            for (int row = 0; row < groundTilesY; row++)
            {
                for (int col = 0; col < groundTilesX; col++)
                {
                    // Tunnel and relic tiles blend on each open side whose neighbour is not also a
                    // tunnel or relic tile. The south side also blends when there is no tile
                    // below.
                    if (GroundTiles[col, row] != null && GroundTiles[col, row].IsRelicOrTunnelTileType())
                    {
                        if (!GroundTiles[col, row].BlockedNorth && !GroundTiles[col, row - 1].IsRelicOrTunnelTileType())
                        {
                            GroundTiles[col, row].SetTunnelBlendNorth();
                        }

                        if (!GroundTiles[col, row].BlockedEast && !GroundTiles[col + 1, row].IsRelicOrTunnelTileType())
                        {
                            GroundTiles[col, row].SetTunnelBlendEast();
                        }

                        if (!GroundTiles[col, row].BlockedWest && !GroundTiles[col - 1, row].IsRelicOrTunnelTileType())
                        {
                            GroundTiles[col, row].SetTunnelBlendWest();
                        }

                        if (!GroundTiles[col, row].BlockedSouth)
                        {
                            if (GroundTiles[col, row + 1] == null || !GroundTiles[col, row + 1].IsRelicOrTunnelTileType())
                                GroundTiles[col, row].SetTunnelBlendSouth();
                        }
                    }
                }
            }

            //Setup left side ground tiles and background
            int lastStoneLevel = 0;
            float lastStoneY = 0;
            // Starts at row 1, so the raised castle tile gets no side pieces. Each ground row gets
            // one piece a tile outside each edge column, alternating by row parity, taking its
            // stone and lava look from the edge tile and blending when the next row's edge tile is
            // stone, tunnel or lava.
            for (int row = 1; row < groundTilesY; row++)
            {   
                if (GroundTiles[0, row] != null)
                {
                    bool blend = false;

                    // The row + 1 test keeps the look-ahead inside the grid, and a missing row
                    // below leaves blend false.
                    if (row + 1 < groundTilesY && GroundTiles[0, row + 1] != null)
                    {
                        blend = GroundTiles[0, row + 1].IsStoneOrTunnelOrLava();
                    }

                    GameObject tempGo1 = GameObject.Instantiate(Prefab_GroundTileSide);
                    tempGo1.name = "GroundTile_LeftSide_" + Utils.ZeroPadInt(row, 2);
                    tempGo1.transform.parent = GroundParentTransform;
                    tempGo1.transform.position = GroundTiles[0, row].transform.position + new Vector3(-Utils.GroundTileSize, 0, 0);
                    tempGo1.GetComponent<GroundTileSideScript>().Setup(true, true, row % 2 == 0 ? true : false, GroundTiles[0, row].IsStoneOrTunnel(), GroundTiles[0, row].IsLava(), blend, row);

                    blend = false;

                    if (row + 1 < groundTilesY && GroundTiles[groundTilesX - 1, row + 1] != null)
                    {
                        blend = GroundTiles[groundTilesX - 1, row + 1].IsStoneOrTunnelOrLava();
                    }

                    GameObject tempGo2 = GameObject.Instantiate(Prefab_GroundTileSide);
                    tempGo2.name = "GroundTile_RightSide_" + Utils.ZeroPadInt(row, 2);
                    tempGo2.transform.parent = GroundParentTransform;
                    tempGo2.transform.position = GroundTiles[groundTilesX - 1, row].transform.position + new Vector3(Utils.GroundTileSize, 0, 0);
                    tempGo2.GetComponent<GroundTileSideScript>().Setup(false, true, row % 2 == 0 ? true : false, GroundTiles[groundTilesX - 1, row].IsStoneOrTunnel(), GroundTiles[groundTilesX - 1, row].IsLava(), blend, row);

                    // After the loop these hold the last ground row, whose y anchors the boss-area
                    // pieces below.
                    lastStoneLevel = row;
                    lastStoneY = GroundTiles[groundTilesX - 1, row].transform.position.y;
                }
            }

            //Setup boss ground tiles
            for (int row = 0; row < 4; row++)
            {
                // Adds four pieces per side below the last ground row, three tile widths from the
                // centre and one tile apart downward, so the first sits at lastStoneY -
                // GroundTileSize. lastStoneLevel is reused as 1 to 4 for names and parity.
                lastStoneLevel = row + 1;

                GameObject tempGo1 = GameObject.Instantiate(Prefab_GroundTileSide);
                tempGo1.name = "GroundTile_RightSide_" + Utils.ZeroPadInt(lastStoneLevel, 2) + "_Boss";
                tempGo1.transform.parent = GroundParentTransform;
                tempGo1.transform.position = new Vector3(Utils.GroundTileSize * -3f, -Utils.GroundTileSize * (row + 1) + lastStoneY, 0);
                tempGo1.GetComponent<GroundTileSideScript>().Setup(true, false, lastStoneLevel % 2 == 0 ? true : false, false, false, false, row);

                GameObject tempGo2 = GameObject.Instantiate(Prefab_GroundTileSide);
                tempGo2.name = "GroundTile_RightSide_" + Utils.ZeroPadInt(lastStoneLevel, 2) + "_Boss";
                tempGo2.transform.parent = GroundParentTransform;
                tempGo2.transform.position = new Vector3(Utils.GroundTileSize * 3f, -Utils.GroundTileSize * (row + 1) + lastStoneY, 0);
                tempGo2.GetComponent<GroundTileSideScript>().Setup(false, false, lastStoneLevel % 2 == 0 ? true : false, false, false, false, row);
            }

            //Set Starting GroundTile
            SetActiveEndTile(GroundTiles[2, 1], false);

            //Put down masking sprite that covers 4 stone tiles
            for (int row = 1; row < groundTilesY; row++)
            {
                // A mask covers each shared corner of a 2 × 2 block of stone, tunnel or lava
                // tiles. For the edge columns, two such tiles stacked vertically are enough. It
                // sits 50 units left (or right for the last column) and up from the lower tile's
                // local position, at z -0.005.
                if (GroundTiles[0, row - 1] != null && GroundTiles[0, row - 1].IsStoneOrTunnelOrLava() &&
                    GroundTiles[0, row] != null && GroundTiles[0, row].IsStoneOrTunnelOrLava())
                {
                    GameObject tempGo = GameObject.Instantiate(Prefab_FourStoneMask);
                    tempGo.transform.parent = GroundParentTransform;
                    tempGo.transform.localPosition = new Vector3(GroundTiles[0, row].transform.localPosition.x - 50f, GroundTiles[0, row].transform.localPosition.y + 50f, -0.005f);
                }

                if (GroundTiles[groundTilesX - 1, row - 1] != null && GroundTiles[groundTilesX - 1, row - 1].IsStoneOrTunnelOrLava() &&
                    GroundTiles[groundTilesX - 1, row] != null && GroundTiles[groundTilesX - 1, row].IsStoneOrTunnelOrLava())
                {
                    GameObject tempGo = GameObject.Instantiate(Prefab_FourStoneMask);
                    tempGo.transform.parent = GroundParentTransform;
                    tempGo.transform.localPosition = new Vector3(GroundTiles[groundTilesX - 1, row].transform.localPosition.x + 50f, GroundTiles[groundTilesX - 1, row].transform.localPosition.y + 50f, -0.005f);
                }

                for (int i = 1; i < groundTilesX; i++)
                {
                    if (GroundTiles[i - 1, row - 1] != null && GroundTiles[i - 1, row - 1].IsStoneOrTunnelOrLava() &&
                        GroundTiles[i - 1, row] != null && GroundTiles[i - 1, row].IsStoneOrTunnelOrLava() &&
                        GroundTiles[i, row - 1] != null && GroundTiles[i, row - 1].IsStoneOrTunnelOrLava() &&
                        GroundTiles[i, row] != null && GroundTiles[i, row].IsStoneOrTunnelOrLava())
                    {
                        GameObject tempGo = GameObject.Instantiate(Prefab_FourStoneMask);
                        tempGo.transform.parent = GroundParentTransform;
                        tempGo.transform.localPosition = new Vector3(GroundTiles[i, row].transform.localPosition.x - 50f, GroundTiles[i, row].transform.localPosition.y + 50f, -0.005f);
                    }
                }
            }
        }

        //returns true if enemies will spawn
        bool SetActiveEndTile(GroundTileScript activeTile, bool animateFOW)
        {
            // Moves the dig end to activeTile, or to the boss tile when activeTile is null. It
            // opens the dug edges between the old and new end, moves FOW on a downward dig,
            // appends the tile to Path, recomputes dig options and asks gameState for the next
            // wave. The return value reports whether a wave started.
            bool spawnEnemiesNext = false;

            // The tile becoming the end cannot stay selected, since SelectTile treats the end tile
            // as unselectable.
            if (activeTile != null && activeTile == selectedTile)
            {
                DeselectAll();
            }

            // Any dig ends the level 1 "dig to the enemies" step and removes its arrow and popup.
            if (Utils.gameState.tutorial01_DigEnemies)
            {
                Utils.gameState.tutorial01_DigEnemies = false;
                TutorialArrow.SetActive(false);
                TutorialScreens.Close();
            }

            //dig existing area
            if (ActiveEndTile != null && activeTile != null)
            {
                int x = activeTile.X;
                int y = activeTile.Y;

                // GetTile returns null off the grid, so edge checks simply fail. An old end
                // directly above means a downward dig, the only move that raises
                // EnemySpawnGroundLevel and moves FOW.
                if (ActiveEndTile == GetTile(x, y - 1))
                {
                    Utils.gameState.EnemySpawnGroundLevel++;
                    MoveFOW(false, animateFOW, false);//dug north
                    activeTile.SetDugNorth(true);
                    ActiveEndTile.SetDugSouth(true);

                    cameraScrollScript.AutoScroll(activeTile.transform.position.y, 0.5f);
                }
                else if (ActiveEndTile == GetTile(x + 1, y))
                {
                    // An old end to the east means the new tile lies west of it, so the new tile's
                    // east side and the old tile's west side open.
                    activeTile.SetDugEast(true);
                    ActiveEndTile.SetDugWest(true);
                }
                else if (ActiveEndTile == GetTile(x - 1, y))
                {
                    activeTile.SetDugWest(true);
                    ActiveEndTile.SetDugEast(true);
                }
            }

            // Digging into the boss counts as one more level down, sends FOW to its boss position
            // and scrolls 50 units below the boss tile.
            if(ActiveEndTile != null && activeTile == null)
            {
                Utils.gameState.EnemySpawnGroundLevel++;
                MoveFOW(true, animateFOW, false);//dug into boss
                ActiveEndTile.SetDugSouth(true);
                cameraScrollScript.AutoScroll(bossTile.transform.position.y - 50, 0.5f);
            }
            
            //first tile
            if (ActiveEndTile == null && activeTile != null)
            {
                // The very first tile redraws every tile rather than a few rows, via MoveFOW's
                // updateAllTiles.
                MoveFOW(false, animateFOW, true);//dug north
                activeTile.SetDugNorth(true);
            }

            // Assigned before SetDigableTiles, which reads ActiveEndTile to work out the next
            // options.
            ActiveEndTile = activeTile;

            // Runs for the boss case too; with ActiveEndTile null it only resets the three
            // directions to Blocked.
            SetDigableTiles();

            if (ActiveEndTile != null)
            {
                // Path grows at its end, and SpawnEnemies starts enemies from the last entry.
                Utils.gameState.Path.Add(ActiveEndTile);
                ActiveEndTile.SetDug(true);

                spawnPoint.SetPosition(ActiveEndTile.Position);
                // SetNextEnemyData receives 8.5 in speed mode and 3.5 otherwise. A true result
                // means this dig reached a wave, so the portal opens and WaveNumber advances.
                if (Utils.gameState.SetNextEnemyData((Utils.gameState.speedMode ? 8.5f : 3.5f)))
                {
                    spawnEnemiesNext = true;
                    StartCoroutine(spawnPoint.ShowPortal(ActiveEndTile));
                    Utils.gameState.WaveNumber++;

                    if (Utils.gameState.SurvivalMode)
                    {
                        // The wave label replaces [X] with WaveNumber and, outside survival, [Y]
                        // with WaveCount, so wave 3 of 10 puts 3 in [X] and 10 in [Y].
                        ActionShield_Wave.SetupReadyForPlay(I2.Loc.LocalizationManager.GetTermTranslation("Label/Wave", false).Replace("[X]", Utils.gameState.WaveNumber.ToString()), false);
                    }
                    else
                    {
                        ActionShield_Wave.SetupReadyForPlay(I2.Loc.LocalizationManager.GetTermTranslation("Label/WaveXofY", false).Replace("[X]", Utils.gameState.WaveNumber.ToString()).Replace("[Y]", Utils.gameState.WaveCount.ToString()), false);
                    }

                    // Music starts with the first wave; ToggleMusic follows the same rule and will
                    // not unpause before wave 1.
                    if (Utils.gameState.WaveNumber == 1)
                    {
                        StartCoroutine(Utils.gameAudioManager.UnpauseMusicDelayed(0.2f));
                    }

                    // Survival raises difficulty at waves 5, 10 and 15 (health, speed, health) and
                    // unlocks the 10-wave achievement.
                    if (Utils.gameState.LevelDefinition.LevelNumber == -1)
                    {
                        if (Utils.gameState.WaveNumber == 5)
                        {
                            Utils.gameState.skullEnemyHPBonus += 1;
                            ActionShield_Relic.SetupReadyForPlay("Label/Relic_Health", true);
                        }
                        else if (Utils.gameState.WaveNumber == 10)
                        {
                            Utils.gameState.skullEnemySpeedBonus += 1;
                            ActionShield_Relic.SetupReadyForPlay("Label/Relic_Speed", true);
                        }
                        else if (Utils.gameState.WaveNumber == 15)
                        {
                            Utils.gameState.skullEnemyHPBonus += 1;
                            ActionShield_Relic.SetupReadyForPlay("Label/Relic_Health", true);
                        }

                        if (Utils.gameState.WaveNumber == 10)
                        {
                            Utils.playerData.UnlockAchievement(PlayerData.AchievementKey.Survival_10);
                        }
                    }

                    ItemBar.UpdateAllowMissiles();
                }
                else
                {
                    // No wave on this dig, so the spawn point shows the dig arrows and the player
                    // keeps digging.
                    spawnPoint.ShowDiggableIcons();
                }
            }
            else
            {
                //End of level or at bossTile, spawn FinalBoss
                spawnPoint.SetPosition(bossTile.Position + new Vector3(0, -10f, 0));
                // Boss case: the spawn point sits 10 units below the boss tile, DigTile builds the
                // boss path from there, and the wave started here is announced as the final one.
                if (Utils.gameState.SetNextEnemyData((Utils.gameState.speedMode ? 8.5f : 3.5f)))
                {
                    spawnEnemiesNext = true;
                    StartCoroutine(spawnPoint.ShowPortal(null));
                    Utils.gameState.WaveNumber++;

                    ActionShield_Wave.SetupReadyForPlay("Label/Wave_Final", true);

                    // The frame-rate analytics fire only on a first attempt at levels 1, 8, 15, 60
                    // or survival.
                    if ((Utils.gameState.LevelDefinition.LevelNumber > 0 && Utils.playerSave.LevelData[Utils.gameState.LevelDefinition.LevelNumber].Attempts == 1) ||
                        (Utils.gameState.LevelDefinition.LevelNumber == -1 && Utils.playerSave.SurvivalAttempts == 1))
                    {
                        if (Utils.gameState.LevelDefinition.LevelNumber == 1 || Utils.gameState.LevelDefinition.LevelNumber == 8 || Utils.gameState.LevelDefinition.LevelNumber == 15 ||
                            Utils.gameState.LevelDefinition.LevelNumber == -1 || Utils.gameState.LevelDefinition.LevelNumber == 60)
                        {
                            Utils.LogEvent("FPS", "Start Final Wave (" + Utils.gameState.LevelDefinition.LevelNumber.ToString() + ")", FPSCounter.GetFPS(), true, true);
                        }
                    }

                    // Survival adds one more speed step at its final wave and unlocks the 20-wave
                    // achievement if this is wave 20.
                    if (Utils.gameState.LevelDefinition.LevelNumber == -1)
                    {
                        Utils.gameState.skullEnemySpeedBonus += 1;
                        ActionShield_Relic.SetupReadyForPlay("Label/Relic_Speed", true);

                        if (Utils.gameState.WaveNumber == 20)
                        {
                            Utils.playerData.UnlockAchievement(PlayerData.AchievementKey.Survival_20);
                        }
                    }

                    ItemBar.UpdateAllowMissiles();
                }
            }

            // Only one banner plays at a time; a queued wave banner waits while the relic banner
            // is playing.
            if (ActionShield_Wave.ReadyToPlay)
            {
                if (!ActionShield_Relic.Playing)
                    ActionShield_Wave.Play(true);//playImmediately
            }
            else if (ActionShield_Relic.ReadyToPlay)
            {
                ActionShield_Relic.Play(true);//playImmediately
            }

            // Tower idle positions refresh half a second after every change of end tile.
            StartCoroutine(UpdateTowerIdlePositions());
            return spawnEnemiesNext;
        }

        /// <summary>
        /// Waits 0.5 s of scaled time, then resets the idle position of every active tower.
        /// </summary>
        IEnumerator UpdateTowerIdlePositions()
        {
            yield return new WaitForSeconds(0.5f);

            for (int i = 0; i < allTowers.Count; i++)
            {
                if (allTowers[i].IsActive())
                    allTowers[i].SetIdlePosition();
            }
        }

        /// <summary>
        /// Moves FOW and redraws tiles after a downward dig, the boss dig or the first dig.
        /// </summary>
        void MoveFOW(bool boss, bool animateFOW, bool updateAllTiles)
        {
            // The old NextEnemySpawnGroundLevel is kept so only rows from it to it + 2 are redrawn
            // afterwards.
            int startLevel = Utils.gameState.NextEnemySpawnGroundLevel;

            if (boss)
            {
                // The boss case uses 100, a level beyond any row in the 27-row grid.
                Utils.gameState.NextEnemySpawnGroundLevel = 100;
                FOW.MoveDownBoss(ActiveEndTile.X);
            }
            else
            {
                // Starts one level past the current spawn level and moves on to the first level
                // that has enemy spawns: with EnemySpawnGroundLevel 4 and spawns at levels 3 and
                // 7, it stops at 7. The loop ends only at a level listed in EnemySpawns.
                Utils.gameState.NextEnemySpawnGroundLevel = Utils.gameState.EnemySpawnGroundLevel + 1;

                while (!EnemiesExistAtThisLevel(Utils.gameState.NextEnemySpawnGroundLevel))
                {
                    Utils.gameState.NextEnemySpawnGroundLevel++;
                }

                FOW.MoveDown(Utils.gameState.NextEnemySpawnGroundLevel, ActiveEndTile == null ? 0 : ActiveEndTile.X, animateFOW);
            }

            // The first dig redraws every tile; later digs redraw three rows only.
            if (updateAllTiles)//first digging starting in center, update all tiles showing cracks that lead to edges
                UpdateAllGroundTiles();
            else
                UpdateAllGroundTilesWithinRange(startLevel, startLevel + 2);
        }

        /// <summary>
        /// Redraws every existing tile in the grid.
        /// </summary>
        void UpdateAllGroundTiles()
        {
            for (int y = 0; y < groundTilesY; y++)
            {
                for (int x = 0; x < groundTilesX; x++)
                {
                    if (GroundTiles[x, y] != null)
                    {
                        GroundTiles[x, y].DisplayTileType();
                    }
                }
            }
        }

        /// <summary>
        /// The range is inclusive, and the method returns as soon as a row lies past the bottom of
        /// the grid.
        /// </summary>
        void UpdateAllGroundTilesWithinRange(int startY, int endY)
        {
            for (int y = startY; y <= endY; y++)
            {
                for (int x = 0; x < groundTilesX; x++)
                {
                    if (y >= groundTilesY)
                        return;

                    if (GroundTiles[x, y] != null)
                    {
                        GroundTiles[x, y].DisplayTileType();
                    }
                }
            }
        }

        /// <summary>
        /// A linear scan of the definition's EnemySpawns for an entry at this ground level.
        /// </summary>
        bool EnemiesExistAtThisLevel(int groundLevel)
        {
            for (int i = 0; i < Utils.gameState.LevelDefinition.EnemySpawns.Count; i++)
            {
                if (Utils.gameState.LevelDefinition.EnemySpawns[i].GroundLevel == groundLevel)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null for coordinates outside the grid, as well as for rows that have no tiles.
        /// </summary>
        GroundTileScript GetTile(int x, int y)
        {
            if (x < 0 || y < 0 || x >= groundTilesX || y >= groundTilesY)
                return null;

            return GroundTiles[x, y];
        }

        /// <summary>
        /// Recomputes the spawn point's east, west and south dig states from ActiveEndTile. All
        /// three start as Blocked, so any direction not examined below stays blocked; north is
        /// never offered. Outside the tutorial, a null end tile leaves only that reset.
        /// </summary>
        void SetDigableTiles()
        {
            //Block off digging initially
            spawnPoint.SetEastDiggable(Utils.DiggableType.Blocked);
            spawnPoint.SetWestDiggable(Utils.DiggableType.Blocked);
            spawnPoint.SetSouthDiggable(Utils.DiggableType.Blocked);

            // The level 1 dig tutorial allows one scripted direction per step: east from (2, 1),
            // south twice, west twice, then south from (1, 3). Reaching a tile off the script ends
            // the dig help and queues the towers tutorial 0.5 s later.
            if (Utils.gameState.tutorial01_ShowDigHelp)
            {
                if (ActiveEndTile == GroundTiles[2, 1])
                    spawnPoint.SetEastDiggable(Utils.DiggableType.Diggable);
                else if (ActiveEndTile == GroundTiles[3, 1])
                    spawnPoint.SetSouthDiggable(Utils.DiggableType.Diggable);
                else if (ActiveEndTile == GroundTiles[3, 2])
                    spawnPoint.SetSouthDiggable(Utils.DiggableType.Diggable);
                else if (ActiveEndTile == GroundTiles[3, 3])
                    spawnPoint.SetWestDiggable(Utils.DiggableType.Diggable);
                else if (ActiveEndTile == GroundTiles[2, 3])
                    spawnPoint.SetWestDiggable(Utils.DiggableType.Diggable);
                else if (ActiveEndTile == GroundTiles[1, 3])
                    spawnPoint.SetSouthDiggable(Utils.DiggableType.Diggable);
                else
                {
                    Utils.gameState.tutorial01_ShowDigHelp = false;
                    TutorialArrow.SetActive(false);
                    TutorialScreens.ShowScreen(TutorialPopup.TutorialScreen.Level_01_Towers, 0.5f);
                }
            }
            else if (ActiveEndTile != null)
            {
                // None is the starting value for each direction before it is checked; a direction
                // whose side is blocked keeps the Blocked set above.
                Utils.DiggableType diggableEast = Utils.DiggableType.None;
                Utils.DiggableType diggableWest = Utils.DiggableType.None;
                Utils.DiggableType diggableSouth = Utils.DiggableType.None;

                bool foundNonBlockedOption = false;
                int x = ActiveEndTile.X;
                int y = ActiveEndTile.Y;

                //Check Left,Right,Down - Don't need to check up
                if (!ActiveEndTile.BlockedEast)
                {
                    diggableEast = CheckTileIsDiggable(x + 1, y, true, false, false, 0);

                    //Block further digging if tower or support is in the way
                    if (diggableEast == Utils.DiggableType.Diggable)
                    {
                        // A tile that could be dug but holds a tower or support becomes
                        // TemporarilyBlocked, which does not count as an option.
                        if (GroundTiles[x + 1, y].CurrentTower != null || GroundTiles[x + 1, y].CurrentSupport != null)
                            diggableEast = Utils.DiggableType.TemporarilyBlocked;
                    }

                    spawnPoint.SetEastDiggable(diggableEast);

                    if (diggableEast == Utils.DiggableType.Diggable)
                        foundNonBlockedOption = true;
                }

                if (!ActiveEndTile.BlockedWest)
                {
                    diggableWest = CheckTileIsDiggable(x - 1, y, false, true, false, 0);

                    //Block further digging if tower or support is in the way
                    if (diggableWest == Utils.DiggableType.Diggable)
                    {
                        if (GroundTiles[x - 1, y].CurrentTower != null || GroundTiles[x - 1, y].CurrentSupport != null)
                            diggableWest = Utils.DiggableType.TemporarilyBlocked;
                    }

                    spawnPoint.SetWestDiggable(diggableWest);

                    if (diggableWest == Utils.DiggableType.Diggable)
                        foundNonBlockedOption = true;
                }

                if (!ActiveEndTile.BlockedSouth)
                {
                    //If it's boss tile, un-block digging
                    if (y + 1 == bossTile.Y)
                    {
                        // The row just above the boss row can always dig south into the boss.
                        spawnPoint.SetSouthDiggable(Utils.DiggableType.Diggable);
                        foundNonBlockedOption = true;
                    }
                    else
                    {
                        diggableSouth = CheckTileIsDiggable(x, y + 1, false, false, true, 0);
                        //Block further digging if tower or support is in the way
                        if (diggableSouth == Utils.DiggableType.Diggable)
                        {
                            if (GroundTiles[x, y + 1].CurrentTower != null || GroundTiles[x, y + 1].CurrentSupport != null)
                                diggableSouth = Utils.DiggableType.TemporarilyBlocked;
                        }

                        spawnPoint.SetSouthDiggable(diggableSouth);

                        if (diggableSouth == Utils.DiggableType.Diggable)
                            foundNonBlockedOption = true;
                    }
                }

                // With no direction open, the dead-end popup shows once; it closes when a later
                // recalculation finds an option again.
                if (!foundNonBlockedOption)
                {
                    if (TutorialScreens.CurrentTutorialScreen != TutorialPopup.TutorialScreen.Level_00_DeadEnd)
                    {
                        TutorialScreens.ShowScreen(TutorialPopup.TutorialScreen.Level_00_DeadEnd);
                    }
                }
                else
                {
                    // Only the dead-end popup is closed here, never another tutorial.
                    if (TutorialScreens.CurrentTutorialScreen == TutorialPopup.TutorialScreen.Level_00_DeadEnd)
                    {
                        TutorialScreens.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Looks ahead so the player cannot dig into a pocket with no way down. A tile is Diggable
        /// when it can be entered from the digging side and the path can still go south from it.
        /// Otherwise the check moves one more tile the same way, with counter counting the extra
        /// steps. Example: digging east into (2, 4) whose south is stone checks (3, 4); if that
        /// tile is already dug, the result is FutureBlocked.
        /// </summary>
        Utils.DiggableType CheckTileIsDiggable(int x, int y, bool diggingEastward, bool diggingWestward, bool diggingSouthward, int counter)
        {
            // The boss row is always diggable.
            if (y == bossTile.Y)
                return Utils.DiggableType.Diggable;

            // Off-grid, missing, dug, stone or lava tiles cannot be entered. Beyond the first step
            // this reports FutureBlocked, telling a blocked path further on apart from a blocked
            // neighbour.
            if (x < 0 || y < 0 || x >= groundTilesX || y >= groundTilesY || GroundTiles[x, y] == null || GroundTiles[x, y].Dug || GroundTiles[x, y].IsStoneOrLava())
            {
                if (counter > 0)
                    return Utils.DiggableType.FutureBlocked;
                else
                    return Utils.DiggableType.Blocked;
            }

            //If we are travelling via this method, we can't be digging in other direction, so just need to make sure we don't overlap the path
            if ((!diggingSouthward || !GroundTiles[x, y].BlockedNorth) &&
                (!diggingEastward || !GroundTiles[x, y].BlockedWest) &&
                (!diggingWestward || !GroundTiles[x, y].BlockedEast))
            {
                // A southward step succeeds at once. A sideways step tests the tile below as a
                // southward entry with counter 0, which only checks that it can be entered from
                // the north.
                if (diggingSouthward || (!GroundTiles[x, y].BlockedSouth && CheckTileIsDiggable(x, y + 1, false, false, true, 0) == Utils.DiggableType.Diggable))
                {
                    return Utils.DiggableType.Diggable;
                }
                else
                {
                    //Continue digging sideways
                    int nextX = x + (diggingEastward ? 1 : -1);

                    //If this would mean trying to digging horizontally off the map, it can't dig there
                    if (nextX < 0 || nextX >= groundTilesX)
                        return Utils.DiggableType.FutureBlocked;

                    // A wall on the far side of this tile stops the sideways look-ahead.
                    if ((diggingEastward && GroundTiles[x, y].BlockedEast) || (diggingWestward && GroundTiles[x, y].BlockedWest))
                        return Utils.DiggableType.FutureBlocked;

                    // Each recursion moves one column, so the depth is at most the grid width of
                    // 5.
                    return CheckTileIsDiggable(nextX, y, diggingEastward, diggingWestward, false, counter + 1);
                }
            }

            // The tile's wall faces the way the dig comes in, so it cannot be entered from this
            // side.
            return Utils.DiggableType.Blocked;
        }

        bool RowContainsRelic(int row)
        {
            for (int col = 0; col < groundTilesX; col++)
            {
                if (GroundTiles[col, row].IsRelicTileType())
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Selecting/Deselecting Items

        /// <summary>
        /// Dispatches a tap by the hit object's layer and then its name. Ground tiles go to
        /// selection, GameButton names to digging, building and menu actions, GUIButton names to
        /// HUD, pause and end-screen actions, and anything else clears the selection.
        /// </summary>
        void ButtonClick(GameObject go)
        {
            // While an automatic scroll holds the camera, only objects whose names contain
            // GameMenu_ or PS_ respond.
            if (cameraScrollScript.autoScrollLocked && !go.name.Contains("GameMenu_") && !go.name.Contains("PS_"))
                return;

            // The layer name decides the branch, so a collider on the wrong layer is treated as an
            // empty tap.
            if (LayerMask.LayerToName(go.layer) == "GroundTiles")
            {
                bool selected = false;
                GroundTileScript _gts = go.GetComponent<GroundTileScript>();

                //Halt infinite digging loop, don't allow digging further than first row of enemies
                if (_gts.IsSelectable() && Utils.gameState.Path.Count > 0 && _gts != Utils.gameState.Path[0])
                {
                    // A tap is ignored on Path[0] and on the spawn point's own tile.
                    if (spawnPoint.CurrentGroundTile == null || spawnPoint.CurrentGroundTile != _gts)
                    {
                        // Rows deeper than FOW.Y cannot be selected.
                        if (_gts.Y <= FOW.Y)
                        {
                            SelectTile(_gts);
                            selected = true;
                        }
                    }
                }

                if (!selected)
                {
                    DeselectAll();
                }
            }
            else if (LayerMask.LayerToName(go.layer) == "GameButton")
            {
                // The scene object names are the contract here; renaming a button in the scene
                // leaves it falling to the default case.
                switch (go.name)
                {
                    // Dig mode clears the selection, shows the dig arrows and scrolls to the dig
                    // end.
                    case "DigModeButton":
                        DeselectAll();
                        spawnPoint.ShowDiggableIcons();

                        if (ActiveEndTile != null)
                        {
                            cameraScrollScript.AutoScroll(ActiveEndTile.transform.position.y, 0.5f);
                        }

                        break;

                    case "DigEastButton":
                        // Each dig button acts only on a Diggable state, never on
                        // TemporarilyBlocked or FutureBlocked.
                        if (spawnPoint.eastDiggable == Utils.DiggableType.Diggable)
                        {
                            DigTile(1, 0);
                        }
                        break;
                    case "DigWestButton":
                        if (spawnPoint.westDiggable == Utils.DiggableType.Diggable)
                        {
                            DigTile(-1, 0);
                        }
                        break;
                    case "DigSouthButton":
                        if (spawnPoint.southDiggable == Utils.DiggableType.Diggable)
                        {
                            DigTile(0, 1);
                        }
                        break;
                    // Mine buttons refresh labels whether or not a mine was bought.
                    case "LandMineButton":
                        BuyMine(Utils.MineType.Damage);
                        GameUI.UpdateLabels();
                        break;
                    case "FreezeMineButton":
                        BuyMine(Utils.MineType.Freeze);
                        GameUI.UpdateLabels();
                        break;
                    case "AcidMineButton":
                        BuyMine(Utils.MineType.Acid);
                        GameUI.UpdateLabels();
                        break;
                    case "StickyMineButton":
                        BuyMine(Utils.MineType.Sticky);
                        GameUI.UpdateLabels();
                        break;
                    // Tower buttons test the level's tower lock here; supports and mines test
                    // their locks inside BuySupport and BuyMine.
                    case "IceButton":
                        if (!Utils.gameState.LevelDefinition.IsTowerLocked(Utils.TowerType.IceBolt))
                            BuyTower(Utils.TowerType.IceBolt);
                        break;
                    case "FireButton":
                        if (!Utils.gameState.LevelDefinition.IsTowerLocked(Utils.TowerType.Fire))
                            BuyTower(Utils.TowerType.Fire);
                        break;
                    case "LightningButton":
                        if (!Utils.gameState.LevelDefinition.IsTowerLocked(Utils.TowerType.Lightning))
                            BuyTower(Utils.TowerType.Lightning);
                        break;
                    case "EarthButton":
                        if (!Utils.gameState.LevelDefinition.IsTowerLocked(Utils.TowerType.Earth))
                            BuyTower(Utils.TowerType.Earth);
                        break;
                    case "DamageButton":
                        BuySupport(Utils.SupportType.Damage);
                        break;
                    case "RangeButton":
                        BuySupport(Utils.SupportType.Range);
                        break;
                    case "XPButton":
                        BuySupport(Utils.SupportType.XP);
                        break;
                    case "GoldButton":
                        BuySupport(Utils.SupportType.Gold);
                        break;
                    case "BuildMenuSellButton":
                        SellTower();
                        break;
                    // BasicUpgradeButton and UpgradeTowerButton1 both lead to upgrade slot 1.
                    case "BasicUpgradeButton":
                        UpgradeTower(1);
                        break;
                    case "UpgradeTowerButton1":
                        UpgradeTower(1);
                        break;
                    case "UpgradeTowerButton2":
                        UpgradeTower(2);
                        break;
                    case "BuildMenuInfoButton":
                        ShowUpgradeHelp();
                        break;
                    default:
                        DeselectAll();
                        break;
                }
            }
            else if (LayerMask.LayerToName(go.layer) == "GUIButton")
            {
                switch (go.name)
                {
                    case "GameMenu_SpeedButton":
                        Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
                        // Speed mode is stored on gameState, where spawning and beam timers read
                        // SpeedModifier.
                        Utils.gameState.speedMode = !Utils.gameState.speedMode;
                        Utils.LogEvent("Settings", "Speed Mode", (Utils.gameState.speedMode ? "On" : "Off"), false, true);
                        GameUI.UpdateSpeedButtonSprite();
                        break;
                    case "GameMenu_PauseButton":
                        Pause();
                        break;
                    case "Item_Missile":
                        // Using an item first clears any tile selection and power orb mode.
                        DeselectTiles();
                        HidePowerOrbSelectionMode();
                        UseItem_Missile();
                        break;
                    case "Item_Freeze":
                        DeselectTiles();
                        HidePowerOrbSelectionMode();
                        UseItem_Freeze();
                        break;
                    case "Item_Fireball":
                        DeselectTiles();
                        HidePowerOrbSelectionMode();
                        UseItem_Fireball();
                        break;
                    case "Item_Repair":
                        DeselectTiles();
                        HidePowerOrbSelectionMode();
                        UseItem_Repair();
                        break;
                    case "Item_Treasure":
                        DeselectTiles();
                        HidePowerOrbSelectionMode();
                        UseItem_Treasure();
                        break;
                    case "PS_Resume":
                        Unpause();
                        break;
                    case "PS_Restart":
                        Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);

                        // Restarting or leaving from the pause screen records the run first:
                        // survival saves the score so far, and campaign records a quit with relic
                        // progress. The last flag is true for a restart.
                        if (Utils.gameState.SurvivalMode)
                            Utils.playerSave.SaveSurvivalScore(System.Convert.ToInt32(Utils.gameState.SurvivalScore), false, true, null);
                        else
                            Utils.playerSave.SaveNormalModeQuit(Utils.gameState.LevelDefinition.LevelNumber, Utils.gameState.RelicsCollected, Utils.gameState.RelicCount, true);

                        RetryGame();
                        break;
                    case "PS_MainMenu":
                        Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);

                        if (Utils.gameState.SurvivalMode)
                            Utils.playerSave.SaveSurvivalScore(System.Convert.ToInt32(Utils.gameState.SurvivalScore), false, true, null);
                        else
                            Utils.playerSave.SaveNormalModeQuit(Utils.gameState.LevelDefinition.LevelNumber, Utils.gameState.RelicsCollected, Utils.gameState.RelicCount, false);

                        LoadNextScene(true);
                        break;
                    case "PS_Help":
                        Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
                        Utils.helpScreen.Show(true);
                        Utils.LogEvent("Game Encyclopedia", false, true);
                        break;
                    case "PS_Achievements":
                        Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);

                        // Achievements open in the platform game hub when logged in, otherwise in
                        // the game's own screen.
                        if (Utils.socialUtils.IsLoggedIntoGameHub())
                        {
                            Utils.LogEvent("View Game Achievements", "Page Launched", "GameHub", false, true);
                            Utils.socialUtils.ShowAchievementsUI(false);
                        }
                        else
                        {
                            Utils.LogEvent("View Game Achievements", "Page Launched", "In-Game", false, true);
                            Utils.achievementsScreen.Show(true);
                        }
                        break;
                    case "PS_Music":
                        ToggleMusic();
                        Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
                        break;
                    case "PS_Sound":
                        ToggleSound();
                        Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
                        break;
                    case "PS_Vibrate":
                        ToggleVibrate();
                        Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
                        break;
                    case "PS_PreviousTip":
                        PauseScreen.ShowPreviousTip();
                        Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
                        break;
                    case "PS_NextTip":
                        PauseScreen.ShowNextTip();
                        Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
                        break;
                    case "VS_MainMenu":
                        Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
                        LoadNextScene(true);
                        break;
                    case "VS_Restart":
                        Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
                        RetryGame();
                        break;
                    case "DS_MainMenu":
                        Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
                        LoadNextScene(true);
                        break;
                    case "DS_Restart":
                        Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
                        RetryGame();
                        break;
                    case "SS_MainMenu":
                        Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
                        LoadNextScene(true);
                        break;
                    case "SS_Restart":
                        Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
                        RetryGame();
                        break;
                    case "SS_LeaderboardButton":
                        Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
                        Utils.LogEvent("Show Survival Leaderboard", "Source is Menu", "0", true, true);
                        Utils.socialUtils.ShowSpecificLeaderboardUI(true, Utils.LeaderboardList["SurvivalHighScore"]);
                        break;
                    case "TutorialCloseButton":
                        CloseTutorialScreen();
                        break;
                    // The power orb button toggles orb mode.
                    case "PowerOrbButton":
                        Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
                        if (Utils.gameState.PowerOrbMode)
                            HidePowerOrbSelectionMode();
                        else
                            ShowPowerOrbSelectionMode();
                        break;
                    case "Shop_Close":
                        ShowShopScreen(false);
                        break;
                    case "MoreDiamondsButton":
                        // The shop opens only after the player has seen a diamond, outside beta
                        // mode, and while the level has not ended.
                        if (Utils.playerSave.SeenDiamond && !Utils.BetaMode && Utils.gameState.EndState == GameState.EndGameState.NoEnd)
                        {
                            Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
                            ShowShopScreen(true);
                        }
                        break;
                    case "Tip_Survival":
                        Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
                        Utils.LogEvent("Game Over Tip - Survival Clicked", true, true);
                        // Sets survival as the next level before leaving through the menu scene.
                        Utils.ActiveLevelNumber = -1;
                        LoadNextScene(true);
                        break;
                    case "Tip_VideoAd":
                        Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
                        // The video button is hidden on all three end screens.
                        Utils.PlayIncentivisedVideoAd();
                        VictoryScreen.GameOverTip.HideButton();
                        SurvivalScreen.GameOverTip.HideButton();
                        DefeatScreen.GameOverTip.HideButton();
                        break;
                    case "Tip_Jeweller":
                        Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
                        Utils.LogEvent("Game Over Tip - Jeweller Clicked", true, true);
                        Utils.shopScreen.ShowJewellerIAPDialog();
                        break;
                }
            }
            else //not ground tile
            {
                DeselectAll();
            }
        }

        /// <summary>
        /// Tutorial steps restrict selection to one target tile, and any other tap clears the
        /// selection. Tapping the selected tile or the end tile toggles the selection off. Undug or
        /// stone tiles open tower menus, or take a power orb in PowerOrbMode; dug tiles that are
        /// not lava open mine menus.
        /// </summary>
        public void SelectTile(GroundTileScript gts)
        {
            // Each active tutorial flag allows only its own target tile, and the dig-help step
            // allows no selection at all.
            if (Utils.gameState.tutorial01_ShowDigHelp ||
               (Utils.gameState.tutorial01_BuildIceTower && gts != GroundTiles[2, 2]) ||
               (Utils.gameState.tutorial01_BuildFireTower && gts != GroundTiles[2, 4]) ||
               (Utils.gameState.tutorial03_BuildIce && gts != GroundTiles[3, 2]) ||
               (Utils.gameState.tutorial03_BuildLightning && gts != GroundTiles[2, 3]) ||
               (Utils.gameState.tutorial03_BuildRange && gts != GroundTiles[3, 3]) ||
               (Utils.gameState.tutorial05_BuildTrap && gts != GroundTiles[2, 1]))
            {
                DeselectAll();
                return;
            }

            // A second tap on the same tile deselects it, and the dig end itself is never
            // selectable.
            if (gts == selectedTile || gts == ActiveEndTile)
            {
                DeselectAll();
            }
            else
            {
                selectedTile = gts;
                // Selecting a tile cancels dig mode so the dig arrows and the build menu do not
                // show together.
                spawnPoint.CancelDigMode();

                if (Utils.gameState.tutorial02_UpgradeATower)
                {
                    TutorialArrow.gameObject.SetActive(false);
                }

                // Scrolls so the chosen tile is in view.
                cameraScrollScript.AutoScroll(gts.transform.position.y, 0.5f);

                // Undug tiles and stone tiles take towers and supports.
                if (selectedTile.Dug == false || selectedTile.TileType == Utils.TileType.Stone)
                {
                    //Build defense towers/support
                    if (selectedTile.CurrentTower == null && selectedTile.CurrentSupport == null)
                    {
                        ShowTowerBuildMenu();
                    }
                    else if (selectedTile.CurrentTower != null && !selectedTile.CurrentTower.hasPowerCrystal && Utils.gameState.PowerOrbMode)
                    {
                        AddPowerOrb(selectedTile.CurrentTower, true, true);
                    }
                    else
                    {
                        ShowTowerUpgradeMenu();
                    }
                }
                else if (selectedTile.Dug && selectedTile.TileType != Utils.TileType.Lava)
                {
                    //Build trap/mine
                    if (selectedTile.CurrentMine == null || selectedTile.CurrentMine.CurrentType != Utils.MineType.Exploded)
                    {
                        // A dug tile with an exploded mine still has CurrentMine set, so it falls
                        // to the branch that deselects and cannot host a new mine.
                        if (selectedTile.CurrentMine == null)
                            ShowTrapBuildMenu();
                        else
                            ShowTrapUpgradeMenu();
                    }
                    else
                    {
                        DeselectAll();
                        return;
                    }
                }
                else
                {
                    DeselectAll();
                    return;
                }

                // Once a menu opens, power orb mode and item selection are cleared; early returns
                // above skip this.
                HidePowerOrbSelectionMode();
                ItemBar.DeselectItems();
            }
        }

        /// <summary>
        /// Public reset used whenever a tap or an action should close everything.
        /// </summary>
        public void DeselectAll()
        {
            HidePowerOrbSelectionMode();
            DeselectTiles();
            ItemBar.DeselectItems();
        }

        /// <summary>
        /// Hides the build menu with animation only when a tile was selected, then puts the
        /// tutorial arrow back on the current step's target.
        /// </summary>
        public void DeselectTiles()
        {
            if (selectedTile != null)
            {
                selectedTile = null;
                buildMenu.Hide(false);//allow animation when hiding
            }

            // The first active tutorial flag in this order decides where the arrow returns.
            if (Utils.gameState.tutorial01_BuildIceTower)
            {
                MoveTutorialArrow(GroundTiles[2, 2].transform.position, 20, 10, true);
            }
            else if (Utils.gameState.tutorial01_BuildFireTower)
            {
                MoveTutorialArrow(GroundTiles[2, 4].transform.position, 20, 10, true);
            }
            else if (Utils.gameState.tutorial02_UpgradeATower)
            {
                MoveTutorialArrow(Utils.gameState.tutorial02_UpgradeATowerPosition, 20, 20, true);
            }
            else if (Utils.gameState.tutorial03_BuildIce)
            {
                MoveTutorialArrow(GroundTiles[3, 2].transform.position, 20, 10, true);
            }
            else if (Utils.gameState.tutorial03_BuildRange)
            {
                MoveTutorialArrow(GroundTiles[3, 3].transform.position, 20, 10, true);
            }
            else if (Utils.gameState.tutorial03_BuildLightning)
            {
                MoveTutorialArrow(GroundTiles[2, 3].transform.position, 20, 10, true);
            }
            else if (Utils.gameState.tutorial05_BuildTrap)
            {
                MoveTutorialArrow(GroundTiles[2, 1].transform.position, 20, 10, true);
            }
        }

        /// <summary>
        /// Highlights every active tower without a power crystal and marks the mode on.
        /// </summary>
        public void ShowPowerOrbSelectionMode()
        {
            // Refused during the scripted tutorial build steps.
            if (Utils.gameState.tutorial01_ShowDigHelp || Utils.gameState.tutorial01_BuildIceTower || Utils.gameState.tutorial01_BuildFireTower || Utils.gameState.tutorial03_BuildIce ||
                    Utils.gameState.tutorial03_BuildLightning || Utils.gameState.tutorial03_BuildRange || Utils.gameState.tutorial05_BuildTrap)
                return;//can't show PowerOrb mode during tutorial stage when extra gold is awarded

            DeselectTiles();
            ItemBar.DeselectItems();
            Utils.gameState.PowerOrbMode = true;
            PowerOrbButton.SetSprite("Interface_PowerOrb_BG_Active");

            for (int i = 0; i < allTowers.Count; i++)
            {
                if (allTowers[i].IsActive() && !allTowers[i].hasPowerCrystal)
                    allTowers[i].ShowPowerOrbSelection(true);
            }
        }

        /// <summary>
        /// A no-op when the mode is off; otherwise clears the mode, the sprite and each active
        /// tower's highlight.
        /// </summary>
        public void HidePowerOrbSelectionMode()
        {
            if (Utils.gameState.PowerOrbMode)
            {
                Utils.gameState.PowerOrbMode = false;
                PowerOrbButton.SetSprite("Interface_PowerOrb_BG");

                for (int i = 0; i < allTowers.Count; i++)
                {
                    if (allTowers[i].IsActive())
                        allTowers[i].ShowPowerOrbSelection(false);
                }
            }
        }

        /// <summary>
        /// The arrow offsets point at the tower buttons of the menu for the current tutorial step.
        /// </summary>
        public void ShowTowerBuildMenu()
        {
            buildMenu.Show(selectedTile, BuildMenu.MenuType.DefenceTowers);
            buildMenu.HideRangeCircle();

            if (Utils.gameState.tutorial01_BuildIceTower)
            {
                MoveTutorialArrow(selectedTile.transform.position, -85, 108, true, "Tutorial/Arrow_TapToSelectTower");
            }
            else if (Utils.gameState.tutorial01_BuildFireTower)
            {
                MoveTutorialArrow(selectedTile.transform.position, -25, 143, true, "Tutorial/Arrow_TapToSelectTower");
            }
            else if (Utils.gameState.tutorial03_BuildIce)
            {
                MoveTutorialArrow(selectedTile.transform.position, -85, 108, true);
            }
            else if (Utils.gameState.tutorial03_BuildRange)
            {
                MoveTutorialArrow(selectedTile.transform.position, 45, -117, true);
            }
            else if (Utils.gameState.tutorial03_BuildLightning)
            {
                MoveTutorialArrow(selectedTile.transform.position, 45, 143, true);
            }
        }

        public void ShowTowerUpgradeMenu()
        {
            buildMenu.Show(selectedTile, BuildMenu.MenuType.Upgrades);

            // The arrow appears only when the basic upgrade button is enabled.
            if (Utils.gameState.tutorial02_UpgradeATower && buildMenu.BasicUpgradeButton.Enabled)//need to be able to afford upgrade
            {
                MoveTutorialArrow(selectedTile.transform.position, 15, 98, true);
            }
        }

        /// <summary>
        /// Opens the mine menu; during the level 5 trap step, the arrow points at it.
        /// </summary>
        public void ShowTrapBuildMenu()
        {
            buildMenu.Show(selectedTile, BuildMenu.MenuType.Mines);
            buildMenu.HideRangeCircle();

            if (Utils.gameState.tutorial05_BuildTrap)
                MoveTutorialArrow(selectedTile.transform.position, -50, 75, true);
        }

        public void ShowTrapUpgradeMenu()
        {
            buildMenu.Show(selectedTile, BuildMenu.MenuType.Upgrades);
            buildMenu.HideRangeCircle();
        }

        /// <summary>
        /// The info button toggles: tapping it again while its info shows deselects the menu
        /// buttons.
        /// </summary>
        public void ShowUpgradeHelp()
        {
            if (selectedTile.CurrentTower != null)
            {
                // For towers the test is whether the menu already shows this tower's type and
                // level.
                if (buildMenu.ShowingTower(selectedTile.CurrentTower.Type, selectedTile.CurrentTower.Level))
                {
                    //second tap desselects item
                    buildMenu.DeselectAllButtons();
                    Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
                }
                else
                {
                    buildMenu.ShowActiveTowerInfo(selectedTile.CurrentTower);
                }
            }
            else if (selectedTile.CurrentSupport != null)
            {
                if (buildMenu.BuildMenuInfoButton.Selected)
                {
                    buildMenu.DeselectAllButtons();
                    Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
                }
                else
                {
                    buildMenu.ShowActiveSupportInfo(selectedTile.CurrentSupport.Type);
                }
            }
            else if (selectedTile.CurrentMine != null)
            {
                if (buildMenu.BuildMenuInfoButton.Selected)
                {
                    buildMenu.DeselectAllButtons();
                    Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
                }
                else
                {
                    buildMenu.ShowActiveMineInfo(selectedTile.CurrentMine.CurrentType);
                }
            }
        }

        /// <summary>
        /// Builds a tower on the build menu's tile once it is confirmed and paid for. With
        /// TwoTapBuildMenu, the first tap shows info and a second tap on the same tower builds.
        /// After building it links supports, refreshes digging, stacking bonuses and achievements,
        /// then moves tutorials on.
        /// </summary>
        public void BuyTower(Utils.TowerType type)
        {
            // Only an empty tile, with no tower and no support, can take a tower.
            if (buildMenu.SelectedTile != null && buildMenu.SelectedTile.CurrentTower == null && buildMenu.SelectedTile.CurrentSupport == null)
            {
                // The info shows the supports around the tile, with north at Y - 1 because rows
                // count downward.
                if (Utils.playerData.TwoTapBuildMenu && !buildMenu.ShowingTower(type, 1))
                {
                    buildMenu.ShowTowerInfoForNew(type,
                        1,
                        false,
                        GetTileSupportType(buildMenu.SelectedTile.X, buildMenu.SelectedTile.Y - 1),
                        GetTileSupportType(buildMenu.SelectedTile.X + 1, buildMenu.SelectedTile.Y),
                        GetTileSupportType(buildMenu.SelectedTile.X, buildMenu.SelectedTile.Y + 1),
                        GetTileSupportType(buildMenu.SelectedTile.X - 1, buildMenu.SelectedTile.Y));

                    if (Utils.gameState.tutorial01_BuildIceTower)
                    {
                        MoveTutorialArrow(selectedTile.transform.position, -85, 108, true, "Tutorial/Arrow_TapAgainToBuild");
                    }
                    else if (Utils.gameState.tutorial01_BuildFireTower)
                    {
                        MoveTutorialArrow(selectedTile.transform.position, -25, 143, true, "Tutorial/Arrow_TapAgainToBuild");
                    }
                }
                else if (buildMenu.CanBuild(type))
                {
                    // The price comes from the menu, and gameState.BuyTower decides whether the
                    // purchase goes through.
                    int price = buildMenu.GetBuyPrice(type);
                    if (Utils.gameState.BuyTower(type, price))
                    {
                        PlaySoundEffect(GameAudioManager.GameSoundEffect.PlaceTower);
                        Utils.gameState.ObjectPool.ShowLocalParticleEffect(ObjectPoolManager.EffectType.Dig_Dust, buildMenu.SelectedTile.transform.localPosition, 0);
                        // selectedTile is still set here; DeselectAll below clears it.
                        selectedTile.DestroyParticleEffect();

                        //Don't use the POWER orb if we just picked it up
                        bool hadJustPickedUpOrb = false;

                        //Add Powerorb from pickup bonus
                        if (Utils.playerSave.PowerOrbPickupBonus)
                        {
                            // With the pickup bonus, an orb lying on the tile is used by the new
                            // tower.
                            if (buildMenu.SelectedTile.HasPowerOrb())
                            {
                                buildMenu.SelectedTile.UsePowerOrb();
                                hadJustPickedUpOrb = true;
                            }
                        }

                        TowerScript ts = GameObject.Instantiate(Prefab_Tower).GetComponent<TowerScript>();
                        ts.Activate(type, buildMenu.SelectedTile, TowerParentTransform);
                        allTowers.Add(ts);

                        // A picked-up orb is added without drawing on the player's orb stock.
                        if (hadJustPickedUpOrb)
                        {
                            AddPowerOrb(ts, false, false);
                        }

                        Utils.LogEvent("Game - " + (Utils.gameState.SurvivalMode ? "Survival" : "Campaign") + " Actions", "Tower Built", type.ToString() + ": L1", false, true);

                        // The first four towers of a run are also logged as the build order.
                        if (Utils.gameState.GeTowerCount() <= 4)
                        {
                            Utils.LogEvent("Game - " + (Utils.gameState.SurvivalMode ? "Survival" : "Campaign") + " Build Order", ("Tower Built " + Utils.gameState.GeTowerCount().ToString()), type.ToString(), false, true);
                        }

                        Utils.playerData.IncrementTowersBuilt(type);

                        GameUI.UpdateLabels();

                        // Links the new tower to neighbouring supports so it gets their bonuses
                        // and they show bridges.
                        UpdateBridges(buildMenu.SelectedTile, true);
                        // A tower blocks digging through its tile, so the dig options are
                        // recalculated.
                        SetDigableTiles();

                        //Bonus XP for advanced towers
                        if (Utils.playerSave.GiveStartingXP(type))
                        {
                            // The save can grant 200 XP to certain tower types as they are built.
                            ts.GiveBonusXP(200);
                            Utils.gameState.ObjectPool.GetAvailableTextEffect().Show(TextEffectScript.EffectType.Text, 0, 0, "+200 XP", TextEffectParentTransform, ts.GroundTile.Position);
                        }

                        //Update stacking bonus for all big 4 towers
                        UpdateStackingBonuses();

                        CheckBuildAchievements(true, false, false, false);

                        // The menu closes after every successful build.
                        DeselectAll();

                        // Each tutorial flag hands over to the next step, in the order level 1,
                        // level 2, level 3.
                        if (Utils.gameState.tutorial01_BuildIceTower)
                        {
                            Utils.gameState.tutorial01_BuildIceTower = false;
                            Utils.gameState.tutorial01_BuildFireTower = true;
                            MoveTutorialArrow(GroundTiles[2, 4].transform.position, 20, 10, true);
                            TutorialScreens.ShowScreen(TutorialPopup.TutorialScreen.Level_01_FireTower);
                            cameraScrollScript.AutoScroll(GroundTiles[2, 4].transform.position.y, 0.5f);
                        }
                        else if (Utils.gameState.tutorial01_BuildFireTower)
                        {
                            Utils.gameState.tutorial01_BuildFireTower = false;
                            Utils.gameState.tutorial01_DigEnemies = true;
                            spawnPoint.ShowDigMode();
                            TutorialScreens.ShowScreen(TutorialPopup.TutorialScreen.Level_01_Enemies);
                        }
                        else if (Utils.gameState.tutorial01_AffordTower)
                        {
                            Utils.gameState.tutorial01_AffordTower = false;
                            CloseTutorialScreen();
                        }
                        else if (Utils.gameState.tutorial02_CanUpgradeTower)
                        {
                            // During the level 2 tutorial the new tower reports when it can first
                            // be upgraded.
                            ts.TowerCanUpgrade += ts_TowerCanUpgrade;
                        }
                        else if (Utils.gameState.tutorial03_BuildIce)
                        {
                            Utils.gameState.tutorial03_BuildIce = false;
                            Utils.gameState.tutorial03_BuildRange = true;
                            MoveTutorialArrow(GroundTiles[3, 3].transform.position, 20, 10, true);
                            TutorialScreens.ShowScreen(TutorialPopup.TutorialScreen.Level_03_BuildRange);
                        }
                        else if (Utils.gameState.tutorial03_BuildLightning)
                        {
                            Utils.gameState.tutorial03_BuildLightning = false;
                            TutorialScreens.ShowScreen(TutorialPopup.TutorialScreen.Level_03_SupportSummary);
                            TutorialArrow.SetActive(false);
                            spawnPoint.ShowDigMode();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the first tower to report moves the level 2 tutorial on; clearing the flag makes
        /// later calls do nothing.
        /// </summary>
        private void ts_TowerCanUpgrade(TowerScript towerScript)
        {
            if (Utils.gameState.tutorial02_CanUpgradeTower)
            {
                Utils.gameState.tutorial02_CanUpgradeTower = false;
                Utils.gameState.tutorial02_UpgradeATower = true;
                Utils.gameState.tutorial02_UpgradeATowerPosition = towerScript.GroundTile.transform.position;
                TutorialScreens.ShowScreen(TutorialPopup.TutorialScreen.Level_02_TowerCanUpgrade);
                MoveTutorialArrow(Utils.gameState.tutorial02_UpgradeATowerPosition, 20, 20, true);
            }
        }

        /// <summary>
        /// Same confirm-and-pay flow as BuyTower, without power orbs or bonus XP. Supports go into
        /// allSupport for the beam pulse.
        /// </summary>
        public void BuySupport(Utils.SupportType type)
        {
            // The support lock is tested before anything else, so a locked support ignores taps.
            if (!buildMenu.IsLocked(type))
            {
                if (buildMenu.SelectedTile != null
                    && buildMenu.SelectedTile.CurrentTower == null && buildMenu.SelectedTile.CurrentSupport == null)
                {
                    // The first tap with TwoTapBuildMenu shows the support's info only.
                    if (Utils.playerData.TwoTapBuildMenu && !buildMenu.ShowingSupport(type))
                    {
                        buildMenu.ShowSupportInfoForNew(type);
                    }
                    else if (buildMenu.CanBuild(type))
                    {
                        int price = buildMenu.GetBuyPrice(type);

                        // gameState.BuySupport decides whether the purchase goes through.
                        if (Utils.gameState.BuySupport(type, price))
                        {
                            PlaySoundEffect(GameAudioManager.GameSoundEffect.PlaceTower);
                            Utils.gameState.ObjectPool.ShowLocalParticleEffect(ObjectPoolManager.EffectType.Dig_Dust, buildMenu.SelectedTile.transform.localPosition, 0);

                            SupportScript ss = GameObject.Instantiate(Prefab_SupportTower).GetComponent<SupportScript>();
                            ss.Activate(type, buildMenu.SelectedTile, SupportParentTransform);

                            GameUI.UpdateLabels();
                            // Gives this support's bonus to every neighbouring active tower.
                            UpdateBridges(buildMenu.SelectedTile, true);

                            Utils.LogEvent("Game - " + (Utils.gameState.SurvivalMode ? "Survival" : "Campaign") + " Actions", "Support Built", type.ToString(), false, true);

                            if (Utils.gameState.GetSupportCount() <= 4)
                            {
                                Utils.LogEvent("Game - " + (Utils.gameState.SurvivalMode ? "Survival" : "Campaign") + " Build Order", ("Support Built " + Utils.gameState.GetSupportCount().ToString()), type.ToString(), false, true);
                            }

                            Utils.playerData.IncrementSupportBuilt();

                            allSupport.Add(ss);

                            CheckBuildAchievements(false, false, true, false);

                            // A support blocks digging through its tile like a tower does.
                            SetDigableTiles();

                            DeselectAll();

                            if (Utils.gameState.tutorial03_BuildRange)
                            {
                                Utils.gameState.tutorial03_BuildRange = false;
                                Utils.gameState.tutorial03_BuildLightning = true;
                                MoveTutorialArrow(GroundTiles[2, 3].transform.position, 20, 10, true);
                                TutorialScreens.ShowScreen(TutorialPopup.TutorialScreen.Level_03_BuildEarth);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places a mine on a dug tile; the detonation handler later moves it to the inactive
        /// parent.
        /// </summary>
        public void BuyMine(Utils.MineType type)
        {
            if (!buildMenu.IsLocked(type))
            {
                // Only a tile without any mine, exploded or not, can take one.
                if (buildMenu.SelectedTile != null
                        && buildMenu.SelectedTile.CurrentMine == null)
                {
                    if (Utils.playerData.TwoTapBuildMenu && !buildMenu.ShowingMine(type))
                    {
                        buildMenu.ShowMineInfoForNew(type);
                    }
                    else if (buildMenu.CanBuild(type))
                    {
                        int price = buildMenu.GetBuyPrice(type);

                        // gameState.BuyTrap decides whether the purchase goes through.
                        if (Utils.gameState.BuyTrap(price))
                        {
                            PlaySoundEffect(GameAudioManager.GameSoundEffect.PlaceTower);
                            Utils.gameState.ObjectPool.ShowLocalParticleEffect(ObjectPoolManager.EffectType.Dig_Dust, buildMenu.SelectedTile.transform.localPosition, 0);

                            GameObject go = GameObject.Instantiate(Prefab_Mine);
                            buildMenu.SelectedTile.CurrentMine = go.GetComponent<MineScript>();
                            buildMenu.SelectedTile.CurrentMine.Activate(type, MineParentActiveTransform, EffectsParentTransform, buildMenu.SelectedTile.transform.localPosition, buildMenu.SelectedTile);
                            // Detonations raise HandleMineDetonated, which counts them for the
                            // achievement.
                            buildMenu.SelectedTile.CurrentMine.MineDetonated += HandleMineDetonated;

                            Utils.LogEvent("Game - " + (Utils.gameState.SurvivalMode ? "Survival" : "Campaign") + " Actions", "Mine Built", type.ToString(), false, true);
                            Utils.playerData.IncrementTrapsBuilt();

                            DeselectAll();

                            // Ends the level 5 trap step and arms the trap summary shown after the
                            // first detonation.
                            if (Utils.gameState.tutorial05_BuildTrap)
                            {
                                Utils.gameState.tutorial05_BuildTrap = false;
                                Utils.gameState.tutorial05_TrapSummary = true;
                                TutorialArrow.SetActive(false);
                                CloseTutorialScreen();
                                spawnPoint.ShowDigMode();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Upgrade slot 1 or 2 maps to a tower type through the build menu. With upgrades disabled,
        /// or with two-tap on and this upgrade's info not showing, it shows info instead of buying.
        /// On purchase it upgrades, resizes bridges, ends the level 2 upgrade tutorial and, for a
        /// level-3 advanced tower, checks upgrade achievements.
        /// </summary>
        public void UpgradeTower(int upgradeNumber)
        {
            Utils.TowerType upgradeType = buildMenu.GetUpgradeType(upgradeNumber);
            TowerScript tower = buildMenu.SelectedTile != null ? buildMenu.SelectedTile.CurrentTower : null;

            // Needs an unlocked slot, a real upgrade type, a tower on the tile and a type not
            // locked for this level.
            if (!buildMenu.IsLocked(upgradeNumber) && upgradeType != Utils.TowerType.None && tower != null && !Utils.gameState.LevelDefinition.IsTowerLocked(upgradeType))
            {
                if (!buildMenu.UpgradesEnabled || (Utils.playerData.TwoTapBuildMenu && !buildMenu.ShowingTower(upgradeType, buildMenu.UpgradeLevel)))
                {
                    buildMenu.ShowTowerInfoForUpgrade(upgradeType, buildMenu.UpgradeLevel, tower.CurrentDamageBonus > 0, tower.CurrentRangeBonus > 0, tower.hasPowerCrystal);
                }
                else
                {
                    int upgradeLevel = buildMenu.GetUpgradeLevel();
                    int price = buildMenu.GetUpgradeCost();

                    // SpendGold decides whether the upgrade goes through.
                    if (Utils.gameState.SpendGold(price))
                    {
                        PlaySoundEffect(GameAudioManager.GameSoundEffect.Upgrade);

                        Utils.gameState.ObjectPool.ShowLocalParticleEffect(ObjectPoolManager.EffectType.Upgrade, buildMenu.SelectedTile.transform.localPosition, -1);

                        buildMenu.SelectedTile.CurrentTower.Upgrade(upgradeType, upgradeLevel);
                        // The support bridge size depends on whether the tower is an advanced
                        // type, which an upgrade can change.
                        UpdateBridgesAfterUpgrade(buildMenu.SelectedTile);

                        if (Utils.gameState.tutorial02_UpgradeATower)
                        {
                            Utils.gameState.tutorial02_UpgradeATower = false;
                            TutorialArrow.gameObject.SetActive(false);
                            CloseTutorialScreen();
                        }

                        Utils.LogEvent("Game - " + (Utils.gameState.SurvivalMode ? "Survival" : "Campaign") + " Actions", "Tower Built", upgradeType.ToString() + ": L" + upgradeLevel.ToString(), false, true);

                        if (upgradeLevel == 3 && Utils.IsAdvancedTowerType(upgradeType))
                        {
                            CheckBuildAchievements(false, true, false, false);

                            Utils.playerData.UnlockAchievement(PlayerData.AchievementKey.MaxTowerUpgrade_1);

                            // MaxTowerUpgrade_8 needs all eight advanced types at level 3 among
                            // active towers at the same time; the scan is skipped once it is
                            // unlocked.
                            if (!Utils.playerData.HasAchievement(PlayerData.AchievementKey.MaxTowerUpgrade_8))//do check if any already completed
                            {
                                bool foundUpgradedFrostbolt = false;
                                bool foundUpgradedLongBolt = false;
                                bool foundUpgradedRapid = false;
                                bool foundUpgradedFireBomb = false;
                                bool foundUpgradedBranching = false;
                                bool foundUpgradedCharging = false;
                                bool foundUpgradedSplash = false;
                                bool foundUpgradedConcussion = false;

                                for (int i = 0; i < allTowers.Count; i++)
                                {
                                    if (allTowers[i].IsActive() && allTowers[i].Level == 3)
                                    {
                                        switch (allTowers[i].Type)
                                        {
                                            case Utils.TowerType.FrostBolt:
                                                foundUpgradedFrostbolt = true;
                                                break;
                                            case Utils.TowerType.LongBolt:
                                                foundUpgradedLongBolt = true;
                                                break;
                                            case Utils.TowerType.Rapid:
                                                foundUpgradedRapid = true;
                                                break;
                                            case Utils.TowerType.FireBomb:
                                                foundUpgradedFireBomb = true;
                                                break;
                                            case Utils.TowerType.Branching:
                                                foundUpgradedBranching = true;
                                                break;
                                            case Utils.TowerType.Charging:
                                                foundUpgradedCharging = true;
                                                break;
                                            case Utils.TowerType.Splash:
                                                foundUpgradedSplash = true;
                                                break;
                                            case Utils.TowerType.Concussion:
                                                foundUpgradedConcussion = true;
                                                break;
                                        }
                                    }
                                }

                                if (foundUpgradedFrostbolt && foundUpgradedLongBolt && foundUpgradedRapid && foundUpgradedFireBomb && foundUpgradedBranching && foundUpgradedCharging && foundUpgradedSplash && foundUpgradedConcussion)
                                {
                                    Utils.playerData.UnlockAchievement(PlayerData.AchievementKey.MaxTowerUpgrade_8);
                                }
                            }
                        }

                        GameUI.UpdateLabels();
                        DeselectAll();
                    }
                }
            }
        }

        /// <summary>
        /// Overload with no text; the arrow shows without its label.
        /// </summary>
        public void MoveTutorialArrow(Vector3 newPosition, float xOffset, float yOffset, bool keepZ)
        {
            MoveTutorialArrow(newPosition, xOffset, yOffset, keepZ, null);
        }

        /// <summary>
        /// Places the arrow at the target plus the offsets plus 20 on each axis: a tile at (100,
        /// -200) with offsets (20, 10) gives (140, -170). keepZ keeps the arrow's own depth. The
        /// bounce child is reset first so it bounces from the new spot.
        /// </summary>
        public void MoveTutorialArrow(Vector3 newPosition, float xOffset, float yOffset, bool keepZ, string textLocalizeKey)
        {
            TutorialArrow.transform.FindChild("ArrowSprite").GetComponent<BounceScript>().ResetPosition();
            TutorialArrow.transform.position = new Vector3(newPosition.x + xOffset + 20, newPosition.y + yOffset + 20, keepZ ? TutorialArrow.transform.position.z : newPosition.z);
            TutorialArrow.SetActive(true);

            if (textLocalizeKey == null)
            {
                TutorialArrowText.gameObject.SetActive(false);
            }
            else
            {
                TutorialArrowText.gameObject.SetActive(true);
                TutorialArrowText.SetTerm(textLocalizeKey);
                TutorialArrowTextOutline.SetTerm(textLocalizeKey);
            }
        }

        /// <summary>
        /// Recomputes each active tower's stacking percentage for its type; called after a tower is
        /// built, sold or destroyed.
        /// </summary>
        public void UpdateStackingBonuses()
        {
            for (int i = 0; i < allTowers.Count; i++)
            {
                if (allTowers[i].IsActive())
                {
                    allTowers[i].StackingBonusPercentage = Utils.gameState.GetStackingBonusPercentage(allTowers[i].Type);
                }
            }
        }

        /// <summary>
        /// The flags say what just changed, and only achievements that change could affect are
        /// checked.
        /// </summary>
        public void CheckBuildAchievements(bool towerBuilt, bool towerUpgraded, bool supportBuilt, bool powerAdded)
        {
            // SupportFullyUtilised needs a support with an active level-3 advanced tower on each
            // of its four sides.
            if (towerUpgraded || supportBuilt)
            {
                if (!Utils.playerData.HasAchievement(PlayerData.AchievementKey.SupportFullyUtilised))
                {
                    TowerScript ts = null;

                    for (int x = 0; x < groundTilesX; x++)
                    {
                        for (int y = 0; y < groundTilesY; y++)
                        {
                            if (GroundTiles[x, y] != null && GroundTiles[x, y].CurrentSupport != null)
                            {
                                //Support has been built, so check if it is surrounded by all fully upgraded towers

                                //north
                                ts = CheckTileHasTower(x, y + 1);

                                if (ts != null && ts.IsActive() && ts.Level == 3 && Utils.IsAdvancedTowerType(ts.Type))
                                {
                                    //east
                                    ts = CheckTileHasTower(x + 1, y);

                                    if (ts != null && ts.IsActive() && ts.Level == 3 && Utils.IsAdvancedTowerType(ts.Type))
                                    {
                                        //south
                                        ts = CheckTileHasTower(x, y - 1);

                                        if (ts != null && ts.IsActive() && ts.Level == 3 && Utils.IsAdvancedTowerType(ts.Type))
                                        {
                                            //west
                                            ts = CheckTileHasTower(x - 1, y);

                                            if (ts != null && ts.IsActive() && ts.Level == 3 && Utils.IsAdvancedTowerType(ts.Type))
                                            {
                                                Utils.playerData.UnlockAchievement(PlayerData.AchievementKey.SupportFullyUtilised);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // TowerFullySupported needs one active tower with every support type connected.
            if (towerBuilt || supportBuilt)
            {
                if (!Utils.playerData.HasAchievement(PlayerData.AchievementKey.TowerFullySupported))
                {
                    for (int i = 0; i < allTowers.Count; i++)
                    {
                        if (allTowers[i].IsActive() && allTowers[i].HasAllSupportTypesConnected())
                        {
                            Utils.playerData.UnlockAchievement(PlayerData.AchievementKey.TowerFullySupported);
                            break;
                        }
                    }
                }
            }

            // FullPotential needs one active level-3 advanced tower with a power crystal and every
            // support type connected.
            if (towerUpgraded || supportBuilt || powerAdded)
            {
                if (!Utils.playerData.HasAchievement(PlayerData.AchievementKey.FullPotential))
                {
                    for (int i = 0; i < allTowers.Count; i++)
                    {
                        if (allTowers[i].IsActive() && allTowers[i].Level == 3 && Utils.IsAdvancedTowerType(allTowers[i].Type) && allTowers[i].hasPowerCrystal && allTowers[i].HasAllSupportTypesConnected())
                        {
                            Utils.playerData.UnlockAchievement(PlayerData.AchievementKey.FullPotential);
                            break;
                        }
                    }
                }
            }
        }

        //Add a power orb
        public void AddPowerOrb(TowerScript tower, bool consumePowerOrb, bool playSoundEffect)
        {
            // With consumePowerOrb false, as for pickup orbs, the stock is neither checked nor
            // spent.
            if (!consumePowerOrb || Utils.gameState.PowerCrystals > 0)
            {
                // A stock orb is spent only when the tower accepts the crystal.
                if (tower.AddPowerCrystal())
                {
                    // A spent orb also clears the tile selection, ending this use of orb mode.
                    if (consumePowerOrb)
                    {
                        Utils.gameState.PowerCrystals--;
                        Utils.LogEvent("Power Orb", "Tower Type", tower.Type.ToString(), false, true);
                        DeselectTiles();
                    }

                    if (playSoundEffect)
                        PlaySoundEffect(GameAudioManager.GameSoundEffect.Upgrade);

                    Utils.gameState.ObjectPool.ShowLocalParticleEffect(ObjectPoolManager.EffectType.PowerCrystal, tower.GroundTile.transform.localPosition, -1);

                    CheckBuildAchievements(false, false, false, true);
                }
            }
        }

        /// <summary>
        /// Counts detonations for this run and unlocks TrapExplosion_12 from the twelfth onward.
        /// </summary>
        private void HandleMineDetonated(object sender, System.EventArgs e)
        {
            cameraShake.Shake(3f);

            Utils.gameState.MineDetonationCount++;
            if (Utils.gameState.MineDetonationCount >= 12)
            {
                Utils.playerData.UnlockAchievement(PlayerData.AchievementKey.TrapExplosion_12);
            }

            // The menu closes if it was showing the mine that just went off.
            if (buildMenu.SelectedTile != null && buildMenu.SelectedTile.CurrentMine != null && buildMenu.SelectedTile.CurrentMine == (MineScript)sender)
            {
                DeselectAll();
            }

            if (Utils.gameState.tutorial05_TrapSummary)
            {
                Utils.gameState.tutorial05_TrapSummary = false;
                TutorialScreens.ShowScreen(TutorialPopup.TutorialScreen.Level_05_TrapSummary, 1.0f);
            }

            MineScript ms = (MineScript)sender;
            // The spent mine stays on its tile as CurrentMine, which stops BuyMine from placing
            // another there; it moves under the inactive parent with local z 0.
            ms.gameObject.transform.parent = MineParentInactiveTransform;
            ms.gameObject.transform.localPosition = new Vector3(ms.gameObject.transform.localPosition.x, ms.gameObject.transform.localPosition.y, 0);
        }

        /// <summary>
        /// Skips the sound when no audio manager exists.
        /// </summary>
        private void PlaySoundEffect(GameAudioManager.GameSoundEffect soundEffect)
        {
            if (Utils.gameAudioManager != null)
                Utils.gameAudioManager.PlayGameSound(soundEffect);
        }

        /// <summary>
        /// Sells whatever is on the build menu's tile, checking tower, then support, then mine.
        /// </summary>
        public void SellTower()
        {
            if (buildMenu.IsActive() && buildMenu.SelectedTile != null)
            {
                // With two-tap, the first tap shows the sell info only.
                if (Utils.playerData.TwoTapBuildMenu && !buildMenu.ShowingSellInfo())
                {
                    buildMenu.ShowSellInfo();
                }
                else
                {
                    if (buildMenu.SelectedTile.CurrentTower != null)
                    {
                        Utils.LogEvent("Game - " + (Utils.gameState.SurvivalMode ? "Survival" : "Campaign") + " Actions", "Tower Sold", buildMenu.SelectedTile.CurrentTower.Type.ToString() + ": L" + buildMenu.SelectedTile.CurrentTower.Level.ToString(), false, true);

                        Utils.gameState.ObjectPool.ShowLocalParticleEffect(ObjectPoolManager.EffectType.Dig_Dust, buildMenu.SelectedTile.transform.localPosition, 0);
                        Utils.gameState.ObjectPool.GetAvailableTextEffect().Show(TextEffectScript.EffectType.Gold, buildMenu.GetTowerSellPrice(), TextEffectParentTransform, buildMenu.SelectedTile.CurrentTower.transform.localPosition);
                        PlaySoundEffect(GameAudioManager.GameSoundEffect.Sell);
                        // Bridges are updated while CurrentTower is still set.
                        UpdateBridges(buildMenu.SelectedTile, false);

                        // The tower's type and sell price go to gameState.SellTower.
                        Utils.gameState.SellTower(buildMenu.SelectedTile.CurrentTower.Type, buildMenu.GetTowerSellPrice());

                        GameObject tempObject = buildMenu.SelectedTile.CurrentTower.gameObject;
                        allTowers.Remove(buildMenu.SelectedTile.CurrentTower);
                        buildMenu.SelectedTile.ClearCurrentBuilding();
                        // DeselectAll runs before Destroy so the menu lets go of the tile first.
                        DeselectAll();
                        Destroy(tempObject);
                        SetDigableTiles();
                        GameUI.UpdateLabels();
                        UpdateStackingBonuses();
                    }
                    else if (buildMenu.SelectedTile.CurrentSupport != null)
                    {
                        Utils.LogEvent("Game - " + (Utils.gameState.SurvivalMode ? "Survival" : "Campaign") + " Actions", "Support Sold", buildMenu.SelectedTile.CurrentSupport.Type.ToString(), false, true);

                        Utils.gameState.ObjectPool.ShowLocalParticleEffect(ObjectPoolManager.EffectType.Dig_Dust, buildMenu.SelectedTile.transform.localPosition, 0);
                        Utils.gameState.ObjectPool.GetAvailableTextEffect().Show(TextEffectScript.EffectType.Crystal, buildMenu.GetTowerSellPrice(), TextEffectParentTransform, buildMenu.SelectedTile.CurrentSupport.transform.localPosition);
                        PlaySoundEffect(GameAudioManager.GameSoundEffect.Sell);
                        // Removing a support takes its bonus back from each neighbouring tower.
                        UpdateBridges(buildMenu.SelectedTile, false);

                        Utils.gameState.SellSupportTower(buildMenu.SelectedTile.CurrentSupport.Type, buildMenu.GetSupportSellPrice());

                        GameObject tempObject = buildMenu.SelectedTile.CurrentSupport.gameObject;
                        allSupport.Remove(buildMenu.SelectedTile.CurrentSupport);
                        buildMenu.SelectedTile.ClearCurrentBuilding();
                        DeselectAll();
                        Destroy(tempObject);
                        SetDigableTiles();
                        GameUI.UpdateLabels();
                    }
                    else if (buildMenu.SelectedTile.CurrentMine != null)
                    {
                        Utils.LogEvent("Game - " + (Utils.gameState.SurvivalMode ? "Survival" : "Campaign") + " Actions", "Mine Sold", buildMenu.SelectedTile.CurrentMine.CurrentType.ToString(), false, true);

                        Utils.gameState.ObjectPool.ShowLocalParticleEffect(ObjectPoolManager.EffectType.Dig_Dust, buildMenu.SelectedTile.transform.localPosition, 0);
                        Utils.gameState.ObjectPool.GetAvailableTextEffect().Show(TextEffectScript.EffectType.Crystal, buildMenu.GetTowerSellPrice(), TextEffectParentTransform, buildMenu.SelectedTile.CurrentMine.transform.localPosition);
                        PlaySoundEffect(GameAudioManager.GameSoundEffect.Sell);

                        //Refund half-crystal
                        UpdateCrystal(buildMenu.GetTowerSellPrice(), false);

                        GameObject tempObject = buildMenu.SelectedTile.CurrentMine.gameObject;
                        // Clearing CurrentMine frees the tile for a new mine.
                        buildMenu.SelectedTile.CurrentMine = null;
                        DeselectAll();
                        Destroy(tempObject);
                        GameUI.UpdateLabels();
                    }
                }
            }
        }

        /// <summary>
        /// Resizes the bridge on each active neighbour support to match whether the upgraded tower
        /// is now advanced. The support above (Y - 1) changes its south bridge, the one to the east
        /// its west bridge, and so on.
        /// </summary>
        private void UpdateBridgesAfterUpgrade(GroundTileScript gts)
        {
            //Update bridges asap 
            int x = gts.X;
            int y = gts.Y;

            if (gts.CurrentTower != null)
            {
                //Check tower has support bridge attached and update bridgesize
                SupportScript ss = CheckTileHasSupport(x, y - 1);
                if (ss != null)
                {
                    ss.UpdateSouthBridgeSize(Utils.IsAdvancedTowerType(gts.CurrentTower.Type));
                }

                ss = CheckTileHasSupport(x + 1, y);
                if (ss != null)
                {
                    ss.UpdateWestBridgeSize(Utils.IsAdvancedTowerType(gts.CurrentTower.Type));
                }

                ss = CheckTileHasSupport(x, y + 1);
                if (ss != null)
                {
                    ss.UpdateNorthBridgeSize(Utils.IsAdvancedTowerType(gts.CurrentTower.Type));
                }

                ss = CheckTileHasSupport(x - 1, y);
                if (ss != null)
                {
                    ss.UpdateEastBridgeSize(Utils.IsAdvancedTowerType(gts.CurrentTower.Type));
                }
            }
        }

        /// <summary>
        /// true links and false unlinks. For a tower tile, each neighbour support gives the tower
        /// its bonus and shows the bridge facing it; on removal only the support's bridge is
        /// cleared. For a support tile, each neighbour tower gains or loses this support's bonus.
        /// It must run while the tile's CurrentTower or CurrentSupport is still set.
        /// </summary>
        private void UpdateBridges(GroundTileScript gts, bool towerActivating)
        {
            //Update bridges asap 
            int x = gts.X;
            int y = gts.Y;

            if (gts.CurrentTower != null)
            {
                //Check tower has support bridge attached and update bridgesize
                SupportScript ss = CheckTileHasSupport(x, y - 1);
                if (ss != null)
                {
                    if (towerActivating)
                    {
                        gts.CurrentTower.SetSupportBonus(ss.Type);
                        ss.SetSouthAttached(true, Utils.IsAdvancedTowerType(gts.CurrentTower.Type));
                    }
                    else
                    {
                        ss.SetSouthAttached(false, false);
                    }
                }

                ss = CheckTileHasSupport(x + 1, y);
                if (ss != null)
                {
                    if (towerActivating)
                    {
                        gts.CurrentTower.SetSupportBonus(ss.Type);
                        ss.SetWestAttached(true, Utils.IsAdvancedTowerType(gts.CurrentTower.Type));
                    }
                    else
                    {
                        ss.SetWestAttached(false, false);
                    }
                }

                ss = CheckTileHasSupport(x, y + 1);
                if (ss != null)
                {
                    if (towerActivating)
                    {
                        gts.CurrentTower.SetSupportBonus(ss.Type);
                        ss.SetNorthAttached(true, Utils.IsAdvancedTowerType(gts.CurrentTower.Type));
                    }
                    else
                    {
                        ss.SetNorthAttached(false, false);
                    }
                }

                ss = CheckTileHasSupport(x - 1, y);
                if (ss != null)
                {
                    if (towerActivating)
                    {
                        gts.CurrentTower.SetSupportBonus(ss.Type);
                        ss.SetEastAttached(true, Utils.IsAdvancedTowerType(gts.CurrentTower.Type));
                    }
                    else
                    {
                        ss.SetEastAttached(false, false);
                    }
                }
            }
            else if (gts.CurrentSupport != null)
            {
                //Check surrounding tiles have towers
                TowerScript ts = CheckTileHasTower(x, y - 1);
                if (ts != null)
                {
                    if (towerActivating)
                    {
                        ts.SetSupportBonus(gts.CurrentSupport.Type);
                        gts.CurrentSupport.SetNorthAttached(true, Utils.IsAdvancedTowerType(ts.Type));
                    }
                    else
                    {
                        // Removal takes the bonus back from the tower but leaves this support's
                        // own bridge flags unchanged.
                        ts.RemoveSupportBonus(gts.CurrentSupport.Type);
                    }
                }

                ts = CheckTileHasTower(x + 1, y);
                if (ts != null)
                {
                    if (towerActivating)
                    {
                        ts.SetSupportBonus(gts.CurrentSupport.Type);
                        gts.CurrentSupport.SetEastAttached(true, Utils.IsAdvancedTowerType(ts.Type));
                    }
                    else
                    {
                        ts.RemoveSupportBonus(gts.CurrentSupport.Type);
                    }
                }

                ts = CheckTileHasTower(x, y + 1);
                if (ts != null)
                {
                    if (towerActivating)
                    {
                        ts.SetSupportBonus(gts.CurrentSupport.Type);
                        gts.CurrentSupport.SetSouthAttached(true, Utils.IsAdvancedTowerType(ts.Type));
                    }
                    else
                    {
                        ts.RemoveSupportBonus(gts.CurrentSupport.Type);
                    }
                }

                ts = CheckTileHasTower(x - 1, y);
                if (ts != null)
                {
                    if (towerActivating)
                    {
                        ts.SetSupportBonus(gts.CurrentSupport.Type);
                        gts.CurrentSupport.SetWestAttached(true, Utils.IsAdvancedTowerType(ts.Type));
                    }
                    else
                    {
                        ts.RemoveSupportBonus(gts.CurrentSupport.Type);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the tile's tower only when the coordinates are on the grid and the tower is
        /// active.
        /// </summary>
        TowerScript CheckTileHasTower(int x, int y)
        {
            if (x >= 0 && x < groundTilesX &&
                y >= 0 && y < groundTilesY &&
                GroundTiles[x, y] != null &&
                GroundTiles[x, y].CurrentTower != null &&
                GroundTiles[x, y].CurrentTower.IsActive())
            {
                return GroundTiles[x, y].CurrentTower;
            }

            return null;
        }

        /// <summary>
        /// Returns the tile's support only when the coordinates are on the grid and the support is
        /// active.
        /// </summary>
        SupportScript CheckTileHasSupport(int x, int y)
        {
            if (x >= 0 && x < groundTilesX &&
                y >= 0 && y < groundTilesY &&
                GroundTiles[x, y] != null &&
                GroundTiles[x, y].CurrentSupport != null &&
                GroundTiles[x, y].CurrentSupport.IsActive())
            {
                return GroundTiles[x, y].CurrentSupport;
            }

            return null;
        }

        bool CheckTileHasSupportType(Utils.SupportType checkType, int x, int y)
        {
            SupportScript ss = CheckTileHasSupport(x, y + 1);
            if (ss != null && ss.Type == checkType)
                return true;

            ss = CheckTileHasSupport(x, y - 1);
            if (ss != null && ss.Type == checkType)
                return true;

            ss = CheckTileHasSupport(x + 1, y);
            if (ss != null && ss.Type == checkType)
                return true;

            ss = CheckTileHasSupport(x - 1, y);
            if (ss != null && ss.Type == checkType)
                return true;

            return false;
        }

        /// <summary>
        /// Gives None when the tile has no active support, including off-grid tiles.
        /// </summary>
        Utils.SupportType GetTileSupportType(int x, int y)
        {
            SupportScript ss = CheckTileHasSupport(x, y);
            return ss != null ? ss.Type : Utils.SupportType.None;
        }

        /// <summary>
        /// Two phases fall at 0.25 per second of game time and wrap from 0 back to 1, so one cycle
        /// takes 4 s at SpeedModifier 1. Each phase gives a y between supportBeamEndY and
        /// supportBeamStartY through Mathfx.Lerp, and every support gets both positions.
        /// </summary>
        private void UpdateSupportBeams()
        {
            if (Utils.gameState.Paused)
                return;

            supportBeamCounter1 -= Time.deltaTime * 0.25f * Utils.gameState.SpeedModifier;
            supportBeamCounter2 -= Time.deltaTime * 0.25f * Utils.gameState.SpeedModifier;

            // A phase that reaches 0 restarts at 1.
            if (supportBeamCounter1 <= 0)
                supportBeamCounter1 = 1f;

            if (supportBeamCounter2 <= 0)
                supportBeamCounter2 = 1f;

            supportBeamPosition1.y = Mathfx.Lerp(supportBeamEndY, supportBeamStartY, supportBeamCounter1);
            supportBeamPosition2.y = Mathfx.Lerp(supportBeamEndY, supportBeamStartY, supportBeamCounter2);

            for (int i = allSupport.Count - 1; i >= 0; i--)
            {
                allSupport[i].UpdateBeamPulse(supportBeamPosition1, supportBeamPosition2);
            }
        }

        /// <summary>
        /// Digs from ActiveEndTile by the given offset. Callers pass only a direction the spawn
        /// point marks Diggable, which keeps the grid index in range. Tutorial hooks for levels 2
        /// and 5 run first; then the boss row and normal tiles take different paths.
        /// </summary>
        public void DigTile(int xAdjustment, int yAdjustment)
        {
            if (ActiveEndTile != null)
            {
                int toDigX = ActiveEndTile.X + xAdjustment;
                int toDigY = ActiveEndTile.Y + yAdjustment;

                if (Utils.gameState.LevelDefinition.LevelNumber == 2)
                {
                    if (toDigY == 5)
                    {
                        // On an unstarred level 2, digging into row 5 shows the speed tip once,
                        // and only when speed mode is off.
                        if (Utils.playerSave.LevelData[2].Stars == 0 && Utils.gameState.tutorial02_ShowGameSpeed)
                        {
                            Utils.gameState.tutorial02_ShowGameSpeed = false;

                            if (!Utils.gameState.speedMode)
                                TutorialScreens.ShowScreen(TutorialPopup.TutorialScreen.Level_02_GameSpeed);
                        }
                    }
                }
                else if (Utils.gameState.LevelDefinition.LevelNumber == 5)
                {
                    // On an unstarred level 5, digging south into rows 10, 11 and 12 grants the
                    // free missile, freeze and fireball; the fireball waits 25 s divided by the
                    // speed modifier.
                    if (Utils.playerSave.LevelData[5].Stars == 0 && yAdjustment > 0)
                    {
                        if (toDigY == 10)
                        {
                            StartCoroutine(ShowFreeItemTutorial(TutorialPopup.TutorialScreen.Level_05_FreeMissile, 2.1f, false, 1));
                        }
                        else if (toDigY == 11)
                        {
                            StartCoroutine(ShowFreeItemTutorial(TutorialPopup.TutorialScreen.Level_05_FreeFreeze, 2.1f, false, 2));
                        }
                        else if (toDigY == 12)
                        {
                            StartCoroutine(ShowFreeItemTutorial(TutorialPopup.TutorialScreen.Level_05_FreeFireball, 25.0f, true, 3));
                        }
                    }
                }

                // Only the row above the boss row can reach here, since only there does
                // SetDigableTiles open the boss dig.
                if (toDigY == bossTile.Y)
                {
                    //boss tile
                    bossTile.SetDug(true, ActiveEndTile.X, ActiveEndTile.Position.x);
                    // Records the boss dig in gameState.
                    Utils.gameState.BossTileDug = true;

                    // Ends in columns 0 to 2 sit at x of -2, -1 or 0 tile widths, all below 2, so
                    // SpawnOppositeSide is set unless the dig came from column 3 or 4.
                    if (ActiveEndTile.Position.x < 2f)
                        Utils.gameState.SpawnOppositeSide = true;

                    PlaySoundEffect(GameAudioManager.GameSoundEffect.Dig_Ice);
                    Utils.gameState.ObjectPool.ShowLocalParticleEffect(ObjectPoolManager.EffectType.Dig_Dirt, ActiveEndTile.transform.localPosition + new Vector3(0, -50f, 0), 0);
                    Utils.gameState.ObjectPool.ShowLocalParticleEffect(ObjectPoolManager.EffectType.Dig_Dust, ActiveEndTile.transform.localPosition + new Vector3(0, -50f, 0), -0.1f);
                    // Must come before CreateBossPath, because SetActiveEndTile(null) moves the
                    // spawn point 10 units below the boss tile and the boss path starts there.
                    SetActiveEndTile(null, true);

                    Utils.gameState.CreateBossPath(spawnPoint.transform.localPosition);
                    if ((int)Utils.ActiveLevelNumber == 15 || (int)Utils.ActiveLevelNumber == 30 || (int)Utils.ActiveLevelNumber == 45 || (int)Utils.ActiveLevelNumber == 60)
                    {
                        Utils.gameAudioManager.PlayMusic(GameAudioManager.MusicTrack.FinalWave);
                    }
                    else
                    {
                        Utils.gameAudioManager.PlayMusic(GameAudioManager.MusicTrack.FinalWave);
                    }

                    if ((int)Utils.ActiveLevelNumber == 1)
                    {
                        // On an unstarred level 1 without speed mode, the speed tip follows 5 s
                        // after the boss dig.
                        if (!Utils.gameState.speedMode && Utils.playerSave.LevelData[(int)Utils.ActiveLevelNumber].Stars == 0)
                        {
                            StartCoroutine(ShowDelayedTutorial(TutorialPopup.TutorialScreen.Level_01_SpeedMode, 5f));
                        }
                    }
                }
                else
                {
                    GroundTileScript gts = GroundTiles[toDigX, toDigY];

                    // Resources are collected from the tile before it becomes the new end tile.
                    CollectResources(gts);

                    Utils.gameState.ObjectPool.ShowLocalParticleEffect(gts.IsRelicOrTunnelTileType() ? ObjectPoolManager.EffectType.Dig_Tunnel : ObjectPoolManager.EffectType.Dig_Dirt, gts.transform.localPosition, 0);
                    Utils.gameState.ObjectPool.ShowLocalParticleEffect(ObjectPoolManager.EffectType.Dig_Dust, gts.transform.localPosition, -0.1f);
                    bool proceedToEnemies = SetActiveEndTile(gts, true);

                    // A dig that starts a wave plays the portal sound; otherwise the dig sound
                    // depends on the tile type.
                    if (proceedToEnemies)
                    {
                        Utils.gameAudioManager.PlayGameSound(GameAudioManager.GameSoundEffect.Dig_Ice);
                    }
                    else
                    {
                        PlaySoundEffect(gts.IsRelicOrTunnelTileType() ? GameAudioManager.GameSoundEffect.Dig_Tunnel : GameAudioManager.GameSoundEffect.Dig);
                    }
                }
            }
        }

        /// <summary>
        /// The amount is a double because kill gold includes multipliers. wasMined also adds it to
        /// the player's lifetime mined total.
        /// </summary>
        private void UpdateGold(double amount, bool wasMined)
        {
            Utils.gameState.Gold += amount;
            UpdateResourceUIElements();

            if (wasMined)
                Utils.playerData.AddTotalGoldMined(amount);
        }

        /// <summary>
        /// Adds crystal for this run and refreshes the labels and menu affordability; wasMined also
        /// adds it to the lifetime total.
        /// </summary>
        private void UpdateCrystal(int amount, bool wasMined)
        {
            Utils.gameState.Crystal += amount;
            UpdateResourceUIElements();

            if (wasMined)
                Utils.playerData.AddTotalCrystalMined(amount);
        }

        /// <summary>
        /// Marks relic slot 1 to 4, counts it, and raises one enemy modifier by relic type: count,
        /// health, speed or gold. It queues the matching banner, shows the relic tutorial the first
        /// time ever, and returns the localisation key that labels the pickup text.
        /// </summary>
        private string UpdateRelics(Utils.TileType type, Utils.RelicType relicType, int relicNumber)
        {
            if (relicNumber == 1)
                Utils.gameState.Relic1 = true;
            else if (relicNumber == 2)
                Utils.gameState.Relic2 = true;
            else if (relicNumber == 3)
                Utils.gameState.Relic3 = true;
            else if (relicNumber == 4)
                Utils.gameState.Relic4 = true;

            //update state tracker
            Utils.gameState.Relics++;

            string relicLocalisationKey = string.Empty;

            //difficulty modifier
            switch (relicType)
            {
                case Utils.RelicType.Number:
                    Utils.gameState.skullEnemyCountBonus += 1;
                    relicLocalisationKey = "Label/Relic_Enemies";
                    break;

                case Utils.RelicType.Health:
                    Utils.gameState.skullEnemyHPBonus += 1;
                    relicLocalisationKey = "Label/Relic_Health";
                    break;

                case Utils.RelicType.Speed:
                    Utils.gameState.skullEnemySpeedBonus += 1;
                    relicLocalisationKey = "Label/Relic_Speed";
                    break;

                case Utils.RelicType.Gold:
                    Utils.gameState.skullEnemyGoldBonus += 1;
                    relicLocalisationKey = "Label/Relic_Gold";
                    break;
            }

            // The relic banner is queued; SetActiveEndTile plays it if no wave banner plays.
            ActionShield_Relic.SetupReadyForPlay(relicLocalisationKey, true);

            UpdateResourceUIElements();

            if (!Utils.playerSave.SeenRelic)
            {
                Utils.playerSave.SeenRelic = true;
                TutorialScreens.ShowScreen(TutorialPopup.TutorialScreen.Level_01A_Relic);
            }

            return relicLocalisationKey;
        }

        /// <summary>
        /// Diamonds count for the run and go straight into the player's total, and item
        /// affordability is refreshed since items cost diamonds.
        /// </summary>
        private void UpdateDiamonds(int amount, bool wasMined)
        {
            Utils.gameState.DiamondsMined += amount;
            Utils.AddDiamonds(amount, false);
            ItemBar.UpdateAffordability();

            if (wasMined)
                Utils.playerData.AddTotalDiamondsMined(amount);
        }

        /// <summary>
        /// Adds orbs for the run. Mined orbs with PowerOrbXPBonus also give every active tower 200
        /// XP. Orbs from the treasure item pass wasMined false and give no XP.
        /// </summary>
        private void UpdatePowerCrystals(int amount, bool wasMined)
        {
            Utils.gameState.PowerCrystals += amount;

            if (wasMined)
            {
                Utils.playerData.AddTotalPowerCrystalMined(amount);

                if (Utils.playerSave.PowerOrbXPBonus)
                {
                    for (int i = 0; i < allTowers.Count; i++)
                    {
                        if (allTowers[i].IsActive())
                        {
                            allTowers[i].GiveBonusXP(200);
                            Utils.gameState.ObjectPool.GetAvailableTextEffect().Show(TextEffectScript.EffectType.Text, 0, 0, "+200 XP", TextEffectParentTransform, allTowers[i].GroundTile.Position);
                        }
                    }

                    // An open upgrade menu is re-shown for the same tile after the XP change.
                    if (buildMenu.IsActive() && buildMenu.SelectedTile != null && buildMenu.SelectedTile.CurrentTower != null)
                    {
                        buildMenu.Show(buildMenu.SelectedTile, BuildMenu.MenuType.Upgrades);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the labels, and the build menu's affordability when the menu is open.
        /// </summary>
        private void UpdateResourceUIElements()
        {
            GameUI.UpdateLabels();

            if (buildMenu.IsActive())
            {
                buildMenu.UpdateAffordability();
            }
        }

        /// <summary>
        /// Turns the dug tile's type into rewards, each kind showing its own first-time tutorial
        /// once.
        /// </summary>
        private void CollectResources(GroundTileScript gts)
        {
            if (gts.TileType == Utils.TileType.Gold || gts.TileType == Utils.TileType.GoldSmall)
            {
                // Gold is 100 for a large tile or 50 for a small one, plus the save's extra share
                // of that amount.
                int amount = gts.TileType == Utils.TileType.Gold ? 100 : 50;
                amount = amount + Utils.playerSave.GetExtraGoldMined(amount);

                UpdateGold(amount, true);

                //Check for Crystal Scavenger bonus
                if (Utils.playerSave.CrystalScavenger)
                {
                    // Crystal Scavenger adds 10 or 5 crystal with gold, shown as one combined
                    // effect.
                    int crystalAmount = gts.TileType == Utils.TileType.Gold ? 10 : 5;
                    UpdateCrystal(crystalAmount, true);
                    Utils.gameState.ObjectPool.GetAvailableTextEffect().Show(TextEffectScript.EffectType.GoldAndCrystal, amount, crystalAmount, TextEffectParentTransform, gts.Position);
                }
                else
                {
                    Utils.gameState.ObjectPool.GetAvailableTextEffect().Show(TextEffectScript.EffectType.Gold, amount, TextEffectParentTransform, gts.Position);
                }

                if (!Utils.playerSave.SeenGold)
                {
                    Utils.playerSave.SeenGold = true;
                    TutorialScreens.ShowScreen(TutorialPopup.TutorialScreen.Level_01_Gold);
                }
            }
            else if (gts.TileType == Utils.TileType.Crystal || gts.TileType == Utils.TileType.CrystalSmall)
            {
                // Crystal is 100 or 50, plus the save's extra share.
                int amount = gts.TileType == Utils.TileType.Crystal ? 100 : 50;
                amount = amount + Utils.playerSave.GetExtraCrystalMined(amount);

                UpdateCrystal(amount, true);
                Utils.gameState.ObjectPool.GetAvailableTextEffect().Show(TextEffectScript.EffectType.Crystal, amount, TextEffectParentTransform, gts.Position);

                if (!Utils.playerSave.SeenCrystal)
                {
                    Utils.playerSave.SeenCrystal = true;
                    TutorialScreens.ShowScreen(TutorialPopup.TutorialScreen.Level_03_Crystal);
                }
            }
            else if (gts.TileType == Utils.TileType.Power)
            {
                // A power tile gives one orb, which counts as mined.
                UpdatePowerCrystals(1, true);
                Utils.gameState.ObjectPool.GetAvailableTextEffect().Show(TextEffectScript.EffectType.PowerCyrstal1, 1, TextEffectParentTransform, gts.Position);

                if (!Utils.playerSave.SeenPower)
                {
                    Utils.playerSave.SeenPower = true;
                    TutorialScreens.ShowScreen(TutorialPopup.TutorialScreen.Level_04_Power);
                }
            }
            else if (gts.TileType == Utils.TileType.Diamond || gts.TileType == Utils.TileType.DiamondSmall)
            {
                // Uses the level number, or 60 in survival, to set the range: level 20 gives
                // random.Next(55, 66) and survival random.Next(65, 86).
                int diamonds = (Utils.gameState.LevelDefinition.LevelNumber > 0 ? Utils.gameState.LevelDefinition.LevelNumber : 60);
                diamonds = Utils.gameState.random.Next(50 + diamonds / 4, 56 + diamonds / 2);

                // A small diamond tile halves the amount with integer division, so 61 becomes 30.
                if (gts.TileType == Utils.TileType.DiamondSmall)
                    diamonds /= 2;

                // With the jeweller the player receives double and the text uses the x2 effect
                // with the base amount.
                if (!(bool)Utils.HasJeweller)
                {
                    Utils.gameState.ObjectPool.GetAvailableTextEffect().Show(TextEffectScript.EffectType.Diamonds, diamonds, TextEffectParentTransform, gts.Position);
                    UpdateDiamonds(diamonds, true);
                }
                else
                {
                    //Jewellers work
                    Utils.gameState.ObjectPool.GetAvailableTextEffect().Show(TextEffectScript.EffectType.Diamondsx2, diamonds, TextEffectParentTransform, gts.Position);
                    UpdateDiamonds(diamonds * 2, true);
                }

                if (!Utils.playerSave.SeenDiamond)
                {
                    Utils.playerSave.SeenDiamond = true;
                    TutorialScreens.ShowScreen(TutorialPopup.TutorialScreen.Level_05_Diamond);
                    ItemBar.UnlockItems();
                }
            }
            else if (gts.TileType == Utils.TileType.Map)
            {
                // The map sets MapCollected and shows its effect; the tutorial plays only the
                // first time.
                Utils.gameState.MapCollected = true;
                Utils.gameState.ObjectPool.GetAvailableTextEffect().Show(TextEffectScript.EffectType.Map, 1, TextEffectParentTransform, gts.Position);
                GameUI.ShowMapEffect();
                GameUI.UpdateLabels();

                if (!Utils.playerSave.SeenMap)
                {
                    Utils.playerSave.SeenMap = true;
                    TutorialScreens.ShowScreen(TutorialPopup.TutorialScreen.Level_01_Map);
                }
            }
            else if (gts.TileType == Utils.TileType.Relic)
            {
                // A relic's key from UpdateRelics labels its pickup text, which also shows the
                // relic number out of RelicCount.
                string relicLocalisationKey = UpdateRelics(gts.TileType, gts.RelicType, gts.RelicNumber);
                Utils.gameState.ObjectPool.GetAvailableTextEffect().Show(TextEffectScript.EffectType.Relic, gts.RelicNumber, Utils.gameState.RelicCount, relicLocalisationKey, TextEffectParentTransform, gts.Position);

                GameUI.ShowRelicEffect();
            }
        }

        /// <summary>
        /// Works only while no end state is set, so end screens cannot be paused over. It sets
        /// Paused and timeScale 0 together, and Unpause reverses each step.
        /// </summary>
        private void Pause()
        {
            if (Utils.gameState.EndState == GameState.EndGameState.NoEnd)
            {
                if (!Utils.gameState.Paused)
                {
                    // The system sleep timeout returns while paused, and the music is filtered
                    // rather than stopped.
                    Screen.sleepTimeout = SleepTimeout.SystemSetting;
                    Utils.gameAudioManager.EnabledMusicLowPassFilter(true);
                    Utils.gameAudioManager.PauseEnvironmentEffects();
                    Utils.gameState.Paused = true;
                    Time.timeScale = 0f;
                    PauseScreen.Show(true);
                    GameUI.UpdatePauseButtonSprite();
                }
            }
        }

        /// <summary>
        /// A no-op unless gameState is paused.
        /// </summary>
        private void Unpause()
        {
            if (Utils.gameState.Paused)
            {
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                Utils.gameAudioManager.EnabledMusicLowPassFilter(false);
                Utils.gameAudioManager.UnpauseEnvironmentEffects();
                Utils.gameState.Paused = false;
                Time.timeScale = 1f;
                PauseScreen.Hide(true);
                GameUI.UpdatePauseButtonSprite();
            }
        }

        /// <summary>
        /// Closing some popups advances a scripted tutorial instead: the level 1 startup begins dig
        /// help, the towers popup starts the ice tower step, level 2 and 8 startups chain to their
        /// next screen, the level 1 gold popup leads to the afford-tower step, and level 3 and 5
        /// startups start their build steps with a camera scroll.
        /// </summary>
        private void CloseTutorialScreen()
        {
            if (TutorialScreens.CurrentTutorialScreen == TutorialPopup.TutorialScreen.Level_01_Startup)
            {
                Utils.gameState.tutorial01_ShowDigHelp = true;
                SetDigableTiles();
                spawnPoint.ShowDigMode();
                TutorialScreens.ShowScreen(TutorialPopup.TutorialScreen.Level_01_Digging);
            }
            else if (TutorialScreens.CurrentTutorialScreen == TutorialPopup.TutorialScreen.Level_01_Towers)
            {
                Utils.gameState.tutorial01_BuildIceTower = true;
                TutorialScreens.ShowScreen(TutorialPopup.TutorialScreen.Level_01_IceTower);
                MoveTutorialArrow(GroundTiles[2, 2].transform.position, 20, 10, true);
                cameraScrollScript.ForcedAutoScroll(cameraScrollScript.transform.position.y, -300, 0.75f);
            }
            else if (TutorialScreens.CurrentTutorialScreen == TutorialPopup.TutorialScreen.Level_02_Startup1)
            {
                TutorialScreens.Close();
                TutorialScreens.ShowScreen(TutorialPopup.TutorialScreen.Level_02_Startup2);
            }
            else if (TutorialScreens.CurrentTutorialScreen == TutorialPopup.TutorialScreen.Level_01_Gold)
            {
                if (Utils.gameState.LevelDefinition.LevelNumber == 1)
                {
                    Utils.gameState.tutorial01_AffordTower = true;
                    TutorialScreens.ShowScreen(TutorialPopup.TutorialScreen.Level_01_AffordTower);
                }
                else
                {
                    TutorialScreens.Close();
                }
            }
            else if (TutorialScreens.CurrentTutorialScreen == TutorialPopup.TutorialScreen.Level_03_Startup)
            {
                Utils.gameState.tutorial03_BuildIce = true;
                TutorialScreens.ShowScreen(TutorialPopup.TutorialScreen.Level_03_BuildIce);
                MoveTutorialArrow(GroundTiles[3, 2].transform.position, 20, 10, true);
                cameraScrollScript.ForcedAutoScroll(0, -300, 0.75f);
            }
            else if (TutorialScreens.CurrentTutorialScreen == TutorialPopup.TutorialScreen.Level_05_Startup)
            {
                Utils.gameState.tutorial05_BuildTrap = true;
                TutorialScreens.ShowScreen(TutorialPopup.TutorialScreen.Level_05_BuildTrap);
                MoveTutorialArrow(GroundTiles[2, 1].transform.position, 20, 10, true);
                cameraScrollScript.ForcedAutoScroll(0, -100, 0.75f);
            }
            else if (TutorialScreens.CurrentTutorialScreen == TutorialPopup.TutorialScreen.Level_08_Startup)
            {
                TutorialScreens.Close();
                TutorialScreens.ShowScreen(TutorialPopup.TutorialScreen.Level_08_Armored);
            }
            else
            {
                TutorialScreens.Close();
            }
        }

        private void HandleSpawnPointPortalClosed(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Only acts when the item bar allows the fireball; the missile launches from the castle
        /// tile GroundTiles[2, 0].
        /// </summary>
        private void UseItem_Fireball()
        {
            if (ItemBar.UseItem_Fireball())
            {
                cameraShake.Shake(2.0f);
                MissileScript ms = GameObject.Instantiate(Prefab_Missile).GetComponent<MissileScript>();
                ms.Activate(Utils.MissileType.Fireball, MissileParentTransform, GroundTiles[2, 0].transform.localPosition, EffectsParentTransform);
                UpdateResourceUIElements();
            }
        }

        /// <summary>
        /// A successful freeze stops every enemy and fades the frost overlay from opaque to clear
        /// over 10.
        /// </summary>
        private void UseItem_Freeze()
        {
            if (ItemBar.UseItem_Freeze())
            {
                Utils.gameAudioManager.PlayGameSound(GameAudioManager.GameSoundEffect.Item_Freeze);
                ItemBar.UpdateAffordability();
                cameraShake.Shake(2.0f);
                FlashSprite.Activate();
                FreezeBackground.Fade(new Color(1f, 1f, 1f, 1f), new Color(1f, 1f, 1f, 0f), 10f, true);
                Utils.gameState.FreezeAllEnemies();
            }
        }

        /// <summary>
        /// A damage missile launched from the castle tile, the same as the Hills gate response.
        /// </summary>
        private void UseItem_Missile()
        {
            if (ItemBar.UseItem_Missile())
            {
                MissileScript ms = GameObject.Instantiate(Prefab_Missile).GetComponent<MissileScript>();
                ms.Activate(Utils.MissileType.Damage, MissileParentTransform, GroundTiles[2, 0].transform.localPosition, EffectsParentTransform);
                ItemBar.UpdateAffordability();
            }
        }

        /// <summary>
        /// Restores castle stones, scrolls up to the castle and refreshes the repair and
        /// affordability state.
        /// </summary>
        private void UseItem_Repair()
        {
            if (ItemBar.UseItem_Repair())
            {
                // Adds 3 stones capped at TowersRemainingMax: 8 of 10 becomes 10, and 5 of 10
                // becomes 8.
                Utils.gameState.TowersRemaining = Utils.gameState.TowersRemaining + 3 > Utils.gameState.TowersRemainingMax ? Utils.gameState.TowersRemainingMax : Utils.gameState.TowersRemaining + 3;
                castleScript.UpdateTowersRemaining(true);
                PlaySoundEffect(GameAudioManager.GameSoundEffect.Upgrade);
                ItemBar.UpdateAllowRepair();
                ItemBar.UpdateAffordability();

                // Scrolls to 300 units above Path[0].
                cameraScrollScript.AutoScroll(Utils.gameState.Path[0].transform.position.y + 300f, 0.5f);
            }
        }

        /// <summary>
        /// The treasure gives 500 gold, 300 crystal and one orb, none of them counted as mined.
        /// </summary>
        private void UseItem_Treasure()
        {
            if (ItemBar.UseItem_Treasure())
            {
                UpdateGold(500, false);
                UpdateCrystal(300, false);
                UpdatePowerCrystals(1, false);
                PlaySoundEffect(GameAudioManager.GameSoundEffect.Sell);
                UpdateResourceUIElements();
                ItemBar.UpdateAffordability();
            }
        }

        /// <summary>
        /// Runs once per scene because loadingNextScene stays set. The scene change itself happens
        /// in HandleLoadingFinishedAnimating, after the loading screen has animated in.
        /// </summary>
        private void LoadNextScene(bool loadMenu)
        {
            if (!loadingNextScene)
            {
                loadingNextScene = true;
                ClearEnemies();
                Utils.gameAudioManager.StopEnvironmentEffects();
                loadMenuNext = loadMenu;
                Utils.loadingScreen.LoadingFinishedAnimating += HandleLoadingFinishedAnimating;
                Utils.loadingScreen.Show(true);

                // A video ad offer still open when the player leaves counts as ignored.
                if (Utils.gameState.OfferingVideoAd)
                {
                    Utils.gameState.OfferingVideoAd = false;
                    Utils.playerData.VideoAdsIgnored++;
                    Utils.LogEvent("Video Ad Offered", "Watched", "No", true, true);
                }
            }
        }

        /// <summary>
        /// Updates seconds played and saves before loading, so this run's counts persist.
        /// loadMenuNext picks MenuPreScene or GamePreScene.
        /// </summary>
        private void HandleLoadingFinishedAnimating()
        {
            Utils.UpdateSecondsPlayed();
            Utils.Save();

            if (loadMenuNext)
            {
                Application.LoadLevel("MenuPreScene");
            }
            else
            {
                Application.LoadLevel("GamePreScene");
            }
        }

        private void ToggleMusic()
        {
            Utils.playerData.PlayMusic = !Utils.playerData.PlayMusic;
            PauseScreen.UpdateSettingSprites();
            Utils.LogEvent("Settings", "Play Music", "Pause Screen: " + Utils.playerData.PlayMusic.ToString(), false, true);

            if (Utils.playerData.PlayMusic)
            {
                // Turning music on resumes it only once the first wave has started, matching when
                // SetActiveEndTile first unpauses it.
                if (Utils.gameState.WaveNumber >= 1)
                    Utils.gameAudioManager.UnpauseMusic();
            }
            else
            {
                Utils.gameAudioManager.PauseMusic();
            }
        }

        private void ToggleSound()
        {
            Utils.playerData.PlaySounds = !Utils.playerData.PlaySounds;
            PauseScreen.UpdateSettingSprites();
            Utils.LogEvent("Settings", "Play Sounds", "Pause Screen: " + Utils.playerData.PlaySounds.ToString(), false, true);

            // Turning sound off pauses the environment loops; turning it back on does not restart
            // them here.
            if (!Utils.playerData.PlaySounds)
            {
                Utils.gameAudioManager.PauseEnvironmentEffects();
            }
        }

        /// <summary>
        /// Flips the setting that VibrateDevice checks.
        /// </summary>
        private void ToggleVibrate()
        {
            Utils.playerData.PlayVibrations = !Utils.playerData.PlayVibrations;
            PauseScreen.UpdateSettingSprites();
            Utils.LogEvent("Settings", "Play Vibrations", "Pause Screen: " + Utils.playerData.PlayVibrations.ToString(), false, true);
        }

        /// <summary>
        /// Clears enemies and reloads the game through GamePreScene.
        /// </summary>
        private void RetryGame()
        {
            if (Utils.gameState.LevelDefinition.LevelNumber == -1)
            {
                ClearEnemies();
            }
            else
            {
                ClearEnemies();
            }

            LoadNextScene(false);
        }

        /// <summary>
        /// Deactivates each non-null enemy before the list is cleared, stopping their sounds.
        /// </summary>
        private void ClearEnemies()
        {
            for (int i = 0; i < Utils.gameState.ActiveEnemies.Count; i++)
            {
                if (Utils.gameState.ActiveEnemies[i] != null)
                    Utils.gameState.ActiveEnemies[i].Deactivate();//turns off all music/sound
            }

            Utils.gameState.ActiveEnemies.Clear();
        }

        /// <summary>
        /// Paused, the pause button sprite and timeScale follow the shop's visibility, so gameplay
        /// halts while the shop is open.
        /// </summary>
        private void ShowShopScreen(bool show)
        {
            if (show)
            {
                Utils.shopScreen.Show(true);
                Utils.gameAudioManager.PauseEnvironmentEffects();
            }
            else
            {
                Utils.shopScreen.Hide(true);
                Utils.gameAudioManager.UnpauseEnvironmentEffects();
            }

            Utils.gameState.Paused = show;
            GameUI.UpdatePauseButtonSprite();
            Time.timeScale = show ? 0f : 1f;
        }

        /// <summary>
        /// Level 60 waits 2.5 s and runs the game-complete animation, whose StartingScroll and
        /// Finished events take over. Other levels play the victory music, wait 1 s and show
        /// VictoryScreen. Game audio is muted and the camera locked before either ending.
        /// </summary>
        private IEnumerator ShowVictoryScreen()
        {
            ItemBar.LogItemUsageAndSpend();

            // Level 60 plays its victory music later, in gameCompleteScreen_Finished.
            if (Utils.gameState.LevelDefinition.LevelNumber == 60)
            {
                yield return new WaitForSeconds(2.5f);
            }
            else
            {
                //Normal victory sound effect
                Utils.gameAudioManager.PlayMusic(GameAudioManager.MusicTrack.Victory);
                yield return new WaitForSeconds(1.0f);
            }

            // Muting game audio also stops the escape flash and shake in HandleEnemyEscaped.
            Utils.gameState.MuteGameAudio = true;
            Utils.gameAudioManager.ForceStopLoopingSounds();
            DeselectAll();
            cameraScrollScript.locked = true;
            cameraScrollScript.UserIsScrolling = false;
            Utils.gameAudioManager.FadeEnvironmentSound();

            if (Utils.gameState.LevelDefinition.LevelNumber == 60)
            {
                // Created once and reused if this coroutine runs again.
                if (gameCompleteScreen == null)
                {
                    gameCompleteScreen = GameObject.Instantiate(Prefab_GameCompleteScreen).GetComponent<GameCompleteScript>();
                    gameCompleteScreen.transform.parent = OverlayScreens.transform;
                    gameCompleteScreen.transform.localPosition = Vector3.zero;
                }

                gameCompleteScreen.StartAnimation(43f, mainCamera.ScreenCamera);
                gameCompleteScreen.Finished += gameCompleteScreen_Finished;
                gameCompleteScreen.StartingScroll += gameCompleteScreen_StartingScroll;
            }
            else
            {
                VictoryScreen.Show(true);
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
            }
        }

        /// <summary>
        /// Unlocks the camera, hides the play UI and switches the background for the closing
        /// scroll. A skipped animation jumps straight to y 75; otherwise the camera is forced from
        /// its bottom limit to 75.
        /// </summary>
        void gameCompleteScreen_StartingScroll(bool skipped)
        {
            cameraScrollScript.locked = false;
            ItemBar.gameObject.SetActive(false);
            GameUI.HideAllUI();
            PowerOrbButton.gameObject.SetActive(false);
            castleScript.backgroundScript.UpdateSprites(1);
            Utils.gameAudioManager.PlayEnvironmentSound(1);

            if (skipped)
            {
                cameraScrollScript.MoveToPositionInstant(75);
            }
            else
            {
                cameraScrollScript.ForcedAutoScroll(cameraScrollScript.MaxYPosition, 75, 45);
            }
        }

        /// <summary>
        /// Locks the camera again and shows the victory screen with its music once the closing
        /// scroll has finished.
        /// </summary>
        void gameCompleteScreen_Finished()
        {
            cameraScrollScript.locked = true;
            cameraScrollScript.autoScrollLocked = false;
            VictoryScreen.Show(true);
            Utils.gameAudioManager.PlayMusic(GameAudioManager.MusicTrack.Victory);
            Utils.gameAudioManager.FadeEnvironmentSound();
        }

        /// <summary>
        /// Scrolls the camera to y 130 over 1, waits 1 s, plays the defeat music, waits another
        /// second, then mutes game audio and shows the defeat screen.
        /// </summary>
        private IEnumerator ShowDefeatScreen()
        {
            ItemBar.LogItemUsageAndSpend();
            cameraScrollScript.UserIsScrolling = false;
            cameraScrollScript.ForcedAutoScroll(cameraScrollScript.transform.localPosition.y, 130, 1.0f);
            yield return new WaitForSeconds(1.0f);
            
            Utils.gameAudioManager.PlayMusic(GameAudioManager.MusicTrack.Defeat);
            yield return new WaitForSeconds(1.0f);

            Utils.gameState.MuteGameAudio = true;
            Utils.gameAudioManager.ForceStopLoopingSounds();
            DefeatScreen.Show(true);
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }

        /// <summary>
        /// finished is true from CheckIfLastEnemy when every wave is cleared and false from
        /// HandleEnemyEscaped when the stones run out.
        /// </summary>
        private IEnumerator ShowSurvivalScreen(bool finished)
        {
            ItemBar.LogItemUsageAndSpend();
            Utils.gameAudioManager.PlayMusic(GameAudioManager.MusicTrack.Victory);
            yield return new WaitForSeconds(1.0f);

            Utils.gameState.MuteGameAudio = true;
            Utils.gameAudioManager.ForceStopLoopingSounds();
            cameraScrollScript.locked = true;
            cameraScrollScript.UserIsScrolling = false;
            SurvivalScreen.Show(true, finished);
            Utils.gameAudioManager.FadeEnvironmentSound();
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }

        /// <summary>
        /// Rewards a finished video with 100 diamonds, logs the first, tenth, hundredth and
        /// thousandth view, and shows the bonus on whichever end screen is active.
        /// </summary>
        void HandleIncentivisedVideoFinished(object sender, System.EventArgs e)
        {
            Utils.playerData.VideoAdsWatched++;
            Utils.gameState.OfferingVideoAd = false;
            Utils.LogEvent("Video Ad Offered", "Watched", "Yes", true, true);

            if (Utils.playerData.VideoAdsWatched == 1)
            {
                Utils.LogEvent("Video Ad Watched Count", "Count", "Watched 1", true, true);
            }
            else if (Utils.playerData.VideoAdsWatched == 10)
            {
                Utils.LogEvent("Video Ad Watched Count", "Count", "Watched 10", true, true);
            }
            else if (Utils.playerData.VideoAdsWatched == 100)
            {
                Utils.LogEvent("Video Ad Watched Count", "Count", "Watched 100", true, true);
            }
            else if (Utils.playerData.VideoAdsWatched == 1000)
            {
                Utils.LogEvent("Video Ad Watched Count", "Count", "Watched 1000", true, true);
            }

            // The bonus is added to the player's diamonds directly, not to this run's mined count.
            int diamondBonus = 100;
            Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.GetDiamonds);
            Utils.AddDiamonds(diamondBonus, true);

            // Victory is tested first, then survival, then defeat; only one should be open.
            if (VictoryScreen.IsActive())
                VictoryScreen.GameOverTip.ShowDiamondBonus(diamondBonus);
            else if (SurvivalScreen.IsActive())
                SurvivalScreen.GameOverTip.ShowDiamondBonus(diamondBonus);
            else if (DefeatScreen.IsActive())
                DefeatScreen.GameOverTip.ShowDiamondBonus(diamondBonus);
        }

        /// <summary>
        /// The new value is ignored; HandleAds reads Utils.ShowAds itself.
        /// </summary>
        void HandleShowAdsChanged(bool showAds)
        {
            HandleAds();
        }

        /// <summary>
        /// Lifts the item bar by Utils.AdHeight pixels while ads show, otherwise by 10.
        /// </summary>
        void HandleAds()
        {
            ItemBar.GetComponent<tk2dCameraAnchor>().AnchorOffsetPixels = new Vector2(0, Utils.ShowAds ? Utils.AdHeight : 10);
        }

        #endregion
    }
}

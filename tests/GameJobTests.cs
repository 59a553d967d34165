using System;
using System.Linq;
using Dig;
using Dig.Common;
using UnityEngine;
using Xunit;

namespace Tests
{
	// The game-side jobs (JOBS.md 22-43), each played in GameScene as the menu starts a level.
	public class GameJobTests : GameTest
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so this runs before every one of them.
		/// </summary>
		public GameJobTests()
		{
			SeenFirstFinds();
		}

		static int EnemiesKilled
		{
			get { return Utils.playerData._totalEnemiesKilled; }
		}

		/// <summary>
		/// Both lists must be empty: the spawn list empties while the last enemies still walk, and
		/// the active list can be empty between two spawns.
		/// </summary>
		static bool WaveOver()
		{
			return State.CurrentEnemySpawnData.Count == 0 && State.ActiveEnemies.Count == 0;
		}

		static float CameraY
		{
			get { return GameObject.Find("CameraController").transform.position.y; }
		}

		// Level 15 opens with twenty fast enemies on row 4; nothing stops them.
		static void LoseLevel15()
		{
			StartLevel(15);
			Dig("South", "South", "South");
			WaitFor(() => State.EndState == GameState.EndGameState.StonesZero, 90f);
			// The pause lets the defeat screen come up, which callers look for straight after.
			Wait(3f);
		}

		// Two taps on an item (the first selects it), when it can be used.
		static void UseItem(string name)
		{
			// An item that is not enabled is left alone rather than tapped, so items on cooldown
			// are passed over.
			if (Example.Host.Find(name).GetComponent<ItemBarButton>().Enabled)
			{
				Tap(name);
				Tap(name);
			}
		}

		// A player with diamonds to spare: a fireball down the tunnel at every crowd, missiles at the rest, repairs for the
		// castle.
		static void Defend()
		{
			if (State.ActiveEnemies.Count >= 4)
			{
				UseItem("Item_Fireball");
			}
			else if (State.ActiveEnemies.Count > 0)
			{
				UseItem("Item_Missile");
			}
			if (State.TowersRemaining <= 6)
			{
				UseItem("Item_Repair");
			}
		}

		// Waits while a player with diamonds to spare defends (see Defend).
		static void Defending(Func<bool> done, float seconds)
		{
			WaitFor(() =>
			{
				// Each check also plays half a second, so items are tried about twice a second of
				// game time.
				Defend();
				Wait(0.5f);
				return done();
			}, seconds);
		}

		[Fact]
		public void StartALevel()
		{
			StartLevel(1);

			Assert.Equal(new[] { "GamePreScene", "GameScene" }, Player.LoadedScenes);
			Assert.Equal(1, State.LevelDefinition.LevelNumber);
			Assert.Equal(Utils.TileType.Stone, Tile(0, 2).TileType);
			Assert.Equal(Utils.TileType.Gold, Tile(2, 5).TileType);
			Assert.Equal(new[] { Tile(2, 0), Tile(2, 1) }, State.Path);
			Assert.Equal(1, Utils.playerSave.LevelData[1].Attempts);
			string screen = Screen();
			Assert.Contains("GoldLabel: \"200\"", screen);
			Assert.Contains("CastleTower10: [Castle_01_Tower-10]", screen);
			Assert.Contains("DigSouthButton", screen);
		}

		[Fact]
		public void ScrollTheMine()
		{
			StartLevel(1);
			float top = CameraY;

			// A drag up whose finger stops on the release frame flings on down the mine
			for (int i = 0; i <= 5; i++)
			{
				Input.SetMouse(new Vector3(300f, 300f + i * 30f, 0f), true);
				Player.Frame();
			}
			// The release repeats the last drag point, so the fling seen after it can only come
			// from the motion of the frames before.
			Input.SetMouse(new Vector3(300f, 450f, 0f), false);
			Player.Frame();
			float released = CameraY;
			Wait(0.5f);
			Assert.True(CameraY < released);

			Example.Host.Drag("GroundTile_3_3", 0f, 300f);
			Wait(1f);

			Assert.True(CameraY < top - 300f);
			// A drag is not a tap, so it must not open the build menu on the tile where it began.
			Assert.False(Active("BuildMenu"));
		}

		[Fact]
		public void DigATile()
		{
			StartLevel(1);

			// The path starts as two tiles (see StartALevel), so three digs make 5.
			Dig("South", "South", "South");
			Assert.Equal(5, State.Path.Count);
			Assert.True(Tile(2, 4).Dug);
			Assert.Equal(0, State.WaveNumber);

			// The fourth dig opens Tile(2, 5), the gold tile of StartALevel: 200 + 100 = 300, and
			// the first wave starts.
			Dig("South");
			Assert.Equal(300, State.Gold);
			Assert.Equal(1, State.WaveNumber);
			Assert.Contains("EffectText: \"+100\"", Screen());
		}

		[Fact]
		public void BuildATower()
		{
			StartLevel(1);

			// Tile takes the column, then the row that South digs raise; ground tiles are named
			// row then column, so GroundTile_2_1 is Tile(1, 2).
			Tap("GroundTile_2_1");
			Wait(0.5f);
			Tap("IceButton");
			Wait(0.3f);
			Assert.Null(Tile(1, 2).CurrentTower);
			Assert.Contains("TitleLabel: \"ICE TOWER - 1\"", Screen());

			// The first tap only showed the tower's card; this one builds it, leaving 200 - 100 =
			// 100 gold.
			Tap("IceButton");
			Wait(0.5f);
			Assert.Equal(Utils.TowerType.IceBolt, Tile(1, 2).CurrentTower.Type);
			Assert.Equal(100, State.Gold);
			Assert.Contains("TurretSprite: [Towers_IceBolt-Turret]", Screen());
		}

		[Fact]
		public void BuildASupport()
		{
			StartLevel(3);
			Build(1, 2, "IceButton");

			Build(0, 2, "RangeButton");

			Assert.Equal(Utils.SupportType.Range, Tile(0, 2).CurrentSupport.Type);
			Assert.True(Tile(1, 2).CurrentTower.CurrentRangeBonus > 0);
			Assert.Equal(0, State.Crystal);
			Assert.Contains("EastBridge: [Towers_Support-Range-Bridge-Small]", Screen());
		}

		[Fact]
		public void UpgradeATower()
		{
			Utils.playerSave.Unlocked_TowerUpgrades = true;
			Utils.playerSave.PowerOrbXPBonus = true;
			StartLevel(4);
			Build(3, 2, "IceButton");

			// The power orb under row 3 gives every tower 200 XP: enough for level 2
			Dig("South", "South");
			TowerScript tower = Tile(3, 2).CurrentTower;
			Assert.Equal(200, tower.XP);
			Assert.True(Active("UpgradeArrow"));

			// Read after the tower is built, so the drop below is the upgrade's cost alone.
			double gold = State.Gold;
			Build(3, 2, "BasicUpgradeButton");

			Assert.Equal(2, tower.Level);
			Assert.Equal(gold - Utils.GetTowerUpgradeCost(Utils.TowerType.IceBolt, 2), State.Gold);
		}

		[Fact]
		public void SellATower()
		{
			StartLevel(5);
			Build(1, 2, "IceButton");
			GameObject tower = Tile(1, 2).CurrentTower.gameObject;

			Build(1, 2, "BuildMenuSellButton");

			Assert.Null(Tile(1, 2).CurrentTower);
			// Unity's == makes a destroyed object equal null, so this checks that the tower's
			// object is gone.
			Assert.True(tower == null);
			Assert.Equal(150, State.Gold);
			Assert.Equal(0, State.iceBuilt);

			// A trap gives back what its card says: half its 40 crystal
			Dig("South", "South");
			Build(2, 2, "LandMineButton");
			Build(2, 2, "BuildMenuSellButton");
			Assert.Null(Tile(2, 2).CurrentMine);
			// Level 5 gives 100 crystal: 60 after the 40 trap (as in PlaceATrap), then 20 back
			// makes 80.
			Assert.Equal(80, State.Crystal);
		}

		[Fact]
		public void PlaceATrap()
		{
			StartLevel(5);
			Dig("South", "South");

			Build(2, 2, "LandMineButton");
			MineScript mine = Tile(2, 2).CurrentMine;
			Assert.Equal(Utils.MineType.Damage, mine.CurrentType);
			Assert.Equal(60, State.Crystal);

			// The first wave (row 4) walks over it
			Dig("South");
			WaitFor(() => State.MineDetonationCount == 1, 60f);
			Assert.Equal(Utils.MineType.Exploded, mine.CurrentType);
			Assert.True(EnemiesKilled > 0);
		}

		[Fact]
		public void EnemiesWalkTheTunnel()
		{
			StartLevel(1);
			Dig("South", "South", "South", "South");

			WaitFor(() => State.ActiveEnemies.Count > 0, 10f);
			EnemyScript enemy = State.ActiveEnemies[0];
			float y = enemy.transform.position.y;
			Wait(2f);

			Assert.InRange(enemy.transform.position.y - y, 50f, 70f);
			Assert.Contains("EnemySprite: [Weak1]", Screen());
		}

		[Fact]
		public void TowersKillEnemiesForGold()
		{
			StartLevel(1);
			Build(1, 3, "FireButton");
			Build(3, 3, "IceButton");
			Dig("South", "South", "South", "South");

			WaitFor(() => WaveOver(), 60f);

			Assert.Equal(4, EnemiesKilled);
			Assert.Equal(10, State.TowersRemaining);
			// Of 200 + 100 from the gold tile, the two towers leave 100; each of the 4 kills adds
			// 5.
			Assert.Equal(100 + 4 * 5, State.Gold);
		}

		[Fact]
		public void EnemiesReachTheCastle()
		{
			StartLevel(1);
			Dig("South", "South", "South", "South");

			WaitFor(() => WaveOver(), 60f);

			// The first breaks the gate, the other three take a castle tower each
			Assert.False(State.GateActive);
			// Ten castle towers at the start (CastleTower10 in StartALevel), less three, leaves 7.
			Assert.Equal(7, State.TowersRemaining);
			string screen = Screen();
			Assert.Contains("CastleGate: [Castle_01_Gate-01-Open]", screen);
			Assert.Contains("CastleTower7: [Castle_01_Tower-07]", screen);
			Assert.DoesNotContain("CastleTower8:", screen);
		}

		[Fact]
		public void UseAnItem()
		{
			Utils.AddDiamonds(1000, false);
			StartLevel(1);
			Dig("South", "South", "South", "South");
			WaitFor(() => State.ActiveEnemies.Count >= 2, 20f);

			Tap("Item_Missile");
			Wait(0.3f);
			Tap("Item_Missile");
			Wait(0.5f);
			// 1000 less 150 for the missile; the first tap only selected it, so the second one
			// used it.
			Assert.Equal(850, (int)Utils.playerData.Diamonds);
			Assert.True(Active("RocketTop"));
			Assert.DoesNotContain("ItemDescription", Screen());

			WaitFor(() => EnemiesKilled > 0, 20f);
		}

		[Fact]
		public void UseAPowerOrb()
		{
			StartLevel(4);
			Build(3, 2, "IceButton");
			Dig("South", "South");
			Assert.Equal(1, State.PowerCrystals);
			// The count is rich text: a smaller x, then the number.
			Assert.Contains("PowerOrbLabel: \"<size=-50>x</size>1\"", Screen());

			Tap("PowerOrbButton");
			Wait(0.3f);
			Assert.True(Active("PowerOrbSelection"));
			// GroundTile_2_3 is Tile(3, 2), where the ice tower stands.
			Tap("GroundTile_2_3");
			Wait(0.5f);

			Assert.True(Tile(3, 2).CurrentTower.hasPowerCrystal);
			Assert.Equal(0, State.PowerCrystals);
			Assert.False(Active("PowerOrbButton"));
		}

		[Fact]
		public void BossLevel()
		{
			Utils.AddDiamonds(100000, false);
			Utils.playerSave.LevelData[15].Unlocked = true;
			EnterLevel(15);
			Tap("TutorialCloseButton");
			Wait(0.5f);
			Tap("GameMenu_SpeedButton");
			UseItem("Item_Treasure");
			Wait(1f);
			UseItem("Item_Treasure");
			Wait(1f);
			Build(1, 3, "FireButton");
			Build(3, 3, "FireButton");
			Build(1, 4, "IceButton");
			Build(3, 4, "IceButton");
			foreach (string side in new[] { "South", "South", "South", "South", "East", "South", "East", "South", "South", "South", "South", "South", "South", "South", "South", "South", "South", "South", "South", "South" })
			{
				// Waits until the next side can be dug, defending meanwhile.
				Defending(() => Active("Dig" + side + "Button") || Active("DigModeButton"), 60f);
				Dig(side);
			}

			// Into the cavern under row 18: its roof opens over the tunnel, and the final wave brings the Destroyer
			BossTileScript cavern = Example.Host.Find("BossTile").GetComponent<BossTileScript>();
			Assert.True(State.BossTileDug);
			Assert.True(cavern.DugSprite.gameObject.activeSelf);
			Assert.False(cavern.Roof[4].activeSelf);
			Build(3, 18, "FireButton");
			Build(3, 17, "FireButton");
			// Looked up afresh on each call, as the list changes while the wave runs; null entries
			// are passed over.
			Func<EnemyScript> boss = () => State.ActiveEnemies.FirstOrDefault(e => e != null && e.Data.Type == Utils.EnemyType.Destroyer);
			Defending(() => boss() != null, 60f);

			// A third down, it drops its armour and throws at the towers in reach (once the missiles' stun wears off)
			Defending(() => boss().Data.IsDestroyTower, 60f);
			WaitFor(() => Tile(3, 18).hasCrater || Tile(3, 17).hasCrater, 30f);
			// Either tower may be hit, so only one of the two must be gone.
			Assert.True(Tile(3, 18).CurrentTower == null || Tile(3, 17).CurrentTower == null);

			// Killed, the boss ends the level; on a boss level's first win there is no replay
			Defending(() => State.EndState == GameState.EndGameState.BossKilled, 60f);
			Wait(5f);
			Assert.True(Active("VS_MainMenu"));
			Assert.False(Active("VS_Restart"));
			Assert.True(Utils.playerSave.LevelData[16].Unlocked);
		}

		[Fact]
		public void FinalBossEndsTheGameWithCredits()
		{
			// A player with diamonds to spare holds level 60 with items alone: whenever enemies are out, a freeze, a
			// fireball and a missile down the tunnel (each as its cooldown allows), and repairs for the castle.
			void Holding(Func<bool> done, float seconds)
			{
				// t sums the quarter seconds waited here; once it reaches seconds before done, the
				// test fails.
				for (float t = 0f; !done(); t += 0.25f)
				{
					Assert.True(t < seconds);
					if (State.ActiveEnemies.Count > 0)
					{
						UseItem("Item_Freeze");
						UseItem("Item_Fireball");
						UseItem("Item_Missile");
					}
					if (State.TowersRemaining < State.TowersRemainingMax)
					{
						UseItem("Item_Repair");
					}
					Wait(0.25f);
				}
			}

			Utils.AddDiamonds(100000, false);
			Utils.playerSave.LevelData[60].Unlocked = true;
			EnterLevel(60);
			Tap("GameMenu_SpeedButton");
			// Around the stones down the 21 rows, a wave every third row, and into the cavern
			foreach (string side in new[] { "South", "South", "West", "South", "South", "South", "South", "South", "West", "South", "South", "South", "East", "South", "South", "South", "South", "South", "East", "South", "South", "South", "South", "South", "South" })
			{
				Holding(() => Active("Dig" + side + "Button") || Active("DigModeButton"), 60f);
				Dig(side);
			}
			Assert.True(State.BossTileDug);

			// The final wave brings the final boss, whom the game keeps; killing him ends the game
			Holding(() => State.FinalBoss != null, 30f);
			EnemyScript boss = State.FinalBoss;
			Assert.Equal(Utils.EnemyType.FinalBoss, boss.Data.Type);
			Holding(() => State.EndState == GameState.EndGameState.BossKilled, 90f);
			Assert.True(boss.Data.Health <= 0);

			// Instead of the victory screen, the credits: the screen darkens and two lines fade in...
			WaitFor(() => Active("Prefab_GameCompleteScreen(Clone)"), 5f);
			Assert.False(Active("VS_MainMenu"));
			Assert.False(Active("ContinueButton"));
			// ...then the HUD goes, the credits fade in and scroll up while the camera climbs from the cavern to the
			// castle under the first chapter's sky
			WaitFor(() => !Active("Item_Missile"), 20f);
			TMPro.TextMeshPro credit = Find<TMPro.TextMeshPro>("CreditsLabels0");
			float creditY = credit.transform.position.y;
			float cameraY = CameraY;
			Wait(2f);
			Assert.Equal(1f, Find<TMPro.TextMeshPro>("FadeText2Label").color.a);
			Assert.InRange(credit.color.a, 0.1f, 1f);
			Assert.True(credit.transform.position.y > creditY + 50f);
			Assert.True(CameraY > cameraY + 100f);
			Assert.DoesNotContain("GameMenu_PauseButton", Screen());
			Assert.Equal("Background_Sky_1", Find<tk2dBaseSprite>("Sky").GetCurrentSpriteDef().name);

			// A tap on the credits offers to skip them; skipped, they give way to the victory screen, and the win is saved
			Tap("GameCompleteBackground");
			Assert.Contains("ContinueButtonLabel: \"Skip\"", Screen());
			Tap("ContinueButton");
			Wait(1f);
			Assert.False(Active("Prefab_GameCompleteScreen(Clone)"));
			Assert.True(Active("VS_MainMenu"));
			Assert.False(Active("VS_Restart"));
			Assert.Equal(1, Utils.playerSave.LevelData[60].Attempts_Success);
			Assert.InRange(Utils.playerSave.LevelData[60].Stars, 1, 3);
			Assert.True(Utils.playerSave.LevelData[61].Unlocked);
		}

		[Fact]
		public void SpeedMode()
		{
			StartLevel(1);

			Tap("GameMenu_SpeedButton");
			Assert.True(State.speedMode);
			Assert.Contains("GameMenu_SpeedButton: [Interface_Button_FF_Active]", Screen());

			Dig("South", "South", "South", "South");
			WaitFor(() => State.ActiveEnemies.Count > 0, 10f);
			EnemyScript enemy = State.ActiveEnemies[0];
			float y = enemy.transform.position.y;
			Wait(1f);
			// About 60 units a second in speed mode: twice the pace asserted below and in
			// EnemiesWalkTheTunnel (60 in 2 seconds).
			Assert.InRange(enemy.transform.position.y - y, 50f, 70f);

			// Tapped again, the normal pace
			Tap("GameMenu_SpeedButton");
			Assert.False(State.speedMode);
			y = enemy.transform.position.y;
			Wait(1f);
			Assert.InRange(enemy.transform.position.y - y, 25f, 35f);
		}

		[Fact]
		public void PauseResumeAndQuit()
		{
			StartLevel(1);

			Tap("GameMenu_PauseButton");
			Wait(0.5f);
			Assert.True(State.Paused);
			Assert.Equal(0f, Time.timeScale);
			Assert.Contains("TipTitle: \"Tip 1/32\"", Screen());
			Tap("PS_NextTip");
			Tap("PS_Music");
			Tap("GroundTile_3_1");
			Assert.False(Active("BuildMenu"));
			Assert.Equal(2, Utils.playerSave.LastTipMessage);
			Assert.False(Utils.playerData.PlayMusic);

			Tap("PS_Resume");
			Wait(0.5f);
			Assert.False(State.Paused);
			Assert.Equal(1f, Time.timeScale);
			Assert.False(Active("PauseScreen"));

			Tap("GameMenu_PauseButton");
			Wait(0.5f);
			Tap("PS_MainMenu");
			Wait(5f);
			Assert.Contains("MenuScene", Player.LoadedScenes);
			Assert.Equal(1, Utils.playerSave.LevelData[1].Attempts_Quit);
		}

		[Fact]
		public void WinALevel()
		{
			StartLevel(1);
			Tap("GameMenu_SpeedButton");
			Build(1, 2, "IceButton");
			Build(3, 3, "FireButton");

			// Straight down to the stone on row 11, round it, and into the boss cavern under row 12
			Dig("South", "South", "South", "South", "South", "South", "South", "South", "South", "West", "South", "South", "South");
			WaitFor(() => State.EndState == GameState.EndGameState.BossKilled, 120f);
			Wait(5f);

			int stars = Utils.playerSave.LevelData[1].Stars;
			Assert.InRange(stars, 2, 3);
			Assert.True(Utils.playerSave.LevelData[2].Unlocked);
			Assert.Equal(stars, Utils.lastResult_Stars);
			string screen = Screen();
			Assert.Contains("Star" + stars + ": [Interface_Victory_Star]", screen);
			Assert.Contains("VS_MainMenu", screen);
		}

		[Fact]
		public void LoseALevel()
		{
			LoseLevel15();

			Assert.True(Active("DefeatScreen"));
			Assert.Equal(1, Utils.playerSave.LevelData[15].Attempts_Fail);
			Assert.Equal(1, Utils.playerSave.LevelData[15].Stars);
			Assert.Contains("DS_Restart", Screen());
		}

		[Fact]
		public void PlaySurvival()
		{
			Utils.playerSave.Unlocked_Survival = true;
			Utils.playerSave.SeenStar1Tip = true;
			// The same three settings as in GameOverTipOffersAVideo, where the video tip is then
			// offered.
			Utils.playerSave.JewellerAdWaitTimeCounter = 1;
			Utils.TimeLastVideoAdFinished = -45f;
			EnterLevel(-1);

			// The first run opens with its tutorial screen
			Assert.Contains("Tutorial_XL1_Survival_Startup", Screen());
			Tap("TutorialCloseButton");
			Wait(0.5f);
			Build(1, 2, "FireButton");
			// Cleared so that the new-enemy card asserted below can come up.
			Utils.playerSave.SeenSplitter1 = false;
			Dig("South", "South");

			// A kind of enemy not met before stops the game with its card
			WaitFor(() => Active("NewEnemy"), 60f);
			Wait(0.5f);
			Assert.True(State.Paused);
			Assert.Contains("CardTitle: \"Tiny Slime\"", Screen());
			Tap("TutorialCloseButton");
			Wait(0.5f);
			Assert.False(State.Paused);

			WaitFor(() => Active("SurvivalScreen"), 120f);
			Wait(3f);
			int score = (int)State.SurvivalScore;
			Assert.True(score > 0);
			Assert.Equal(score, (int)Utils.playerData.SurvivalHighestScore);
			Assert.Equal(1, Utils.playerSave.SurvivalAttempts);
			Assert.Contains("ScoreLabel: \"" + score + "\"", Screen());

			// The tip under the score offers a video for diamonds
			Tap("Tip_VideoAd");
			Wait(1f);
			Assert.Equal(100, (int)Utils.playerData.Diamonds);
		}

		[Fact]
		public void GameOverTipOffersAVideo()
		{
			Utils.playerSave.SeenStar1Tip = true;
			Utils.playerSave.JewellerAdWaitTimeCounter = 1;
			Utils.TimeLastVideoAdFinished = -45f;
			LoseLevel15();
			Assert.True(Active("Tip_VideoAd"));

			Tap("Tip_VideoAd");
			Wait(1f);

			Assert.Equal(100, (int)Utils.playerData.Diamonds);
			Assert.Contains("VideoDiamondsLabel: \"+100", Screen());
		}

		[Fact]
		public void LevelOneTutorial()
		{
			Utils.playerSave.SeenGold = false;
			EnterLevel(1);
			TutorialPopup tutorial = Example.Host.Find("TutorialScreens").GetComponent<TutorialPopup>();
			Assert.Equal(TutorialPopup.TutorialScreen.Level_01_Startup, tutorial.CurrentTutorialScreen);
			Assert.Equal(0f, Time.timeScale);

			// The card stops taps on the dig arrows under it
			Tap("DigEastButton");
			Assert.Equal(2, State.Path.Count);

			// Digging help: one side at a time, and no building yet
			Tap("TutorialCloseButton");
			Wait(0.5f);
			Assert.Equal(TutorialPopup.TutorialScreen.Level_01_Digging, tutorial.CurrentTutorialScreen);
			Assert.False(Active("DigSouthButton"));
			Tap("GroundTile_1_1");
			Wait(0.5f);
			Assert.False(Active("BuildMenu"));
			Dig("East", "South", "South", "West", "West", "South");
			Wait(1f);
			Assert.Equal(TutorialPopup.TutorialScreen.Level_01_Towers, tutorial.CurrentTutorialScreen);

			// The ice tower goes where the arrow points, and nowhere else
			Tap("TutorialCloseButton");
			Wait(1.5f);
			Assert.Equal(TutorialPopup.TutorialScreen.Level_01_IceTower, tutorial.CurrentTutorialScreen);
			Assert.True(Active("ArrowSprite"));
			// GroundTile_2_3 is Tile(3, 2), not the tile the arrow marks.
			Tap("GroundTile_2_3");
			Wait(0.5f);
			Assert.False(Active("BuildMenu"));
			Build(2, 2, "IceButton");
			Assert.NotNull(Tile(2, 2).CurrentTower);
			Assert.Equal(TutorialPopup.TutorialScreen.Level_01_FireTower, tutorial.CurrentTutorialScreen);
		}

		[Fact]
		public void CastleArtAndTheSheep()
		{
			// The castle bought: the menu's shop takes the purchase, and a restore sets the licences from the store
			// (castle 1 kept as chosen, ads off)
			Unibiller.TestMarkPurchased("com.selrivik.castle1");
			Title();
			Tap("IAPDialog_Close");
			Wait(0.5f);
			Tap("TS_Settings");
			Wait(0.5f);
			Tap("Settings_RestorePurchases");
			Wait(0.5f);
			StartLevel(1);

			string screen = Screen();
			Assert.Contains("CastleWall: [Castle_02_Wall-01]", screen);
			Assert.Contains("CastleTower8: [Castle_02_Tower-08]", screen);
			Assert.DoesNotContain("CastleTower9:", screen);
			Assert.Contains("Sky: [Background_Sky_1]", screen);
			// The bought castle has 8 towers, where the castle of StartALevel has 10.
			Assert.Equal(8, State.TowersRemaining);

			// Without ads the sheep grazes by the castle; a tap sends it walking
			GameObject sheep = Example.Host.Find("Sheep");
			float x = sheep.transform.localPosition.x;
			Tap("Sheep");
			Wait(3f);
			Assert.True(sheep.transform.localPosition.x < x - 30f);
		}
	}
}

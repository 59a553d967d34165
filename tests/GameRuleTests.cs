/*
 * Checks in-game rules (building prices and refusals, selling, stacking bonuses, when waves start,
 * trap splash, burn patches, relics, power orbs, dig arrows, support bridges, survival scores) by
 * playing a level through GameTest's helpers and then reading GameState, ground tiles and the
 * save. Each test relies on the base constructor's fresh progress, and on this class's constructor
 * marking the first-find screens as seen. The waits between taps set how far the game runs before
 * the next check. Tiles are addressed as (x, y) through Tile and Build, while raw tap names put
 * the row first: GroundTile_2_1 is Tile(1, 2).
 */
using System.Collections.Generic;
using System.Linq;
using Dig;
using Dig.Common;
using UnityEngine;
using Xunit;

namespace Tests
{
	// The rules the game-side classes written this session carry (GameState, LevelDefinitions, SpawnPointScript,
	// SupportScript, SurvivalScreen), each met through the game's own callers.
	public class GameRuleTests : GameTest
	{
		public GameRuleTests()
		{
			// This runs after GameTest's constructor has replaced the save, so the flags land in
			// the fresh PlayerSave. Without it, a first-find screen could pause the level and
			// leave the timed waits with nothing happening.
			SeenFirstFinds();
		}

		/// <summary>
		/// The object named SpawnPoint is looked up again on every access, so the property always
		/// returns the one that is live at that moment.
		/// </summary>
		static SpawnPointScript Spawn
		{
			get { return Find<SpawnPointScript>("SpawnPoint"); }
		}

		[Fact]
		public void EachBuildingIsPaidInItsOwnCurrencyOrRefused()
		{
			StartLevel(5);
			Build(1, 3, "IceButton");
			Assert.Equal(100, State.Gold);
			Assert.Equal(100, State.Crystal);

			// The XP building takes 100 crystal and no gold, which leaves crystal at zero for the
			// refusals below.
			Build(0, 3, "XPButton");
			Assert.Equal(100, State.Gold);
			Assert.Equal(0, State.Crystal);

			// The second ice tower costs 120
			Build(3, 2, "IceButton");
			// A refused build changes nothing: no tower is placed, no gold is taken and the ice
			// counter stays at 1.
			Assert.Null(Tile(3, 2).CurrentTower);
			Assert.Equal(100, State.Gold);
			Assert.Equal(1, State.iceBuilt);

			// A trap costs 40 crystal, not gold
			Dig("South", "South");
			Build(2, 2, "LandMineButton");
			// With crystal at 0, the mine is refused even though gold is plentiful, and trapsBuilt
			// stays at 0.
			Assert.Null(Tile(2, 2).CurrentMine);
			Assert.Equal(100, State.Gold);
			Assert.Equal(0, State.Crystal);
			Assert.Equal(0, State.trapsBuilt);
		}

		[Fact]
		public void SellingRefundsAndLowersTheNextPrice()
		{
			StartLevel(3);
			Build(1, 2, "IceButton");
			Build(0, 2, "RangeButton");

			// The sell button goes through Build's two taps: the first selects it and the second
			// confirms it. Selling the range support returns crystal, leaving 50, and drops
			// rangeBuilt to 0.
			Build(0, 2, "BuildMenuSellButton");
			Assert.Null(Tile(0, 2).CurrentSupport);
			Assert.Equal(50, State.Crystal);
			Assert.Equal(0, State.rangeBuilt);

			// Selling the only ice tower brings gold to 150 and iceBuilt back to 0, so the next
			// ice tower costs the first-tower price again: 150 - 100 = 50.
			Build(1, 2, "BuildMenuSellButton");
			Assert.Equal(150, State.Gold);
			Build(3, 2, "IceButton");
			Assert.Equal(50, State.Gold);
			Assert.Equal(1, State.iceBuilt);
		}

		[Fact]
		public void StackingBonusGrowsWithTowersOfTheSameElement()
		{
			// These save flags are set before StartLevel so they are already in the save when the
			// level loads.
			Utils.playerSave.GoldBonus1 = Utils.playerSave.GoldBonus2 = true;
			Utils.playerSave.TowerUpgrades[0].StackBonus = Utils.playerSave.TowerUpgrades[1].StackBonus = true;
			StartLevel(1);
			Build(1, 2, "IceButton");
			TowerScript ice = Tile(1, 2).CurrentTower;
			Assert.Equal(0, ice.StackingBonusPercentage);

			Build(3, 2, "IceButton");
			Build(1, 3, "FireButton");
			// Worked through: one ice tower gives 0, two give 0.05 each, and three give 0.1, so
			// each other tower of the same element adds 5%. The lone fire tower stays at 0.
			// Doubles are compared to 6 decimal places.
			Assert.Equal(0.05, ice.StackingBonusPercentage, 6);
			Assert.Equal(0.05, Tile(3, 2).CurrentTower.StackingBonusPercentage, 6);
			Assert.Equal(0, Tile(1, 3).CurrentTower.StackingBonusPercentage);

			// The gold tile on row 5 pays for a third
			Dig("South", "South", "South", "South");
			Build(3, 3, "IceButton");
			Assert.Equal(0.1, ice.StackingBonusPercentage, 6);
			Assert.Equal(0, Tile(1, 3).CurrentTower.StackingBonusPercentage);

			// Selling one of the three ice towers brings the rest back to 0.05, so the bonus is
			// recalculated when a tower is removed as well as when one is added.
			Build(3, 2, "BuildMenuSellButton");
			Assert.Equal(0.05, ice.StackingBonusPercentage, 6);
		}

		[Fact]
		public void AWaveStartsOnceWhenTheTunnelFirstReachesItsRow()
		{
			StartLevel(5);
			// Three digs south take the tunnel from row 1 to row 4. That starts wave 1, whose
			// single group has GroundLevel 4, and the portal opens on tile (2, 4).
			Assert.Equal(5, State.WaveCount);
			Dig("South", "South", "South");
			Assert.Equal(1, State.WaveNumber);
			Assert.Equal(4, State.CurrentEnemySpawnData.Single().GroundLevel);
			Assert.Equal(Tile(2, 4), Spawn.CurrentGroundTile);

			// Sideways on row 4, then rows 5 and 6 have no wave: no portal opens
			foreach (string side in new[] { "West", "South", "South", "East" })
			{
				// Checked after every step: going west on row 4, whose wave has already started,
				// begins nothing new, and the rows without a wave leave no spawn data and no
				// portal tile.
				Dig(side);
				Assert.Equal(1, State.WaveNumber);
				Assert.Empty(State.CurrentEnemySpawnData);
				Assert.Null(Spawn.CurrentGroundTile);
			}

			// Row 7's two groups come as one wave
			Dig("South");
			// Two groups on the same row start a single wave, so WaveNumber rises by one, not two.
			Assert.Equal(2, State.WaveNumber);
			Assert.Equal(new[] { 7, 7 }, State.CurrentEnemySpawnData.Select(d => d.GroundLevel));
			Assert.Equal(Tile(2, 7), Spawn.CurrentGroundTile);
		}

		[Fact]
		public void SplashHitsOnlyEnemiesWithinItsRadius()
		{
			StartLevel(5);
			// This leaves an open tunnel from (1, 1) down to (1, 3), and the freeze mine goes on
			// (1, 2) inside it.
			Dig("West", "South", "South");
			Build(1, 2, "FreezeMineButton");
			MineScript mine = Tile(1, 2).CurrentMine;
			List<KeyValuePair<float, bool>> hits = new List<KeyValuePair<float, bool>>();
			// At the moment of detonation the handler records each active enemy's distance from
			// the mine and whether that enemy is now frozen.
			mine.MineDetonated += (sender, e) =>
			{
				foreach (EnemyScript enemy in State.ActiveEnemies)
				{
					hits.Add(new KeyValuePair<float, bool>(Vector2.Distance(enemy.Position_World2D, mine.transform.position), enemy.Data.FreezeDuration > 0));
				}
			};

			// Three enemies come up the tunnel three seconds apart; the first sets the freeze trap (radius 100) off
			Dig("South");
			// WaitFor polls every 0.5 s for up to 60 s and fails the test if the mine never goes
			// off.
			WaitFor(() => hits.Count > 0, 60f);

			// Both a near and a far enemy must appear, so that the last check tests both sides of
			// the radius. For example, an enemy at 80 units must be frozen and one at 150 must not
			// be.
			Assert.Contains(hits, h => h.Key <= 100f);
			Assert.Contains(hits, h => h.Key > 100f);
			Assert.All(hits, h => Assert.Equal(h.Key <= 100f, h.Value));
		}

		[Fact]
		public void ABurnPatchMovedOnForgetsTheEnemiesOfItsLastPlace()
		{
			StartLevel(1);
			Build(1, 2, "FireButton");
			Dig("South", "South", "South", "South");
			WaitFor(() => State.ActiveEnemies.Count > 0, 30f);
			EnemyScript enemy = State.ActiveEnemies[0];
			// Freezing holds the enemy still, so both patches are placed relative to one fixed
			// position.
			State.FreezeAllEnemies();

			// A patch burns on the frozen enemy (2.2 s), fades (1 s) and goes 3 s later, the enemy still on it
			GroundTileEffectScript burn = State.ObjectPool.GetAvailableBurnTile();
			burn.ActivateAsSplashTowerBurn(8, enemy.transform.localPosition, Tile(1, 2).CurrentTower, false);
			// The 7 s wait exceeds the patch's 2.2 + 1 + 3 = 6.2 s life, so by now the patch must
			// be inactive.
			Wait(7f);
			Assert.False(burn.IsActive());

			double health = enemy.Data.Health;
			// The patch is reused 300 units above the enemy. Unchanged health a second later shows
			// that it kept no hold on the enemy it last burned.
			burn.ActivateAsSplashTowerBurn(8, enemy.transform.localPosition + new Vector3(0f, 300f, 0f), Tile(1, 2).CurrentTower, false);
			Wait(1f);
			Assert.Equal(health, enemy.Data.Health);
		}

		[Fact]
		public void RelicsFoundAreRecordedByAWin()
		{
			// With the map found, the relics lie in the open tunnel of column 4
			Utils.playerSave.LevelData[1].MapFound = true;
			StartLevel(1);
			// Seeding after the level has loaded fixes every random draw from here on, so the run
			// plays out the same way each time.
			Utils.gameState.random = new System.Random(1);
			Tap("TutorialCloseButton");
			Wait(0.5f);
			Tap("GameMenu_SpeedButton");
			Build(1, 2, "IceButton");
			Build(3, 3, "FireButton");
			Assert.Equal(2, State.RelicCount);

			// Four digs south reach row 5, two digs east reach column 4, and one more dig south
			// finds the first relic.
			Dig("South", "South", "South", "South", "East", "East", "South");
			Assert.Equal(1, State.RelicsCollected);
			Dig("South", "South");
			Assert.Equal(2, State.RelicsCollected);
			Dig("South", "South", "South", "South", "South");
			// The test allows up to 120 s for the boss to die, then 5 s more for the win to be
			// saved.
			WaitFor(() => State.EndState == GameState.EndGameState.BossKilled, 120f);
			Wait(5f);

			Assert.True(Utils.playerSave.LevelData[1].Relic);
			// Both relics of level 1 together add one to TotalRelics and one to AvailableRelics.
			Assert.Equal(1, Utils.playerSave.TotalRelics);
			Assert.Equal(1, Utils.playerSave.AvailableRelics);
		}

		[Fact]
		public void PowerOrbButtonFollowsTheOrbCount()
		{
			Utils.AddDiamonds(2000, false);
			StartLevel(1);
			Assert.False(Active("PowerOrbButton"));

			// Each treasure brings an orb
			for (int i = 0; i < 2; i++)
			{
				Tap("Item_Treasure");
				Tap("Item_Treasure");
				Wait(1f);
			}
			Assert.Equal(2, State.PowerCrystals);
			// The label shows the count after a rich-text size tag, here 2.
			Assert.Contains("PowerOrbLabel: \"<size=-50>x</size>2\"", Screen());

			Build(1, 2, "IceButton");
			Tap("PowerOrbButton");
			Wait(0.3f);
			// GroundTile_2_1 is Tile(1, 2), the ice tower just built, which receives the orb.
			Tap("GroundTile_2_1");
			Wait(0.5f);
			Assert.True(Tile(1, 2).CurrentTower.hasPowerCrystal);
			// With one of the two orbs used, the button stays active and the label falls to 1.
			Assert.True(Active("PowerOrbButton"));
			Assert.Contains("PowerOrbLabel: \"<size=-50>x</size>1\"", Screen());
		}

		[Fact]
		public void SpawnPointOffersOnlyTheSidesThatCanBeDug()
		{
			StartLevel(1);
			Assert.True(Active("DigEastButton") && Active("DigWestButton") && Active("DigSouthButton"));

			// A tower on the east tile (out of dig mode, its arrow lies over it) blocks that side for now: the arrow
			// hides, and a tap there digs nothing
			Tap("GroundTile_3_2");
			Build(3, 1, "IceButton");
			Tap("DigModeButton");
			Wait(0.3f);
			Assert.Equal(Utils.DiggableType.TemporarilyBlocked, Spawn.eastDiggable);
			Assert.False(Active("DigEastButton"));
			Assert.True(Active("DigWestButton") && Active("DigSouthButton"));
			// GroundTile_1_3 is Tile(3, 1), the tile holding the tower. The path keeps its two
			// entries, so the tap dug nothing.
			Tap("GroundTile_1_3");
			Assert.Equal(2, State.Path.Count);

			// Stone to the west, the tunnel to the east: only south is left
			Dig("South", "West");
			Assert.Equal(Utils.DiggableType.Blocked, Spawn.westDiggable);
			Assert.False(Active("DigWestButton") || Active("DigEastButton"));
			Assert.True(Active("DigSouthButton"));
		}

		[Fact]
		public void SupportBridgesReachTheTowersBesideIt()
		{
			Utils.playerSave.GoldBonus1 = true;
			StartLevel(3);
			Build(1, 2, "IceButton");
			// The support at (2, 2) lies between (1, 2) and (3, 2), and a bridge shows only
			// towards each neighbouring tower.
			Build(2, 2, "RangeButton");
			Assert.True(Active("WestBridge"));
			Assert.False(Active("EastBridge") || Active("NorthBridge") || Active("SouthBridge"));

			Build(3, 2, "IceButton");
			Assert.True(Active("WestBridge") && Active("EastBridge"));

			Build(1, 2, "BuildMenuSellButton");
			// Selling the west tower hides only its own bridge, while the east bridge stays.
			Assert.False(Active("WestBridge"));
			Assert.True(Active("EastBridge"));
		}

		[Fact]
		public void ALowerSurvivalScoreKeepsTheBest()
		{
			Utils.playerSave.Unlocked_Survival = true;
			// Level number -1 is the survival mode, the same value the menu's survival button
			// sets.
			EnterLevel(-1);
			Tap("TutorialCloseButton");
			Wait(0.5f);
			Build(1, 2, "FireButton");
			Dig("South", "South");
			WaitFor(() => Active("SurvivalScreen"), 120f);
			Wait(3f);
			// The score is cast to int so it can be compared with the label text and the saved
			// values.
			int best = (int)State.SurvivalScore;
			Assert.True(best > 0);

			// Again, with no tower this time
			Tap("SS_Restart");
			Wait(6f);
			Dig("South", "South");
			WaitFor(() => Active("SurvivalScreen"), 120f);
			Wait(3f);
			int score = (int)State.SurvivalScore;
			Assert.True(score < best);
			// After two attempts, the last score records the second run, while the highest score
			// keeps the first.
			Assert.Equal(2, Utils.playerSave.SurvivalAttempts);
			Assert.Equal(score, (int)Utils.playerData.SurvivalLastScore);
			Assert.Equal(best, (int)Utils.playerData.SurvivalHighestScore);
			string screen = Screen();
			Assert.Contains("ScoreLabel: \"" + score + "\"", screen);
			Assert.Contains("BestScoreLabel: \"" + best + "\"", screen);
		}
	}
}

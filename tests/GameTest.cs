using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Dig;
using Dig.Common;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	// Each test starts the game as the player does, as a fresh process would, on fresh progress kept in a file of its own.
	public abstract class GameTest : IDisposable
	{
		/// <summary>
		/// The file name carries the process id, so test processes run side by side never share
		/// progress; tests inside one process run one after another.
		/// </summary>
		static readonly string prefsFile = Path.Combine(Path.GetTempPath(), "digfender-tests-" + Environment.ProcessId + ".json");

		protected GameTest()
		{
			// The path is set before DeleteAll so the wipe hits this test's file.
			PlayerPrefs.FilePath = prefsFile;
			PlayerPrefs.DeleteAll();
			// Utils holds static state that outlives a test within one process, so every piece is
			// reset before the game boots again.
			Utils.playerSave = new PlayerSave();
			Utils.playerData = new PlayerData();
			Utils.ActiveLevelNumber = null;
			Utils.gameState = null;
			Utils.InGame = false;
			Utils.ShowAds = true;
			Utils.delayAdd = true;
			Utils.HasJeweller = Utils.HasCastle1 = Utils.HasCastle2 = Utils.HasCastle3 = false;
			Utils.UnlockChapter2 = Utils.UnlockChapter3 = Utils.UnlockChapter4 = Utils.UnlockChapter5 = Utils.UnlockSurvival = Utils.UnlockSurvivalReminder = false;
			Utils.currentLevelOriginalData = null;
			Utils.newsItems = Utils.newsOrder = null;
			Utils.LastGameOverTipsShown.Clear();
			// Booted last, so the game sees only the state reset above.
			Example.Host.Start();
		}

		public void Dispose()
		{
			// Errors the game logged fail the test even when every assertion passed; they are
			// checked before Reset clears them.
			Assert.Empty(Player.Errors);
			Player.Reset();
			File.Delete(prefsFile);
		}

		protected static void Wait(float seconds)
		{
			Example.Host.Wait(seconds);
		}

		protected static void WaitFor(Func<bool> done, float seconds)
		{
			// Polls every 0.5 s for at most the given time, then checks once more, so a condition
			// met during the last wait still passes.
			for (float t = 0f; t < seconds && !done(); t += 0.5f)
			{
				Wait(0.5f);
			}
			Assert.True(done());
		}

		protected static void Tap(string name)
		{
			Example.Host.Tap(name);
		}

		protected static string Screen()
		{
			return Example.Host.Show();
		}

		protected static bool Active(string name)
		{
			return Player.ActiveObjects().Any(o => o.name == name);
		}

		protected static T Find<T>(string name) where T : Component
		{
			return Example.Host.Find(name).GetComponent<T>();
		}

		// The first castle chosen, and the first-find screens (resources, new enemies), which pause the game until
		// closed, seen
		protected static void SeenFirstFinds()
		{
			Utils.SetSelectedCastle(0);
			foreach (FieldInfo f in typeof(PlayerSave).GetFields())
			{
				// Flags whose names contain Tip stay false.
				if (f.FieldType == typeof(bool) && f.Name.StartsWith("Seen") && !f.Name.Contains("Tip"))
				{
					f.SetValue(Utils.playerSave, true);
				}
			}
		}

		// The menu's way into a level (MenuScreen.LoadLevel); the camera comes up and the HUD slides in.
		protected static void EnterLevel(int level)
		{
			// A level is entered only from the loaded menu scene; 10 s covers the boot.
			WaitFor(() => Player.LoadedScenes.Contains("MenuScene"), 10f);
			Utils.ActiveLevelNumber = level;
			Application.LoadLevel("GamePreScene");
			Wait(6f);
		}

		// A level played before (no startup tutorial)
		protected static void StartLevel(int level)
		{
			Utils.playerSave.LevelData[level].Unlocked = true;
			// At least one star marks the level as played before, which skips the startup
			// tutorial; Max keeps a higher count a test set.
			Utils.playerSave.LevelData[level].Stars = Math.Max(1, Utils.playerSave.LevelData[level].Stars);
			EnterLevel(level);
		}

		protected static GameState State
		{
			get { return Utils.gameState; }
		}

		protected static GroundTileScript Tile(int x, int y)
		{
			// Row comes first in the name: Tile(1, 2) finds "GroundTile_2_1".
			return Example.Host.Find("GroundTile_" + y + "_" + x).GetComponent<GroundTileScript>();
		}

		// Digs a side as soon as the spawn point offers it (the portal closes when a wave has come out); out of dig
		// mode (a tile was selected) the dig mode button brings the arrows back.
		protected static void Dig(params string[] sides)
		{
			foreach (string side in sides)
			{
				string arrow = "Dig" + side + "Button";
				WaitFor(() => Active(arrow) || Active("DigModeButton"), 60f);
				// With neither arrow shown, a tile was selected; the dig mode button brings the
				// arrows back first.
				if (!Active(arrow))
				{
					Tap("DigModeButton");
					Wait(0.3f);
				}
				Tap(arrow);
				Wait(0.5f);
			}
		}

		// Two taps: the card, then the build.
		protected static void Build(int x, int y, string button)
		{
			Tap("GroundTile_" + y + "_" + x);
			Wait(0.5f);
			Tap(button);
			Wait(0.3f);
			Tap(button);
			Wait(0.5f);
		}

		// Boot, splash, then the title once its buttons have faded in.
		protected static void Title()
		{
			Wait(7f);
		}

		protected static void MainMenu()
		{
			Title();
			Tap("TS_StartButton");
			Wait(1f);
		}

		// Chooses a level on the map; the game records the wins and goes back to the menu (Game.LoadNextScene).
		protected static void PlayLevel(int level, int stars, params int[] won)
		{
			Tap("LevelButton_" + level);
			Wait(3f);
			foreach (int w in won)
			{
				// Each listed level is recorded as a win, with lastResult_Stars set so the menu
				// has a result to show on return.
				Utils.gameState = LevelDefinitions.GetLevel(w);
				Utils.playerSave.SaveNormalModeVictory(w, stars, true, 1, 1);
				Utils.lastResult_Stars = stars;
			}
			// Persistent objects are reset before the menu scenes load again.
			Utils.ResetPersisentObjects();
			Application.LoadLevel("MenuPreScene");
			Wait(2f);
		}
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dig.Common
{
	/// <summary>
	/// Everything about the level being played, made fresh for each play by LevelDefinitions.
	/// </summary>
	public class GameState
	{
		public enum EndGameState
		{
			NoEnd,
			StonesZero,
			BossKilled
		}

		private const double StackingBonusPerTower = 0.05;

		// Level
		public LevelDefinition LevelDefinition;
		public bool SurvivalMode;
		public ObjectPoolManager ObjectPool;
		public System.Random random = new System.Random();

		// Flow
		public bool Paused;
		public bool speedMode;
		public bool EndGame;
		public EndGameState EndState = EndGameState.NoEnd;
		public bool MuteGameAudio;
		public bool OfferingVideoAd;
		public DateTime SecondsPlayedTime = DateTime.Now;
		private double secondsPlayed;

		// Tunnel
		public List<GroundTileScript> Path = new List<GroundTileScript>();
		public List<Vector3> BossPath = new List<Vector3>();
		public int BossY;
		public bool BossTileDug;
		public bool SpawnOppositeSide;

		// Waves and enemies
		public List<EnemySpawnData> CurrentEnemySpawnData = new List<EnemySpawnData>();
		public List<EnemyScript> ActiveEnemies = new List<EnemyScript>();
		public int WaveNumber;
		public int WaveCount;
		public int EnemySpawnGroundLevel = 1;
		public int NextEnemySpawnGroundLevel;
		public EnemyScript FinalBoss;
		public bool FinalBossMode;
		public Utils.EnemyType NewlySeenEnemy;
		public int NewlySeenEnemyLevel;
		public int skullEnemyCountBonus;
		public int skullEnemyHPBonus;
		public int skullEnemySpeedBonus;
		public int skullEnemyGoldBonus;
		private int enemyKillCount;
		private int enemyZCount;

		// Resources
		public double Gold;
		public int Crystal;
		private int powerCrystals;
		public bool PowerOrbMode;
		public int DiamondsMined;
		public int DiamondsSpent;
		public event EventHandler PowerOrbsUpdated;

		// Buildings standing, by element or kind
		public int iceBuilt;
		public int fireBuilt;
		public int lightningBuilt;
		public int earthBuilt;
		public int damageBuilt;
		public int XPBuilt;
		public int rangeBuilt;
		public int goldBuilt;
		public int trapsBuilt;
		public int MineDetonationCount;

		// Castle
		public int GameCastle;
		public bool GateActive;
		public bool Gate2Active;
		public int TowersRemaining;
		public int TowersRemainingMax;

		// Map and relics
		public bool MapAlreadyCollected;
		public bool RelicAlreadyCollected;
		public bool RelicMode;
		public bool MapCollected;
		public int RelicCount;
		public int Relics;
		public bool Relic1;
		public bool Relic2;
		public bool Relic3;
		public bool Relic4;

		// Survival
		public double SurvivalScore;

		// Tutorials
		public bool tutorial01_ShowDigHelp;
		public bool tutorial01_BuildIceTower;
		public bool tutorial01_BuildFireTower;
		public bool tutorial01_DigEnemies;
		public bool tutorial01_AffordTower;
		public bool tutorial02_CanUpgradeTower;
		public bool tutorial02_ShowGameSpeed;
		public bool tutorial02_UpgradeATower;
		public Vector3 tutorial02_UpgradeATowerPosition;
		public bool tutorial03_BuildIce;
		public bool tutorial03_BuildRange;
		public bool tutorial03_BuildLightning;
		public bool tutorial05_BuildTrap;
		public bool tutorial05_TrapSummary;

		public GameState(LevelDefinition levelDefinition)
		{
			LevelDefinition = levelDefinition;
			SurvivalMode = levelDefinition.LevelNumber == -1;

			if (!SurvivalMode)
			{
				LevelData levelData = Utils.playerSave.LevelData[levelDefinition.LevelNumber];
				MapAlreadyCollected = levelData.MapFound;
				RelicAlreadyCollected = levelData.Relic;
				RelicMode = MapAlreadyCollected && !RelicAlreadyCollected;
			}

			// Castle towers and gates: the Hills and the Ports have a second gate
			GameCastle = Utils.GetSelectedCastle();
			GateActive = true;

			switch ((Utils.Castle)GameCastle)
			{
				case Utils.Castle.Outcrop:
					TowersRemainingMax = 10;
					break;
				case Utils.Castle.Forest:
					TowersRemainingMax = 8;
					break;
				default:
					TowersRemainingMax = 7;
					Gate2Active = true;
					break;
			}

			TowersRemaining = TowersRemainingMax;

			Gold = 200 + (Utils.playerSave.GoldBonus1 ? 100 : 0) + (Utils.playerSave.GoldBonus2 ? 100 : 0);
			Crystal = 100 + (Utils.playerSave.CrystalBonus1 ? 50 : 0);
		}

		public float SpeedModifier
		{
			get { return speedMode ? 2f : 1f; }
		}

		public int PowerCrystals
		{
			get { return powerCrystals; }
			set
			{
				powerCrystals = value;

				if (PowerOrbsUpdated != null)
					PowerOrbsUpdated(this, EventArgs.Empty);
			}
		}

		public int RelicsCollected
		{
			get { return Relics; }
		}

		#region Economy

		public bool BuyTower(Utils.TowerType type, int price)
		{
			if (Gold < price)
				return false;

			Gold -= price;
			CountTower(type, 1);
			return true;
		}

		public void SellTower(Utils.TowerType type, int price)
		{
			Gold += price;
			CountTower(type, -1);
		}

		public bool BuySupport(Utils.SupportType type, int price)
		{
			if (Crystal < price)
				return false;

			Crystal -= price;
			CountSupport(type, 1);
			return true;
		}

		public void SellSupportTower(Utils.SupportType type, int price)
		{
			Crystal += price;
			CountSupport(type, -1);
		}

		public bool BuyTrap(int price)
		{
			if (Crystal < price)
				return false;

			Crystal -= price;
			trapsBuilt++;
			return true;
		}

		public bool SpendGold(int price)
		{
			if (Gold < price)
				return false;

			Gold -= price;
			return true;
		}

		public int GeTowerCount()
		{
			return iceBuilt + fireBuilt + lightningBuilt + earthBuilt;
		}

		public int GetSupportCount()
		{
			return damageBuilt + XPBuilt + rangeBuilt + goldBuilt;
		}

		/// <summary>
		/// With the element's stacking upgrade, each tower gains 5% for every other tower of its element.
		/// </summary>
		public double GetStackingBonusPercentage(Utils.TowerType type)
		{
			int towers = 0;

			if (Utils.IsIceTowerType(type) && Utils.playerSave.HasIceStackingUpgrade())
				towers = iceBuilt;
			else if (Utils.IsFireTowerType(type) && Utils.playerSave.HasFireStackingUpgrade())
				towers = fireBuilt;
			else if (Utils.IsLightningTowerType(type) && Utils.playerSave.HasLightningStackingUpgrade())
				towers = lightningBuilt;
			else if (Utils.IsEarthTowerType(type) && Utils.playerSave.HasEarthStackingUpgrade())
				towers = earthBuilt;

			return towers > 1 ? (towers - 1) * StackingBonusPerTower : 0;
		}

		// Upgraded towers count under their element
		private void CountTower(Utils.TowerType type, int change)
		{
			if (Utils.IsIceTowerType(type))
				iceBuilt += change;
			else if (Utils.IsFireTowerType(type))
				fireBuilt += change;
			else if (Utils.IsLightningTowerType(type))
				lightningBuilt += change;
			else if (Utils.IsEarthTowerType(type))
				earthBuilt += change;
		}

		private void CountSupport(Utils.SupportType type, int change)
		{
			switch (type)
			{
				case Utils.SupportType.Damage:
					damageBuilt += change;
					break;
				case Utils.SupportType.XP:
					XPBuilt += change;
					break;
				case Utils.SupportType.Range:
					rangeBuilt += change;
					break;
				case Utils.SupportType.Gold:
					goldBuilt += change;
					break;
			}
		}

		#endregion

		#region Waves and enemies

		/// <summary>
		/// Readies the level's waves for the row just dug into. Returns true if a wave will spawn.
		/// </summary>
		public bool SetNextEnemyData(float startDelay)
		{
			bool waveStarts = false;

			for (int i = 0; i < LevelDefinition.EnemySpawns.Count; i++)
			{
				EnemySpawnData spawnData = LevelDefinition.EnemySpawns[i];

				if (!spawnData.Used && spawnData.GroundLevel == EnemySpawnGroundLevel)
				{
					spawnData.Used = true;
					spawnData.SetRelicEnemyBonuses();
					spawnData.AddStartDelay(startDelay);
					CurrentEnemySpawnData.Add(spawnData);
					waveStarts = true;
				}
			}

			return waveStarts;
		}

		/// <summary>
		/// Way-points through the boss cavern, from the tunnel's last tile (first) to the portal (last):
		/// the boss wave walks from the portal across the cavern to below the opening, then up into the tunnel.
		/// </summary>
		public void CreateBossPath(Vector3 spawnPosition)
		{
			Vector3 openingPosition = Path[Path.Count - 1].Position;

			BossPath.Clear();
			BossPath.Add(openingPosition);

			if (spawnPosition.x != openingPosition.x)
				BossPath.Add(new Vector3(openingPosition.x, spawnPosition.y, openingPosition.z));

			BossPath.Add(spawnPosition);
		}

		public GroundTileScript GetPreviousTileInPath(GroundTileScript tile)
		{
			int index = Path.IndexOf(tile);
			return index > 0 ? Path[index - 1] : null;
		}

		/// <summary>
		/// Depth for a new enemy: fliers above walkers, large fliers between them, each newer enemy in front of the last.
		/// </summary>
		public float GetEnemyZIndex(bool isFlying, bool isLarge)
		{
			enemyZCount = (enemyZCount + 1) % 1000;
			float layer = isLarge ? -0.3f : (isFlying ? -0.6f : 0f);
			return layer - enemyZCount * 0.0001f;
		}

		/// <summary>
		/// Hits every active enemy within radius of the world position (and the aimed-at target when hitTarget is set),
		/// then stuns those still alive.
		/// </summary>
		public void DealSplashDamage(Vector2 position, float radius, ProjectileData data, float stunDuration, bool hitTarget, EnemyScript target)
		{
			// Hits can kill, split or splash further, which changes ActiveEnemies
			List<EnemyScript> enemies = new List<EnemyScript>(ActiveEnemies);

			for (int i = 0; i < enemies.Count; i++)
			{
				EnemyScript enemy = enemies[i];

				if (enemy != null && enemy.IsActive() &&
					(Vector2.Distance(enemy.Position_World2D, position) <= radius || (hitTarget && enemy == target)))
				{
					if (!enemy.Hit(data) && stunDuration > 0)
						enemy.Stun(stunDuration);
				}
			}
		}

		public void FreezeAllEnemies()
		{
			ProjectileData data = new ProjectileData();
			data.FreezeDuration = 10;
			data.ForceFreeze = true;

			for (int i = 0; i < ActiveEnemies.Count; i++)
			{
				if (ActiveEnemies[i] != null && ActiveEnemies[i].IsActive())
					ActiveEnemies[i].SetEffects(data);
			}
		}

		public void IncrementEnemyKillCount()
		{
			enemyKillCount++;
		}

		#endregion

		#region Play time

		public void LogSecondsPlayed(bool isPausing)
		{
			if (isPausing)
				UpdateSecondsPlayed();
			else
				SecondsPlayedTime = DateTime.Now;
		}

		/// <summary>
		/// Seconds played in this game, time spent in the background left out.
		/// </summary>
		public int GetTotalGameTime()
		{
			UpdateSecondsPlayed();
			return (int)secondsPlayed;
		}

		private void UpdateSecondsPlayed()
		{
			TimeSpan playedTime = DateTime.Now - SecondsPlayedTime;

			if (playedTime.TotalSeconds > 0)
				secondsPlayed += playedTime.TotalSeconds;

			SecondsPlayedTime = DateTime.Now;
		}

		#endregion
	}
}

using System.Collections.Generic;

namespace Dig.Common
{
	/// <summary>
	/// One level's map and waves. Rows are tile codes, five a row from the first row below the castle;
	/// the boss cavern follows the last row.
	/// </summary>
	public class LevelDefinition
	{
		// Rows past the level's end that Game reads while laying out the boss cavern
		private const int BossMarginRows = 5;

		public int LevelNumber;
		public int LevelLength;
		public List<string[]> Rows = new List<string[]>();
		public List<EnemySpawnData> EnemySpawns = new List<EnemySpawnData>();

		public LevelDefinition(int levelNumber, List<string[]> rows)
		{
			LevelNumber = levelNumber;
			LevelLength = rows.Count;
			Rows.AddRange(rows);

			for (int i = 0; i < BossMarginRows; i++)
			{
				Rows.Add(null);
			}
		}

		public bool IsGroundRow(int row)
		{
			return row < LevelLength;
		}

		public bool IsBossRow(int row)
		{
			return row == LevelLength;
		}

		public int GetRelicCount()
		{
			int relics = 0;

			for (int row = 0; row < LevelLength; row++)
			{
				for (int col = 0; col < Rows[row].Length; col++)
				{
					if (Rows[row][col].Contains("R"))
						relics++;
				}
			}

			return relics;
		}

		// One wave a row that has enemies
		public int GetWaveCount()
		{
			List<int> waveRows = new List<int>();

			for (int i = 0; i < EnemySpawns.Count; i++)
			{
				if (!waveRows.Contains(EnemySpawns[i].GroundLevel))
					waveRows.Add(EnemySpawns[i].GroundLevel);
			}

			return waveRows.Count;
		}

		// Campaign levels offer what the levels up to them have introduced (Game.HandleLevelSpecifics); survival offers all
		public bool IsTowerLocked(Utils.TowerType type)
		{
			switch (type)
			{
				case Utils.TowerType.Lightning:
					return IsLockedBefore(2);
				case Utils.TowerType.Earth:
					return IsLockedBefore(4);
				case Utils.TowerType.LongBolt:
					return IsLockedBefore(6);
				case Utils.TowerType.Rapid:
					return IsLockedBefore(7);
				case Utils.TowerType.Branching:
					return IsLockedBefore(8);
				case Utils.TowerType.Splash:
					return IsLockedBefore(10);
				case Utils.TowerType.FrostBolt:
					return IsLockedBefore(11);
				case Utils.TowerType.FireBomb:
					return IsLockedBefore(12);
				case Utils.TowerType.Concussion:
					return IsLockedBefore(14);
				case Utils.TowerType.Charging:
					return IsLockedBefore(15);
			}

			return false;
		}

		public bool IsSupportLocked(Utils.SupportType type)
		{
			switch (type)
			{
				case Utils.SupportType.Range:
				case Utils.SupportType.XP:
					return IsLockedBefore(3);
				case Utils.SupportType.Damage:
					return IsLockedBefore(9);
				case Utils.SupportType.Gold:
					return IsLockedBefore(19);
			}

			return false;
		}

		public bool IsMineLocked(Utils.MineType type)
		{
			switch (type)
			{
				case Utils.MineType.Damage:
				case Utils.MineType.Freeze:
					return IsLockedBefore(5);
				case Utils.MineType.Sticky:
					return IsLockedBefore(13);
				case Utils.MineType.Acid:
					return IsLockedBefore(22);
			}

			return false;
		}

		private bool IsLockedBefore(int firstLevel)
		{
			return LevelNumber > 0 && LevelNumber < firstLevel;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Dig.Common
{
	/// <summary>
	/// Makes the game state for a level from the level data file, Resources/Levels.txt.
	/// </summary>
	public static class LevelDefinitions
	{
		private const int SurvivalLevelNumber = -1;

		public static GameState GetLevel(int levelNumber)
		{
			return new GameState(LoadLevel(levelNumber));
		}

		public static GameState GetSurvivalLevel()
		{
			return new GameState(LoadLevel(SurvivalLevelNumber));
		}

		// "layout NAME" is followed by its rows, five tile codes each; "level NUMBER LAYOUT" by its waves,
		// "row enemy count startTime interval lanes" as EnemySpawnData takes them. '#' starts a comment line.
		private static LevelDefinition LoadLevel(int levelNumber)
		{
			Dictionary<string, List<string[]>> layouts = new Dictionary<string, List<string[]>>();
			List<string[]> layoutRows = null;
			LevelDefinition level = null;

			foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "Levels.txt")))
			{
				string[] fields = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

				if (fields.Length == 0 || fields[0].StartsWith("#"))
					continue;

				if (fields[0] == "layout" || fields[0] == "level")
				{
					// The level asked for ends where the next block starts
					if (level != null)
						break;

					layoutRows = null;

					if (fields[0] == "layout")
					{
						layoutRows = new List<string[]>();
						layouts.Add(fields[1], layoutRows);
					}
					else if (int.Parse(fields[1]) == levelNumber)
					{
						level = new LevelDefinition(levelNumber, layouts[fields[2]]);
					}
				}
				else if (layoutRows != null)
				{
					layoutRows.Add(fields);
				}
				else if (level != null)
				{
					level.EnemySpawns.Add(new EnemySpawnData(int.Parse(fields[0]), fields[1], int.Parse(fields[2]),
						float.Parse(fields[3], CultureInfo.InvariantCulture), float.Parse(fields[4], CultureInfo.InvariantCulture), fields[5]));
				}
			}

			return level;
		}
	}
}

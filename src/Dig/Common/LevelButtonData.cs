/*
 * Per-level progress record holding the star count, the unlock, map and relic flags, and attempt
 * counters. The copy constructor gives a separate snapshot, so an old state can be kept and
 * compared against later changes.
 */
using UnityEngine;

namespace Dig.Common
{
	public class LevelData
	{
		public int LevelNumber;
		public int Stars;
		public bool Unlocked;
		public bool MapFound;
		public bool Relic;
		public bool Perfected;
		public int Attempts;
		public int Attempts_Quit;
		public int Attempts_Fail;
		public int Attempts_Success;

		public LevelData()
		{
		}
		
		/// <summary>
		/// Copies all ten fields one by one; a field added later must be added here too, or copies
		/// will leave it at its default.
		/// </summary>
		public LevelData(LevelData copy)
		{
			LevelNumber = copy.LevelNumber;
			Stars = copy.Stars;
			Unlocked = copy.Unlocked;
			MapFound = copy.MapFound;
			Relic = copy.Relic;
			Perfected = copy.Perfected;
			Attempts = copy.Attempts;
			Attempts_Quit = copy.Attempts_Quit;
			Attempts_Fail = copy.Attempts_Fail;
			Attempts_Success = copy.Attempts_Success;
		}
	}
}

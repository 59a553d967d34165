// Stand-in for Unity's Social API (UnityEngine.Social): a local player signs in; scores and achievements are kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }

		void Authenticate(Action<bool> callback);
	}
}

namespace UnityEngine
{
	public static class Social
	{
		// Best score on each leaderboard and progress of each achievement, by id.
		internal static Dictionary<string, long> Scores = new Dictionary<string, long>();
		static Dictionary<string, double> achievements = new Dictionary<string, double>();

		public static ILocalUser localUser { get; private set; } = new LocalUser();

		// A fresh player (Player.Reset): signed out, nothing reported.
		internal static void Reset()
		{
			localUser = new LocalUser();
			Scores.Clear();
			achievements.Clear();
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			long best;
			if (!Scores.TryGetValue(board, out best) || score > best)
			{
				Scores[board] = score;
			}
			callback(true);
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			double reached;
			if (!achievements.TryGetValue(achievementID, out reached) || progress > reached)
			{
				achievements[achievementID] = progress;
			}
			callback(true);
		}

		public static void ShowAchievementsUI()
		{
			Console.WriteLine("Achievements: " + string.Join(", ", achievements.Select(a => a.Key + " " + a.Value + "%")));
		}

		public static void ShowLeaderboardUI()
		{
			Console.WriteLine("Leaderboards: " + string.Join(", ", Scores.Select(s => s.Key + " " + s.Value)));
		}

		class LocalUser : ILocalUser
		{
			public bool authenticated { get; private set; }

			public void Authenticate(Action<bool> callback)
			{
				authenticated = true;
				callback(true);
			}
		}
	}
}

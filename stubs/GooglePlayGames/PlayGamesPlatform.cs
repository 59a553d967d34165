// Stand-in for Google Play Games' PlayGamesPlatform: the Social stand-in is the platform; a leaderboard shows its kept score.
using System;
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

		public static PlayGamesPlatform Activate()
		{
			return Instance;
		}

		/// <summary>
		/// Prints; opens no leaderboard UI.
		/// </summary>
		public void ShowLeaderboardUI(string leaderboardId)
		{
			long score;
			Console.WriteLine("Leaderboard " + leaderboardId + ": " + (Social.Scores.TryGetValue(leaderboardId, out score) ? score.ToString() : "no score"));
		}
	}
}

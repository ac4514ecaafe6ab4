using UnityEngine;

/// <summary>
/// Stand-in of the platform's leaderboards: nothing is sent; each report is logged.
/// </summary>
public static class FLeaderboardManager
{
	public enum LeaderboardTypes { TotalStars, TotalScore }

	public static void ReportScore(LeaderboardTypes board, long score)
	{
		Debug.Log("FLeaderboardManager: " + board + " " + score + " (no leaderboards in this build)");
	}
}

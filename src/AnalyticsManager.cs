/*
 * Each method builds a dictionary of values read from the board or configuration and hands it with
 * a fixed event name to UnityAnalytics.CustomEvent; enums go in as strings, scores are read from
 * PlayerScores indexed by (int)Side, and the methods with nothing to report send an empty
 * dictionary.
 */
using System.Collections.Generic;
using UnityEngine.Cloud.Analytics;
using Rummy500;

/// <summary>
/// Sends one named analytics event per navigation or game step, with the values that describe it.
/// </summary>
public static class AnalyticsManager
{
	public static void Log_Nav_MainMenuResume(RummyBoard board)
	{
		UnityAnalytics.CustomEvent("Nav_MainMenuResume", new Dictionary<string, object> {
			{ "difficulty", board.Config.Difficulty.ToString() },
			{ "stage", board.Stage.ToString() },
			{ "handCount", board.ScoreCard.HandCount },
			{ "playerScore", board.PlayerScores[(int)Side.Player] },
			{ "opponentScore", board.PlayerScores[(int)Side.Opponent] }
		});
	}

	public static void Log_Nav_MainMenuNewGame(RummyConfiguration config)
	{
		UnityAnalytics.CustomEvent("Nav_MainMenuNewGame", new Dictionary<string, object> {
			{ "difficulty", config.Difficulty.ToString() },
			{ "gameType", config.Type.ToString() }
		});
	}

	public static void Log_Game_GameOver(RummyBoard board, bool levelUp, int experience)
	{
		// won is true only when the board's winner is the player side.
		UnityAnalytics.CustomEvent("Game_GameOver", new Dictionary<string, object> {
			{ "difficulty", board.Config.Difficulty.ToString() },
			{ "won", board.Winner == Side.Player },
			{ "forfeit", board.ScoreCard.IsForfeit },
			{ "handCount", board.ScoreCard.HandCount },
			{ "playerScore", board.PlayerScores[(int)Side.Player] },
			{ "opponentScore", board.PlayerScores[(int)Side.Opponent] },
			{ "levelUp", levelUp },
			{ "experience", experience }
		});
	}

	public static void Log_Game_MainMenu()
	{
		UnityAnalytics.CustomEvent("Game_MainMenu", new Dictionary<string, object>());
	}

	public static void Log_Nav_SideMenuStatistics()
	{
		UnityAnalytics.CustomEvent("Nav_SideMenuStatistics", new Dictionary<string, object>());
	}

	public static void Log_Nav_SideMenuRules()
	{
		UnityAnalytics.CustomEvent("Nav_SideMenuRules", new Dictionary<string, object>());
	}
}

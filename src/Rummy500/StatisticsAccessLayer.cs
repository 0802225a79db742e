/*
 * Keeps per-difficulty game and hand statistics, plus one experience total, in the statistics
 * dictionary from StorageManager. It also queues a GameEvent for each change. Record methods read
 * the current value, write the new one back as a string, add an event, then call
 * StorageManager.StatisticsUpdated to persist the dictionary. StatisticsSynchronized merges server
 * values by keeping the larger of the local and online value for each statistic, and
 * MigrateOfflineStatistics queues the current totals once. Local names come from GetStatisticName
 * and online keys from GameEvent.CreateKey, and the two naming schemes meet only in the sync
 * method.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rummy500
{
	public static class StatisticsAccessLayer
	{
		/// <summary>
		/// Builds the local dictionary key: Victory with Medium gives
		/// "StatisticType.Victory.Medium". Experience never gets a suffix, so it has one key
		/// whatever difficulty is passed, and a difficulty other than Easy, Medium or Hard adds no
		/// suffix either.
		/// </summary>
		private static String GetStatisticName (StatisticType type, Difficulty difficulty)
		{
			string name = null;
			switch (type) {
			case StatisticType.GameCount:				name = "StatisticType.GameCount";		break;
			case StatisticType.Victory:					name = "StatisticType.Victory";			break;
			case StatisticType.Loss:					name = "StatisticType.Loss";			break;
			case StatisticType.HandsCount:				name = "StatisticType.HandsCount";		break;
			case StatisticType.HandsWon:				name = "StatisticType.HandsWon";		break;
			case StatisticType.BestHand:				name = "StatisticType.BestHand";		break;
			case StatisticType.HighScore:				name = "StatisticType.HighScore";		break;			
			case StatisticType.Experience:				name = "StatisticType.Experience";		break;
			}
			
			if (type != StatisticType.Experience) {
				switch (difficulty) {
				case Difficulty.Easy:						name += ".Easy";						break;
				case Difficulty.Medium:						name += ".Medium";						break;
				case Difficulty.Hard:						name += ".Hard";						break;
				}
			}
			return name;
		}
		
		/// <summary>
		/// Raised after experience changes locally or after a server sync; it is null with no
		/// listeners, hence the null checks before each call.
		/// </summary>
		public static Action PlayerExperienceUpdated;
		
		/// <summary>
		/// A missing key reads as 0. Values may be strings written by the Record methods or objects
		/// copied from the server, and Convert.ToInt32 accepts both.
		/// </summary>
		private static int GetStatistic (string name)
		{
			var stats = StorageManager.StatisticsObject;
			
			int val = 0;
			if (stats.ContainsKey (name)) {
				val = Convert.ToInt32 (stats [name]);
			}
			return val;
		}

		public static int GetStatistic (StatisticType type, Difficulty difficulty)
		{
			var name = GetStatisticName (type, difficulty);
			return GetStatistic (name);
		}

		/// <summary>
		/// Runs once per install: the flag lives in local settings, so the current totals are
		/// queued as upload events only until the flag is set. The queued events of the same
		/// statistics are dropped, as the totals hold them. Experience is not part of this
		/// migration.
		/// </summary>
		public static void MigrateOfflineStatistics ()
		{
			// LocalValue returns null for a setting never stored, which is what marks the
			// migration as not yet done; only the flag's presence matters.
			var migratedFlag = StorageManager.LocalValue ("Statistics.MigrationDone");
			if (migratedFlag == null) {
				// The filter matches only GameEvents, so other AppEvent types and difficulties
				// above Hard stay queued.
				StorageManager.RemoveAppEvents (appEvent => {
					var gameEvent = appEvent as GameEvent;
					return gameEvent != null && gameEvent.statistic != StatisticType.Experience && gameEvent.difficulty <= Difficulty.Hard;
				});
				// Queues seven totals for each of three difficulties, 21 events in all; since each
				// AddAppEvent may start an upload once ten are queued, a batch can be sent partway
				// through this loop.
				for (Difficulty i=Difficulty.Easy; i<=Difficulty.Hard; i++) {
					var val = GetStatistic (StatisticType.GameCount, i);
					StorageManager.AddAppEvent (new GameEvent (GameMode.Regular, i, StatisticType.GameCount, val));

					val = GetStatistic (StatisticType.Victory, i);
					StorageManager.AddAppEvent (new GameEvent (GameMode.Regular, i, StatisticType.Victory, val));

					val = GetStatistic (StatisticType.Loss, i);
					StorageManager.AddAppEvent (new GameEvent (GameMode.Regular, i, StatisticType.Loss, val));

					val = GetStatistic (StatisticType.HandsCount, i);
					StorageManager.AddAppEvent (new GameEvent (GameMode.Regular, i, StatisticType.HandsCount, val));

					val = GetStatistic (StatisticType.HandsWon, i);
					StorageManager.AddAppEvent (new GameEvent (GameMode.Regular, i, StatisticType.HandsWon, val));

					val = GetStatistic (StatisticType.BestHand, i);
					StorageManager.AddAppEvent (new GameEvent (GameMode.Regular, i, StatisticType.BestHand, val));

					val = GetStatistic (StatisticType.HighScore, i);
					StorageManager.AddAppEvent (new GameEvent (GameMode.Regular, i, StatisticType.HighScore, val));
				}
				// Set only after every total is queued, so the whole queueing step runs again on a
				// later call if this line is never reached.
				StorageManager.SetLocalValue("Statistics.MigrationDone", true);
			}
		}

		/// <summary>
		/// Keeps the larger of local and online value per statistic and never lowers a local
		/// number: local Victory.Easy "5" with online 7 becomes 7, while online 3 leaves 5.
		/// Statistics absent online stay as they are.
		/// </summary>
		public static void StatisticsSynchronized (Dictionary<string, object> onlineStats)
		{
			var stats = StorageManager.StatisticsObject;
			
			// Easy Experience is used as a total experience
			var name = GetStatisticName (StatisticType.Experience, Difficulty.Easy);
			var key = GameEvent.CreateKey (GameMode.Regular, Difficulty.Easy, StatisticType.Experience);
			if (onlineStats.ContainsKey (key) && Convert.ToInt32 (onlineStats [key]) > GetStatistic (name)) {
				// Stores the online object as it is, not as a string; GetStatistic converts either
				// form.
				stats [name] = onlineStats [key];
			}

			for (Difficulty i=Difficulty.Easy; i<=Difficulty.Hard; i++) {
				
				name = GetStatisticName (StatisticType.GameCount, i);
				key = GameEvent.CreateKey (GameMode.Regular, i, StatisticType.GameCount);
				if (onlineStats.ContainsKey (key) && Convert.ToInt32 (onlineStats [key]) > GetStatistic (name)) {
					stats [name] = onlineStats [key];
				}
				
				name = GetStatisticName (StatisticType.Victory, i);
				key = GameEvent.CreateKey (GameMode.Regular, i, StatisticType.Victory);
				if (onlineStats.ContainsKey (key) && Convert.ToInt32 (onlineStats [key]) > GetStatistic (name)) {
					stats [name] = onlineStats [key];
				}
				
				name = GetStatisticName (StatisticType.Loss, i);
				key = GameEvent.CreateKey (GameMode.Regular, i, StatisticType.Loss);
				if (onlineStats.ContainsKey (key) && Convert.ToInt32 (onlineStats [key]) > GetStatistic (name)) {
					stats [name] = onlineStats [key];
				}
				
				name = GetStatisticName (StatisticType.HandsCount, i);
				key = GameEvent.CreateKey (GameMode.Regular, i, StatisticType.HandsCount);
				if (onlineStats.ContainsKey (key) && Convert.ToInt32 (onlineStats [key]) > GetStatistic (name)) {
					stats [name] = onlineStats [key];
				}
				
				name = GetStatisticName (StatisticType.HandsWon, i);
				key = GameEvent.CreateKey (GameMode.Regular, i, StatisticType.HandsWon);
				if (onlineStats.ContainsKey (key) && Convert.ToInt32 (onlineStats [key]) > GetStatistic (name)) {
					stats [name] = onlineStats [key];
				}
				
				name = GetStatisticName (StatisticType.BestHand, i);
				key = GameEvent.CreateKey (GameMode.Regular, i, StatisticType.BestHand);
				if (onlineStats.ContainsKey (key) && Convert.ToInt32 (onlineStats [key]) > GetStatistic (name)) {
					stats [name] = onlineStats [key];
				}
				
				name = GetStatisticName (StatisticType.HighScore, i);
				key = GameEvent.CreateKey (GameMode.Regular, i, StatisticType.HighScore);
				if (onlineStats.ContainsKey (key) && Convert.ToInt32 (onlineStats [key]) > GetStatistic (name)) {
					stats [name] = onlineStats [key];
				}
			}
			
			// Persists the merged dictionary once, after all comparisons.
			StorageManager.StatisticsUpdated();
			
			if (PlayerExperienceUpdated != null) {
				PlayerExperienceUpdated();
			}
		}

		/// <summary>
		/// Adds a delta to the single experience total: stored 120 plus 30 saves "150". The queued
		/// event carries the delta 30, not the new total.
		/// </summary>
		public static void RecordExperience (int experience)
		{
			var stats = StorageManager.StatisticsObject;
			
			var name = GetStatisticName (StatisticType.Experience, Difficulty.Easy);
			var exp = GetStatistic (name) + experience;
			stats[name] = exp.ToString ();
			
			StorageManager.AddAppEvent (new GameEvent (GameMode.Regular, Difficulty.Easy, StatisticType.Experience, experience));
			
			StorageManager.StatisticsUpdated();
			
			if (PlayerExperienceUpdated != null) {
				PlayerExperienceUpdated();
			}
		}

		/// <summary>
		/// GameCount always rises by one, then exactly one of Victory or Loss. Count events are
		/// created without a value argument.
		/// </summary>
		public static void RecordGameStatistics (Difficulty difficulty, bool won, int score)
		{
			var stats = StorageManager.StatisticsObject;

			var count_name = GetStatisticName (StatisticType.GameCount, difficulty);
			stats[count_name] = (GetStatistic (count_name) + 1).ToString ();
			StorageManager.AddAppEvent (new GameEvent (GameMode.Regular, difficulty, StatisticType.GameCount));

			if (won) {
				var name = GetStatisticName (StatisticType.Victory, difficulty);
				stats[name] = (GetStatistic (name) + 1).ToString ();
				StorageManager.AddAppEvent (new GameEvent (GameMode.Regular, difficulty, StatisticType.Victory));
			} else {
				var name = GetStatisticName (StatisticType.Loss, difficulty);
				stats[name] = (GetStatistic (name) + 1).ToString ();
				StorageManager.AddAppEvent (new GameEvent (GameMode.Regular, difficulty, StatisticType.Loss));
			}
			
			var score_name = GetStatisticName (StatisticType.HighScore, difficulty);
			var prev_high_score = GetStatistic (score_name);
			// Strictly greater only, so a tie or lower score queues nothing; with no stored high
			// score the baseline is 0, so a score of 0 or below is not recorded.
			if (score > prev_high_score) {
				stats[score_name] = score.ToString ();
				StorageManager.AddAppEvent (new GameEvent (GameMode.Regular, difficulty, StatisticType.HighScore, score));
			}
			
			// Unlike RecordExperience, no PlayerExperienceUpdated is raised.
			StorageManager.StatisticsUpdated();
		}
		
		/// <summary>
		/// Lost hands raise only HandsCount, since there is no hands-lost statistic, and BestHand
		/// follows the same strictly-greater rule as HighScore.
		/// </summary>
		public static void RecordHandStatistics (Difficulty difficulty, bool won, int score)
		{
			var stats = StorageManager.StatisticsObject;
		
			var count_name = GetStatisticName (StatisticType.HandsCount, difficulty);
			stats[count_name] = (GetStatistic (count_name) + 1).ToString ();
			StorageManager.AddAppEvent (new GameEvent (GameMode.Regular, difficulty, StatisticType.HandsCount));

			if (won) {
				var name = GetStatisticName (StatisticType.HandsWon, difficulty);
				stats[name] = (GetStatistic (name) + 1).ToString ();
				StorageManager.AddAppEvent (new GameEvent (GameMode.Regular, difficulty, StatisticType.HandsWon));			
			}
				
			var score_name = GetStatisticName (StatisticType.BestHand, difficulty);
			var prev_high_score = GetStatistic (score_name);
			if (score > prev_high_score) {
				stats[score_name] = score.ToString ();
				StorageManager.AddAppEvent (new GameEvent (GameMode.Regular, difficulty, StatisticType.BestHand, score));
			}
				
			StorageManager.StatisticsUpdated();
		}		
	}
}

using System.Collections.Generic;
using Newtonsoft.Json;

namespace Rummy500
{
	/// <summary>
	/// A change of one statistic: the amount to add (a count of one by default), or the new value
	/// for best hand and high score.
	/// </summary>
	public class GameEvent : AppEvent
	{
		public GameMode mode;
		public Difficulty difficulty;
		public StatisticType statistic;
		public int value;

		public GameEvent(GameMode mode, Difficulty difficulty, StatisticType statistic) : this(mode, difficulty, statistic, 1)
		{
		}

		[JsonConstructor]
		public GameEvent(GameMode mode, Difficulty difficulty, StatisticType statistic, int value)
		{
			this.type = "GameEvent";
			this.mode = mode;
			this.difficulty = difficulty;
			this.statistic = statistic;
			this.value = value;
		}

		/// <summary>
		/// The three names joined by dots, e.g. "Regular.Easy.Victory".
		/// </summary>
		public static string CreateKey(GameMode mode, Difficulty difficulty, StatisticType statistic)
		{
			return string.Format("{0}.{1}.{2}", mode, difficulty, statistic);
		}

		public override Dictionary<string, object> ToDictionary()
		{
			Dictionary<string, object> result = base.ToDictionary();
			result["key"] = CreateKey(this.mode, this.difficulty, this.statistic);
			result["value"] = this.value;
			return result;
		}
	}
}

/*
 * Fills one difficulty's statistics card. On start it reads the counts, high score and best hand
 * for the difficulty set in the inspector, writes them to the labels, and turns the win counts
 * into the two slices of each pie chart. Both charts must hold at least two data entries.
 */
using UnityEngine;
using UnityEngine.UI;
using Rummy500;

/// <summary>
/// Statistics card. Fills out statistics based on user configurations.
/// </summary>
public class StatisticsCard : MonoBehaviour 
{
	/// <summary>
	/// Local store of card difficulty
	/// </summary>
	public Rummy500.Difficulty difficulty;

	[Header("Labels")]
	public Text gamesPlayedLabel;
	public Text gamesWonLabel;
	public Text gamesLostLabel;
	public Text handsPlayedLabel;
	public Text handsWonLabel;
	public Text handsLostLabel;
	public Text highScoreLabel;
	public Text bestHandLabel;

	[Header("Pie Charts")]
	public PieChart gamesChart;
	public PieChart handsChart;

	/// <summary>
	/// Default on start
	/// </summary>
	private void Start()
	{
		DifficultySelected (difficulty);
	}

	private void DifficultySelected(Rummy500.Difficulty difficulty)
	{
		int gamesCount = Rummy500.StatisticsAccessLayer.GetStatistic(StatisticType.GameCount, difficulty);
		int gamesWon = Rummy500.StatisticsAccessLayer.GetStatistic(StatisticType.Victory, difficulty);
		int gamesLost = Rummy500.StatisticsAccessLayer.GetStatistic(StatisticType.Loss, difficulty);

		int handsCount = Rummy500.StatisticsAccessLayer.GetStatistic(StatisticType.HandsCount, difficulty);
		int handsWon = Rummy500.StatisticsAccessLayer.GetStatistic(StatisticType.HandsWon, difficulty);
		// Hands lost is derived from the other two counts rather than read, unlike games lost.
		int handsLost = handsCount - handsWon;

		gamesPlayedLabel.text = gamesCount.ToString ();
		gamesWonLabel.text = gamesWon.ToString ();
		gamesLostLabel.text = gamesLost.ToString ();

		handsPlayedLabel.text = handsCount.ToString ();
		handsWonLabel.text = handsWon.ToString ();
		handsLostLabel.text = handsLost.ToString ();

		int highScore = Rummy500.StatisticsAccessLayer.GetStatistic(StatisticType.HighScore, difficulty);
		highScoreLabel.text = highScore.ToString ();

		int bestHand = Rummy500.StatisticsAccessLayer.GetStatistic(StatisticType.BestHand, difficulty);
		bestHandLabel.text = bestHand.ToString ();

		if (gamesCount > 0)
        {
            // The won share becomes a percentage and the lost slice takes the rest; e.g. 3 wins of
            // 4 games gives 75 and 25.
            float gamesWonPercent = (float)gamesWon*100/gamesCount;
            gamesChart.data[0].percent = gamesWonPercent;
            gamesChart.data[1].percent = 100 - gamesWonPercent;
        }
        else
        {
            // With no games played the chart shows an even split, and the division by zero is
            // avoided.
            gamesChart.data[0].percent = 50;
            gamesChart.data[1].percent = 50;
        }

		if (handsCount > 0){
			float handsWonPercent = (float)handsWon * 100 / handsCount;
			handsChart.data [0].percent = handsWonPercent;
			handsChart.data [1].percent = 100 - handsWonPercent;
		}
		else {
			handsChart.data [0].percent = 50;
			handsChart.data [1].percent = 50;
		}

		// The percents are changed on the existing array, which skips the data setter's vertex
		// refresh, so the charts are marked dirty here to redraw.
		this.gamesChart.SetAllDirty ();
		this.handsChart.SetAllDirty ();
	}
}

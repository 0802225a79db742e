/*
 * Shows a main-menu tile's results for its difficulty: a never-played face when no games are
 * recorded, otherwise a win/loss pie chart and counts. Start loads the numbers once and subscribes
 * to PlayerExperienceUpdated, so later stat changes redraw the tile until it is destroyed.
 */
using System; 
using Rummy500; 
using UnityEngine; 
using UnityEngine.UI;

public class GameMenuCard : MonoBehaviour
{
	#region Public Properties
	[Header("Base Image")]
	public Image baseImage;
	public Sprite neverPlayedSprite;
	public Sprite statsSprite;

	[Header("Type Options")]
	public GameType gameType;
	public Difficulty difficulty;

	[Header("Layers")]
	public Transform neverPlayedLayer;
	public Transform gameStatsLayer;

	[Header("Statistics")]
	public PieChart pieChart;
	public Text wonLabel;
	public Text lostLabel;
    #endregion

    #region Startup Methods
    void Start()
	{
		// Tiles without a pie chart or stats layer neither load nor listen for statistics and keep
		// their scene layout.
		if (pieChart != null && gameStatsLayer != null) {
			ReloadStatistics ();
			StatisticsAccessLayer.PlayerExperienceUpdated += ReloadStatistics;
		}
	}
    #endregion

	#region Cleanup Methods
	/// <summary>
	/// Subscribing happens only in Start, so the tile unsubscribes when destroyed, not when
	/// disabled, and a re-enabled tile keeps refreshing.
	/// </summary>
	void OnDestroy()
	{
		StatisticsAccessLayer.PlayerExperienceUpdated -= ReloadStatistics;
	}
    #endregion

    #region Supporting Methods
    private void ReloadStatistics()
    {
        var wins = GetStatistic(StatisticType.Victory);
        var losses = GetStatistic(StatisticType.Loss);
        var gameCount = GetStatistic(StatisticType.GameCount);
        // Zero games selects the never-played face, which also keeps the percentage below from
        // dividing by zero.
        if (gameCount == 0f)
        {
            baseImage.sprite = neverPlayedSprite;
            neverPlayedLayer.gameObject.SetActive(true);
            gameStatsLayer.gameObject.SetActive(false);
        }
        else
        {
            baseImage.sprite = statsSprite;
            neverPlayedLayer.gameObject.SetActive(false);
            gameStatsLayer.gameObject.SetActive(true);

            // Example: 3 wins in 4 games gives 75, so the slices are 75 and 25. The chart needs at
            // least two data entries.
            var winPercent = wins * 100f / gameCount;
            pieChart.data [0].percent = winPercent;
            pieChart.data [1].percent = 100f - winPercent;
        }

        // Only wonLabel is checked, so lostLabel must be assigned whenever wonLabel is.
        if (wonLabel != null)
        {
            wonLabel.text = wins.ToString ();
            lostLabel.text = losses.ToString ();
        }
    }

    /// <summary>
    /// The lookup uses only this tile's difficulty; gameType does not take part.
    /// </summary>
    private float GetStatistic(StatisticType statType)
    {
        return StatisticsAccessLayer.GetStatistic(statType, difficulty);
    }
    #endregion
}

using UnityEngine;
using UnityEngine.UI;
using Rummy500;

/// <summary>
/// Resume game menu card. Displays current game info (scores mostly). Allows user to press 'Resume'
/// to go back into the last played game. 
/// </summary>
public class ResumeGameMenuCard : GameMenuCard 
{
	/// <summary>
	/// The sprites array matching the difficulty colors.
	/// </summary>
	public Sprite[] difficultySprites;

	/// <summary>
	/// The label image matching the difficulty.
	/// </summary>
	public Image labelImage;

	/// <summary>
	/// The label sprites representing difficult.
	/// </summary>
	public Sprite[] labelSprites;

	/// <summary>
	/// The opponent score label.
	/// </summary>
	public Text opponentLabel;

	/// <summary>
	/// The player label.
	/// </summary>
	public Text playerLabel;

	/// <summary>
	/// Underlying board for currently saved game.
	/// </summary>
	private RummyBoard board;

	/// <summary>
	/// Gets or sets the board, and update updates the underlying images and data.
	/// </summary>
	/// <value>The board.</value>
	public RummyBoard Board
	{
		get { return board; }
		set {
			board = value;
			UpdateBaseImages ();	
		}
	}

	/// <summary>
	/// Updates the base images.
	/// </summary>
	public void UpdateBaseImages()
	{
		// Difficulty is used as an array index, so both sprite arrays need an entry for every
		// difficulty value.
		this.baseImage.sprite = difficultySprites [(int)board.Config.Difficulty];
		this.labelImage.sprite = labelSprites [(int)board.Config.Difficulty];
		// Index 0 is the player and index 1 the opponent.
		playerLabel.text = board.PlayerScores [0].ToString ();
		opponentLabel.text = board.PlayerScores [1].ToString ();
	}
}

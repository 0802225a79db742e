namespace Rummy500
{
	/// <summary>
	/// One and Two index the two-entry arrays of the board.
	/// </summary>
	public enum PlayerId
	{
		One,
		Two,
		None
	}

	public enum PlayerType
	{
		User,
		Computer
	}

	public enum GameStage
	{
		Deal,
		UpTurn,
		Draw,
		Meld,
		MeldDiscard,
		HandOver,
		GameOver
	}

	public enum GameType
	{
		Single
	}

	/// <summary>
	/// 0 to 3: the experience formula and the sprite arrays use the number.
	/// </summary>
	public enum Difficulty
	{
		Easy,
		Medium,
		Hard,
		Expert
	}

	public enum MoveType
	{
		Deal,
		Upturn,
		Draw,
		Discard,
		Meld,
		HandScore
	}

	public enum DrawType
	{
		Deck,
		Discard,
		MeldDiscard
	}

	public enum MeldType
	{
		Unknown,
		Rank,
		Series,
		Layoff,
		None
	}

	/// <summary>
	/// The order is the index of the speed sprites.
	/// </summary>
	public enum GameSpeed
	{
		Normal,
		Fast,
		Zippy,
		Leisurely
	}

	public enum StatisticType
	{
		GameCount,
		Victory,
		Loss,
		HandsCount,
		HandsWon,
		BestHand,
		HighScore,
		Experience
	}

	public enum GameMode
	{
		Regular
	}

	/// <summary>
	/// The index of the instructions dialog's tabs and pages.
	/// </summary>
	public enum InstructionsType
	{
		Overview,
		Scoring,
		GamePlay,
		Credits
	}
}

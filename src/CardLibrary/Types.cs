namespace CardLibrary {
	public enum CardState {
		FaceDown,
		FaceUp
	}

	public enum CardType {
		Regular,
		Wild,
		Commited
	}

	/// <summary>
	/// The four suits are 0 to 3, so arrays of four can be indexed by suit.
	/// </summary>
	public enum PlayingCardSuit {
		Clubs,
		Diamonds,
		Hearts,
		Spades,
		Jokers,
		None
	}

	public enum CardSort {
		RankSuit,
		SuitRank
	}

	public enum DeckType {
		Cribbage,
		Klondike,
		StandardJoker,
		SpiteMalice
	}

	public enum CardAlignment {
		Center,
		Left,
		Right,
		Top,
		Bottom
	}
}

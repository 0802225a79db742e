using System;
using System.IO;
using System.Linq;
using CardLibrary;
using Rummy500;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules engine in-process, joined as the game joins it: a StorageManager on a GameObject
/// (the board saves itself and records statistics through it) and a RummyBoard with its
/// configuration, in a PlayerPrefs file of each test's own.
/// </summary>
public class RulesTests : IDisposable
{
	readonly string folder = Directory.CreateTempSubdirectory("rules").FullName;

	public RulesTests()
	{
		Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(folder, "prefs.json"));
	}

	public void Dispose()
	{
		Engine.Reset();
		Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", null);
		Directory.Delete(folder, true);
	}

	/// <summary>
	/// A new run of the program: the engine reset, StorageManager awake, PlayerPrefs read again.
	/// </summary>
	static void Start()
	{
		Engine.Reset();
		new GameObject("StorageManager").AddComponent<StorageManager>();
	}

	/// <summary>
	/// A seeded deal with the upturn done: the non-dealer is to draw.
	/// </summary>
	static RummyBoard Deal(int seed)
	{
		Start();
		UnityEngine.Random.InitState(seed);
		var board = new RummyBoard(new RummyConfiguration());
		board.StartNewHand();
		board.DiscardUpturnCard();
		return board;
	}

	/// <summary>
	/// "7H", "10D", "AS", "QC"; "0J" and "1J" are the jokers.
	/// </summary>
	internal static PlayingCard Card(string name)
	{
		string rank = name.Substring(0, name.Length - 1);
		char suit = name[name.Length - 1];
		if (suit == 'J') {
			return new PlayingCard(int.Parse(rank), PlayingCardSuit.Jokers);
		}
		int r = rank == "A" ? 1 : rank == "J" ? 11 : rank == "Q" ? 12 : rank == "K" ? 13 : int.Parse(rank);
		return new PlayingCard(r, (PlayingCardSuit)"CDHS".IndexOf(suit));
	}

	static RummyHand Hand(string names)
	{
		var hand = new RummyHand();
		foreach (var name in names.Split(' ')) {
			hand.AppendCard(Card(name));
		}
		return hand;
	}

	/// <summary>
	/// A meld of new cards, appended in the order named.
	/// </summary>
	static RummyMeld MeldOf(string names)
	{
		var meld = new RummyMeld(MeldType.Unknown);
		foreach (var name in names.Split(' ')) {
			meld.AppendCard(Card(name));
		}
		return meld;
	}

	/// <summary>
	/// A meld of the named cards taken from a hand (the same card objects), built as the game
	/// builds one: cards appended to a meld of the given type.
	/// </summary>
	static MeldMove Meld(RummyBoard board, MeldType type, string names)
	{
		var meld = new RummyMeld(type);
		foreach (var name in names.Split(' ')) {
			meld.AppendCard(board.PlayerHands[(int)board.CurrentPlayer].First(c => c.ToShortString() == name));
		}
		return new MeldMove(board.CurrentPlayer, meld);
	}

	static PlayerId Other(PlayerId player)
	{
		return player == PlayerId.One ? PlayerId.Two : PlayerId.One;
	}

	[Fact]
	public void DealGivesThirteenEachUpturnsOneAndTheNonDealerPlaysFirst()
	{
		Start();
		UnityEngine.Random.InitState(3);
		var board = new RummyBoard(new RummyConfiguration());
		DealMove deal = board.StartNewHand();
		PlayerId dealer = board.Dealer;
		PlayerId first = Other(dealer);

		Assert.Equal(GameStage.UpTurn, board.Stage);
		Assert.Equal(13, board.PlayerHands[0].Count);
		Assert.Equal(13, board.PlayerHands[1].Count);
		Assert.Equal(28, board.Deck.Count);
		Assert.Equal(54, board.PlayerHands[0].Concat(board.PlayerHands[1]).Concat(board.Deck).Select(c => c.UniqueId).Distinct().Count());
		// The non-dealer gets the first card off the shuffled deck.
		Assert.Contains(deal.Deck.GetLastCard(), board.PlayerHands[(int)first]);

		PlayingCard top = board.Deck.GetLastCard();
		board.DiscardUpturnCard();
		Assert.Equal(new[] { top }, board.DiscardPile);
		Assert.Equal(27, board.Deck.Count);
		Assert.Equal(first, board.CurrentPlayer);
		Assert.Equal(GameStage.Draw, board.Stage);

		// The dealer alternates between hands, both ways.
		board.StartNewHand();
		Assert.Equal(first, board.Dealer);
		Assert.Equal(0, board.DiscardPile.Count);
		// The computer's count of seen cards starts anew too: the last hand's upturn is gone.
		Assert.Empty(board.KnownCards.DiscardPile);
		Assert.Equal(13, board.PlayerHands[(int)dealer].Count);
		board.StartNewHand();
		Assert.Equal(dealer, board.Dealer);
	}

	[Fact]
	public void DrawsFromTheDeckTheTopDiscardAndADeeperDiscardThatMustBeMelded()
	{
		RummyBoard board = Deal(3);
		PlayerId p = board.CurrentPlayer, q = Other(p);
		board.PlayerHands[(int)p] = Hand("QH KH 5C 5D 5S 8S");
		board.DiscardPile = new CardCollection(Hand("AH 3C 9D"));

		// The deck, the top discard and the ace that melds with the queen and king.
		Assert.Equal(new[] { "Deck " + board.Deck.GetLastCard().ToShortString(), "Discard 9D", "MeldDiscard AH" },
			board.GetPossibleDrawMoves().Select(m => m.DrawType + " " + m.Card.ToShortString()));

		board.ApplyMove(board.GetPossibleDrawMoves()[1]);
		Assert.Equal(GameStage.Meld, board.Stage);
		Assert.Equal("9D", board.DrawnCard.ToShortString());
		Assert.Equal("AH,3C", board.DiscardPile.ToString());
		board.ApplyMove(new DiscardMove(p, board.PlayerHands[(int)p].First(c => c.ToShortString() == "8S")));
		Assert.Equal(q, board.CurrentPlayer);
		Assert.Equal(GameStage.Draw, board.Stage);

		PlayingCard deckTop = board.Deck.GetLastCard();
		int deckCount = board.Deck.Count;
		board.ApplyMove(board.GetPossibleDrawMoves()[0]);
		Assert.Contains(deckTop, board.PlayerHands[(int)q]);
		Assert.Equal(deckCount - 1, board.Deck.Count);
		Assert.Equal(GameStage.Meld, board.Stage);
		board.ApplyMove(new DiscardMove(q, deckTop));

		// Reaching under the pile takes every card above along and obliges a meld of that card.
		board.ApplyMove(board.GetPossibleDrawMoves().Single(m => m.DrawType == DrawType.MeldDiscard && m.Card.ToShortString() == "AH"));
		Assert.Equal(GameStage.MeldDiscard, board.Stage);
		Assert.Equal("AH", board.MeldCard.ToShortString());
		Assert.Equal(0, board.DiscardPile.Count);
		Assert.Equal(new[] { "3C", "8S", "9D", "AH", "KH", "QH", deckTop.ToShortString() }.OrderBy(n => n),
			board.PlayerHands[(int)p].Select(c => c.ToShortString()).Where(n => n != "5C" && n != "5D" && n != "5S").OrderBy(n => n));

		board.ApplyMove(Meld(board, MeldType.Unknown, "5C 5D 5S"));
		Assert.Equal(GameStage.MeldDiscard, board.Stage);
		board.ApplyMove(Meld(board, MeldType.Unknown, "QH KH AH"));
		Assert.Equal(GameStage.Meld, board.Stage);
		Assert.Null(board.MeldCard);
	}

	[Fact]
	public void MeldsAndLayoffsScoreTheirCardValuesForWhoeverPlayedThem()
	{
		RummyBoard board = Deal(5);
		PlayerId p = board.CurrentPlayer, q = Other(p);
		board.Stage = GameStage.Meld;
		board.PlayerHands[(int)p] = Hand("AC AD 0J 10S JS QS KS 7D 2H");
		board.PlayerHands[(int)q] = Hand("9S AH KD 1J");

		board.ApplyMove(Meld(board, MeldType.Unknown, "AC AD 0J"));
		Assert.Equal(45, board.MeldPoints[(int)p]);
		board.ApplyMove(Meld(board, MeldType.Unknown, "10S JS QS"));
		Assert.Equal(75, board.MeldPoints[(int)p]);
		Assert.Equal(2, board.Melds.Count);

		// A layoff with no target chosen goes to the first meld that takes it: the run, not the aces.
		MeldMove layoff = Meld(board, MeldType.Layoff, "KS");
		board.ApplyMove(layoff);
		Assert.Equal(board.Melds[1].UniqueId, layoff.LayoffId);
		Assert.Equal("10S,JS,QS,KS", new CardCollection(board.Melds[1]).ToString());
		Assert.Equal(85, board.MeldPoints[(int)p]);
		Assert.Equal(9, board.HandPoints[(int)p]);

		// The opponent's layoff on the same meld scores for the opponent.
		board.CurrentPlayer = q;
		board.ApplyMove(Meld(board, MeldType.Layoff, "9S"));
		Assert.Equal(9, board.MeldPoints[(int)q]);
		Assert.Equal(85, board.MeldPoints[(int)p]);
		Assert.Equal(40, board.HandPoints[(int)q]);
		Assert.Equal(GameStage.Meld, board.Stage);
	}

	[Fact]
	public void MeldValidityAndWhatAMeldTakes()
	{
		var cases = new[] {
			("7C 7D 7H", true), ("7C 7D", false), ("7C 7D 8H", false), ("7C 0J 7D", true),
			("5H 6H 7H", true), ("5H 6H 8H", false), ("5H 6H 7D", false), ("5H 8H 0J 1J", true), ("5H 9H 0J 1J", false),
			("AH 2H 3H", true), ("QH KH AH", true), ("KH AH 2H", false), ("JH QH AH", false), ("JH QH AH 0J", true),
		};
		foreach (var (names, valid) in cases) {
			Assert.True(valid == MeldOf(names).IsValidMeld(), names);
		}

		RummyMeld run = MeldOf("5H 6H 7H");
		Assert.True(run.CanAddCard(Card("4H")) && run.CanAddCard(Card("8H")) && run.CanAddCard(Card("0J")));
		Assert.False(run.CanAddCard(Card("9H")) || run.CanAddCard(Card("8D")) || run.CanAddCard(Card("6H")));
		Assert.True(MeldOf("QH KH AH").CanAddCard(Card("JH")));
		Assert.False(MeldOf("QH KH AH").CanAddCard(Card("2H")));

		RummyMeld set = MeldOf("7C 7D 7H");
		Assert.True(set.CanAddCard(Card("7S")) && set.CanAddCard(Card("0J")));
		Assert.False(set.CanAddCard(Card("7C")) || set.CanAddCard(Card("8S")));
		set.AppendCard(Card("7S"));
		Assert.False(set.CanAddCard(Card("0J")));
		Assert.False(MeldOf("7C 7D").CanAddCard(Card("7H")));

		// Jokers take the ranks a run is missing: the gaps first, else the end the ace leaves open.
		RummyMeld gaps = MeldOf("5H 8H 0J 1J"), high = MeldOf("JH QH AH 0J");
		gaps.SortMeld();
		high.SortMeld();
		Assert.Equal("5H,6H(0J),7H(1J),8H", new CardCollection(gaps).ToString());
		Assert.Equal("JH,QH,KH(0J),AH", new CardCollection(high).ToString());
		// Trying a card that leaves two gaps moves no joker of the meld.
		Assert.False(high.CanAddCard(Card("9H")));
		high.SortMeld();
		Assert.Equal("JH,QH,KH(0J),AH", new CardCollection(high).ToString());
	}

	[Fact]
	public void TwoJokersInARunCanGoBelowItAboveItOrOneAtEachEnd()
	{
		RummyMeld run = MeldOf("5H 6H 7H 0J 1J");
		Assert.Equal(new[] { "4H(0J),3H(1J)", "8H(0J),9H(1J)", "4H(0J),8H(1J)" }, run.GetPossibleMappings().Select(m => m.ToString()));
		// Under a high ace the joker left over after the king can go only below the run.
		Assert.Equal(new[] { "9H(1J)" }, MeldOf("10H JH QH AH 0J 1J").GetPossibleMappings().Select(m => m.ToString()));
	}

	[Fact]
	public void AHandEndsWhenAHandEmptiesOrTheDeckRunsOut()
	{
		RummyBoard board = Deal(7);
		PlayerId p = board.CurrentPlayer;
		board.Stage = GameStage.Meld;
		board.PlayerHands[(int)p] = Hand("5C 5D 5S 9H");
		board.ApplyMove(Meld(board, MeldType.Unknown, "5C 5D 5S"));
		Assert.Equal(GameStage.Meld, board.Stage);
		board.ApplyMove(new DiscardMove(p, board.PlayerHands[(int)p][0]));
		Assert.Equal(GameStage.HandOver, board.Stage);
		Assert.Equal(PlayerId.None, board.CurrentPlayer);

		// An empty deck ends the hand after a turn without a meld...
		board = Deal(7);
		p = board.CurrentPlayer;
		board.Deck = new CardCollection();
		board.ApplyMove(board.GetPossibleDrawMoves().Single());
		board.ApplyMove(new DiscardMove(p, board.PlayerHands[(int)p][0]));
		Assert.Equal(GameStage.HandOver, board.Stage);

		// ...but after a meld play goes on while the discard can be taken.
		board = Deal(7);
		p = board.CurrentPlayer;
		board.Deck = new CardCollection();
		board.Stage = GameStage.Meld;
		board.PlayerHands[(int)p] = Hand("5C 5D 5S 9H 2C");
		board.ApplyMove(Meld(board, MeldType.Unknown, "5C 5D 5S"));
		board.ApplyMove(new DiscardMove(p, board.PlayerHands[(int)p][0]));
		Assert.Equal(GameStage.Draw, board.Stage);
		Assert.Equal(Other(p), board.CurrentPlayer);
		Assert.Equal(DrawType.Discard, board.GetPossibleDrawMoves().Single().DrawType);
	}

	[Fact]
	public void HandScoresAddUpAndFiveHundredWinsTheGame()
	{
		RummyBoard board = Deal(11);
		board.MeldPoints = new[] { 60, 20 };
		board.HandPoints = new[] { 15, 35 };
		board.EndHand();
		Assert.Equal(new[] { 45, -15 }, board.PlayerScores);
		Assert.Equal(GameStage.Deal, board.Stage);
		Assert.Equal(PlayerId.None, board.Winner);
		Assert.NotNull(StorageManager.SavedGame);
		Assert.Equal(1, StatisticsAccessLayer.GetStatistic(StatisticType.HandsWon, Difficulty.Easy));
		Assert.Equal(45, StatisticsAccessLayer.GetStatistic(StatisticType.BestHand, Difficulty.Easy));

		board.MeldPoints = new[] { 470, 10 };
		board.HandPoints = new[] { 0, 10 };
		board.EndHand();
		Assert.Equal(new[] { 515, -15 }, board.PlayerScores);
		Assert.Equal(2, board.ScoreCard.HandCount);
		Assert.Equal(GameStage.GameOver, board.Stage);
		Assert.Equal(PlayerId.One, board.Winner);
		Assert.Equal(1, StatisticsAccessLayer.GetStatistic(StatisticType.Victory, Difficulty.Easy));
		Assert.Equal(1, StatisticsAccessLayer.GetStatistic(StatisticType.GameCount, Difficulty.Easy));
		Assert.Equal(515, StatisticsAccessLayer.GetStatistic(StatisticType.HighScore, Difficulty.Easy));
		Assert.Equal(2, StatisticsAccessLayer.GetStatistic(StatisticType.HandsCount, Difficulty.Easy));
		// A finished game is no longer kept to resume.
		Assert.Null(StorageManager.SavedGame);
	}

	[Fact]
	public void TheComputerDrawsMeldsAndDiscards()
	{
		RummyBoard board = Deal(3);
		board.Config.Difficulty = Difficulty.Hard;
		var computer = new ComputerPlayer(board);
		PlayerId p = board.CurrentPlayer;
		RummyHand hand = board.PlayerHands[(int)p];

		DrawMove draw = null;
		for (var step = computer.ComputeDrawMove(board, m => draw = m); step.MoveNext();) {}
		// The upturned 3D makes a run with the joker, so it beats a blind draw from the deck.
		Assert.Equal("Discard 3D", draw.DrawType + " " + draw.Card.ToShortString());
		board.ApplyMove(draw);

		Move move = null;
		for (int turn = 0; turn < 10 && !(move is DiscardMove); turn++) {
			for (var step = computer.ComputeMeldMove(board, m => move = m); step.MoveNext();) {}
			if (move is MeldMove meld) {
				Assert.True(meld.Meld.IsValidMeld(), meld.ToString());
				Assert.All(meld.Meld, c => Assert.Contains(c, hand));
			} else {
				Assert.Contains(((DiscardMove)move).Card, hand);
			}
			board.ApplyMove(move);
		}
		Assert.Equal("9S", ((DiscardMove)move).Card.ToShortString());
		Assert.True(board.Melds.Count >= 1);
		Assert.Equal(board.Melds.Sum(m => m.Count), 14 - 1 - hand.Count);
		Assert.Equal(GameStage.Draw, board.Stage);
		Assert.Equal(Other(p), board.CurrentPlayer);
	}

	[Fact]
	public void ASavedBoardReadsBackAndPlaysOn()
	{
		RummyBoard board = Deal(3);
		PlayerId p = board.CurrentPlayer, q = Other(p);
		board.ApplyMove(board.GetPossibleDrawMoves().Single(m => m.DrawType == DrawType.Discard));
		board.ApplyMove(Meld(board, MeldType.Unknown, "3D 0J 5D"));
		board.ApplyMove(Meld(board, MeldType.Unknown, "10H JH QH"));
		Func<RummyBoard, string> state = b => string.Join(" | ", b.PlayerHands[0], b.PlayerHands[1], b.Deck, b.DiscardPile,
			string.Join(";", b.Melds.Select(m => m.UniqueId + " " + m)), b.Stage, b.CurrentPlayer, b.Dealer, b.MeldPoints[(int)p], b.HandPoints[(int)p], b.Players[1].Type,
			string.Join(",", b.PlayerHands[0].Concat(b.PlayerHands[1]).Append(b.DrawnCard).Select(c => c.UniqueId)));
		string before = state(board);
		// As the game quitting: PlayerPrefs written out, then a new run reads them.
		PlayerPrefs.Save();

		Start();
		RummyBoard saved = GameAccessLayer.SavedGame(GameType.Single);
		Assert.Equal(before, state(saved));
		saved.ApplyMove(new DiscardMove(p, saved.PlayerHands[(int)p].First(c => c.ToShortString() == "9S")));
		Assert.Equal(q, saved.CurrentPlayer);
		saved.ApplyMove(saved.GetPossibleDrawMoves()[0]);
		saved.ApplyMove(Meld(saved, MeldType.Layoff, "2D"));
		Assert.Equal("2D,3D,4D,5D", new CardCollection(saved.Melds[0]).ToString());
		Assert.Equal(2, saved.MeldPoints[(int)q]);
		// The joker still counts 15 for the one who melded it.
		Assert.Equal(53, saved.MeldPoints[(int)p]);
	}
}

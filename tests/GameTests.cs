using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CardLibrary;
using Newtonsoft.Json;
using Rummy500;
using Xunit;

/// <summary>
/// The game scene's jobs, played from the host: the deal, draws, melds, lay-offs, discards, hints,
/// the computer's turns, the ends of a hand and of the game, the in-game menu, statistics and resume.
/// </summary>
public class GameTests
{
	/// <summary>
	/// The cards a fan shows ("##" face down), empty when the fan is not on the screen.
	/// </summary>
	static string[] Fan(string screen, string name)
	{
		Match m = Regex.Match(screen, "^" + name + ":(.*)$", RegexOptions.Multiline);
		return m.Groups[1].Value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
	}

	/// <summary>
	/// Every card on the table: both hands, the deck, the discard pile, the meld line and the melds.
	/// </summary>
	static int Cards(string screen)
	{
		return Regex.Matches(screen, "^(PlayerHand|OpponentHand|Deck|DiscardPile|MeldLine|\\w+MeldCards):(.*)$", RegexOptions.Multiline)
			.Sum(m => m.Groups[2].Value.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length);
	}

	static T Hold<T>(T cards, string names) where T : CardCollection
	{
		foreach (string name in names.Split(' ')) {
			cards.AppendCard(RulesTests.Card(name));
		}
		return cards;
	}

	static readonly JsonSerializerSettings Typed = new JsonSerializerSettings {
		TypeNameHandling = TypeNameHandling.All, TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple
	};

	/// <summary>
	/// PlayerPrefs holding a game saved as the game saves it, at the player's meld stage after a
	/// first round of (player, opponent) points: the player, who dealt this hand, holds 3H 4H 5H
	/// and 9S to go out with; the computer holds 44 points. More prefs follow as key, value.
	/// </summary>
	static void SaveGame(Session s, Difficulty difficulty, int player, int opponent, params object[] prefs)
	{
		var board = new RummyBoard(JsonConvert.DeserializeObject<RummyConfiguration>("{'difficulty': " + (int)difficulty + "}"));
		board.Stage = GameStage.Meld;
		board.CurrentPlayer = board.Dealer = PlayerId.One;
		board.Deck = Hold(new CardCollection(), "2C 3C 4C 5C 6C");
		board.DiscardPile = Hold(new CardCollection(), "KD");
		Hold(board.PlayerHands[0], "3H 4H 5H 9S");
		Hold(board.PlayerHands[1], "7C 8D 9H JS QS");
		board.ScoreCard.RecordHandScore(new HandScore { MeldPoints = new[] { player, opponent }, HandPoints = new[] { 0, 0 } });
		var values = new Dictionary<string, object> { ["localSavedGame"] = StorageManager.Zip(JsonConvert.SerializeObject(board, Typed)) };
		for (int i = 0; i < prefs.Length; i += 2) {
			values[(string)prefs[i]] = prefs[i + 1];
		}
		File.WriteAllText(s.PrefsPath, JsonConvert.SerializeObject(values));
	}

	static readonly string[] GoOut = { "tap Guest", "tap Resume", "click 3H", "click 4H", "click 5H", "tap Commit", "drag 9S Discard" };

	static string[] Play(Session s, int seed, params object[] commands)
	{
		string[] shows = Session.Shows(s.Play(seed, commands.SelectMany(c => c as string[] ?? new[] { (string)c }).ToArray()));
		Assert.DoesNotContain("Exception", s.Log);
		return shows;
	}

	[Fact]
	public void NewGameDealsThirteenEachFaceUpToThePlayerUpturnsOneAndLeavesTheDeck()
	{
		using (var s = new Session()) {
			string deal = Play(s, 3, "tap Guest", "tap Easy", "show")[0];
			Assert.StartsWith("GameScene\nPlayerHand: 4C 5C 8C KC 3D 4D JD 3H 4H 5H 6H 8S 9S\nOpponentHand:" + string.Concat(Enumerable.Repeat(" ##", 13)) + "\n", deal);
			Assert.Contains("PlayerScore: \"0\"\nPlayerDeadwood: \"-79\"", deal);
			Assert.Contains("OpponentScore: \"0\"\nOpponentDeadwood: \"-103\"", deal);
			Assert.Contains("Deck:" + string.Concat(Enumerable.Repeat(" ##", 27)) + "\nDiscardPile: 0J\n", deal);
			Assert.Contains("Sound: DealingCards", s.Log);
		}
	}

	[Fact]
	public void DrawTakesTheDeckTopTheTopDiscardOrADeeperDiscardThatMustBeMeldedFirst()
	{
		using (var s = new Session()) {
			string deck = Play(s, 3, "tap Guest", "tap Easy", "click deck", "show")[0];
			Assert.Equal("4C 5C 8C KC AD 3D 4D JD 3H 4H 5H 6H 8S 9S", string.Join(" ", Fan(deck, "PlayerHand")));
			Assert.Contains("Discards: 0J\nMeldLine:\n", deck);
		}
		using (var s = new Session()) {
			string top = Play(s, 3, "tap Guest", "tap Easy", "click 0J", "show")[0];
			Assert.Equal("4C 5C 8C KC 3D 4D JD 3H 4H 5H 6H 8S 9S 0J", string.Join(" ", Fan(top, "PlayerHand")));
			Assert.Contains("Discards:\nMeldLine:\n", top);
		}
		using (var s = new Session()) {
			// The pile holds 9D under 3S: 9D runs with 8D and 10D, so it may be taken, with 3S.
			string[] shows = Play(s, 8, "tap Guest", "tap Easy", "click 9D", "show", "drag QS Discard", "show",
				"click 8D", "click 10D", "tap Commit", "drag QS Discard", "show");
			Assert.Contains("3S QS", string.Join(" ", Fan(shows[0], "PlayerHand")));
			Assert.Contains("Discards:\nMeldLine: 9D\n[Recall]\n", shows[0]);
			Assert.Equal(shows[0], shows[1]);
			Assert.Matches("PlayerMeldCards:.* 8D 9D 10D", shows[2]);
			Assert.DoesNotContain("QS", Fan(shows[2], "PlayerHand"));
			Assert.Equal(54, Cards(shows[2]));
		}
	}

	[Fact]
	public void MeldLineTakesTappedCardsGivesThemBackAndCommitsSeriesAndRankMeldsPlacingJokers()
	{
		using (var s = new Session()) {
			string[] shows = Play(s, 20, "tap Guest", "tap Easy", "click deck", "click 9C", "click JC", "click 0J", "show",
				"click 10C(0J)", "show", "click 0J", "tap Recall", "show",
				"click 9C", "click JC", "click 0J", "tap Commit", "click KC", "click KS", "click 1J", "tap Commit", "show", "click KH", "show");
			// The joker fits one place in the run, so it takes it at once.
			Assert.Contains("MeldLine: 9C JC 10C(0J)\n[Commit]\n[Recall]\n", shows[0]);
			// Tapped out of the line, the joker goes back plain, as does every card on Recall.
			Assert.Contains("MeldLine: 9C JC\n[Recall]\n", shows[1]);
			Assert.Contains(" 0J 1J\n", shows[1]);
			Assert.Equal("6C 9C JC KC 4D 5D 9D 2S 3S 6S QS KS 0J 1J", string.Join(" ", Fan(shows[2], "PlayerHand")));
			Assert.Contains("MeldLine:\n[Menu]", shows[2]);
			// Kings of clubs and spades leave the joker two suits: the player picks one.
			Assert.Contains("PlayerMeldCards: 9C 10C JC\n", shows[3]);
			Assert.Contains("MeldLine: KC KS 1J\n[Recall]\nJoker: 1J\nChoices: KD KH\nRemainder: KC KS\n", shows[3]);
			Assert.Contains("PlayerMeld: \"69\"", shows[4]);
			Assert.Contains("PlayerMeldCards: KC KH KS\nPlayerMeldScore: \"35\"\n", shows[4]);
			Assert.Equal("6C 4D 5D 9D 2S 3S 6S QS", string.Join(" ", Fan(shows[4], "PlayerHand")));
			Assert.Contains("MeldLine:\n", shows[4]);
			Assert.DoesNotContain("Choices", shows[4]);
		}
	}

	[Fact]
	public void LayoffGoesOnTheMeldACardIsDraggedOntoOrOnTheMeldClickedWhenItFitsSeveral()
	{
		using (var s = new Session()) {
			string[] shows = Play(s, 3, "tap Guest", "tap Easy", "click 0J", "click 3H", "click 4H", "click 5H", "tap Commit",
				"drag 6H 3H", "drag 9S 3H", "show");
			Assert.Contains("PlayerMeldCards: 3H 4H 5H 6H\nPlayerMeldScore: \"18\"\n", shows[0]);
			Assert.Equal("4C 5C 8C KC 3D 4D JD 8S 9S 0J", string.Join(" ", Fan(shows[0], "PlayerHand")));
		}
		using (var s = new Session()) {
			// 4S 5S 6S and 8S 9S 10S(joker): 7S fits both.
			string[] shows = Play(s, 72, "tap Guest", "tap Easy", "click deck", "click 4S", "click 5S", "click 6S", "tap Commit",
				"click 8S", "click 9S", "click 1J", "tap Commit", "click 10S", "click 7S", "tap Commit", "show", "click 9S", "show");
			Assert.Contains("PlayerMeldCards: 8S 9S 10S\n", shows[0]);
			Assert.Contains("MeldLine: 7S\n[Recall]\n[Menu]", shows[0]);
			Assert.Contains("PlayerMeldCards: 4S 5S 6S\nPlayerMeldScore: \"15\"\nPlayerMeldCards: 7S 8S 9S 10S\nPlayerMeldScore: \"39\"\n", shows[1]);
			Assert.Contains("MeldLine:\n", shows[1]);
		}
	}

	[Fact]
	public void ClickedJokerThatFitsTwoMeldsStaysPlainUntilTheMeldIsChosenAndRecallForgetsTheChoice()
	{
		using (var s = new Session()) {
			// 10H JH QH and 3C 3D 3S on the table: the joker fits both.
			string[] shows = Play(s, 79, "tap Guest", "tap Easy", "drag QH PlayerHand", "click 10H", "click JH", "click QH", "tap Commit",
				"click 3C", "click 3D", "click 3S", "tap Commit", "click 1J", "show", "tap Commit", "show", "click JH", "show",
				"tap Recall", "tap Commit", "click 3D", "show");
			Assert.Contains("MeldLine: 1J\n[Commit]\n[Recall]\n", shows[0]);
			// Commit asks which meld: the joker is not laid off yet.
			Assert.Contains("PlayerMeldCards: 3C 3D 3S\n", shows[1]);
			Assert.Contains("MeldLine: 1J\n[Recall]\n[Menu]", shows[1]);
			Assert.Contains("Joker: 1J\nChoices: 9H KH\n", shows[2]);
			// Recall in the joker choice forgets the series: the next Commit asks again and the threes are chosen.
			Assert.Contains("PlayerMeldCards: 10H JH QH\nPlayerMeldScore: \"30\"\nPlayerMeldCards: 3C 3D 3H 3S\nPlayerMeldScore: \"24\"\n", shows[3]);
			Assert.Contains("PlayerMeld: \"54\"", shows[3]);
			Assert.Contains("MeldLine:\n", shows[3]);
		}
	}

	[Fact]
	public void DiscardIsADragOntoDiscardButNotOfTheCardJustTakenAndADragWithinTheHandReordersIt()
	{
		using (var s = new Session()) {
			string[] shows = Play(s, 3, "tap Guest", "tap Easy", "drag 9S 4C", "show", "click 0J", "drag 0J Discard", "drag 4C 8S", "show",
				"drag KC Discard", "show");
			Assert.Equal("9S 4C 5C 8C KC 3D 4D JD 3H 4H 5H 6H 8S", string.Join(" ", Fan(shows[0], "PlayerHand")));
			// The hand keeps the player's order from then on.
			Assert.Equal("9S 5C 8C KC 3D 4D JD 3H 4H 5H 6H 4C 8S 0J", string.Join(" ", Fan(shows[1], "PlayerHand")));
			Assert.Contains("Discards:\n", shows[1]);
			// The computer has played its turn and the player draws again.
			Assert.Equal("9S 5C 8C 3D 4D JD 3H 4H 5H 6H 4C 8S 0J", string.Join(" ", Fan(shows[2], "PlayerHand")));
			Assert.NotEmpty(Fan(shows[2], "DiscardPile"));
			Assert.Equal(54, Cards(shows[2]));
		}
	}

	[Fact]
	public void HintBouncesTheSuggestedDrawAndMovesTheSuggestedMeldIntoTheMeldLine()
	{
		using (var s = new Session()) {
			string[] shows = Play(s, 3, "tap Guest", "tap Hard", "show", "tap Hint", "show", "click 0J", "tap Hint", "show");
			Assert.Equal(shows[0], shows[1]);
			string[] line = Fan(shows[2], "MeldLine");
			Assert.True(line.Length >= 3);
			Assert.Equal(14, line.Length + Fan(shows[2], "PlayerHand").Length);
			Assert.Empty(line.Intersect(Fan(shows[2], "PlayerHand")));
			Assert.Contains("[Commit]\n[Recall]\n", shows[2]);
		}
	}

	[Theory]
	[InlineData("Easy")]
	[InlineData("Medium")]
	[InlineData("Hard")]
	public void ComputerDrawsMeldsAndDiscardsAtEachDifficulty(string difficulty)
	{
		using (var s = new Session()) {
			string[] shows = Play(s, 3, "tap Guest", "tap " + difficulty, "click deck", "drag 9S Discard", "show",
				"click deck", "drag 8S Discard", "show", "click deck", "drag KC Discard", "show");
			Assert.Contains("Nav_MainMenuNewGame difficulty=" + difficulty, s.Log);
			foreach (string screen in shows) {
				Assert.Equal(54, Cards(screen));
				Assert.Equal(13, Fan(screen, "PlayerHand").Length);
				Assert.NotEmpty(Fan(screen, "DiscardPile"));
			}
			Assert.True(Fan(shows[2], "OpponentHand").Length < 13);
			Assert.Contains("OpponentMeldCards:", shows[2]);
		}
	}

	/// <summary>
	/// The computer on Medium lays a card off, when it could also meld, about a third as often as on
	/// Hard, which never misses.
	/// </summary>
	[Fact]
	public void ComputerOnMediumMissesLayoffsOften()
	{
		var layoffs = new Dictionary<Difficulty, int>();
		foreach (Difficulty difficulty in new[] { Difficulty.Medium, Difficulty.Hard }) {
			layoffs[difficulty] = 0;
			for (int i = 0; i < 100; i++) {
				var board = new RummyBoard(new RummyConfiguration()) { Stage = GameStage.Meld, CurrentPlayer = PlayerId.Two };
				var sevens = Hold(new RummyMeld(MeldType.Unknown), "7C 7D 7H");
				board.Melds.Add(sevens);
				Hold(board.PlayerHands[0], "3C 4D 10S JD");
				Hold(board.PlayerHands[1], "7S 2C 3C 4C 9S 8D");
				var computer = new ComputerPlayer(board) { Difficulty = difficulty };
				Move move = null;
				for (var step = computer.ComputeMeldMove(board, m => move = m); step.MoveNext();) {}
				layoffs[difficulty] += ((MeldMove)move).LayoffId == sevens.UniqueId ? 1 : 0;
			}
		}
		Assert.Equal(100, layoffs[Difficulty.Hard]);
		Assert.InRange(layoffs[Difficulty.Medium], 5, 70);
	}

	[Fact]
	public void HandEndsWithABannerThenTheScoreCardOfEachRoundAndTheOtherPlayerDealsNext()
	{
		using (var s = new Session()) {
			SaveGame(s, Difficulty.Easy, 30, -5);
			string[] shows = Play(s, 3, GoOut, "show", "tap Skip", "show", "tap Continue", "show");
			Assert.Contains("Banner: \"Round Over\"\n[Skip]\n", shows[0]);
			Assert.Contains("Header: \"Round Over\"\nRound1: \"1\"\nPlayerRound1: \"30\"\nOpponentRound1: \"-5\"\n"
				+ "Round2: \"2\"\nPlayerRound2: \"12\"\nOpponentRound2: \"-44\"\nRound3: \"\"\n", shows[1]);
			Assert.Contains("PlayerTotal: \"42\"\nOpponentTotal: \"-49\"\n[Continue]\n", shows[1]);
			Assert.DoesNotContain("Banner", shows[1]);
			// A new deal, and the computer dealt it: the player is first to draw.
			Assert.Equal(13, Fan(shows[2], "PlayerHand").Length);
			Assert.Equal(13, Fan(shows[2], "OpponentHand").Length);
			Assert.Equal(27, Fan(shows[2], "Deck").Length);
			Assert.Contains("PlayerScore: \"42\"", shows[2]);
			Assert.Contains("OpponentScore: \"-49\"", shows[2]);
			Assert.DoesNotContain("Header", shows[2]);
		}
	}

	[Fact]
	public void GameEndsAtFiveHundredWithExperienceALevelUpAndOnTheThirdGameTheFacebookPrompt()
	{
		using (var s = new Session()) {
			var state = new Dictionary<string, object> { ["statistics"] = new Dictionary<string, object> { ["StatisticType.Experience"] = "150" } };
			SaveGame(s, Difficulty.Easy, 490, 300, "GameOver.Count", 2, "localAppState", JsonConvert.SerializeObject(state, Typed));
			string[] shows = Play(s, 3, GoOut, "show", "wait 2", "show", "tap NoThanks", "show", "tap LevelUpContinue", "tap Continue", "show");
			Assert.Contains("Banner: \"Round Over\"\n", shows[0]);
			Assert.Contains("Header: \"Game Over - You Won!\"\nRound1: \"1\"\nPlayerRound1: \"490\"\nOpponentRound1: \"300\"\n"
				+ "Round2: \"2\"\nPlayerRound2: \"12\"\nOpponentRound2: \"-44\"\n", shows[1]);
			Assert.Contains("PlayerTotal: \"502\"\nOpponentTotal: \"256\"\n[Continue]\nResult: Won\nExperience: \"\"\n", shows[1]);
			Assert.Contains("Prompt: \"Connect to Facebook?\"\n[NoThanks]\n", shows[1]);
			Assert.Contains("Sound: Won", s.Log);
			// Dismissing the prompt records the 90 points of an Easy win: 240 is level 2.
			Assert.Contains("Experience: \"90\"\n", shows[2]);
			Assert.Contains("GameOverLevel: \"Level 2\"\nGameOverLevelBar: Bar 13%\n", shows[2]);
			Assert.Contains("NewLevel: \"2\"\n[LevelUpContinue]\n", shows[2]);
			Assert.DoesNotContain("Prompt", shows[2]);
			Assert.StartsWith("MainMenu\n", shows[3]);
			Assert.Contains("Level: \"Level 2\"\n", shows[3]);
			Assert.DoesNotContain("Resume", shows[3]);
			Assert.Contains("\"GameOver.Count\": 3", File.ReadAllText(s.PrefsPath));
		}
	}

	[Fact]
	public void InGameMenuForfeitsOrCancelsReturnsToTheMainMenuAndKeepsSoundAndSpeed()
	{
		using (var s = new Session()) {
			string[] shows = Play(s, 3, "tap Guest", "tap Easy", "tap Menu", "tap Forfeit", "show", "tap Cancel", "click deck", "show",
				"key escape", "tap Sound", "tap Speed", "show", "tap MainMenu", "show");
			Assert.Contains("Question: \"Forfeit this game?\"\n[ConfirmForfeit]\n[Cancel]\n", shows[0]);
			Assert.DoesNotContain("Question", shows[1]);
			Assert.Equal(14, Fan(shows[1], "PlayerHand").Length);
			Assert.Contains("SoundImage: SoundOff\nSpeedImage: Zippy\n[Sound]\n[Speed]\n[Statistics]\n[Rules]\n[Forfeit]\n[MainMenu]\n[Close]\n", shows[2]);
			Assert.StartsWith("MainMenu\n", shows[3]);
			Assert.Contains("[Resume]", shows[3]);

			shows = Play(s, 3, "tap Resume", "key escape", "show", "tap Forfeit", "tap ConfirmForfeit", "show", "tap Continue", "show");
			Assert.Contains("SoundImage: SoundOff\nSpeedImage: Zippy\n", shows[0]);
			Assert.Equal(14, Fan(shows[0], "PlayerHand").Length);
			Assert.Contains("Header: \"Game Over - You Lost!\"\n", shows[1]);
			Assert.Contains("Result: Lost\nExperience: \"0\"\n", shows[1]);
			Assert.DoesNotContain("Sound:", s.Log);
			Assert.StartsWith("MainMenu\n", shows[2]);
			Assert.Contains("EasyWins: \"0\"\nEasyLosses: \"1\"\n", shows[2]);
			Assert.DoesNotContain("Resume", shows[2]);
		}
	}

	[Fact]
	public void StatisticsAndExperienceAreRecordedForTheDifficultyAfterEachHandAndGame()
	{
		using (var s = new Session()) {
			SaveGame(s, Difficulty.Medium, 490, 300);
			string[] shows = Play(s, 3, GoOut, "wait 2", "tap Continue", "show", "tap PlayerInfo", "show");
			// A Medium win is 120 points of experience, 60% of level 1.
			Assert.Contains("Level: \"Level 1\"\nLevelBar: Bar 60%\n", shows[0]);
			Assert.Contains("MediumImage: Played\nMediumChart: 100% 0%\nMediumWins: \"1\"\nMediumLosses: \"0\"\n", shows[0]);
			Assert.Contains("EasyImage: NeverPlayed\n", shows[0]);
			Assert.Contains("MediumGames: \"1\"\nMediumGamesWon: \"1\"\nMediumGamesLost: \"0\"\nMediumHands: \"1\"\nMediumHandsWon: \"1\"\n"
				+ "MediumHandsLost: \"0\"\nMediumHighScore: \"502\"\nMediumBestHand: \"12\"\n", shows[1]);
			Assert.Contains("EasyGames: \"0\"\nEasyGamesWon: \"0\"\nEasyGamesLost: \"0\"\nEasyHands: \"0\"\n", shows[1]);
			Assert.Contains("HardHands: \"0\"\n", shows[1]);
		}
	}

	[Fact]
	public void ResumeBringsBackTheSameHandsMeldsScoresStageAndTurn()
	{
		using (var s = new Session()) {
			string left = Play(s, 3, "tap Guest", "tap Easy", "click 0J", "click 3H", "click 4H", "click 5H", "tap Commit",
				"drag KC Discard", "click deck", "show")[0];
			string[] shows = Play(s, 3, "tap Resume", "show", "drag 4C Discard", "show");
			Assert.Equal(left, shows[0]);
			Assert.Contains("MeldLine:\n", shows[0]);
			Assert.DoesNotContain("4C", Fan(shows[1], "PlayerHand"));
			Assert.Equal(54, Cards(shows[1]));
		}
	}

	[Fact]
	public void ResumeAfterAHintBringsBackTheTableInPlayNotATrialBoardOfTheComputer()
	{
		using (var s = new Session()) {
			// The hint for this draw is a deep discard, which the computer scores by playing the turn out on copies.
			string[] shows = Play(s, 93, "tap Guest", "tap Easy", "show", "tap Hint", "tap Menu", "tap MainMenu", "tap Resume", "show",
				"tap Hint");
			Assert.Equal(shows[0], shows[1]);
			Assert.Equal(shows[0], Play(s, 93, "tap Resume", "show")[0]);
		}
	}
}

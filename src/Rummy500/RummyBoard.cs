/*
 * Holds the whole state of a two-player rummy game and applies each step of play, keeping
 * KnownCards and the score card in step. A hand runs StartNewHand (stage UpTurn), then
 * DiscardUpturnCard (stage Draw). Each turn is then a draw chosen from GetPossibleDrawMoves, any
 * number of melds, and a discard that passes play to the other seat. CheckForEndOfHand moves the
 * stage to HandOver, and EndHand records the hand's score. Per-player arrays are indexed by
 * (int)PlayerId, and most state changes end with SaveGame.
 */
using System;
using System.Collections.Generic;
using CardLibrary;
using Newtonsoft.Json;
using UnityEngine;

namespace Rummy500
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RummyBoard
    {
        [JsonProperty]
        private Player[] players;
        [JsonProperty]
        private GameStage stage;
        [JsonProperty]
        private PlayerId currentPlayer;
        [JsonProperty]
        private PlayerId dealer;
        [JsonProperty]
        private CardCollection deck;
        [JsonProperty]
        private CardCollection discardPile;
        [JsonProperty]
        private RummyHand[] playerHands;
        /// <summary>
        /// Every meld on the table from both players; ApplyMeldMove keeps their UniqueIds distinct.
        /// </summary>
        [JsonProperty]
        private List<RummyMeld> melds;
        [JsonProperty]
        private int[] meldPoints;
        [JsonProperty]
        private int[] handPoints;
        [JsonProperty]
        private RummyConfiguration config;
        /// <summary>
        /// The card taken from below the top of the discard pile that must be melded this turn;
        /// null otherwise. It is cleared once a meld containing it is played.
        /// </summary>
        [JsonProperty]
        private PlayingCard meldCard;
        /// <summary>
        /// The top discard just picked up, if any; every draw resets it.
        /// </summary>
        [JsonProperty]
        private PlayingCard drawnCard;
        /// <summary>
        /// Cache for GetPossibleDrawMoves; each draw and each new hand empty it, so it is rebuilt
        /// for whoever is to draw next.
        /// </summary>
        [JsonProperty]
        private List<DrawMove> drawMoves;
        [JsonProperty]
        private ScoreCard scoreCard;
        /// <summary>
        /// Set once the user moves a card by hand; while it is set, the user's hand is not
        /// auto-sorted after a draw.
        /// </summary>
        [JsonProperty]
        private bool playerSort;
        [JsonProperty]
        private KnownCards knownCards;
        /// <summary>
        /// Melds played since the last draw; with an empty deck, a turn that plays none ends the
        /// hand.
        /// </summary>
        [JsonProperty]
        private int meldCount;

        /// <summary>
        /// Has no [JsonProperty], so under OptIn it is not written out with the board.
        /// </summary>
        public DateTime lastSavedDate;

        /// <summary>
        /// True for a copy made by the copy constructor: a trial board of the computer's, which is
        /// never saved.
        /// </summary>
        private bool trial;

        /// <summary>
        /// Starts at the Deal stage with empty hands and no dealer, so the first StartNewHand picks
        /// a dealer at random; the deck stays null until that call.
        /// </summary>
        public RummyBoard()
        {
            stage = GameStage.Deal;
            meldCard = null;
            drawnCard = null;
            playerSort = false;

            currentPlayer = PlayerId.None;
            dealer = PlayerId.None;
            deck = null;
            discardPile = new CardCollection();

            drawMoves = new List<DrawMove>();

            playerHands = new RummyHand[2];
            playerHands[0] = new RummyHand();
            playerHands[1] = new RummyHand();

            melds = new List<RummyMeld>();
            scoreCard = new ScoreCard();
            knownCards = new KnownCards();

            meldPoints = new int[2];
            meldPoints[0] = 0;
            meldPoints[1] = 0;

            handPoints = new int[2];
            handPoints[0] = 0;
            handPoints[1] = 0;

            players = new Player[2];
            players [0] = new Player (PlayerId.One);
            players [1] = new Player (PlayerId.Two);
        }

        public RummyBoard(RummyConfiguration configuration) : this()
        {
            config = configuration;

            if (config.Type == GameType.Single) {
                players [1].Name = "Computer";
                players [1].Type = PlayerType.Computer;
            }
        }

        /// <summary>
        /// Builds a trial board. Hands, melds, discard pile and score card are built anew from the
        /// source's. The deck reference is shared with the source. The draw-move cache starts
        /// empty, and players and KnownCards come fresh from the chained constructors instead of
        /// the source.
        /// </summary>
        public RummyBoard(RummyBoard board) : this(board.Config)
        {
            trial = true;
            stage = board.Stage;
            meldCard = board.MeldCard;
            drawnCard = board.DrawnCard;
            playerSort = board.playerSort;

            currentPlayer = board.CurrentPlayer;
            dealer = board.Dealer;
            deck = board.Deck;
            discardPile = new CardCollection(board.DiscardPile);

            drawMoves = new List<DrawMove>();

            playerHands = new RummyHand[2];
            playerHands[0] = new RummyHand(board.PlayerHands[0]);
            playerHands[1] = new RummyHand(board.PlayerHands[1]);

            melds = new List<RummyMeld>();
            foreach (var meld in board.Melds)
            {
                melds.Add(new RummyMeld(meld));
            }

            scoreCard = new ScoreCard(board.ScoreCard);

            meldPoints = new int[2];
            meldPoints[0] = board.MeldPoints[0];
            meldPoints[1] = board.MeldPoints[1];

            handPoints = new int[2];
            handPoints[0] = board.HandPoints[0];
            handPoints[1] = board.HandPoints[1];
        }

        #region Property Methods

        /// <summary>
        /// Players in an array
        /// </summary>
        /// <value>All of the players.</value>
        public Player[] Players
        {
            get { return players; }
            set { players = value; }
        }

        public GameStage Stage
        {
            get { return stage; }
            set { stage = value; }
        }

        public PlayerId CurrentPlayer
        {
            get { return currentPlayer; }
            set { currentPlayer = value; }
        }

        public PlayerId Dealer
        {
            get { return dealer; }
            set { dealer = value; }
        }

		public ScoreCard ScoreCard {
			get {
				return scoreCard;
			}
			set {
				this.scoreCard = value;
			}
		}

		/// <summary>
		/// Read from the score card, which either sets it from the scores or receives it from
		/// ForfeitForPlayer.
		/// </summary>
		public PlayerId Winner {
			get {
				return this.scoreCard.Winner;
			}
		}

        public CardCollection Deck
        {
            get { return deck; }
            set { deck = value; }
        }

        public CardCollection DiscardPile
        {
            get { return discardPile; }
            set { discardPile = value; }
        }

        public RummyHand[] PlayerHands
        {
            get { return playerHands; }
            set { playerHands = value; }
        }

        public List<RummyMeld> Melds
        {
            get { return melds; }
            set { melds = value; }
        }

		public int[] PlayerScores
		{
			get { return scoreCard.PlayerScores; }
		}

        /// <summary>
        /// The points a player has received by making melds
        /// </summary>
        public int[] MeldPoints
        {
            get { return meldPoints; }
            set { meldPoints = value; }
        }

        /// <summary>
        /// The points of the cards still held in each player's hand
        /// </summary>
        public int[] HandPoints
        {
            get { return handPoints; }
            set { handPoints = value; }
        }

        public RummyConfiguration Config
        {
            get { return config; }
            set { config = value; }
        }

		public PlayingCard MeldCard {
			get {
				return this.meldCard;
			}
			set {
				this.meldCard = value;
			}
		}

		public PlayingCard DrawnCard {
			get {
				return this.drawnCard;
			}
			set {
				this.drawnCard = value;
			}
		}

		public KnownCards KnownCards {
			get {
				return this.knownCards;
			}
			set {
				this.knownCards = value;
			}
		}

		public PlayerType CurrentPlayerType {
			get {
				return this.players [(int)currentPlayer].Type;
			}
		}

		public bool PlayerSort {
			get {
				return this.playerSort;
			}
		}

        #endregion

        #region Action Methods
        /// <summary>
        /// Saves the board, unless it is a trial copy
        /// </summary>
        public void SaveGame()
        {
            if (!trial)
                GameAccessLayer.SaveGame(this);
        }

		/// <summary>
		/// Clears the table and per-hand points but keeps the score card. KnownCards resets itself
		/// when it is given the returned deal move.
		/// </summary>
		public DealMove StartNewHand() {
			melds.Clear ();
			discardPile.RemoveAllCards ();
			meldCard = null;
			drawMoves.Clear ();
			playerSort = false;

			foreach (var hand in playerHands) {
				hand.RemoveAllCards ();
			}

			this.meldPoints [0] = 0;
			this.meldPoints [1] = 0;
			this.handPoints [0] = 0;
			this.handPoints [1] = 0;

			// The dealer alternates each hand. For the first hand, integer Random.Range excludes
			// its upper bound, so it yields 0 or 1.
			if (dealer == PlayerId.None) {
				dealer = (PlayerId)UnityEngine.Random.Range (0, 2);
			} else if (this.dealer == PlayerId.One) {
				dealer = PlayerId.Two;
			} else {
				dealer = PlayerId.One;
			}
			
			deck = CardLibrary.Deck.DeckFromType (DeckType.StandardJoker);
			deck.Shuffle ();

			DealMove move = new DealMove (deck, dealer);
			PlayerId opponent = PlayerId.One;
			if (this.dealer == PlayerId.One) {
				opponent = PlayerId.Two;
			}

			// The non-dealer gets the first card of each round, and each seat ends with HandCount
			// cards.
			for (int i = 0; i < move.HandCount; i++) {
				playerHands [(int) opponent].AppendCard (deck.DealCard ());
				playerHands [(int) dealer].AppendCard (deck.DealCard ());
			}

			// Only user hands are sorted at the deal; a computer hand keeps deal order.
			for (int i = 0; i < players.Length; i++) {
				if (players [i].Type == PlayerType.User) {
					playerHands [i].SortHand ();
				}
			}

			this.RefreshHandPoints ();
			// The dealer is current only during the UpTurn stage; DiscardUpturnCard passes the
			// first turn to the other seat.
			currentPlayer = dealer;
			this.stage = GameStage.UpTurn;

			this.knownCards.ApplyMove(move);
			return move;
		}

		/// <summary>
		/// Rearranges the undealt deck: jokers and hearts ranked 8 to 11 are pulled out into one
		/// pile, and that pile is matched with an equal number of other cards.
		/// </summary>
		public void TestStartingDeal(PlayerId newDealer) {
			dealer = newDealer;

			CardCollection computerCards = new CardCollection ();
			CardCollection playerCards = new CardCollection ();

			foreach (var card in this.deck) {
				if (card.Suit == PlayingCardSuit.Jokers) {
					playerCards.AppendCard(card);
				} else if (card.Suit == PlayingCardSuit.Hearts && card.Rank >= 8 && card.Rank <= 11) {
					playerCards.AppendCard(card);
				}
			}

			foreach (var card in computerCards) {
				this.deck.RemoveCard(card);
			}

			foreach (var card in playerCards) {
				this.deck.RemoveCard(card);
			}

			// Pads the smaller pile from the deck until both are the same size, then pushes the
			// cards back onto the deck one from each pile in turn.
			while (computerCards.Count < playerCards.Count) {
				computerCards.AppendCard(this.deck.DealCard());
			}

			while (playerCards.Count < computerCards.Count) {
				playerCards.AppendCard(this.deck.DealCard());
			}

			while (playerCards.Count > 0) {
				this.deck.AppendCard(computerCards.DealCard());
				this.deck.AppendCard(playerCards.DealCard());
			}
		}
			
		/// <summary>
		/// Turns up the first discard, records it in KnownCards, and gives the first turn to the
		/// non-dealer.
		/// </summary>
		public UpturnMove DiscardUpturnCard() {
			PlayingCard card = deck.DealCard ();

			UpturnMove move = new UpturnMove (card);
			discardPile.AppendCard (card);
			this.knownCards.ApplyMove (move);

			if (dealer == PlayerId.One) {
				currentPlayer = PlayerId.Two;
			} else {
				currentPlayer = PlayerId.One;
			}

			stage = GameStage.Draw;
			this.SaveGame ();

			return move;
		}

		/// <summary>
		/// Deals and upturns go through StartNewHand and DiscardUpturnCard; this method handles
		/// turn moves. The board is updated before KnownCards, so a draw move reaches KnownCards
		/// with the HandCards that ApplyDrawMove filled in.
		/// </summary>
		public void ApplyMove(Move move) {
			if (move.MoveType == MoveType.Draw) {
				this.ApplyDrawMove ((DrawMove)move);
			} else if (move.MoveType == MoveType.Discard) {
				this.ApplyDiscardMove ((DiscardMove)move);
			} else if (move.MoveType == MoveType.Meld) {
				this.ApplyMeldMove ((MeldMove)move);
			}

			this.knownCards.ApplyMove (move);
		}

		/// <summary>
		/// Built once per turn and then reused. A deck draw is offered while the deck has cards.
		/// Each discard the hand can use comes from ComputeDiscardMelds: the top card is a plain
		/// Discard draw, and any deeper card is a MeldDiscard that obliges a meld with it.
		/// </summary>
		public List<DrawMove> GetPossibleDrawMoves() {
			if (this.drawMoves.Count == 0) {
                if (deck.Count > 0)
                {
                    DrawMove move = new DrawMove(this.currentPlayer, DrawType.Deck, deck.GetLastCard());
                    this.drawMoves.Add(move);
                }

				List<PlayingCard> playableDiscards = playerHands [(int) currentPlayer].ComputeDiscardMelds (this.discardPile, this);

				foreach (var card in playableDiscards) {
					DrawType type = DrawType.MeldDiscard;
					if (card.UniqueId.Equals (discardPile.GetLastCard().UniqueId)) {
						type = DrawType.Discard;
					}

					DrawMove move = new DrawMove (this.currentPlayer, type, card);

					this.drawMoves.Add (move);
				}
			}

			return this.drawMoves;
		}

		public void ApplyDrawMove(DrawMove move) {
			PlayingCard drawnCard = move.Card;
			this.drawMoves.Clear ();
			this.drawnCard = null;
			this.meldCard = null;
			this.meldCount = 0;

			// Checked before the new cards go in, so only the arrangement the user left counts.
			this.CheckPlayerSort ((int)move.Player);

			if (move.DrawType == DrawType.Deck) {
				playerHands [(int)move.Player].AppendCard (drawnCard);
				deck.RemoveCard (drawnCard);
			} else {
				playerHands [(int)move.Player].AppendCard (drawnCard);
				// The pile is dealt from until the drawn card itself comes off. Each card above it
				// goes straight after the drawn card in the hand and is recorded in HandCards. If
				// the pile yields D and then C above a drawn B, the hand reads B, D and then B, C,
				// D.
				PlayingCard dealCard = discardPile.DealCard ();
				move.HandCards.RemoveAllCards ();

				int index = playerHands [(int)move.Player].IndexOfCard (drawnCard);
				while (!dealCard.UniqueId.Equals (drawnCard.UniqueId)) {
					playerHands [(int)move.Player].AppendCardAtIndex (dealCard, index + 1);
					move.HandCards.AppendCard (dealCard);
					dealCard = discardPile.DealCard ();
				}

				// The card itself is dealt off the pile last; after a MeldDiscard it must be
				// melded before the turn goes on.
				if (move.DrawType == DrawType.MeldDiscard) {
					this.meldCard = dealCard;
				} else if (move.DrawType == DrawType.Discard) {
					this.drawnCard = dealCard;
				}
			}

			if (players [(int)move.Player].Type == PlayerType.User && !this.playerSort) {
				playerHands [(int)move.Player].SortHand ();
			}

			this.RefreshHandPoints ();

			// The MeldDiscard stage holds until ApplyMeldMove plays a meld containing meldCard.
			if (move.DrawType == DrawType.MeldDiscard) {
				this.stage = GameStage.MeldDiscard;
			} else {
				this.stage = GameStage.Meld;
			}

			SaveGame ();
		}

		/// <summary>
		/// Clears playerSort when the user's arrangement already matches sorted order, compared
		/// through the ToString of a sorted copy, so auto-sorting resumes.
		/// </summary>
		private void CheckPlayerSort(int player) {
			if (this.playerSort) {
				RummyHand hand = this.playerHands [player];
				RummyHand sortedHand = new RummyHand (hand);
				sortedHand.SortHand ();

				if (sortedHand.ToString().Equals(hand.ToString())) {
					this.playerSort = false;
				}
			}
		}

		/// <summary>
		/// The turn passes before CheckForEndOfHand, so any draw moves it caches belong to the next
		/// player.
		/// </summary>
		public void ApplyDiscardMove(DiscardMove move) {
			playerHands [(int)move.Player].RemoveCard (move.Card);
			discardPile.AppendCard (move.Card);
			this.RefreshHandPoints ();

			stage = GameStage.Draw;

			if (this.currentPlayer == PlayerId.One) {
				currentPlayer = PlayerId.Two;
			} else {
				currentPlayer = PlayerId.One;
			}

			CheckForEndOfHand ();
			SaveGame ();
		}

		/// <summary>
		/// The hand is over when either hand is empty. At the Draw stage, reached only by a
		/// discard, it is also over when the deck is empty and no meld was played since the last
		/// draw, or when the next player has no draw move.
		/// </summary>
		public void CheckForEndOfHand() {
			if (this.stage != GameStage.HandOver) {
				foreach (var hand in playerHands) {
					if (hand.Count == 0) {
						this.stage = GameStage.HandOver;
						this.currentPlayer = PlayerId.None;

						break;
					}
				}
			} 

			if (this.stage == GameStage.Draw) {
				if (deck.Count == 0 && this.meldCount == 0) {
					this.stage = GameStage.HandOver;
					this.currentPlayer = PlayerId.None;
				} else {
					List<DrawMove> moves = this.GetPossibleDrawMoves ();

					if (moves.Count == 0) {
						this.stage = GameStage.HandOver;
						this.currentPlayer = PlayerId.None;
					}
				}
			}
		}

		/// <summary>
		/// Records both seats' meld and hand points as one hand. The score card then decides
		/// whether someone has won the game, and the stage moves to GameOver or back to Deal.
		/// </summary>
		public void EndHand() {
			HandScore handScore = new HandScore ();
			handScore.MeldPoints [0] = this.meldPoints [0];
			handScore.HandPoints [0] = this.handPoints [0];
			handScore.MeldPoints [1] = this.meldPoints [1];
			handScore.HandPoints [1] = this.handPoints [1];
			this.scoreCard.RecordHandScore (handScore);

			this.RecordHandOverStatistics ();

			if (scoreCard.Winner != PlayerId.None) {
				this.RecordGameOverStatistics();
				this.stage = GameStage.GameOver;
			} else {
				this.stage = GameStage.Deal;
			}

			this.currentPlayer = PlayerId.None;

			SaveGame ();
		}

		/// <summary>
		/// Statistics are kept from seat one's side: a win only when seat one wins, together with
		/// seat one's total score.
		/// </summary>
		private void RecordGameOverStatistics() {
			bool win = scoreCard.Winner == PlayerId.One;
			int score = this.PlayerScores [0];
			StatisticsAccessLayer.RecordGameStatistics (config.Difficulty, win, score);
		}

		/// <summary>
		/// Seat one's net for the hand: 60 meld points less 15 in hand gives 45, which beats an
		/// opponent's 30 - 20 = 10; a tie counts as no win.
		/// </summary>
		private void RecordHandOverStatistics() {
			int meldScore = this.meldPoints [0] - this.handPoints [0];
			int opponentScore = this.meldPoints [1] - this.handPoints [1];

			bool meldWin = meldScore > opponentScore;

			StatisticsAccessLayer.RecordHandStatistics (config.Difficulty, meldWin, meldScore);
		}
			

		/// <summary>
		/// With Difficulty cast to 2, a win gives 90 + 60 = 150 and a loss 40 + 20 = 60. A
		/// forfeited game returns 0 and records nothing.
		/// </summary>
		public int RecordExperience() {
			int experience = 0;

			if (!this.scoreCard.IsForfeit) {
				if (this.scoreCard.Winner == PlayerId.One) {
					experience = 90 + 30 * (int)config.Difficulty;
				} else {
					experience = 40 + 10 * (int)config.Difficulty;
				}

				StatisticsAccessLayer.RecordExperience (experience);
			}

			return experience;
		}

		public void ApplyMeldMove(MeldMove move) {
			// Layoffs count too, so any meld this turn keeps an empty deck from ending the hand.
			++meldCount;

			if (meldCard != null && move.Meld.ContainsCard(meldCard)) {
				meldCard = null;
				this.stage = GameStage.Meld;
			}

			// The meld is sorted and its wild cards committed before any card leaves the hand.
			move.Meld.SortMeld ();

			foreach (var card in move.Meld) {
				if (card.Type == CardType.Wild) {
					card.CommitWildTransform ();
				}
			}
				
			// With LayoffId -1, melds are tried in table order, and the first one that accepts at
			// least one of the cards takes all of them. The chosen id is written back to the move.
			if (move.Meld.Type == MeldType.Layoff) {
				foreach (var meld in melds) {
					if (move.LayoffId == -1 || meld.UniqueId == move.LayoffId) {
						bool foundMatch = false;

						foreach (var card in move.Meld) {
							if (meld.CanAddCard (card)) {
								foundMatch = true;
							}
						}

						if (foundMatch) {
							move.LayoffId = meld.UniqueId;

							foreach (var card in move.Meld) {
								// Group is the owning seat plus one, so 1 or 2.
								card.Group = (int)this.currentPlayer + 1;
								this.playerHands [(int)currentPlayer].RemoveCard (card);
								meld.AppendCard (card);
							}

							meld.SortMeld ();
							break;
						}
					} 
				}
			} else {
				RummyMeld meld = move.Meld;
				meld.Player = move.Player;

				meld.WildMaps.Clear ();

				// A new meld whose id is already on the table gets a fresh id from the shared
				// static counter, which is first raised above every id in use.
				foreach (var m in melds) {
					if (m.UniqueId == meld.UniqueId) {
						UpdateCurrentMeldId();
						meld.UniqueId = RummyMeld.currentId++;
					}
				}

				foreach (var card in meld) {
					card.Group = (int)this.currentPlayer + 1;
					playerHands [(int)this.currentPlayer].RemoveCard (card);
				}

				meld.SortMeld ();
				melds.Add (meld);
			}

			// Both point totals are refreshed before the end-of-hand check, so a hand emptied by
			// this meld ends with current points.
			this.RefreshHandPoints ();
			this.RefreshMeldPoints ();
			this.CheckForEndOfHand ();
			SaveGame ();
		}

		/// <summary>
		/// True if every card can be laid off on a single existing meld, trying copies of the cards
		/// repeatedly in any order; an empty set is never valid.
		/// </summary>
		public bool IsValidLayoff(RummyMeld meld) {
			return GetPossibleMeldsForLayoff (meld).Count > 0;
		}

		/// <summary>
		/// How much does this card count for at the end of the game?
		/// </summary>
		/// <param name="card">A playing card</param>
		public int ValueForCard(PlayingCard card)
		{
			int cardValue = 0;

			if (card.Suit == PlayingCardSuit.Jokers) {
				cardValue = 15;
			} else if (card.Rank == 1) {
				cardValue = 15;
			} else if (card.Rank > 10) {
				cardValue = 10;
			} else {
				cardValue = card.Rank;
			}

			return cardValue;
		}

		/// <summary>
		/// Sums card values for the meld alone, with no owner split.
		/// </summary>
		public int ValueForMeldMove(MeldMove move) {
			int value = 0;

			foreach (var card in move.Meld.Cards) {
				value += this.ValueForCard (card);
			}

			return value;
		}

		/// <summary>
		/// Rebuilt from scratch each time from every table meld, asking each meld for each seat's
		/// share.
		/// </summary>
		private void RefreshMeldPoints() {
			this.meldPoints [0] = 0;
			this.meldPoints [1] = 0;

			foreach (var meld in this.melds) {
				this.meldPoints [0] += meld.ComputeMeldValueForPlayer (PlayerId.One);
				this.meldPoints [1] += meld.ComputeMeldValueForPlayer (PlayerId.Two);
			}
		}

		/// <summary>
		/// Every card in the collection counts at full value; nothing is deducted for cards that
		/// could still be melded.
		/// </summary>
		public int ComputeDeadwoodForCards(CardCollection cards) {
			int deadwood = 0;

			foreach (var card in cards) {
				deadwood += this.ValueForCard (card);
			}

			return deadwood;
		}

		private void RefreshHandPoints() {
			for (int i = 0; i < this.playerHands.Length; i++) {
				this.handPoints [i] = ComputeDeadwoodForCards (this.playerHands[i]);
			}
		}

		/// <summary>
		/// For each table meld, a copy takes fitting copies of the layoff cards until none fit, and
		/// the original meld is returned if the copy took them all. After each addition the loop
		/// breaks, because testCards was changed mid-foreach, and then starts over. So order does
		/// not matter: on a run ending in 7, a 9 listed before an 8 fits on the second pass.
		/// </summary>
		public List<RummyMeld> GetPossibleMeldsForLayoff(RummyMeld layoff) {
			List<RummyMeld> returnList = new List<RummyMeld> ();

			if (layoff.Count > 0) {
				foreach (var m in melds) {
					RummyMeld layoffMeld = new RummyMeld (m);
					CardCollection testCards = new CardCollection (layoff);
					bool changed = true;

					while (changed) {
						changed = false;

						foreach (var card in testCards)
						{
							if (layoffMeld.CanAddCard (card)) {
								layoffMeld.AppendCard (card.Copy ());

								testCards.RemoveCard (card);
								changed = true;
								break;
							}
						}
					}

					if (testCards.Count == 0) {
						returnList.Add (m);
					}
				}
			}

			return returnList;
		}


		/// <summary>
		/// Returns null when no table meld has the id.
		/// </summary>
		public RummyMeld GetMeldForIdentifier(int id) {
			foreach (var meld in this.melds) {
				if (meld.UniqueId == id) {
					return meld;
				}
			}

			return null;
		}

        /// <summary>
        /// Only an actual change of position marks the hand as arranged by the user, which stops
        /// auto-sorting.
        /// </summary>
        public void MoveCardToIndex(PlayerId player, PlayingCard card, int index)
        {
            int currentIndex = playerHands[(int)player].IndexOfCard(card);

            if (currentIndex != index)
            {
                playerSort = true;
                playerHands[(int)player].MoveCardToIndex(card, index);
            }
        }

        /// <summary>
        /// The other seat wins, and IsForfeit makes RecordExperience award nothing.
        /// </summary>
        public void ForfeitForPlayer(PlayerId player)
        {
			if (player == PlayerId.One) {
				scoreCard.Winner = PlayerId.Two;
			} else {
				scoreCard.Winner = PlayerId.One;
			}

            scoreCard.IsForfeit = true;
            currentPlayer = PlayerId.None;

            this.RecordGameOverStatistics();
			this.stage = GameStage.GameOver;
            this.SaveGame();
        }

		#endregion

        /// <summary>
        /// Raises the static RummyMeld.currentId above every table meld's id and never lowers it:
        /// ids 3 and 7 with currentId 5 give 8.
        /// </summary>
        public void UpdateCurrentMeldId()
        {
            int maxId = 0;
            foreach (var meld in melds)
            {
                if (meld.UniqueId > maxId)
                {
                    maxId = meld.UniqueId;
                }
            }

            if (RummyMeld.currentId <= maxId)
            {
                RummyMeld.currentId = maxId + 1;
            }
        }
    }
}

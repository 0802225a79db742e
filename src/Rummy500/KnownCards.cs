/*
 * Tracks which cards one side has not yet seen in the current hand, so the code can count how many
 * cards of a rank, a suit, or jokers could still turn up. RummyBoard passes each move here after
 * applying it to itself. ApplyMove dispatches on MoveType to private handlers that move cards
 * between the unseen set, the discard pile and per-player records. A deal must come first, because
 * it clears every record and reloads the unseen set from the dealt deck. The count methods add
 * matches among unseen cards to matches in the top five discards, skipping anything in the
 * caller's exclusion set.
 */
using Newtonsoft.Json;
using CardLibrary;

namespace Rummy500
{
	[JsonObject(MemberSerialization.OptIn)]
	public class KnownCards
	{
		[JsonProperty]
		private CardCollection cardsLeft;
		[JsonProperty]
		private CardCollection discardPile;
		[JsonProperty]
		private CardCollection[] playerHands;
		[JsonProperty]
		private CardCollection[] discardedCards;

		public KnownCards()
		{
			cardsLeft = new CardCollection();
			discardPile = new CardCollection();
			playerHands = new CardCollection[2];
			discardedCards = new CardCollection[2];

			for (int i = 0; i < 2; ++i) {
				playerHands [i] = new CardCollection ();
				discardedCards [i] = new CardCollection ();
			}
		}

		#region Properties
		public CardCollection[] PlayerHands {
			get {
				return playerHands;
			}
			set {
				playerHands = value;
			}
		}

		public CardCollection[] DiscardedCards {
			get {
				return discardedCards;
			}
			set {
				discardedCards = value;
			}
		}

		public CardCollection CardsLeft {
			get {
				return cardsLeft;
			}
			set {
				cardsLeft = value;
			}
		}

		public CardCollection DiscardPile {
			get {
				return discardPile;
			}
			set {
				discardPile = value;
			}
		}
		#endregion

		/// <summary>
		/// Each branch casts by MoveType, so a move's type must match its class or the cast throws
		/// InvalidCastException; any other move type leaves the record unchanged.
		/// </summary>
		public void ApplyMove(Move move) {
			if (move.MoveType == MoveType.Deal) {
				this.ApplyDealMove ((DealMove)move);
			} else if (move.MoveType == MoveType.Upturn) {
				this.ApplyUpturnMove ((UpturnMove)move);
			} else if (move.MoveType == MoveType.Discard) {
				this.ApplyDiscardMove ((DiscardMove)move);
			} else if (move.MoveType == MoveType.Draw) {
				this.ApplyDrawMove ((DrawMove)move);
			} else if (move.MoveType == MoveType.Meld) {
				this.ApplyMeldMove ((MeldMove)move);
			}
		}

		/// <summary>
		/// Jokers are left out of this count even though they can stand in for the rank; JokersLeft
		/// counts them separately.
		/// </summary>
		public int CardsLeftForRank(int rank, CardCollection exclusion) {
			int total = 0;

			foreach (var card in this.cardsLeft) {
				if (card.Suit != PlayingCardSuit.Jokers 
					&& card.Rank == rank 
					&& !exclusion.ContainsCard(card)) {
					++total;
				}
			}

			// Indexes run down from the last card of the pile; with three cards, indexes 2, 1 and
			// 0 are checked and -1 and -2 are skipped, so a short pile is handled without error.
			for (int i = 0; i < 5; ++i) {
				int index = this.discardPile.Count - i - 1;

				if (index >= 0) {
					PlayingCard card = this.discardPile [index];
					if (card.Rank == rank 
						&& card.Suit != PlayingCardSuit.Jokers
						&& !exclusion.ContainsCard(card)) {
						++total;
					}
				}
			}

			return total;
		}

		public int JokersLeft(CardCollection exclusion) {
			int total = 0;

			foreach (var card in this.cardsLeft) {
				if (card.Suit == PlayingCardSuit.Jokers 
					&& !exclusion.ContainsCard(card)) {
					++total;
				}
			}

			for (int i = 0; i < 5; ++i) {
				int index = this.discardPile.Count - i - 1;

				if (index >= 0) {
					PlayingCard card = this.discardPile [index];
					if (card.Suit == PlayingCardSuit.Jokers
						&& !exclusion.ContainsCard(card)) {
						++total;
					}
				}
			}

			return total;
		}

		/// <summary>
		/// Both rank and suit must match; like the other counts, it covers the unseen cards plus
		/// the top five discards.
		/// </summary>
		public int CardsLeftForSuit(int rank, PlayingCardSuit suit, CardCollection exclusion) {
			int total = 0;

			foreach (var card in this.cardsLeft) {
				if (card.Rank == rank 
					&& card.Suit == suit
					&& !exclusion.ContainsCard(card)) {
					++total;
				}
			}

			for (int i = 0; i < 5; ++i) {
				int index = this.discardPile.Count - i - 1;

				if (index >= 0) {
					PlayingCard card = this.discardPile [index];
					if (card.Rank == rank 
						&& card.Suit == suit
						&& !exclusion.ContainsCard(card)) {
						++total;
					}
				}
			}

			return total;
		}

		#region Private Move Methods
		/// <summary>
		/// A deal resets every hand and discard record and the discard pile, and treats the whole
		/// deck as unseen again.
		/// </summary>
		private void ApplyDealMove(DealMove move) {
			for (int i = 0; i < 2; ++i) {
				this.playerHands [i].RemoveAllCards ();
				this.discardedCards [i].RemoveAllCards ();
			}

			this.discardPile.RemoveAllCards ();

			this.cardsLeft.RemoveAllCards ();
			this.cardsLeft.AppendCardsFromCollection (move.Deck);
		}

		private void ApplyUpturnMove(UpturnMove move) {
			this.cardsLeft.RemoveCard (move.Card);
			this.discardPile.AppendCard (move.Card);
		}

		private void ApplyDiscardMove(DiscardMove move) {
			// A card drawn from the deck is still listed as unseen, so it leaves the unseen set
			// only when it is discarded.
			this.cardsLeft.RemoveCard (move.Card);
			this.discardPile.AppendCard (move.Card);
			this.playerHands [(int)move.Player].RemoveCard (move.Card);
		}

		private void ApplyDrawMove(DrawMove move) {
			// Deck draws change nothing, so a card taken from the deck still counts as unseen.
			// From the discard pile, the drawn card and every card above it move into the player's
			// record; HandCards is filled in by RummyBoard.ApplyDrawMove before this runs.
			if (move.DrawType == DrawType.Discard || move.DrawType == DrawType.MeldDiscard) {
				this.playerHands [(int)move.Player].AppendCard (move.Card);
				this.discardPile.RemoveCard (move.Card);

				foreach (var card in move.HandCards) {
					playerHands [(int)move.Player].AppendCard (card);
					this.discardPile.RemoveCard (card);
				}
			} 
		}

		private void ApplyMeldMove(MeldMove move) {
			// Melded cards are face up, so they leave both the unseen set and the player's known
			// hand.
			foreach (var card in move.Meld) {
				this.cardsLeft.RemoveCard (card);
				this.playerHands [(int)move.Player].RemoveCard (card);
			}
		}
		#endregion
	}
}

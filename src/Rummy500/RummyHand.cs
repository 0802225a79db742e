using CardLibrary;
using Newtonsoft.Json;
using UnityEngine;
using System.Collections.Generic;

namespace Rummy500 {
	/// <summary>
	/// Opt-in serialization writes only members marked for it, and this class adds none.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class RummyHand : CardCollection {

		public RummyHand() : base() {}
		public RummyHand(RummyHand hand) : base(hand) {}
		public RummyHand(CardCollection cards) : base(cards) {}


		#region Game Methods

		/// <summary>
		/// Sort the current player hand by suit and then rank
		/// </summary>
		public void SortHand() {
			// Same ordering that ComputeMeldsForCards relies on.
			Sort(CardSort.SuitRank);
		}

		
		/// <summary>
		/// Computes the possible layoffs that can be made by the current player with the cards in their hand.
		/// </summary>
		/// <returns>List of possible moves</returns>
		public List<MeldMove> ComputePossibleLayoffs(RummyBoard board) {
			List<MeldMove> moves = new List<MeldMove>();

			// Gather jokers to build melds with
			CardCollection jokers = new CardCollection();

			foreach (PlayingCard card in this) {
				if (card.Suit == PlayingCardSuit.Jokers) {
					jokers.AppendCard(card);
				}
			}

			// Try adding each card to each table meld
			foreach (PlayingCard card in this) {
				foreach (RummyMeld meld in board.Melds) {
					if (meld.CanAddCard(card)) {
						// card can be used, try to make a larger meld
						RummyMeld testMeld = new RummyMeld(meld);
						testMeld.AppendCard(card.Copy());

						RummyMeld newMeld = new RummyMeld(MeldType.Layoff);
						newMeld.AppendCard(card.Copy());

						// Try to add more cards
						bool addedCard = true;
						while (addedCard) {
							addedCard = false;

							foreach (PlayingCard card2 in this) {
								// Jokers are left out so that they are only placed through the
								// explicit joker pass below. The outer while repeats because one
								// card added can make an earlier card in the hand fit.
								if (testMeld.CanAddCard(card2)  &&  card2.Suit != PlayingCardSuit.Jokers) {
									addedCard = true;
									testMeld.AppendCard(card2.Copy());
									newMeld.AppendCard(card2.Copy());
								}
							}
						}

						// As this is a layoff move, we only care about the new meld generated, not the whole thing
						MeldMove layoffMove = new MeldMove(board.CurrentPlayer, newMeld);
						// LayoffId ties the move to the table meld that the cards extend.
						layoffMove.LayoffId = meld.UniqueId;
						AddMeldMove(layoffMove, moves);
						 
						// Try a joker move
						foreach (PlayingCard joker in jokers) {
							// The card being laid off may itself be a joker, and it must not be
							// paired with itself.
							if (joker != card) {
								RummyMeld testMeld2 = new RummyMeld(newMeld);
								testMeld2.AppendCard(joker.Copy());

								// A fresh copy of the table meld, so the joker pass does not build
								// on cards added by the plain pass.
								testMeld = new RummyMeld(meld);
								testMeld.AppendCard(card.Copy());
								testMeld.AppendCard(joker.Copy());

								// Try to add more cards
								addedCard = true;
								while (addedCard) {
									addedCard = false;
									
									foreach (PlayingCard card2 in this) {
										if (testMeld.CanAddCard(card2) && card2.Suit != PlayingCardSuit.Jokers) {
											addedCard = true;
											testMeld.AppendCard(card2.Copy());
											testMeld2.AppendCard(card2.Copy());
										}
									}
								}
								
								// A joker layoff is offered only if the joker let at least one
								// more natural card join than the plain layoff did.
								if (testMeld2.Count > newMeld.Count + 1) {
									// As this is a layoff move, we only care about the new meld generated, not the whole thing
									layoffMove = new MeldMove(board.CurrentPlayer, testMeld2);
									layoffMove.LayoffId = meld.UniqueId;
									AddMeldMove(layoffMove, moves);
								}
							}
						}
					}
				}
			}

			return moves;
		}



		/// <summary>
		/// Adds a meld move if it is not already in the list
		/// </summary>
		/// <param name="move">Meld move to add</param>
		/// <param name="moves">Moves list to check against and possibly add to</param>
		void AddMeldMove(MeldMove move, List<MeldMove> moves) {
			bool isDuplicate = false;

			// Duplicates are judged by MeldMove.Equals. The first equal move found is kept.
			foreach (MeldMove prevMove in moves) {
				if (prevMove.Equals (move)) {
					isDuplicate = true;
					break;
				}
			}

			if (!isDuplicate) {
				moves.Add (move);
			}
		}
		

		/// <summary>
		/// Computes all the melds in the player's hand.
		/// </summary>
		/// <returns>List of possible melds</returns>
		public List<RummyMeld> ComputePossibleMelds() {
			// Works on a copy because ComputeMeldsForCards sorts its argument, which would
			// otherwise reorder this hand.
			return ComputeMeldsForCards(new CardCollection(this));
		}



		/// <summary>
		/// Computes all possible discard card moves
		/// </summary>
		/// <param name="discardPile">The discard pile</param>
		/// <param name="board">The games current board</param>
		/// <returns>List of discard possibilities.</returns>
		public List<PlayingCard> ComputeDiscardMelds(CardCollection discardPile, RummyBoard board) {
			List<PlayingCard> cards = new List<PlayingCard>();
			
			RummyHand testHand = new RummyHand(this);
			CardCollection remainingDiscards = new CardCollection(discardPile);
			
			// Get the first card in the discard pile
			PlayingCard discardedCard = remainingDiscards.DealCard();
			cards.Add(discardedCard);
			testHand.AppendCard(discardedCard);

			// Start dragging other cards from the discard pile over
			while (remainingDiscards.Count > 0) {
				// Each deeper discard joins the test hand cumulatively, so cards drawn earlier can
				// help a later card meld.
				PlayingCard newCard = remainingDiscards.DealCard();
				testHand.AppendCard(newCard);

				// Compute possible melds with the new card
				List<RummyMeld> tempMelds = ComputeMeldsForCards(testHand);

				foreach (RummyMeld tempMeld in tempMelds) {
					// A card is reported at most once per check. It can still appear twice if it
					// shows up in both a meld and a layoff.
					if (tempMeld.ContainsCard(newCard)) {
						cards.Add(newCard);
						break;
					}
				}

				// Compute possible layoffs with the new card
				List<MeldMove> layoffMoves = testHand.ComputePossibleLayoffs(board);
				foreach (MeldMove layoffMove in layoffMoves) {
					if (layoffMove.Meld.ContainsCard(newCard)) {
						cards.Add(newCard);
						break;
					}
				}
			}

			// Revert wild transforms
			foreach (PlayingCard crd in testHand) {
				// Revert all wild cards
				if (crd.Type == CardType.Wild) {
					crd.RevertWildTransform();
				}
			}
			
			return cards;
		}



		/// <summary>
		/// Computes meld in a hand of cards
		/// </summary>
		/// <param name="playerHand">The cards to compute melds with</param>
		/// <returns>List of computed melds</returns>
		List<RummyMeld> ComputeMeldsForCards(CardCollection playerHand) {
			List<RummyMeld> newMelds = new List<RummyMeld>();
			
			// First sort cards by suit then by rank
			playerHand.Sort(CardSort.SuitRank);
			
			// list for ranks
			int[] ranks = new int[14]; // 13 ranks + 1
			for (int i = 0; i < 14; i++) { ranks[i] = 0; }
			
			// series tracking
			PlayingCard lastCard = null;
			int seriesLen = 0;
			
			CardCollection jokers = new CardCollection();
			for (int i = 0; i < playerHand.Count; i++) {
				PlayingCard card = playerHand.GetCardAtIndex(i);
				
				if (card.Suit == PlayingCardSuit.Jokers) {
					jokers.AppendCard(card);
				}
			}
			
			bool[] aceFound = new bool[4];
			
			// Test for melds
			for (int i = 0; i < playerHand.Count+1; i++) {
				PlayingCard card = null;
				
				if (i < playerHand.Count) {
					card = playerHand.GetCardAtIndex(i);
				}
				
				// Log rank counter
				if (card != null && card.Suit != PlayingCardSuit.Jokers) {
					ranks[card.Rank]++;
				}
				
				if (card != null && card.Rank == 1 && card.Suit != PlayingCardSuit.Jokers) {
					aceFound[(int)card.Suit] = true;
				}

				// The hand is sorted by suit and then rank, so a series is an unbroken stretch of
				// same-suit cards whose ranks rise by one. Any break, or the null card after the
				// end, closes the series of length seriesLen ending at index i-1.
				if (lastCard == null || card == null  ||  lastCard.Suit != card.Suit  ||  lastCard.Rank+1 != card.Rank) {
					// Potential series end
					int extraAce = 0;

					// An ace sorts first in its suit, so a series ending on a king can only pick
					// up that suit's ace by looking back. For example, Q K of hearts plus an
					// earlier A of hearts counts as a three-card series. seriesLen < 13 keeps a
					// full A to K run from counting its ace twice.
					if (lastCard != null  &&  lastCard.Rank == 13  &&  seriesLen < 13  &&  aceFound[(int)lastCard.Suit]) {
						extraAce = 1;
					}

					// Test series max length with jokers
					if (seriesLen + extraAce + jokers.Count >= 3) {
						// Potential series found
						RummyMeld meld = new RummyMeld(MeldType.Series);
						
						// The series just closed occupies indices i-seriesLen to i-1.
						for (int j = i-seriesLen; j < i; j++) {
							PlayingCard card2 = playerHand.GetCardAtIndex(j);
							
							if (card2.Suit != PlayingCardSuit.Jokers) {
								meld.AppendCard(card2);
							}
						}

						if (extraAce > 0) {
							// Look back for the ace of the series suit
							for (int j = i; j >= 0; j--) {
								PlayingCard card2 = playerHand.GetCardAtIndex(j);

								if (card2 != null && card2.Rank == 1  &&  card2.Suit == meld.SeriesSuit) {
									meld.AppendCard (card2);
									break;
								}
							}
						}

						if (meld.Count >= 3)
							newMelds.Add (meld);

						// Two natural cards plus one joker are enough for a series. The joker
						// variants are built from jokers.GetCardAtIndex(0) only.
						if (meld.Count >= 2  &&  jokers.Count >= 1) {
							// Add jokers
							List<RummyMeld> tempMelds = new List<RummyMeld>();

							AddJokerMeldsForMeld (meld, jokers.GetCardAtIndex (0), tempMelds, seriesLen, playerHand, i);
							
							// Now add that to new melds list
							foreach (RummyMeld tmpMeld in tempMelds) {
								newMelds.Add (tmpMeld);
							}

							// The second joker is tried only on the one-joker variants, so each
							// result uses two different joker cards.
							if (jokers.Count >= 2) {
								// Another!
								List<RummyMeld> otherMelds = new List<RummyMeld>();

								foreach (RummyMeld tmpMeld in tempMelds) {
									if (tmpMeld != meld) {
										AddJokerMeldsForMeld (tmpMeld, jokers.GetCardAtIndex (1), otherMelds, seriesLen, playerHand, i);
									}
								}
								
								// Now add otherMelds to new melds list
								foreach (RummyMeld tmpMeld in otherMelds) {
									newMelds.Add (tmpMeld);
								}
							}
						}

						// A lone natural card needs two jokers to reach three cards.
						if (meld.Count == 1  &&  jokers.Count >= 2) {
							// Try to build two joker series meld
							AddTwoJokerMeldsForMeld (meld, jokers, newMelds, seriesLen, playerHand, i);
						}
					}

					// Potentially moved 1 rank ahead of the previous suit
					// Creating new possible series melds
					if (seriesLen == 1  &&  jokers.Count >= 1  &&  lastCard != null  &&  card != null  &&  card.Suit == lastCard.Suit  &&  card.Rank == lastCard.Rank + 2) {
						RummyMeld meld = new RummyMeld(MeldType.Series);
						meld.AppendCard(lastCard);

						AddMiddleJokerMeld(meld, jokers.GetCardAtIndex(0), newMelds, seriesLen, playerHand, i);
					}
					
					// Reset series length
					seriesLen = 1;
				} else {
					// Series continues
					seriesLen++;
				}
				
				// Save last card
				lastCard = card;
			}
			
			// Test for rank melds
			for (int rank = 1; rank <= 13; rank++) {
				// ranks is indexed by rank 1 to 13, so index 0 stays unused. Jokers are never
				// counted in it.
				if (ranks[rank] + jokers.Count >= 3) {
					RummyMeld meld = new RummyMeld(MeldType.Rank);
					meld.Rank = rank;
					
					// Add valid cards of rank
					for (int i = 0; i < playerHand.Count; i++) {
						PlayingCard card = playerHand.GetCardAtIndex(i);
						
						if (card.Rank == meld.Rank  &&  card.Suit != PlayingCardSuit.Jokers) {
							meld.AppendCard(card);
						}
					}
					
					// Enough natural cards for a rank meld?
					if (ranks[rank] >= 3) {
						newMelds.Add(meld);
					}
					
					// Enough natural cards for a rank based joker meld?
					if (ranks[rank] >= 2  &&  jokers.Count >= 1  &&  meld.Count <= 3) {
						RummyMeld jokerMeld = new RummyMeld(meld);
						
						jokerMeld.AppendCard(jokers[0].Copy());
						
						newMelds.Add(jokerMeld);
					}
					
					// Two joker rank meld?
					if (ranks[rank] >= 2  &&  jokers.Count >= 2  &&  meld.Count <= 2) {
						RummyMeld jokerMeld = new RummyMeld(meld);
						
						jokerMeld.AppendCard(jokers[0].Copy());
						jokerMeld.AppendCard(jokers[1].Copy());
						
						newMelds.Add(jokerMeld);
					}
				}
			}
			
			return newMelds;
		}



		void AddMiddleJokerMeld(RummyMeld meld, PlayingCard joker, List<RummyMeld> newMelds, int seriesLen, CardCollection playerHand, int i) {
			RummyMeld newMeld = new RummyMeld (meld);
			
			// First add the middle card
			PlayingCard openingCard = meld.GetCardAtIndex (0);
			PlayingCard newCard = joker.Copy ();
			newCard.ApplyWildTransform (openingCard.Suit, openingCard.Rank + 1);
			newMeld.AppendCard (newCard);
			
			// Now add the card after the middle
			PlayingCard closingCard = playerHand.GetCardAtIndex (i);
			newMeld.AppendCard (closingCard);
			
			// The walk backwards starts just before the series start (i-seriesLen) and only takes
			// same-suit cards the meld accepts. The walk forwards starts at index i.
			for (int j = i-seriesLen-1; j >= 0; j--) { // Before
				PlayingCard card2 = playerHand.GetCardAtIndex (j);
				
				if (card2.Suit == openingCard.Suit) {
					if (newMeld.CanAddCard (card2)  &&  card2.Suit == openingCard.Suit) {
						newMeld.AppendCard (card2);
					}
				}
			}
			
			// Add cards after the original meld
			for (int j = i; j < playerHand.Count; j++) { // After
				PlayingCard card2 = playerHand.GetCardAtIndex (j);
				
				if (card2.Suit == openingCard.Suit) {
					if (newMeld.CanAddCard (card2)  &&  card2.Suit == openingCard.Suit) {
						newMeld.AppendCard (card2);
					}
				}
			}
			
			// Sort the meld
			newMeld.Sort (CardSort.SuitRank);
			
			newMelds.Add (newMeld);
		}



		void AddJokerMeldsForMeld(RummyMeld meld, PlayingCard joker, List<RummyMeld> newMelds, int seriesLen, CardCollection playerHand, int i) {
			// Find the lowest and highest cards
			meld.Sort (CardSort.SuitRank);

			PlayingCard firstAce = null;
			PlayingCard openingCard = meld.GetCardAtIndex(0);
			PlayingCard closingCard = meld.GetCardAtIndex(meld.Count-1);

			// After sorting, an ace followed by a rank above 2 is playing high, as in A Q K.
			// Extension below is then measured from the card after the ace, and no ace-high joker
			// is added.
			if (openingCard.Rank == 1) {
				PlayingCard tempCard = meld.GetCardAtIndex(1);

				if (tempCard.Rank > 2) {
					// First is an ace with a low meld, can't allow other extension
					firstAce = openingCard;
					openingCard = tempCard;
				}
			}

			if (openingCard.Rank > 1) {
				// Add a joker before the lowest card
				RummyMeld newMeld = new RummyMeld(meld);
				
				int wildRank = openingCard.Rank - 1;
				
				PlayingCard card = joker.Copy();
				card.ApplyWildTransform(openingCard.Suit, wildRank);
				newMeld.AppendCard (card);
				
				// Continue adding cards before the wild
				for (int j = i-seriesLen-1; j >= 0; j--) { // Before
					PlayingCard card2 = playerHand.GetCardAtIndex (j);
					
					if (card2.Suit == openingCard.Suit) {
						if (newMeld.CanAddCard (card2)  &&  card2.Suit == openingCard.Suit) {
							newMeld.AppendCard (card2);
						}
					}
				}
				
				// Add cards after the original meld
				for (int j = i-seriesLen; j < playerHand.Count; j++) { // After
					PlayingCard card2 = playerHand.GetCardAtIndex (j);
					
					if (card2.Suit == openingCard.Suit) {
						if (newMeld.CanAddCard (card2)  &&  card2.Suit == openingCard.Suit) {
							newMeld.AppendCard (card2);
						}
					}
				}
				
				// Sort the meld
				newMeld.Sort (CardSort.SuitRank);
				
				newMelds.Add (newMeld);
			}

			if (closingCard.Rank < 13) {
				// Add a joker later in the meld
				RummyMeld newMeld = new RummyMeld(meld);

				int wildRank = closingCard.Rank + 1;
				
				PlayingCard card = joker.Copy();
				card.ApplyWildTransform(openingCard.Suit, wildRank);
				newMeld.AppendCard (card);
				
				// Add cards after the original meld
				for (int j = i-seriesLen; j < playerHand.Count; j++) { // After
					PlayingCard card2 = playerHand.GetCardAtIndex (j);
					
					if (card2.Suit == openingCard.Suit) {
						if (newMeld.CanAddCard (card2)  &&  card2.Suit == openingCard.Suit) {
							newMeld.AppendCard (card2);
						}
					}
				}
				
				// Continue adding cards before the original meld
				for (int j = i-seriesLen-1; j >= 0; j--) { // Before
					PlayingCard card2 = playerHand.GetCardAtIndex (j);
					
					if (card2.Suit == openingCard.Suit) {
						if (newMeld.CanAddCard (card2)  &&  card2.Suit == openingCard.Suit) {
							newMeld.AppendCard (card2);
						}
					}
				}
				
				// Sort the meld
				newMeld.Sort (CardSort.SuitRank);
				
				newMelds.Add (newMeld);
			}

			// Ace high check
			if (closingCard.Rank == 13  &&  firstAce == null) {
				// Add a joker with an ace
				RummyMeld newMeld = new RummyMeld(meld);

				PlayingCard card = joker.Copy();
				// Rank 1 here stands for the ace placed above a king.
				card.ApplyWildTransform(openingCard.Suit, 1);
				newMeld.AppendCard (card);

				// Add cards before the original meld
				for (int j = i-seriesLen-1; j >= 0; j--) { // Before
					PlayingCard card2 = playerHand.GetCardAtIndex (j);
					
					if (card2.Suit == openingCard.Suit) {
						if (newMeld.CanAddCard (card2)  &&  card2.Suit == openingCard.Suit) {
							newMeld.AppendCard (card2);
						}
					}
				}
				
				// Add cards after the original meld
				for (int j = i-seriesLen; j < playerHand.Count; j++) { // After
					PlayingCard card2 = playerHand.GetCardAtIndex (j);
					
					if (card2.Suit == openingCard.Suit) {
						if (newMeld.CanAddCard (card2)  &&  card2.Suit == openingCard.Suit) {
							newMeld.AppendCard (card2);
						}
					}
				}
				
				// Sort the meld
				newMeld.Sort (CardSort.SuitRank);
				
				newMelds.Add (newMeld);
			}
		}

		void AddTwoJokerMeldsForMeld(RummyMeld meld, CardCollection jokers, List<RummyMeld> newMelds, int seriesLen, CardCollection playerHand, int i) {
			// Find the lowest and highest cards
			meld.Sort (CardSort.SuitRank);
			
			PlayingCard openingCard = meld.GetCardAtIndex(0);
			PlayingCard closingCard = meld.GetCardAtIndex(meld.Count-1);
			PlayingCard firstAce = null;
			
			if (openingCard.Rank == 1  &&  meld.Count > 1) {
				PlayingCard tempCard = meld.GetCardAtIndex(1);
				
				if (tempCard.Rank > 2) {
					// First is an ace with a low meld, can't allow other extension
					firstAce = openingCard;
					openingCard = tempCard;
				}
			}
			
			// Two jokers go below the lowest card, so the lowest card must be 3 or more. For
			// example, an opening 3 gives jokers as 2 and 1.
			if (openingCard.Rank > 2) {
				// Add joker before the lowest card
				RummyMeld newMeld = new RummyMeld(meld);
				
				// First joker
				int wildRank = openingCard.Rank - 1;
				
				PlayingCard card = jokers.GetCardAtIndex(0).Copy();
				card.ApplyWildTransform(openingCard.Suit, wildRank);
				newMeld.AppendCard(card);

				// Second joker
				card = jokers.GetCardAtIndex(1).Copy();
				card.ApplyWildTransform(openingCard.Suit, wildRank-1);
				newMeld.AppendCard(card);
				
				// Continue adding cards before the wild
				for (int j = i-seriesLen-1; j >= 0; j--) { // Before
					PlayingCard card2 = playerHand.GetCardAtIndex (j);
					
					if (card2.Suit == openingCard.Suit) {
						if (newMeld.CanAddCard (card2)  &&  card2.Suit == openingCard.Suit) {
							newMeld.AppendCard (card2);
						}
					}
				}

				// Add cards after the original meld
				for (int j = i-seriesLen; j < playerHand.Count; j++) { // After
					PlayingCard card2 = playerHand.GetCardAtIndex (j);
					
					if (card2.Suit == openingCard.Suit) {
						if (newMeld.CanAddCard (card2)  &&  card2.Suit == openingCard.Suit) {
							newMeld.AppendCard (card2);
						}
					}
				}

				// Sort the meld
				newMeld.Sort (CardSort.SuitRank);
				
				newMelds.Add (newMeld);
			}
			
			if (closingCard.Rank <= 12  &&  firstAce == null) {
				// Add a joker later in the meld
				RummyMeld newMeld = new RummyMeld(meld);
				
				int wildRank = closingCard.Rank + 1;
				int wildRank2 = wildRank + 1;

				// Above a king the next rank wraps to the ace. For example, a closing Q gives
				// jokers as K and A.
				if (wildRank2 > 13)
					wildRank2 = 1;

				PlayingCard card = jokers.GetCardAtIndex(0).Copy();
				card.ApplyWildTransform(openingCard.Suit, wildRank);
				newMeld.AppendCard(card);

				card = jokers.GetCardAtIndex(1).Copy();
				card.ApplyWildTransform(openingCard.Suit, wildRank2);
				newMeld.AppendCard(card);
				
				// Continue adding cards before the original meld
				for (int j = i-seriesLen-1; j >= 0; j--) { // Before
					PlayingCard card2 = playerHand.GetCardAtIndex (j);
					
					if (card2.Suit == openingCard.Suit) {
						if (newMeld.CanAddCard (card2)  &&  card2.Suit == openingCard.Suit) {
							newMeld.AppendCard (card2);
						}
					}
				}
				
				// Add cards after the original meld
				for (int j = i-seriesLen; j < playerHand.Count; j++) { // After
					PlayingCard card2 = playerHand.GetCardAtIndex (j);
					
					if (card2.Suit == openingCard.Suit) {
						if (newMeld.CanAddCard (card2)  &&  card2.Suit == openingCard.Suit) {
							newMeld.AppendCard (card2);
						}
					}
				}
				
				// Sort the meld
				newMeld.Sort (CardSort.SuitRank);
				
				newMelds.Add (newMeld);
			}

			// Add two joker melds outside
			if (openingCard.Rank > 1  &&  closingCard.Rank <= 13  &&  firstAce == null) {
				// Add joker before the lowest card and after the highest card
				RummyMeld newMeld = new RummyMeld(meld);
				
				// First joker
				int wildRank = openingCard.Rank - 1;
				int wildRank2 = closingCard.Rank + 1;

				// A closing king sends the second joker to the ace.
				if (wildRank2 > 13)
					wildRank2 = 1;

				PlayingCard card = jokers.GetCardAtIndex(0).Copy();
				card.ApplyWildTransform(openingCard.Suit, wildRank);
				newMeld.AppendCard(card);
				
				// Second joker
				card = jokers.GetCardAtIndex(1).Copy();
				card.ApplyWildTransform(openingCard.Suit, wildRank2);
				newMeld.AppendCard(card);
				
				// Continue adding cards before the wild
				for (int j = i-seriesLen-1; j >= 0; j--) { // Before
					PlayingCard card2 = playerHand.GetCardAtIndex (j);
					
					if (card2.Suit == openingCard.Suit) {
						if (newMeld.CanAddCard (card2)  &&  card2.Suit == openingCard.Suit) {
							newMeld.AppendCard (card2);
						}
					}
				}
				
				// Add cards after the original meld
				for (int j = i-seriesLen; j < playerHand.Count; j++) { // After
					PlayingCard card2 = playerHand.GetCardAtIndex (j);
					
					if (card2.Suit == openingCard.Suit) {
						if (newMeld.CanAddCard (card2)  &&  card2.Suit == openingCard.Suit) {
							newMeld.AppendCard (card2);
						}
					}
				}
				
				// Sort the meld
				newMeld.Sort (CardSort.SuitRank);
				
				newMelds.Add (newMeld);
			}
		}
		
		#endregion
	}
}

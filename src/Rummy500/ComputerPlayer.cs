/*
 * Picks moves for a computer player in Rummy 500: which card to draw, which meld or layoff to
 * play, which joker mappings to use and which card to discard. ComputeDrawMove and the
 * ComputeMeldMove coroutine score each candidate, keep every candidate tied for the best score,
 * and hand one of them, chosen at random, to a callback delegate. ScoreDrawMove plays whole meld
 * phases forward on board copies through GetBestMeldMove, which uses the same meld and discard
 * choosers as the coroutine. Hands, melds and stage come from the board passed in, but difficulty
 * and the drawn-card bonus are read from the board field, so both boards should describe the same
 * game. One Random is shared by the tie breaks, the Easy and Medium miss rolls and the joker
 * mappings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CardLibrary;
using UnityEngine;

namespace Rummy500
{
	// ComputerPlayer for Rummy 500
	public class ComputerPlayer
	{
		/// <summary>
		/// Board given at construction; scoring helpers read its Config difficulty and DrawnCard
		/// even when scoring a copied forBoard.
		/// </summary>
		private RummyBoard board;
		/// <summary>
		/// Captured from the board config at construction; within this class only ComputeMeldMove
		/// reads it, to pick the Easy or Medium miss check, since the scoring helpers read
		/// board.Config.Difficulty again.
		/// </summary>
		private Rummy500.Difficulty difficulty;

		/// <summary>
		/// Shared by all random choices; Next() is never negative, so Next() % count always gives a
		/// valid index when count is above zero.
		/// </summary>
		private System.Random random = new System.Random();

		/// <summary>
		/// Callback that ComputeDrawMove invokes with its chosen draw.
		/// </summary>
		public delegate void DrawMoveComputed(DrawMove move);
		/// <summary>
		/// Callback that the ComputeMeldMove coroutine invokes with a meld, layoff or discard move.
		/// </summary>
		public delegate void MeldMoveComputed(Move move);

		public event MakeMoveEventHandler Move;

		public ComputerPlayer(RummyBoard gameBoard) {
			board = gameBoard;
			difficulty = board.Config.Difficulty;
		}

		#region Property declarations

		public RummyBoard Board {
			get { return board; }
			set { board = value; }
		}

		public Rummy500.Difficulty Difficulty {
			get { return difficulty; }
			set { difficulty = value; }
		}

		#endregion

		/// <summary>
		/// Unity coroutine: scores every possible draw and calls moveDelegate once, after the loop.
		/// Expects at least one possible draw, because the final pick takes a modulo by the number
		/// of best moves.
		/// </summary>
		public IEnumerator ComputeDrawMove(RummyBoard forBoard, DrawMoveComputed moveDelegate) {
			List<DrawMove> moves = forBoard.GetPossibleDrawMoves();
			List<DrawMove> bestMoves = new List<DrawMove>();
			int bestScore = 0;

			foreach (DrawMove move in moves) {
				int score = ScoreDrawMove(move);
				
				// Suspends after each scored move, so a long list of draws is scored across
				// several frames instead of one.
				yield return new WaitForSeconds(0.0f);

				// The first move is always taken, even with a negative score; after that a
				// strictly higher score replaces the list and an equal score joins it. Example:
				// deck 10 then a joker discard 1000 leaves only the joker draw.
				if (bestMoves.Count == 0 || score > bestScore) {
					bestMoves.Clear();
					bestMoves.Add(move);
					bestScore = score;
				}
				else if (score == bestScore) {
					bestMoves.Add(move);
				}
			}

			moveDelegate(bestMoves[random.Next() % bestMoves.Count]);
		}

		/// <summary>
		/// Deck draws score a flat 10; discards and meld-discards are judged by the melds they
		/// enable. A plain discard that enables nothing keeps 0, which ranks below the deck.
		/// </summary>
		public int ScoreDrawMove(DrawMove move) {
			int score = 0;
			
			if (move.DrawType == DrawType.Deck) {
				score = 10; // Random card
			}
			else if (move.DrawType == DrawType.Discard) {
				if (move.Card.Suit == PlayingCardSuit.Jokers) {
					score += 1000; // Get the Jokers
				}
				else {
					// Builds a hand from the current player's cards plus the candidate card, to
					// list the layoffs and new melds it would allow.
					RummyHand hand = new RummyHand(board.PlayerHands[(int)(board.CurrentPlayer)]);
					
					hand.AppendCard(move.Card);

					List<MeldMove> layoffs = hand.ComputePossibleLayoffs(board);
					List<RummyMeld> newmelds = hand.ComputePossibleMelds();
					
					// Takes the first layoff that uses the drawn card and scores zero or more.
					foreach (MeldMove meldmove in layoffs) {
						if (meldmove.Meld.ContainsCard(move.Card)) {
							int tempscore = ScoreLayoff(meldmove, layoffs, newmelds, board);
							
							if (tempscore >= 0) {
								score = tempscore;
								break;
							}
						}
					}
					
					// Runs after the layoff loop, so a qualifying new meld that uses the card
					// replaces any layoff score.
					foreach (RummyMeld meld in newmelds) {
						if (meld.ContainsCard(move.Card)) {
							MeldMove meldmove = new MeldMove(board.CurrentPlayer, meld);
							int tempscore = ScoreMeld(meldmove, layoffs, newmelds, board);
							
							if (tempscore >= 0) {
								score = tempscore;
								break;
							}
						}
					}
				}
			}
			else if (move.DrawType == DrawType.MeldDiscard) {
				// Compares two simulated meld phases, one without this draw and one with it, by
				// the player's points left in hand afterwards.
				RummyHand hand = new RummyHand(board.PlayerHands[(int)(board.CurrentPlayer)]);
				
				RummyBoard newboard = new RummyBoard(board);

				// Plays the best meld or discard repeatedly on a board copy until the stage leaves
				// Meld and MeldDiscard, giving the baseline hand points.
				while (newboard.Stage == GameStage.Meld || newboard.Stage == GameStage.MeldDiscard) {
					Move simmove = GetBestMeldMove(newboard);
					
					newboard.ApplyMove(simmove);
				}

				int points = newboard.HandPoints[(int)move.Player];

				// Simulated joker mappings transform hand cards, so they are undone before the
				// second simulation starts.
				foreach (PlayingCard card in hand) {
					card.UndoWildTransformCommit();
				}

				newboard = new RummyBoard(board);

				CardCollection discards = new CardCollection(board.DiscardPile);

				// Deals from a copy of the discard pile down to the chosen card, adding each card
				// to hand so the cleanup loop below also reaches the picked-up cards.
				PlayingCard dcard = discards.DealCard();

				while (dcard.UniqueId != move.Card.UniqueId) {
					hand.AppendCard(dcard);
					dcard = discards.DealCard();
				}

				hand.AppendCard(dcard);

				// The second simulation starts with this draw applied to a fresh board copy.
				newboard.ApplyMove(move);

				while (newboard.Stage == GameStage.Meld || newboard.Stage == GameStage.MeldDiscard) {
					Move simmove = GetBestMeldMove(newboard);
					
					newboard.ApplyMove(simmove);
				}

				int newpoints = newboard.HandPoints[(int)move.Player];

				foreach (PlayingCard card in hand) {
					card.UndoWildTransformCommit();
				}

				// Fewer hand points after the pickup gives 1000 plus meld points, equal gives 500,
				// up to 6 more gives 300, and anything worse gives -100. Example: 40 before and 45
				// after gives 300 plus meld points.
				if (newpoints < points) {
					score += 1000 + newboard.MeldPoints[(int)move.Player];
				}
				else if (newpoints == points) {
					score += 500 + newboard.MeldPoints[(int)move.Player];
				}
				else if (newpoints - points < 7) {
					score += 300 + newboard.MeldPoints[(int)move.Player];
				}
				else {
					score = -100;
				}
			}
			
			return score;
		}

		/// <summary>
		/// Synchronous choice used by the simulations: a meld or layoff if any scores positive,
		/// otherwise a discard.
		/// </summary>
		private Move GetBestMeldMove(RummyBoard forBoard) {
			Move move = ComputeMeldMove(forBoard);

			if (move == null) {
				move = ComputeDiscardMove(forBoard);
			}

			return move;
		}

		/// <summary>
		/// Coroutine form of GetBestMeldMove. It yields once between the meld search and the
		/// discard fallback, then passes the result to moveDelegate.
		/// </summary>
		public IEnumerator ComputeMeldMove(RummyBoard forBoard, MeldMoveComputed moveDelegate) {
			Move move = ComputeMeldMove(forBoard);

			yield return new WaitForSeconds(0.0f);

			if (move == null) {
				move = ComputeDiscardMove(forBoard);
			}

			moveDelegate(move);
		}

		/// <summary>
		/// Returns a random move from those sharing the best score across both layoffs and new
		/// melds, or null when none scores above zero. Layoffs and new melds compete in one shared
		/// list.
		/// </summary>
		private MeldMove ComputeMeldMove(RummyBoard forBoard) {
			List<MeldMove> moves = new List<MeldMove>();
			int bestScore = 0;

			List<MeldMove> layoffs = forBoard.PlayerHands[(int)(forBoard.CurrentPlayer)].ComputePossibleLayoffs(forBoard);
			List<RummyMeld> newmelds = forBoard.PlayerHands[(int)(forBoard.CurrentPlayer)].ComputePossibleMelds();

			foreach (MeldMove move in layoffs) {
				int score = ScoreMeldMove(move, layoffs, newmelds, forBoard);

				// Only positive scores compete. Easy and Medium may zero a score through a miss
				// roll when forBoard.MeldCard is null, but a zeroed move still enters an empty
				// list, so it loses only to a move that keeps a positive score.
				if (score > 0) {
					if (forBoard.MeldCard == null && difficulty == Rummy500.Difficulty.Easy) {
						score = CheckEasyMeldMiss(forBoard, move, score);
					}
					else if (forBoard.MeldCard == null && difficulty == Rummy500.Difficulty.Medium) {
						score = CheckMediumMeldMiss(forBoard, move, score);
					}

					if (moves.Count == 0 || bestScore < score) {
						moves.Clear();
						moves.Add(move);
						bestScore = score;
					}
					else if (score == bestScore) {
						moves.Add(move);
					}
				}
			}

			foreach (RummyMeld meld in newmelds) {
				MeldMove move = new MeldMove(forBoard.CurrentPlayer, meld);
				int score = ScoreMeldMove(move, layoffs, newmelds, forBoard);

				if (score > 0) {
					if (forBoard.MeldCard == null) {
						if (difficulty == Rummy500.Difficulty.Easy) {
							score = CheckEasyMeldMiss(forBoard, move, score);
						}
						else if (difficulty == Rummy500.Difficulty.Medium) {
							score = CheckMediumMeldMiss(forBoard, move, score);
						}
					}

					if (moves.Count == 0 || bestScore < score) {
						moves.Clear();
						moves.Add(move);
						bestScore = score;
					}
					else if (score == bestScore) {
						moves.Add(move);
					}
				}
			}

			if (moves.Count == 0) {
				return null;
			}

			MeldMove bestMove = moves[random.Next() % moves.Count];

			// The chosen meld's jokers get ranks and suits before it is returned, so the board
			// receives concrete mappings.
			if (bestMove.Meld.UnmappedJokers.Count > 0) {
				ComputeJokerMapping(bestMove);
			}

			return bestMove;
		}

		/// <summary>
		/// Zeroes the score with a chance, in percent, of three times the hand size, so 10 cards
		/// gives a 30% chance. Layoffs roll again at 12 plus 5 per board meld: 4 melds gives 32%.
		/// </summary>
		private int CheckEasyMeldMiss(RummyBoard forBoard, MeldMove move, int score) {
			int handCount = forBoard.PlayerHands[(int)forBoard.CurrentPlayer].Count;
			int missChance = random.Next() % 100;
			int extraMiss = handCount * 3;
			
			if (missChance < extraMiss) {
				score = 0;
			}

			if (move.Meld.Type == MeldType.Layoff) {
				int meldCount = forBoard.Melds.Count;
				
				missChance = random.Next() % 100;
				extraMiss = 12 + meldCount * 5;
				
				if (missChance < extraMiss) {
					score = 0;
				}
			}

			return score;
		}

		/// <summary>
		/// Same as the Easy check with gentler hand odds, twice the hand size, but layoff odds of
		/// 60 plus 5 per board meld; 8 board melds reaches 100 and always misses.
		/// </summary>
		private int CheckMediumMeldMiss(RummyBoard forBoard, MeldMove move, int score) {
			int handCount = forBoard.PlayerHands[(int)forBoard.CurrentPlayer].Count;
			int missChance = random.Next() % 100;
			int extraMiss = handCount * 2;
			
			if (missChance < extraMiss) {
				score = 0;
			}

			if (move.Meld.Type == MeldType.Layoff) {
				int meldCount = forBoard.Melds.Count;
				
				missChance = random.Next() % 100;
				extraMiss = 60 + meldCount * 5;
				
				if (missChance < extraMiss) {
					score = 0;
				}
			}

			return score;
		}

		/// <summary>
		/// Assigns every joker in the move a rank and suit, taken at random from
		/// GetPossibleMappings, which must return at least one card. Hard and above prefer mappings
		/// still listed among KnownCards.CardsLeft.
		/// </summary>
		private void ComputeJokerMapping(MeldMove move) {
			Rummy500.Difficulty difficulty = board.Config.Difficulty;

			// A layoff joker must fit the target meld, so mappings come from a copy of that board
			// meld with the move's cards appended. When the identifier finds no meld, nothing is
			// mapped.
			if (move.Meld.Type == MeldType.Layoff) {
				RummyMeld meld = board.GetMeldForIdentifier(move.LayoffId);

				if (meld != null)
				{
					RummyMeld newMeld = new RummyMeld(meld);
					
					foreach (PlayingCard card in move.Meld) {
						newMeld.AppendCard(card);
					}
					
					while (newMeld.ContainsWildCards()) {
						PlayingCard joker = move.Meld.UnmappedJokers[0];
						List<PlayingCard> mappings = newMeld.GetPossibleMappings(joker);
						PlayingCard mapCard = null;
						
						if (difficulty >= Rummy500.Difficulty.Hard) {
							List<PlayingCard> unseenMappings = new List<PlayingCard>();
							
							foreach (PlayingCard card in mappings) {
								if (board.KnownCards.CardsLeft.ContainsCard(card)) {
									unseenMappings.Add(card);
								}
							}
							
							if (unseenMappings.Count > 0) {
								mapCard = unseenMappings[random.Next() % unseenMappings.Count];
							}
							else {
								mapCard = mappings[random.Next() % mappings.Count];
							}
						}
						else {
							mapCard = mappings[random.Next() % mappings.Count];
						}
						
						// The transform goes on both melds so the combined copy sees the joker as
						// mapped for the next pass.
						move.Meld.ApplyWildTransform(joker, mapCard.Rank, mapCard.Suit);
						newMeld.ApplyWildTransform(joker, mapCard.Rank, mapCard.Suit);
					}
				}
			}
			else {
				while (move.Meld.ContainsWildCards()) {
					PlayingCard joker = move.Meld.UnmappedJokers[0];
					List<PlayingCard> mappings = move.Meld.GetPossibleMappings(joker);
					PlayingCard mapCard = null;
					
					if (difficulty >= Rummy500.Difficulty.Hard) {
						List<PlayingCard> unseenMappings = new List<PlayingCard>();
						
						foreach (PlayingCard card in mappings) {
							if (board.KnownCards.CardsLeft.ContainsCard(card)) {
								unseenMappings.Add(card);
							}
						}
						
						if (unseenMappings.Count > 0) {
							mapCard = unseenMappings[random.Next() % unseenMappings.Count];
						}
						else {
							mapCard = mappings[random.Next() % mappings.Count];
						}
					}
					else {
						mapCard = mappings[random.Next() % mappings.Count];
					}
					
					move.Meld.ApplyWildTransform(joker, mapCard.Rank, mapCard.Suit);
				}
			}
		}

		/// <summary>
		/// In the MeldDiscard stage a move without forBoard.MeldCard gets -1000, so ComputeMeldMove
		/// never picks it. A move using every card in hand gets the flat 1500.
		/// </summary>
		private int ScoreMeldMove(MeldMove move, List<MeldMove> layoffs, List<RummyMeld> melds, RummyBoard forBoard) {
			int score = 0;
			
			if (forBoard.Stage == GameStage.MeldDiscard && !move.Meld.Cards.Contains(forBoard.MeldCard)) {
				score = -1000;
			}
			else {
				CardCollection hand = forBoard.PlayerHands[(int)forBoard.CurrentPlayer];

				if (hand.Count == move.Meld.Count) {
					score = 1500; // Rummy
				}
				else {
					if (move.Meld.Type == MeldType.Layoff) {
						score = ScoreLayoff(move, layoffs, melds, forBoard);
					} else {
						score = ScoreMeld(move, layoffs, melds, forBoard);
					}
				}
			}
			
			return score;
		}

		/// <summary>
		/// Result is base value times multiplier plus bonus. Example: value 30, opponent holding 3
		/// cards on Hard gives 90, plus 50 when the meld holds the drawn card, giving 140.
		/// </summary>
		private int ScoreMeld(MeldMove move, List<MeldMove> layoffs, List<RummyMeld> melds, RummyBoard forBoard) {
			Rummy500.Difficulty difficulty = board.Config.Difficulty;

			CardCollection hand = forBoard.PlayerHands[(int)forBoard.CurrentPlayer];
			int score = forBoard.ValueForMeldMove(move);
			// Reads hand 1 when the current player is One and hand 0 otherwise, as the other
			// player's card count.
			int otherHandCount = forBoard.PlayerHands[0].Count;
			int bonus = 0;

			int multiplier = 1;
			
			if (forBoard.CurrentPlayer == PlayerId.One) {
				otherHandCount = forBoard.PlayerHands[1].Count;
			}

			if (otherHandCount < 4 && difficulty >= Rummy500.Difficulty.Hard) {
				multiplier = 3;
			}

			if (board.DrawnCard != null && move.Meld.ContainsCard(board.DrawnCard)) {
				bonus += 50;
			}
			
			// Ignore the meld if there are existing layoff
			
			foreach (MeldMove layoffmove in layoffs) {
				// A new meld whose every card already appears in one possible layoff gets -250
				// before the multiplier.
				bool alreadyExists = true;
				
				foreach (PlayingCard card in move.Meld) {
					if (!layoffmove.Meld.ContainsCard(card)) {
						alreadyExists = false;
						break;
					}
				}
				
				if (alreadyExists) {
					score = -250;
				}
			}

			if (move.Meld.Type == MeldType.Rank || move.Meld.Type == MeldType.None) {
				int jokerCount = 0;
				int cardCount = 0;

				// Jokers are counted only on Expert with the other hand at 5 or more cards, so on
				// Hard jokerCount stays 0 and a rank meld always earns the no-joker bonus.
				if (otherHandCount >= 5 && difficulty == Rummy500.Difficulty.Expert) {
					foreach (PlayingCard card in move.Meld) {
						if (card.Type == CardType.Wild || card.Type == CardType.Commited || card.Suit == PlayingCardSuit.Jokers) {
							jokerCount++;
						}
						else {
							cardCount++;
						}
					}
				}

				bonus -= 7 * jokerCount;

				if (difficulty == Rummy500.Difficulty.Hard) {
					if (move.Meld.Count == 4 && jokerCount == 0) {
						bonus += 70;
					}
					else if (jokerCount == 0) {
						bonus += 20;
					}
				}
				else if (difficulty == Rummy500.Difficulty.Expert) {
					if (jokerCount >= 2) {
						score = -200;
					}
					else if (move.Meld.Count == 4 && jokerCount == 0) {
						bonus += 70;
					}
					else if (jokerCount == 0) {
						bonus += 20;
					}
				}
			} else if (move.Meld.Type == MeldType.Series) {
				// In a series each joker costs 5 and each card earns 5. On Hard and above a joker
				// at the low or high rank sets -200 and stops the count.
				int lowRank = move.Meld.LowRank;
				int highRank = move.Meld.HighRank;
				int jokerCount = 0;
				
				foreach (PlayingCard card in move.Meld) {
					if (card.Type == CardType.Commited || card.Type == CardType.Wild || card.Suit == PlayingCardSuit.Jokers) {
						jokerCount++;
						
						if (card.Rank == lowRank || card.Rank == highRank) {
							if (difficulty >= Rummy500.Difficulty.Hard) {
								score = -200;
								break;
							}
						}
						
						bonus -= 5;
					}
				}
				
				bonus += 5 * move.Meld.Count;
				
				if (jokerCount == 2 && difficulty != Rummy500.Difficulty.Easy) {
					bonus -= 40;
				}

				// Once the series is worth something, hand cards of its suit two or three ranks
				// past either end add 15 or 12. Example: 5-6-7 with a 9 in hand adds 15.
				if (bonus + score > 0 && difficulty >= Rummy500.Difficulty.Hard) {
					foreach (PlayingCard card in hand) {
						if (card.Suit == move.Meld.SeriesSuit && !move.Meld.ContainsCard(card)) {
							if (card.Rank == lowRank - 2 || card.Rank == highRank + 2) {
								bonus += 15;
							}
							else if (card.Rank == lowRank - 3 || card.Rank == highRank + 3) {
								bonus += 12;
							}
						}
					}
				}
			}

			return (score * multiplier) + bonus;
		}
		
		/// <summary>
		/// Layoff counterpart of ScoreMeld with the same multiplier and drawn-card bonus. The
		/// LayoffId must resolve on forBoard, since the target meld is read without a null check.
		/// </summary>
		private int ScoreLayoff(MeldMove move, List<MeldMove> layoffs, List<RummyMeld> melds, RummyBoard forBoard) {
			Rummy500.Difficulty difficulty = board.Config.Difficulty;

			CardCollection hand = forBoard.PlayerHands[(int)forBoard.CurrentPlayer];
			int score = forBoard.ValueForMeldMove(move);
			int otherHandCount = forBoard.PlayerHands[0].Count;
			int bonus = 0;
			
			int multiplier = 1;
			
			if (forBoard.CurrentPlayer == PlayerId.One) {
				otherHandCount = forBoard.PlayerHands[1].Count;
			}
			
			if (otherHandCount < 4 && difficulty >= Rummy500.Difficulty.Hard) {
				multiplier = 3;
			}
			
			if (board.DrawnCard != null && move.Meld.ContainsCard(board.DrawnCard)) {
				bonus += 50;
			}
			
			// Add bonus if the cards would be removed from an existing set
			
			foreach (RummyMeld meld in melds) {
				// Each layoff card that also sits in a possible new meld costs 5. A new meld made
				// of exactly the layoff's cards sets the score to 250.
				bool newSetRemoved = true;
				
				foreach (PlayingCard card in move.Meld) {
					if (meld.ContainsCard(card)) {
						bonus -= 5;
					}
					else {
						newSetRemoved = false;
					}
				}

				if (newSetRemoved && move.Meld.Count == meld.Count) {
					score = 250;
				}
			}
			
			RummyMeld existing = forBoard.GetMeldForIdentifier(move.LayoffId);

			// Rank melds earn 20 per laid-off card. On Expert a joker earns nothing and, while the
			// other hand has more than 2 cards, sets the score to -100.
			if (existing.Type == MeldType.Rank) {
				foreach (PlayingCard card in move.Meld) {
					if (card.Type == CardType.Wild || card.Type == CardType.Commited || card.Suit == PlayingCardSuit.Jokers) {
						if (difficulty == Rummy500.Difficulty.Expert) {
							if (otherHandCount > 2) {
								score = -100;
							}

							continue;
						}
					}

					bonus += 20;
				}
			} else if (existing.Type == MeldType.Series) {
				int lowRank = move.Meld.LowRank;
				int highRank = move.Meld.HighRank;

				// The low and high ranks come from the laid-off cards, not the whole board meld.
				// Suited hand cards two or three ranks beyond them add 12 or 10.
				if (difficulty >= Rummy500.Difficulty.Hard) {
					foreach (PlayingCard card in hand) {
						if (card.Suit == existing.SeriesSuit && !move.Meld.ContainsCard(card)) {
							if (card.Rank == lowRank - 2 || card.Rank == highRank + 2) {
								bonus += 12;
							}
							else if (card.Rank == lowRank - 3 || card.Rank == highRank + 3) {
								bonus += 10;
							}
						}
					}
				}

				bool allJokers = true;

				foreach (PlayingCard card in move.Meld) {
					if (card.Type == CardType.Wild || card.Type == CardType.Commited || card.Suit == PlayingCardSuit.Jokers) {
						bonus -= 10;
					}
					else {
						allJokers = false;
					}
				}

				// A layoff made only of jokers scores -100 except on Easy, or when the other hand
				// is down to 3 cards or fewer.
				if (allJokers && otherHandCount >= 4 && difficulty != Rummy500.Difficulty.Easy) {
					score = -100;
				}
			}

			return (score * multiplier) + bonus;
		}

		/// <summary>
		/// Chooses among cards with the lowest ScoreDiscard, skipping the card just drawn. The hand
		/// needs at least one other card, or the random pick divides by zero.
		/// </summary>
		private DiscardMove ComputeDiscardMove(RummyBoard forBoard) {
			CardCollection hand = forBoard.PlayerHands[(int)forBoard.CurrentPlayer];
			List<PlayingCard> discards = new List<PlayingCard>();
			int bestScore = 0;

			foreach (PlayingCard card in hand) {
				if (forBoard.DrawnCard != null && card.UniqueId.Equals(forBoard.DrawnCard.UniqueId)) {
					continue;
				}

				int score = ScoreDiscard(card, forBoard);
				
				if (discards.Count == 0 || score < bestScore) {
					discards.Clear();
					discards.Add(card);
					bestScore = score;
				}
				else if (score == bestScore) {
					discards.Add(card);
				}
			}

			PlayingCard discardCard = discards[random.Next() % discards.Count];
			DiscardMove discardMove = new DiscardMove(forBoard.CurrentPlayer, discardCard);
			
			return discardMove;
		}

		/// <summary>
		/// Lower scores are discarded first. score holds the card's own value, and keepValue
		/// holds the value of keeping it, which is scaled by multiplier.
		/// </summary>
		private int ScoreDiscard(PlayingCard card, RummyBoard forBoard) {
			// Difficulty comes from the board field config, while hands, melds and discards come
			// from forBoard.
			Rummy500.Difficulty difficulty = board.Config.Difficulty;
			CardCollection hand = forBoard.PlayerHands[(int)forBoard.CurrentPlayer];
			int score = 0;
			int multiplier = 1;
			int keepValue = 0;
			
			if (card.Suit == PlayingCardSuit.Jokers) {
				score = 1000; // Never discard the Jokers
			}
			else {
				// Safe to discard
				
				int otherHandCount = forBoard.PlayerHands[0].Count;
				
				if (forBoard.CurrentPlayer == PlayerId.One) {
					otherHandCount = forBoard.PlayerHands[1].Count;
				}
				
				// Easy scores only by card value, and keepValue stays 0 for Easy, so the
				// lowest-valued cards go first.
				if (difficulty == Rummy500.Difficulty.Easy) { // Easy, select random
					score = forBoard.ValueForCard(card);
				} else if (difficulty == Rummy500.Difficulty.Medium) { // Medium, just discard lower cards
					// With 3 or fewer opposing cards, value is negated and doubled or tripled, so
					// high cards score lowest and are shed first.
					if (otherHandCount < 4) {
						if (otherHandCount == 1) {
							score = -3 * forBoard.ValueForCard(card);
						} else {
							score = -2 * forBoard.ValueForCard(card);
						}
					} else {
						multiplier = 3;
						
						if (card.Rank == 1) {
							score = 40;
						} else {
							score = 2 * forBoard.ValueForCard(card);
						}
					}
				} else { // Hard, consider the cards the opponent possesses
					// Hard and above scale keepValue by 3 when the other hand has 8 or more cards,
					// by 2 at 4 to 7 cards, and by 1 below that. An ace always scores 40 at 4 or
					// more cards.
					if (otherHandCount >= 8) {
						multiplier = 3;
						
						if (card.Rank == 1) {
							score = 40;
						} else {
							score = 2 * forBoard.ValueForCard(card);
						}
					} else if (otherHandCount >= 4) {
						multiplier = 2;
						
						if (card.Rank == 1) {
							score = 40;
						} else {
							score = -forBoard.ValueForCard(card);
						}
					} else {
						if (otherHandCount == 1) {
							score = -3 * forBoard.ValueForCard(card);
						} else {
							score = -2 * forBoard.ValueForCard(card);
						}
					}
				}
				
				if (difficulty != Rummy500.Difficulty.Easy) { // Easy doesn't consider the handkeep
					int cardsLeft;
					// JokersLeft and the CardsLeft helpers take the hand, presumably to leave out
					// cards this player already holds.
					int jokersLeft = forBoard.KnownCards.JokersLeft(hand);
					
					// Keep cards that could be part of a set
					
					foreach (PlayingCard testcard in hand) {
						// Reference comparison skips only this exact card, so a second copy of the
						// same rank still counts.
						if (object.ReferenceEquals(testcard, card))
							continue;
						
						// Each same-rank partner adds 12 per remaining card of that rank plus 5
						// per remaining joker.
						if (testcard.Rank == card.Rank) {
							if (difficulty == Rummy500.Difficulty.Easy)
								keepValue += 12;
							else {
								cardsLeft = forBoard.KnownCards.CardsLeftForRank(card.Rank, hand);
								keepValue += (12 * cardsLeft + 5 * jokersLeft);
							}
						} else if (testcard.Suit == card.Suit) {
							int distance = Math.Abs(testcard.Rank - card.Rank);
							
							// Adjacent suited pair: 10 per unseen card that would extend the pair
							// at either end, with a king extending to the ace. Example: 6 and 7 of
							// a suit counts the 5 and the 8.
							if (distance == 1) {
								if (difficulty == Rummy500.Difficulty.Easy)
									keepValue += 10;
								else {
									cardsLeft = 0;
									
									if (testcard.Rank < card.Rank) {
										if (testcard.Rank > 1) {
											cardsLeft += forBoard.KnownCards.CardsLeftForSuit(testcard.Rank - 1, testcard.Suit, hand);
										}
										
										if (card.Rank == 13) {
											cardsLeft += forBoard.KnownCards.CardsLeftForSuit(1, testcard.Suit, hand);
										} else {
											cardsLeft += forBoard.KnownCards.CardsLeftForSuit(card.Rank + 1, testcard.Suit, hand);
										}
									}
									else {
										if (card.Rank > 1) {
											cardsLeft += forBoard.KnownCards.CardsLeftForSuit(card.Rank - 1, testcard.Suit, hand);
										}
										
										if (testcard.Rank == 13) {
											cardsLeft += forBoard.KnownCards.CardsLeftForSuit(1, testcard.Suit, hand);
										} else {
											cardsLeft += forBoard.KnownCards.CardsLeftForSuit(testcard.Rank + 1, testcard.Suit, hand);
										}
									}

									keepValue += 10 * cardsLeft;
								}
							} else if (distance == 2 && difficulty >= Rummy500.Difficulty.Hard) {
								cardsLeft = forBoard.KnownCards.CardsLeftForSuit((testcard.Rank + card.Rank) / 2, testcard.Suit, hand);
								
								keepValue += 8 * cardsLeft;
							} else {
								// Other distances only count an ace paired with a king, which
								// looks for the queen, or with a queen, which looks for the king.
								if (testcard.Rank == 1) {
									if (difficulty == Rummy500.Difficulty.Easy) {
										if (card.Rank == 13) {
											keepValue += 10;
										}
									} else if (card.Rank == 13) {
										keepValue += 10 * forBoard.KnownCards.CardsLeftForSuit(12, testcard.Suit, hand);
									} else if (card.Rank == 12) {
										keepValue += 8 * forBoard.KnownCards.CardsLeftForSuit(13, testcard.Suit, hand);
									}
								}
								else if (card.Rank == 1) {
									if (difficulty == Rummy500.Difficulty.Easy) {
										if (card.Rank == 13) {
											keepValue += 10;
										}
									}
									else if (testcard.Rank == 13) {
										keepValue += 10 * forBoard.KnownCards.CardsLeftForSuit(12, testcard.Suit, hand);
									}
									else if (testcard.Rank == 12) {
										keepValue += 8 * forBoard.KnownCards.CardsLeftForSuit(13, testcard.Suit, hand);
									}
								}
							}
						}
					}

					// Check melds on the board

					foreach (RummyMeld existing in forBoard.Melds) {
						// Cards two ranks beyond a same-suit series on the board earn 9 per unseen
						// bridging card. An ace counts the king when the series ends at the queen.
						if (existing.Type == MeldType.Series && existing.SeriesSuit == card.Suit) {
							int lowRank = existing.LowRank;
							int highRank = existing.HighRank;
							
							if (card.Rank == lowRank - 2) {
								keepValue += 9 * forBoard.KnownCards.CardsLeftForSuit(lowRank - 1, card.Suit, hand);
							}
							else if (card.Rank == highRank + 2) {
								keepValue += 9 * forBoard.KnownCards.CardsLeftForSuit(highRank + 1, card.Suit, hand);
							}
							else if (card.Rank == 1 && highRank == 12) {
								keepValue += 9 * forBoard.KnownCards.CardsLeftForSuit(13, card.Suit, hand);
							}
						}
					}
				}

				if (difficulty != Rummy500.Difficulty.Easy) {
					// Plays the opponent's turn on a board copy with this card on the discard pile
					// and the opponent's known cards as their hand. Every MeldDiscard draw that
					// would take this card, directly or along with other cards, adds 100.
					RummyBoard simboard = new RummyBoard(forBoard);

					simboard.DiscardPile.AppendCard(card);

					PlayerId opponent = PlayerId.One;
					
					if (forBoard.CurrentPlayer == PlayerId.One) {
						opponent = PlayerId.Two;
					}
					
					simboard.CurrentPlayer = opponent;
					simboard.PlayerHands[(int)opponent] = new RummyHand(forBoard.KnownCards.PlayerHands[(int)opponent]);
					
					List<DrawMove> moves = simboard.GetPossibleDrawMoves();
					
					foreach (DrawMove move in moves) {
						if (move.DrawType == DrawType.MeldDiscard) {
							if (object.ReferenceEquals(move.Card, card) || move.HandCards.ContainsCard(card)) {
								keepValue += 100;
							}
						}
					}
				}

				// Hard and above compare against the top three discards, skipping positions below
				// zero on a short pile, since a card matching recent discards may still complete a
				// set.
				if (difficulty >= Rummy500.Difficulty.Hard) {
					for (int index = 0; index < 3; index++) { 
						int discardIndex = forBoard.DiscardPile.Count - index - 1;
						
						if (discardIndex >= 0) {
							PlayingCard discard = forBoard.DiscardPile[discardIndex];
							
							if (discard.Rank == card.Rank) {
								int cardsLeft = forBoard.KnownCards.CardsLeftForRank(card.Rank, hand);
								keepValue += 6 * cardsLeft;
							} else if (discard.Suit == card.Suit && difficulty == Rummy500.Difficulty.Expert) {
								int distance = Math.Abs(discard.Rank - card.Rank);
								
								if (distance == 1) {
									int cardsLeft = 0;
									
									if (discard.Rank < card.Rank) {
										if (discard.Rank > 1) {
											cardsLeft += forBoard.KnownCards.CardsLeftForSuit(discard.Rank - 1, discard.Suit, hand);
										}
										
										if (card.Rank == 13) {
											cardsLeft += forBoard.KnownCards.CardsLeftForSuit(1, discard.Suit, hand);
										} else {
											cardsLeft += forBoard.KnownCards.CardsLeftForSuit(card.Rank + 1, discard.Suit, hand);
										}
									}
									else {
										if (card.Rank > 1) {
											cardsLeft += forBoard.KnownCards.CardsLeftForSuit(card.Rank - 1, discard.Suit, hand);
										}
										
										if (discard.Rank == 13) {
											cardsLeft += forBoard.KnownCards.CardsLeftForSuit(1, discard.Suit, hand);
										} else {
											cardsLeft += forBoard.KnownCards.CardsLeftForSuit(discard.Rank + 1, discard.Suit, hand);
										}
									}
									
									keepValue += 4 * cardsLeft;
								}
								else if (distance == 2) {
									int cardsLeft = forBoard.KnownCards.CardsLeftForSuit((discard.Rank + card.Rank) / 2, discard.Suit, hand);
									
									keepValue += 7 * 2 * cardsLeft;
								}
								else {
									if (discard.Rank == 1) {
										if (card.Rank == 13) {
											keepValue += 4 * forBoard.KnownCards.CardsLeftForSuit(12, discard.Suit, hand);
										} else if (card.Rank == 12) {
											keepValue += 2 * forBoard.KnownCards.CardsLeftForSuit(13, discard.Suit, hand);
										}
									}
									else if (card.Rank == 1) {
										if (discard.Rank == 13) {
											keepValue += 4 * forBoard.KnownCards.CardsLeftForSuit(12, discard.Suit, hand);
										} else if (discard.Rank == 12) {
											keepValue += 2 * forBoard.KnownCards.CardsLeftForSuit(13, discard.Suit, hand);
										}
									}
								}
							}
						}
					}
				}
			}
			
			// Only keepValue is scaled. Example: Medium, other hand 6 cards, keepValue 20 gives 2
			// × card value + 60.
			return score + (keepValue * multiplier);
		}
	}
}

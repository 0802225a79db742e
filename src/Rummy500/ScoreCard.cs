/*
 * Tracks a two-player game's running totals, its per-hand history, the hand count, a forfeit flag
 * and the winner, and serializes only the fields marked for JSON. RecordHandScore is the scoring
 * path: each hand adds its net points and settles the winner once either total reaches 500.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

namespace Rummy500
{
	[JsonObject(MemberSerialization.OptIn)]
	public class ScoreCard
	{		
		[JsonProperty]
		private int[] playerScores;

		[JsonProperty]
		private List<HandScore> handScores;

		[JsonProperty]
		private PlayerId winner;

		[JsonProperty]
		private int handCount;

		[JsonProperty]
		private bool isForfeit;

		[JsonConstructor]
		public ScoreCard ()
		{
			winner = PlayerId.None;
			handCount = 0;
			isForfeit = false;
			handScores = new List<HandScore>();
							
			playerScores = new int[2];
			playerScores [0] = 0;
			playerScores [1] = 0;				
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="card">Card.</param>
		public ScoreCard (ScoreCard card) : this()
		{
			// The new list holds the same HandScore instances as the source, so a change to a
			// recorded hand shows in both cards.
			winner = card.winner;
			handCount = card.handCount;
			isForfeit = card.isForfeit;
			playerScores [0] = card.playerScores [0];
			playerScores [1] = card.playerScores [1];
			foreach (HandScore handScore in card.handScores) {
				handScores.Add (handScore);
			}
		}

		#region properties
		public int[] PlayerScores {
			get { return playerScores; }
			set { playerScores = value; }
		}

		public List<HandScore> HandScores {
			get { return handScores; }
			set { handScores = value; }
		}

		public PlayerId Winner {
			get { return winner; }
			set { winner = value; }
		}

		public int HandCount {
			get { return handCount; }
			set { handCount = value; }
		}

		public bool IsForfeit {
			get { return isForfeit; }
			set { isForfeit = value; }
		}
		#endregion

		public void RecordHandScore (HandScore score)
		{			
			this.handCount++;
			this.handScores.Add (score);
			// Net gain is meld points minus points left in hand and can be negative; e.g. 480 plus
			// 40 meld minus 10 in hand gives 510.
			playerScores [0] += score.MeldPoints [0] - score.HandPoints [0];
			playerScores [1] += score.MeldPoints [1] - score.HandPoints [1];
			if (playerScores [0] >= 500 || playerScores [1] >= 500) {
				// The strict comparison gives a tie at or above 500 to player two.
				if (playerScores [0] > playerScores [1]) {
					winner = PlayerId.One;
				} else {
					winner = PlayerId.Two;
				}
			}
		}
	}
}

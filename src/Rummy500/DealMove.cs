/*
 * Records a deal: a copy of the deck taken at construction, the dealing player, and cards per
 * hand, fixed at 13 by the public constructor.
 */
using UnityEngine;
using CardLibrary;
using Newtonsoft.Json;

namespace Rummy500
{
    /// <summary>
    /// Opt-in JSON serialization writes only the fields marked JsonProperty. The protected
    /// constructor lets Json.NET rebuild the move before filling those fields.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DealMove : Move
    {
		[JsonProperty] private CardCollection deck;
		[JsonProperty] private PlayerId dealer;
		[JsonProperty] private int handCount;

        [JsonConstructor]
        protected DealMove() {
        }

		public DealMove(CardCollection c, PlayerId player) : base(MoveType.Deal, player) {
			deck = new CardCollection(c);
			dealer = player;
			handCount = 13;
		}

		public CardCollection Deck {
			get { return deck; }
			set { deck = value; }
		}

		public PlayerId Dealer {
			get { return dealer; }
			set { dealer = value; }
		}

		public int HandCount {
			get { return handCount; }
			set { handCount = value; }
		}
	}
}

using Newtonsoft.Json;

namespace CardLibrary {

	/// <summary>
	/// The rank and suit a joker stands for in a meld, and the card whose arrival placed it.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class WildCardMapping {

		[JsonProperty]
		private PlayingCard card;
		[JsonProperty]
		private int rank;
		[JsonProperty]
		private PlayingCardSuit suit;
		[JsonProperty]
		private PlayingCard triggerCard;

		[JsonConstructor]
		protected WildCardMapping() {
		}

		public WildCardMapping(PlayingCard joker, int mapRank, PlayingCardSuit mapSuit) {
			card = joker;
			rank = mapRank;
			suit = mapSuit;
		}

		public PlayingCard Card {
			get {
				return card;
			}
			set {
				card = value;
			}
		}

		public int Rank {
			get {
				return rank;
			}
			set {
				rank = value;
			}
		}

		public PlayingCardSuit Suit {
			get {
				return suit;
			}
			set {
				suit = value;
			}
		}

		public PlayingCard TriggerCard {
			get {
				return triggerCard;
			}
			set {
				triggerCard = value;
			}
		}
	}
}

/*
 * Holds one card's rank, suit, group, played flag and a string dictionary, and compares cards by
 * rank or suit. A wild transform saves the original rank and suit in that dictionary and marks the
 * card Wild. Commit and undo then toggle between Wild and Commited. Only a Wild card can be
 * reverted or shown with its original in brackets. Equality goes by the UniqueId from the base
 * class.
 */
using System;
using CardLibrary;
using System.Xml;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CardLibrary {

	/// <summary>
	/// OptIn means only the fields marked JsonProperty below are written and read by Json.NET.
	/// </summary>
	[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
	[System.Diagnostics.DebuggerDisplay("Rank = {rank}, Suit = {suit}")]
	public class PlayingCard : Card {

		[JsonProperty]
		private CardType		type;
		[JsonProperty]
		private int				rank;
		[JsonProperty]
		private	PlayingCardSuit suit;
		[JsonProperty]
		private int				group;
		[JsonProperty]
		private bool			played;
		[JsonProperty]
		private Dictionary<string, string> data;

		/// <summary>
		/// Used by Json.NET to create an empty card before it fills the marked fields.
		/// </summary>
		[JsonConstructor]
		protected PlayingCard() {
		}

		public PlayingCard (int cardRank, PlayingCardSuit cardSuit) {
			type = CardType.Regular;
			rank = cardRank;
			suit = cardSuit;
			group = 0;
			played = false;
		    data = new Dictionary<string, string> ();
		}

		/// <summary>
		/// The data dictionary is copied into a new Dictionary, so adding or removing entries on
		/// the copy leaves the original's entries unchanged.
		/// </summary>
		public PlayingCard(PlayingCard toCopy) : base(toCopy) {
		    type = toCopy.type;
			rank = toCopy.rank;
			suit = toCopy.suit;
			played = toCopy.played;
			group = toCopy.group;
		    data = new Dictionary<string, string> (toCopy.data);
		}

	    public CardType Type {
            get { return type; }
            set { type = value; }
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

		public int Group {
			get {
				return group;
			}
			set {
				group = value;
			}
		}
		
		public bool Played {
			get {
				return played;
			}
			set {
				played = value;
			}
		}

	    public Dictionary<string, string> Data {
            get { return data; }
            set { data = value; }
	    }

        public PlayingCard Copy() {
            return new PlayingCard(this);
        }

		/// <summary>
		/// Returns exactly -1, 0 or 1, not a difference.
		/// </summary>
		public static int CompareRank(int r1, int r2){
			if (r1 == r2) {
				return 0;
			} 
			if (r1 < r2) {
				return -1;
			} 
			return 1;
		}

		/// <summary>
		/// Orders suits by their underlying enum integer values.
		/// </summary>
		public static int CompareSuit(PlayingCardSuit s1, PlayingCardSuit s2){
			if (s1 == s2) {
				return 0;
			} 
			if ( (int)s1 < (int)s2) {
				return -1;
			} 
			return 1;
		}

		/// <summary>
		/// Rank decides first and suit breaks ties, so two sevens sort by suit value; the signature
		/// fits List.Sort.
		/// </summary>
		public static int CompareCardsRankSuit(PlayingCard a, PlayingCard b) {
			int rc = CompareRank (a.Rank, b.Rank);
			if (rc == 0) {
				rc = CompareSuit (a.Suit, b.Suit);
			}
			return rc;
		}

		public static int CompareCardsSuitRank(PlayingCard a, PlayingCard b) {
			int rc = CompareSuit (a.Suit, b.Suit);
			if (rc == 0) {
				rc = CompareRank (a.Rank, b.Rank);
			}
			return rc;
		}

		public override int GetHashCode () {
			return base.GetHashCode (); 
		}
		
		/// <summary>
		/// The type must be exactly PlayingCard, so an instance of a subclass never compares equal.
		/// Two cards with equal UniqueId are equal even if rank or suit differ.
		/// </summary>
		public override bool Equals (object o) {
			if (o != null && o.GetType () == typeof(PlayingCard)) {
				PlayingCard card = (PlayingCard)o;
				return card.UniqueId.Equals (this.UniqueId);
			}
			return false;
		}

		/// <summary>
		/// Saves the current rank and suit as decimal strings, with the suit as its enum integer. A
		/// second call before reverting overwrites the saved values with the already changed ones.
		/// </summary>
		public void ApplyWildTransform(PlayingCardSuit newSuit, int newRank) {
			this.type = CardType.Wild;
			data["previousRank"] = rank.ToString ();
			data["previousSuit"] = ((int)suit).ToString ();

			this.suit = newSuit;
			this.rank = newRank;
		}

		public void ApplyWildTransform(WildCardMapping map) {
			this.ApplyWildTransform (map.Suit, map.Rank);
		}

		/// <summary>
		/// Only Wild becomes Commited; any other type is left as is.
		/// </summary>
		public void CommitWildTransform() {
			if (this.type == CardType.Wild) {
				this.type = CardType.Commited;
			}
		}

		public void UndoWildTransformCommit() {
			if (this.type == CardType.Commited) {
				this.type = CardType.Wild;
			}
		}

		/// <summary>
		/// Acts only on Wild, so a Commited card must first go through UndoWildTransformCommit.
		/// Removing the saved keys returns the dictionary to its state before the transform.
		/// </summary>
		public void RevertWildTransform() {
			if (this.Type == CardType.Wild) {
				this.type = CardType.Regular;
				string oldRank = data ["previousRank"];
				string oldSuit = data["previousSuit"];
				this.rank = Convert.ToInt32(oldRank);
				this.suit = (PlayingCardSuit)Convert.ToInt32(oldSuit);

				data.Remove("previousRank");
				data.Remove("previousSuit");
			}
		} 

		/// <summary>
		/// Builds a new regular card from the saved values without changing this card. The result
		/// has group 0 and empty data. A Regular card gives null.
		/// </summary>
		public PlayingCard PreviousState() {
			PlayingCard result = null;
			if (this.type == CardType.Wild || this.type == CardType.Commited) {
				string oldRank = data ["previousRank"];
				string oldSuit = data["previousSuit"];
				result= new PlayingCard(Convert.ToInt32(oldRank), (PlayingCardSuit)Convert.ToInt32(oldSuit));
			} 
			return result;
		}

		public override string ToString () {
			return string.Format ("[PlayingCard: Rank={0}, Suit={1}, Group={2}, Played={3}]", Rank, Suit, Group, Played);
		}

		/// <summary>
		/// Examples: queen of hearts gives "QH", joker rank 0 gives "0J", and a Wild card now the 5
		/// of spades, originally the king of clubs, gives "5S(KC)". A Commited card gets no
		/// bracketed suffix.
		/// </summary>
		public string ToShortString () {
			string rankString = this.rank.ToString();
			string suitChar = "J";
			string wildChar = string.Empty;

			if (this.suit != PlayingCardSuit.Jokers) {
				if (rank == 1) {
					rankString = "A";
				} else if (rank == 11) {
					rankString = "J";
				} else if (rank == 12) {
					rankString = "Q";
				} else if (rank == 13) {
					rankString = "K";
				}

				if (suit == PlayingCardSuit.Clubs) {
					suitChar = "C";
				} else if (suit == PlayingCardSuit.Diamonds) {
					suitChar = "D";
				} else if (suit == PlayingCardSuit.Hearts) {
					suitChar = "H";
				} else if (suit == PlayingCardSuit.Spades) {
					suitChar = "S";
				}
			}

			if (type == CardType.Wild) {
				wildChar = string.Format ("({0})", PreviousState().ToShortString());
			}
			return string.Format("{0}{1}{2}", rankString, suitChar, wildChar);
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CardLibrary {

	/// <summary>
	/// An ordered list of cards; the last card is the top, the one DealCard hands out. Cards are
	/// matched by Equals, so a copy of a card finds the card itself.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CardCollection : IEnumerable<PlayingCard> {

		[JsonProperty]
		private List<PlayingCard> cards;

		public CardCollection() {
			cards = new List<PlayingCard> ();
		}

		/// <summary>
		/// A new list holding the same card objects.
		/// </summary>
		public CardCollection(CardCollection collection) {
			cards = new List<PlayingCard> (collection.cards);
		}

		public List<PlayingCard> Cards {
			get {
				return cards;
			}
			set {
				cards = value;
			}
		}

		public int Count {
			get {
				return cards.Count;
			}
		}

		public PlayingCard this[int index] {
			get {
				return cards[index];
			}
		}

		public virtual void AppendCard(PlayingCard card) {
			cards.Add (card);
		}

		public virtual void RemoveCard(PlayingCard card) {
			cards.Remove (card);
		}

		public virtual void RemoveAllCards() {
			cards.Clear ();
		}

		public virtual bool ContainsCard(PlayingCard card) {
			return cards.Contains (card);
		}

		public void AppendCardAtIndex(PlayingCard card, int index) {
			cards.Insert (index, card);
		}

		public void AppendCardsFromCollection(CardCollection collection) {
			foreach (var card in collection) {
				this.AppendCard (card);
			}
		}

		/// <summary>
		/// Removes and returns the top (last) card.
		/// </summary>
		public PlayingCard DealCard() {
			PlayingCard card = cards[cards.Count - 1];
			cards.RemoveAt (cards.Count - 1);
			return card;
		}

		/// <summary>
		/// Null past the end, so a walk may read one card beyond the last.
		/// </summary>
		public PlayingCard GetCardAtIndex(int index) {
			if (index < cards.Count) {
				return cards[index];
			}
			return null;
		}

		public PlayingCard GetLastCard() {
			return cards[cards.Count - 1];
		}

		/// <summary>
		/// -1 when the card is not in the collection.
		/// </summary>
		public int IndexOfCard(PlayingCard card) {
			return cards.IndexOf (card);
		}

		/// <summary>
		/// Takes the card out and puts it back so that it ends up at index.
		/// </summary>
		public void MoveCardToIndex(PlayingCard card, int index) {
			cards.RemoveAt (this.IndexOfCard (card));
			cards.Insert (index, card);
		}

		public void Sort(CardSort sort) {
			if (sort == CardSort.RankSuit) {
				cards.Sort (PlayingCard.CompareCardsRankSuit);
			} else {
				cards.Sort (PlayingCard.CompareCardsSuitRank);
			}
		}

		public void Sort(Comparison<PlayingCard> comparison) {
			cards.Sort (comparison);
		}

		/// <summary>
		/// Fisher-Yates shuffle drawing from the engine's random generator, so its seed decides the
		/// order.
		/// </summary>
		public void Shuffle() {
			for (int i = cards.Count - 1; i > 0; i--) {
				int j = UnityEngine.Random.Range (0, i + 1);
				PlayingCard card = cards[i];
				cards[i] = cards[j];
				cards[j] = card;
			}
		}

		public IEnumerator<PlayingCard> GetEnumerator() {
			return cards.GetEnumerator ();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return this.GetEnumerator ();
		}

		/// <summary>
		/// The cards in order, e.g. "AS,10H,0J".
		/// </summary>
		public override string ToString () {
			List<string> names = new List<string> ();
			foreach (var card in cards) {
				names.Add (card.ToShortString ());
			}
			return string.Join (",", names);
		}
	}
}

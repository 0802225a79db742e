using System;
using Newtonsoft.Json;

namespace CardLibrary {

	/// <summary>
	/// Base of every card: an id made once per card, kept by copies so a copy stands for the same
	/// card, and the side the card shows.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class Card {

		[JsonProperty]
		private Guid uniqueId;
		[JsonProperty]
		private CardState currentState;

		public Card() {
			uniqueId = Guid.NewGuid ();
			currentState = CardState.FaceDown;
		}

		public Card(Card toCopy) {
			uniqueId = toCopy.uniqueId;
			currentState = toCopy.currentState;
		}

		public Guid UniqueId {
			get {
				return uniqueId;
			}
		}

		public CardState CurrentState {
			get {
				return currentState;
			}
			set {
				currentState = value;
			}
		}

		public override int GetHashCode () {
			return uniqueId.GetHashCode ();
		}
	}
}

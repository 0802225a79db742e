/*
 * Builds CardCollections of standard cards: each copy adds ranks 1 to 13 for suit values 0 through
 * 3, 52 cards, and the joker variant adds two jokers per copy, 54 cards. A count of zero or less
 * returns an empty collection.
 */
using UnityEngine;

namespace CardLibrary {
	public static class Deck {
		public static CardCollection NewStandardDeck(int count) {
			CardCollection result = new CardCollection ();
			while (count > 0) {
				for (int i = 0; i < 4; i++) {
					for (int j=1; j<=13; j++) {
						PlayingCard card = new PlayingCard(j, (PlayingCardSuit)i);
						result.AppendCard(card);
					}
				}
				count --;
			}
			
			return result;
		}
		
		public static CardCollection NewStandardJokerDeck(int count) {
			CardCollection result = new CardCollection ();
			while (count > 0) {
				for (int i = 0; i < 4; i++) {
					for (int j=1; j<=13; j++) {
						PlayingCard card = new PlayingCard(j, (PlayingCardSuit)i);
						result.AppendCard(card);
					}
				}
				result.AppendCard (new PlayingCard (0, PlayingCardSuit.Jokers));
				result.AppendCard (new PlayingCard (1, PlayingCardSuit.Jokers));
				count --;
			}
			return result;
		}

		/// <summary>
		/// Types without a case return null. SpiteMalice gets two copies, 104 cards.
		/// </summary>
		public static CardCollection DeckFromType(DeckType type) {
			CardCollection result = null;

			switch (type) {
			case DeckType.Cribbage:
				result = Deck.NewStandardDeck(1);
				break;
			case DeckType.Klondike:
				result = Deck.NewStandardDeck(1);
				break;
			case DeckType.StandardJoker:
				result = Deck.NewStandardJokerDeck(1);
				break;
			case DeckType.SpiteMalice:
				result = Deck.NewStandardDeck(2);
				break;
			default:
				break;
			}
			return result;
		}
	}
}

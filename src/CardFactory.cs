/*
 * Builds the on-screen view for a playing card from prefabs and sprite arrays set in the
 * inspector. Awake stores the instance in the static shared field, and the static
 * controllerForCard and spriteForPlayingCard forward to it, so Awake must run before either is
 * called. Each new controller gets the card data, a cloned face object and a shadow sprite, and is
 * then brought to front.
 */
using UnityEngine;
using CardLibrary;

public class CardFactory : MonoBehaviour {
	[Header("Cards Base")]
	public Transform cardPrefab;
	public Sprite[]  cardGroupFronts;
	public Sprite[]  cardShadows;
	public Sprite[]  jokerShadows;

	[Header("Card Faces")]
	public Transform[] heartsFaces;
	public Transform[] spadesFaces;
	public Transform[] diamondFaces;
	public Transform[] clubsFaces;
	public Transform[] jokerFaces;

	public static CardFactory shared;

	void Awake() {
		CardFactory.shared = this;
	}

	/// <summary>
	/// A wild or committed card takes the shadow of its saved state; PreviousState returns a
	/// regular card, so the recursion stops after one step. Suits other than the four listed keep
	/// index 0.
	/// </summary>
	private Sprite shadowForCard(CardLibrary.PlayingCard card) {
		if (card.Type == CardType.Wild || card.Type == CardType.Commited) {
			PlayingCard previousState = card.PreviousState();
			if (previousState != null) {
				return shadowForCard (previousState);
			}

		}
		if (card.Suit == PlayingCardSuit.Jokers) {
			return jokerShadows[card.Rank];
		}

		int shadowIndex = 0;
		switch (card.Suit) {
		case PlayingCardSuit.Clubs:
			shadowIndex = 3;
			break;
		case PlayingCardSuit.Diamonds:
			shadowIndex = 1;
			break;
		case PlayingCardSuit.Spades:
			shadowIndex = 2;
			break;
		case PlayingCardSuit.Hearts:
			shadowIndex = 0;
			break;
		}
			
		return cardShadows[shadowIndex];
	}

	private Transform spriteForCard(CardLibrary.PlayingCard card) {
		Transform result = null;

		// Jokers index by rank directly (0 or 1 as Deck builds them), while other suits use rank
		// minus one, so ace (1) picks element 0 and king (13) element 12.
		if (card.Suit == PlayingCardSuit.Jokers) {
			result = jokerFaces[card.Rank];
		} else if (card.Suit == PlayingCardSuit.Clubs) {
			result = clubsFaces[card.Rank -1];
		} else if (card.Suit == PlayingCardSuit.Hearts) {
			result = heartsFaces[card.Rank -1];
		} else if (card.Suit == PlayingCardSuit.Diamonds) {
			result = diamondFaces[card.Rank -1];
		} else if (card.Suit == PlayingCardSuit.Spades) {
			result = spadesFaces[card.Rank -1];
		}

		// A new clone is returned on each call.
		return Instantiate(result);
	}

	private CardController createControllerForCard(PlayingCard card) {
		RectTransform newCardGo = Instantiate(cardPrefab) as RectTransform;
		CardController newCard = newCardGo.GetComponent<CardController>();
		newCard.Card = card;
		newCard.CardFace = spriteForCard(card);
		newCard.cardFaceShadow.sprite = shadowForCard(card);
		newCard.BringToFront();
		return newCard;
	}

	public static CardController controllerForCard(CardLibrary.PlayingCard card) {
		return CardFactory.shared.createControllerForCard (card);
	}

	public static Transform spriteForPlayingCard(CardLibrary.PlayingCard card) {
		return CardFactory.shared.spriteForCard (card);
	}

	public Sprite spriteForCardGroup(CardLibrary.PlayingCard card) {
		Sprite result = null;

		// Group 0 means no group and yields null; group 1 uses element 0.
		if (card.Group > 0) {
			result = cardGroupFronts [card.Group - 1];
		}

		return result;
	}
}

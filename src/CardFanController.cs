using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using CardLibrary;
using System;

public class CardFanController : MonoBehaviour {
	public CardAlignment alignment = CardAlignment.Center;
	public float spacing = 40f;
	public int maxCardCount = -1;
	public float cardScale = 1;
	public float cardSpeed = .5f;
	public bool compactToFit;
	public bool debugModeEnabled;

	public List<CardController> cards = new List<CardController>();

	void Start () {
		// The container's own Image only serves as a debug outline; outside debug mode its game
		// object is deactivated.
		if (!debugModeEnabled) {
			Image[] components = GetComponents<Image>();
			foreach (Image image in components) {
				image.gameObject.SetActive(false);
			}
		}
	}
	
	public void Add(CardController cc) {
		if (!cards.Contains(cc)) {
			cards.Add (cc);
			cc.transform.localScale = Vector3.one * cardScale;
		}
	}

	public void Remove(CardController cc) {
		cards.Remove (cc);
	}

	public void RemoveAllCards() {
		cards.Clear ();
	}

	public void Clear() {
		foreach (CardController card in cards) {
			card.Destroy();
		}
		cards.Clear ();
	}

	public void SetCardsActive(bool active) {
		foreach (CardController card in cards) {
			card.gameObject.SetActive (active);
		}
	}

	public bool Contains(CardController cc) {
		return cards.Contains(cc);
	}

	public CardController ControllerForCard(PlayingCard card) {
		foreach (CardController cc in cards) {
			Guid cardId = cc.Card.UniqueId;
			if (cardId.Equals (card.UniqueId)) {
				return cc;
			}
		}

		return null;
	}

	/// <summary>
	/// Gets the controller for a card at a location.
	/// </summary>
	/// <returns>The controller for a card at a location. Returns null if there is no card at the location</returns>
	/// <param name="location">Local position</param>
	public CardController ControllerForLocation(Vector2 location) {
		if (cards.Count > 0) {
			// iterate in reverse since the cards are arranged back-to-front
			for (int i = cards.Count - 1; i >= 0; i--) {
				CardController card = cards[i];
				if (card.ContainsPoint(location)) {
					return card;
				}
			}
		}
		return null;
	}

	public CardController LastCard() {
		if (cards.Count > 0) {
			return cards[cards.Count -1];
		}
		return null;
	}

	private Vector3 positionForCardAtIndex(int index) {
		Vector3 pos = transform.localPosition;
		Rectangle frame = ComputeFrame();

		float computedSpacing = spacing;

		// start with a card width of 0, update if we have cards to show
		float cardWidth = 0;
		float cardHeight = 0;
		if (cards.Count > 0) {
			// we'll just take the card width from the first card - it shoudl be the same for all
			// cards in the deck anyway
			CardController card = cards[0];
			cardWidth = (float)card.ComputeFrame().Width;
			cardHeight = (float)card.ComputeFrame().Height;
		}

		if (alignment == CardAlignment.Center) {
			// Spacing shrinks only once the cards plus one slot no longer fit the frame width,
			// e.g. 10 cards at 40 in a 300-wide frame give 300 / 11 ≈ 27.3.
			if (compactToFit && (cards.Count + 1) * spacing > frame.Width) {
				computedSpacing = (float)frame.Width / (cards.Count + 1);
			}
			// Centers the row: with 5 cards at spacing 40, index 0 sits at -80 and index 4 at +80
			// from the fan position.
			pos.x -= computedSpacing * (cards.Count / 2);
			pos.x += index * computedSpacing;
			// if we have an even number of cards
			if (cards.Count % 2 == 0) {
				// For an even count the row is shifted half a step so it stays centered, e.g. 4
				// cards give -60, -20, 20, 60.
				pos.x += computedSpacing / 2;
			} 
		} else if (alignment == CardAlignment.Left || alignment == CardAlignment.Right) {
			// A single card keeps the spacing, as there is no gap between cards to divide.
			if (compactToFit && cards.Count > 1 && (cards.Count + 1) * spacing > frame.Width) {
				computedSpacing = ((float)frame.Width - cardWidth) / (cards.Count - 1);
			}
			if (alignment == CardAlignment.Left) {
				pos.x = (float)frame.X + cardWidth / 2;
			} else if (alignment == CardAlignment.Right) {
				pos.x = (float)frame.X + (float)frame.Width - cardWidth / 2;
			}

			// With maxCardCount set, earlier cards collapse onto index 0 so only the last
			// maxCardCount cards are spread out.
			if (maxCardCount > 0 && maxCardCount < cards.Count) {
				index -= (cards.Count - maxCardCount);
				if (index < 0) {
					index = 0;
				}
			}



			if (alignment == CardAlignment.Left) {
				pos.x += index * computedSpacing;
			} else {
				// Right alignment places the row to the left of the right-edge anchor, one spacing
				// per card.
				pos.x -= computedSpacing * cards.Count;
				pos.x += index * computedSpacing;
			}
		} else {
			// Vertical alignments compact against the frame height minus one card height, so the
			// first and last cards stay inside; a single card keeps the spacing.
			if (compactToFit && cards.Count > 1 && (cards.Count * spacing) > (frame.Height - cardHeight)) {
				computedSpacing = ((float)frame.Height - cardHeight) / (cards.Count - 1);
			}
			if (alignment == CardAlignment.Bottom) {
				pos.y = (float)frame.Y + cardHeight / 2;
			} else if (alignment == CardAlignment.Top) {
				pos.y = (float)frame.Y + (float)frame.Height - cardHeight / 2;
			}
			
			if (maxCardCount > 0 && maxCardCount < cards.Count) {
				index -= (cards.Count - maxCardCount);
				if (index < 0) {
					index = 0;
				}
			}
			
			if (alignment == CardAlignment.Top) {
				// Top alignment stacks downward from the top edge; bottom alignment starts count
				// spacings below the anchor and moves up.
				pos.y -= index * computedSpacing;
			} else {
				pos.y -= computedSpacing * cards.Count;
				pos.y += index * computedSpacing;
			}
		}
		return pos;
	}

	public void RearrangeCards(bool animated) {
		for (int i = 0; i < cards.Count; i++) {
			// Bringing cards forward in list order keeps the last card on top, which
			// ControllerForLocation relies on when searching in reverse.
			cards[i].BringToFront();
			cards[i].transform.localScale = Vector3.one * cardScale;

			if (!animated) {
				cards[i].transform.localPosition = positionForCardAtIndex(i);
			} else {
				iTween.MoveTo(cards[i].gameObject, iTween.Hash("position", positionForCardAtIndex(i), "time", cardSpeed, "islocal", true));
			}
		}
	}

	public void SortFromCollection(CardCollection collection, bool animated) {
		// Cards missing from the collection get IndexOfCard's result, so their position depends on
		// what that returns.
		cards.Sort(delegate(CardController c1, CardController c2) {
			int card1Index = collection.IndexOfCard(c1.Card);
			int card2Index = collection.IndexOfCard(c2.Card);

			return card1Index.CompareTo(card2Index);
		});

		RearrangeCards(animated);
	}

	public void AddInPlace(CardController cc) {
		Add (cc);

		// Every card is moved, because adding a card changes the count and so every position in
		// the fan.
		for (int i = 0; i < cards.Count; i++) {
			cc.BringToFront();
			iTween.MoveTo(cards[i].gameObject, iTween.Hash("position", positionForCardAtIndex(i), "time", cardSpeed, "islocal", true));
		}
	}

	public bool OverlapsCard(CardController card) {
		bool result = false;

		// first check the deck container rectangle
		Rectangle cardFrame = card.ComputeFrame();
		Rectangle fanFrame = ComputeFrame();
		// A card counts as overlapping if it touches the fan container; the other cards are
		// checked only when it does not.
		if (fanFrame.OverlapsRectangle(cardFrame)) {
			result = true;
		} else {
			// still didn't find a match - check each card in the deck
			foreach (CardController otherCard in cards) {
				if (otherCard != card) {
					if (cardFrame.OverlapsRectangle(otherCard.ComputeFrame())) {
						result = true;
						break;
					}
				}
			}
		}

		return result;
	}

	public bool OverlapsCard(CardController card, float threshold) {
		bool result = false;
		
		Rectangle cardFrame = card.ComputeFrame();
		Rectangle fanFrame = ComputeFrame();
		foreach (CardController otherCard in cards) {
			if (otherCard != card) {
				// The threshold test runs against the container merged with all other cards, not
				// against each card separately.
				fanFrame.MergeWith(otherCard.ComputeFrame());
			}
		}

		if (fanFrame.OverlapsRectangle(cardFrame, threshold)) {
			result = true;
		}
		
		return result;
	}

	// gets the player frame - this does not count any of the cards in the deck
	public Rectangle ComputeFrame() {
		RectTransform rt = (RectTransform)transform;
		// rectTransform.rect.x/y are in current x/y coordinates, not local coordinates, so don't accounts for the local position
		Rectangle result = new Rectangle(transform.localPosition.x - rt.rect.width / 2, transform.localPosition.y - rt.rect.height / 2, rt.rect.width, rt.rect.height);

		return result;
	}

	// gets the rectangle that encompases all cards, but not the container rectangle
	public Rectangle ComputeCardArea() {
		// Starts from a default rectangle, so the merged area also includes whatever that default
		// covers.
		Rectangle rect = new Rectangle();
		foreach (CardController card in cards) {
			Rectangle cardRect = card.ComputeFrame();
			rect.MergeWith(cardRect);
		}

		return rect;
	}

	public bool ContainsPoint(Vector2 point) {
		// just check the player's rectangle - this does not count any of the cards in the deck
		Rectangle rect = ComputeFrame();
		return rect.ContainsPoint(point);
	}

	public static int CompareCardView(CardController a, CardController b) {
		if (a.transform.localPosition.x == b.transform.localPosition.x) {
			return 0;
		}
		if (a.transform.localPosition.x < b.transform.localPosition.x) {
			return -1;
		}
		return 1;
	}

	/// <summary>
	/// Order comes from current x positions, so the card must already be placed where it was
	/// dropped before this call.
	/// </summary>
	public int InsertCardAtLocation(CardController card) {
		if (!cards.Contains (card)) {
			this.Add (card);
		}
		// Ties on x compare equal, and List.Sort is unstable, so cards with the same x may swap
		// places.
		cards.Sort (CardFanController.CompareCardView);
		this.RearrangeCards (true);
		return cards.IndexOf (card);
	}

	public override string ToString () {
		string cardList = string.Empty;
		foreach (CardController card in cards) {
			cardList += card.Card.ToShortString();
			if (card != LastCard()) {
				cardList += ",";
			}
		}
		return string.Format ("[CardFanController: Cards={0}]", cardList);
	}
}

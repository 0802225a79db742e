/*
 * Represents one meld on the table: its RummyMeld model, a card fan under cardSurface, and a score
 * badge. AddCards reparents card controllers into the fan and sorts the meld. It then orders the
 * fan to match and shows player One's score for the meld when that score is positive. ComputeFrame
 * and ContainsPoint give MeldTableView's hit tests a rectangle in the parent's space.
 */
using System.Collections.Generic; 
using UnityEngine; 
using Rummy500; 
using UnityEngine.UI; 
using CardLibrary;

public class MeldView : MonoBehaviour {
	#region Public Properties
	public CardFanController cardFan;
	public Transform cardSurface;
	public Text scoreLabel;
	public Transform scoreImage;
	#endregion

	#region Private Properties
	private RummyMeld meld;
	#endregion

	#region Property Methods
	public RummyMeld Meld {
		get {
			return this.meld;
		}
		set {
			meld = value;
		}
	}
	#endregion

	#region Startup Methods
	void Start () 
	{
		// The badge starts hidden when there is no meld or no cards; AddCards shows it once a
		// positive score exists.
		if (meld == null || cardFan.cards.Count == 0) {
			scoreImage.gameObject.SetActive(false);
		}
	}

	public int UniqueId
	{
		get {
			// Reading this before Meld is set throws a NullReferenceException.
			return this.meld.UniqueId;
		}
	}
	#endregion

	#region Supporting Methods
	public CardLibrary.Rectangle ComputeFrame()
	{
		RectTransform rt = (RectTransform)transform;
		// Subtracting half the size treats the local position as the centre. Example: a view at
		// (100, 50) sized 200x80 gives the frame (0, 10, 200, 80).
		var frame = new CardLibrary.Rectangle (rt.localPosition.x - rt.rect.width / 2.0f, 
		                                       rt.localPosition.y - rt.rect.height / 2.0f, 
		                                       rt.rect.width, 
		                                       rt.rect.height);
		return frame;
	}

	public bool ContainsPoint(Vector2 point)
	{
		var frame = ComputeFrame ();
		return frame.ContainsPoint (point);
	}

    public void AddCards(List<CardController> cards, bool animated)
    {
        foreach (var card in cards)
        {
			// Stops any running flight tween first, so it cannot keep moving the card after it is
			// reparented. The zeroed local position is kept because SetParent uses
			// worldPositionStays false.
			iTween.Stop(card.gameObject);
			card.transform.localPosition = Vector3.zero;
            card.transform.SetParent(cardSurface, false);
            card.transform.SetAsLastSibling();
            cardFan.Add(card);
        }
        // The model is sorted first, so the fan can take its order from it.
        meld.SortMeld();
        cardFan.SortFromCollection(meld, animated);
		// The score is always computed for PlayerId.One; zero or negative hides the badge.
		var value = meld.ComputeMeldValueForPlayer (PlayerId.One);
		if (value > 0) {
			scoreLabel.text = value.ToString ();
			scoreImage.gameObject.SetActive (true);
		} else {
			scoreImage.gameObject.SetActive (false);
		}
    }

    public void RearrangeCards(bool animated)
    {
        cardFan.RearrangeCards(animated);
    }
	#endregion
}

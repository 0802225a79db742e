/*
 * Lays out the table's melds as MeldView children in one or two rows and adds or extends melds
 * with card-flight animations. It also places animated highlight overlays and answers hit tests
 * for dragged cards and points. The meldViews list order fixes each view's slot. The highlights
 * dictionary holds one overlay animator per view. Both are created in Start, so other calls must
 * come after it. Incoming positions are in the parent's space and are shifted by this view's local
 * position before comparing with the views.
 */
using System; 
using System.Collections; 
using System.Collections.Generic; 
using UnityEngine; 
using Rummy500; 
using CardLibrary;

public class MeldTableView : MonoBehaviour
{
	#region Public Properties
	public Transform meldViewPrefab;
	public Transform highlightPrefab;
	public Transform debugImage;
	/// <summary>
	/// Added to a meld's width and height when sizing its highlight overlay.
	/// </summary>
	public Vector2 highlightPadding = new Vector2(0.0f, 0.0f);
	/// <summary>
	/// Only controls whether debugImage stays visible.
	/// </summary>
	public bool debugModeEnabled;
    #endregion

    #region Private Properties
    /// <summary>
    /// A view's list index is its layout slot; adding a view shifts every slot through
    /// RearrangeMeldViews.
    /// </summary>
    private List<MeldView> meldViews;
    /// <summary>
    /// Entries are added once per view and removed only by ClearAllHighlights; hiding keeps them
    /// for reuse.
    /// </summary>
    private Dictionary<MeldView, Animator> highlights;
    #endregion

    #region Startup Methods
    void Start()
	{
		meldViews = new List<MeldView> ();
		highlights = new Dictionary<MeldView, Animator> ();
		if (!debugModeEnabled && debugImage != null) {
			debugImage.gameObject.SetActive (false);
		}
	}

    public bool ContainsMeld(int meldId)
    {
        foreach (var meld in meldViews)
        {
            if (meld.UniqueId == meldId)
            {
                return true;
            }
        }
        return false;
    }

	/// <summary>
	/// Overlays live apart from the meld views; ClearAllCards does not touch this dictionary.
	/// </summary>
	public void ClearAllHighlights()
	{
		foreach (var overlay in highlights.Values) {
			GameObject.DestroyObject (overlay.gameObject);
		}
		highlights.Clear ();
	}

    public void HighlightMeld(int meldId, bool animated)
    {
		foreach (var meld in meldViews) {
			if (meld.UniqueId == meldId) {
				// An existing overlay is re-enabled only if it still sits at the meld's current
				// position. If the meld has moved since, nothing changes and the overlay stays
				// where it was.
				if (highlights.ContainsKey (meld)) {
					var animator = highlights [meld];
					if (animator.transform.localPosition.Equals (meld.transform.localPosition)) {
						animator.SetBool ("Enabled", true);
					}
				}
				else {
					RectTransform mask = meld.GetComponent<RectTransform>();
					var overlay = Instantiate(highlightPrefab) as RectTransform;
					var animator = overlay.GetComponent<Animator>();
					// SetParent with worldPositionStays false keeps local values, so the position
					// set here survives the reparenting.
					overlay.localPosition = meld.transform.localPosition;
					overlay.SetParent(transform, false);
					// As the first sibling, the overlay draws behind the meld views.
					overlay.SetAsFirstSibling();
					overlay.sizeDelta = new Vector2(mask.sizeDelta.x + highlightPadding.x, 
					                                mask.sizeDelta.y + highlightPadding.y);
					// The animated path sets the Present and Active flags, while the immediate
					// path sets only Enabled.
					if (animated) {
						animator.SetBool("Present", true);
						animator.SetBool("Active", true);
					}
					else {
						animator.SetBool("Enabled", true);
					}
					highlights.Add(meld, animator);
				}
				// Only the first view with the id is handled.
				break;
			}
		}
    }

    public void HideHighlights()
    {
		// Only overlays active in the hierarchy are reset. They remain in the dictionary, so a
		// later HighlightMeld for the same meld takes the re-enable path.
		foreach (var highlight in highlights.Values) {
			if (highlight.gameObject.activeInHierarchy) {
				highlight.SetBool ("Present", false);
				highlight.SetBool ("Active", false);
				highlight.SetBool ("Enabled", false);
			}
		}
    }

    public RummyMeld GetMeldAtCardLocation(CardController card)
    {
        // The card's frame is moved into this view's local space to compare with the meld frames.
        // The first overlapping meld in list order that accepts the card wins, and null means no
        // valid drop.
        var frame = card.ComputeFrame ();
        frame.X -= transform.localPosition.x;
        frame.Y -= transform.localPosition.y;

        foreach (var meldView in meldViews)
        {
            var meldFrame = meldView.ComputeFrame ();
            if (meldFrame.OverlapsRectangle (frame))
            {
                if (meldView.Meld.CanAddCard(card.Card))
                {
                    return meldView.Meld;
                }
            }
        }
        return null;
    }

	public RummyMeld GetMeldAtLocation(Vector3 location)
	{
		// Same parent-to-local shift as above, keeping z. Unlike the card lookup, a hit here needs
		// no CanAddCard check.
		var p = new Vector3 (location.x - transform.localPosition.x, 
		                     location.y - transform.localPosition.y, 
		                     location.z);
		foreach (var meldView in meldViews) {
			if (meldView.ContainsPoint(p)) {
				return meldView.Meld;
			}
		}
		return null;
	}

    public void AddMeldMove(MeldMove move, List<CardController> cards, bool animated)
    {
        // Layoffs extend the view whose UniqueId equals LayoffId. If no view matches, the model is
        // unchanged and the cards are not moved.
        if (move.Meld.Type == MeldType.Layoff) {
            foreach (var meldView in meldViews)
            {
                if (meldView.UniqueId == move.LayoffId)
                {
                    // The meld model takes the cards before the animation starts, so lookups see
                    // the new cards during the flight.
                    meldView.Meld.AppendCardsFromCollection (move.Meld);
                    StartCoroutine (AppendCardsToMeld (meldView, cards, animated));
                }
            }
        }
        else
        {
			AddMeld(move.Meld, cards, animated);
        }
    }

    /// <summary>
    /// Cards fly to the meld's position in the parent's space, then after a fixed 0.4 second wait
    /// they are reparented. With Leisurely (0.8 s) the move is still running when AddCards stops it.
    /// </summary>
    private IEnumerator AppendCardsToMeld(MeldView meld, List<CardController> cards, bool animated)
    {
		if (animated) {
			Vector3 location = meld.transform.localPosition;
			location.x += transform.localPosition.x;
			location.y += transform.localPosition.y;
			var speed = SettingsAccessLayer.GetSpeed();
			// Other speeds use 0.5 s. Zippy's 0.3 s flight ends before the fixed 0.4 s wait does.
			float duration = 0.5f;
			if (speed == GameSpeed.Leisurely) {
				duration = 0.8f;
			}
			else if (speed == GameSpeed.Zippy) {
				duration = 0.3f;
			}
			foreach (var cc in cards)
			{
				cc.RevealCard ();
				iTween.MoveTo(cc.gameObject, iTween.Hash("position", location, "time", duration, "isLocal", true));
			}
			
			yield return new WaitForSeconds(0.4f);
		}
        // Without animation the cards go straight into the meld with no wait.
        meld.AddCards(cards, animated);
    }

	public void AddMeld(RummyMeld meld, List<CardController> cards, bool animated)
	{
		// Create the new meld.
		var meldViewTransform = Instantiate (meldViewPrefab);
		var meldView = meldViewTransform.GetComponent<MeldView> ();
		meldView.Meld = meld;
		
		// Add it into the view port.
		meldViewTransform.SetParent (transform, false);
		meldViews.Add (meldView);
		
		// Move all meld views to their optimal locations.
		PositionMeldForIndex (meldViews.IndexOf (meldView), meldView, false);
		RearrangeMeldViews(animated);
		StartCoroutine(AppendCardsToMeld(meldView, cards, animated));
	}

	/// <summary>
	/// Places one view from the view count and its index. Up to 4 views use one row. With more, the
	/// top row holds 4 (5-8 views), 5 (9-10), 6 (11-12), 7 (13-14) or 8 (15 and up), and the rest
	/// go below. Rows sit at +height/4 and -height/4. Example: with 6 views the top row holds 4,
	/// and index 5 becomes index 1 of a 2-column bottom row, so x = +width/4, y = -height/4.
	/// </summary>
	private void PositionMeldForIndex(int index, MeldView meld, bool animated)
	{
		var frame = (RectTransform)transform;
		var lines = 1;
		var columns = meldViews.Count;
		float x = 0.0f, y = 0.0f;
		if (meldViews.Count > 14)
		{
			lines = 2;
			if (index >= 8) 
			{
				index -= 8;
				columns = meldViews.Count - 8;
				y = -frame.rect.height / 4.0f;
			}
			else
			{
				columns = 8;
				y = frame.rect.height / 4.0f;
			}
		}
		else if (meldViews.Count > 12)
		{
			lines = 2;
			if (index >= 7) 
			{
				index -= 7;
				columns = meldViews.Count - 7;
				y = -frame.rect.height / 4.0f;
			}
			else
			{
				columns = 7;
				y = frame.rect.height / 4.0f;
			}
		}
		else if (meldViews.Count > 10)
		{
			lines = 2;
			if (index >= 6) 
			{
				index -= 6;
				columns = meldViews.Count - 6;
				y = -frame.rect.height / 4.0f;
			}
			else
			{
				columns = 6;
				y = frame.rect.height / 4.0f;
			}
		}
		else if (meldViews.Count > 8)
		{
			lines = 2;
			if (index >= 5) 
			{
				index -= 5;
				columns = meldViews.Count - 5;
				y = -frame.rect.height / 4.0f;
			}
			else
			{
				columns = 5;
				y = frame.rect.height / 4.0f;
			}
		}
		else if (meldViews.Count > 4)
		{
			lines = 2;
			if (index >= 4)
			{
				index -= 4;
				columns = meldViews.Count - 4;
				y = -frame.rect.height / 4.0f;
			}
			else
			{
				columns = 4;
				y = frame.rect.height / 4.0f;
			}
		}
		// Each x is the centre of an equal column slot: width*(2i+1-n)/(2n) for slot i of n.
		// Example: n = 4, i = 0 gives -3/8 of the width. Middle slots of odd counts and single
		// columns keep x = 0. Above 16 views the bottom row exceeds eight columns, no branch
		// applies, and those views sit at x = 0.
		if (columns == 2) {
			if (index == 0) {
				x = -frame.rect.width / 4.0f;
			}
			else {
				x = frame.rect.width / 4.0f;
			}
		} else if (columns == 3) {
			if (index == 0) {
				x = -frame.rect.width / 3.0f;
			}
			else if (index == 2) {
				x = frame.rect.width / 3.0f;
			}
		}
		else if (columns == 4) {
			if (index == 0) {
				x = -(frame.rect.width / 8.0f * 3.0f);
			}
			else if (index == 1) {
				x = -(frame.rect.width / 8.0f);
			}
			else if (index == 2) {
				x = frame.rect.width / 8.0f;
			}
			else {
				x = (frame.rect.width / 8.0f * 3.0f);
			}	
		}
		else if (columns == 5) {
			if (index == 0) {
				x = -(frame.rect.width / 5.0f * 2.0f);
			}
			else if (index == 1) {
				x = -(frame.rect.width / 5.0f);
			}
			else if (index == 3) {
				x = frame.rect.width / 5.0f;
			}
			else if (index == 4) {
				x = (frame.rect.width / 5.0f * 2.0f);
			}	
		}
		else if (columns == 6)
		{
			if (index == 0) {
				x = -(frame.rect.width / 12.0f * 5.0f);
			}
			else if (index == 1) {
				x = -(frame.rect.width / 12.0f * 3.0f);
			}
			else if (index == 2) {
				x = -(frame.rect.width / 12.0f);
			}
			else if (index == 3) {
				x = frame.rect.width / 12.0f;
			}
			else if (index == 4) {
				x = (frame.rect.width / 12.0f * 3.0f);
			}
			else if (index == 5) {
				x = (frame.rect.width / 12.0f * 5.0f);
			}
		}
		else if (columns == 7)
		{
			if (index == 0) {
				x = -(frame.rect.width / 7.0f * 3.0f);
			}
			else if (index == 1) {
				x = -(frame.rect.width / 7.0f * 2.0f);
			}
			else if (index == 2) {
				x = -(frame.rect.width / 7.0f);
			}
			else if (index == 4) {
				x = frame.rect.width / 7.0f;
			}
			else if (index == 5) {
				x = (frame.rect.width / 7.0f * 2.0f);
			}
			else if (index == 6) {
				x = (frame.rect.width / 7.0f * 3.0f);
			}
		}
		else if (columns == 8)
		{
			if (index == 0) {
				x = -(frame.rect.width / 16.0f * 7.0f);
			}
			else if (index == 1) {
				x = -(frame.rect.width / 16.0f * 5.0f);
			}
			else if (index == 2) {
				x = -(frame.rect.width / 16.0f * 3.0f);
			}
			else if (index == 3) {
				x = -(frame.rect.width / 16.0f);
			}
			else if (index == 4) {
				x = frame.rect.width / 16.0f;
			}
			else if (index == 5) {
				x = (frame.rect.width / 16.0f * 3.0f);
			}
			else if (index == 6) {
				x = (frame.rect.width / 16.0f * 5.0f);
			}
			else if (index == 7) {
				x = (frame.rect.width / 16.0f * 7.0f);
			}
		}

		// Resize the view
		var meldRect = (RectTransform)meld.transform;
		var height = meldRect.rect.height;
		// Each column gets width/columns minus a 10-unit margin, capped at the view's current
		// width. Example: a 1000-wide table with 4 columns allows 240, but a 200-wide view stays
		// 200. Because the cap uses the current width, a narrowed view is never widened by later
		// calls.
		var width = frame.rect.width / columns - 10.0f;
		if (lines >= 2) {
			// Two rows give each view half the table height minus 10. With one row the view keeps
			// its current height.
			height = frame.rect.height / lines - 10.0f;
		}
		if (meldRect.rect.width < width) {
			width = meldRect.rect.width;
		}
		meldRect.sizeDelta = new Vector2 (width, height);

		// Slide it to the optimal position.
		if (animated) {
			Vector3 destination = new Vector3 (x, y, 0.0f);
			// The slide always takes 0.3 s, whatever the game speed setting.
			iTween.MoveTo(meld.gameObject, iTween.Hash("position", destination, "time", 0.3f, "isLocal", true));
		}
		else {
			meld.transform.localPosition = new Vector3(x, y, 0.0f);
		}
		// The fan is rearranged after resizing so its cards fit the new size.
		meld.RearrangeCards (animated);
	}

	private void RearrangeMeldViews(bool animated)
	{
		// Arrange the meld fans.
		for (int i = 0; i < meldViews.Count; i++) {
			MeldView meldView = meldViews[i];
			PositionMeldForIndex(i, meldView, animated);
		}
	}
    #endregion

    #region Cleanup Methods
	public void ClearAllCards()
    {
		// Views are destroyed and the list emptied, but highlight overlays remain until
		// ClearAllHighlights.
		foreach (var meldView in meldViews) {
			GameObject.DestroyObject(meldView.gameObject);
		}
		meldViews.Clear ();
    }
	#endregion
}

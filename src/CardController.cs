/*
 * Drives a UI playing card's visuals from its CardLibrary.PlayingCard. Assigning Card sets the
 * rotation to match the card's face-up or face-down state, and CardStateUpdated shows or hides the
 * images to suit that side. Flip animates with iTween by turning the card edge-on, swapping the
 * images while they are unseen, then finishing the turn. Selection tints the front, both shadows
 * and every face image, and Start reapplies a tint already set in the inspector. Card and cardFace
 * must be assigned before flipping, revealing, hiding or selecting, because those paths read
 * card.CurrentState and walk cardFace's child images.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;

public class CardController : MonoBehaviour {

	public Image cardBack;
	public Image cardFront;
	public Image cardFaceShadow;
	public Image groupShadow;

	public Transform cardFace;

	/// <summary>
	/// Replacing the face destroys the previous face object, parents the new one while keeping its
	/// local layout, and reapplies visibility so the new face matches the card's current side.
	/// </summary>
	public Transform CardFace {
		set {
			if (this.cardFace != null) {
				DestroyObject (this.cardFace.gameObject);
			}
			this.cardFace = value;
			this.cardFace.SetParent (transform, false);
			CardStateUpdated ();
		}
	}

	public Transform xButton;

	private CardLibrary.PlayingCard card;
	private BoxCollider2D boxCollider;

	[Header("Sounds")]

	public string flipSoundName;
	public string selectedSoundName;

	private void Awake() {
		boxCollider = GetComponent<BoxCollider2D> ();
	}

	private void Start() {
		isAnimating = false;
		if (selected) {
			cardFront.color = selectedColor;
			cardFaceShadow.color = selectedColor;
			groupShadow.color = selectedColor;
			Image[] faceImages = cardFace.GetComponentsInChildren<Image>();
			foreach (Image faceImage in faceImages) {
				faceImage.color = selectedColor;
			}
		}
	}

	private HoverBehavior hoverBehavior;

	/// <summary>
	/// Hover highlighting exists only while a HoverBehavior component is attached. Turning it off
	/// disables and destroys that component, and setting the value it already has does nothing.
	/// </summary>
	public bool HilightOnHover {
		get { return hoverBehavior != null; }
		set {
			if (value == false && hoverBehavior != null) {
				hoverBehavior.Disable ();
				Destroy (hoverBehavior);
				hoverBehavior = null;
			} else if (value == true && hoverBehavior == null) {
				hoverBehavior = gameObject.AddComponent<HoverBehavior> ();
			}
		}
	}

	/// <summary>
	/// A face-down card is turned 180° around Y so its back faces the viewer. The assigned card
	/// must not be null, since its state is read at once.
	/// </summary>
	public CardLibrary.PlayingCard Card {
		get {
			return card;
		}
		set {
			card = value;
			if (card.CurrentState == CardLibrary.CardState.FaceUp) {
				this.transform.rotation = Quaternion.Euler (0, 0, 0);
			} else {
				this.transform.rotation = Quaternion.Euler (0, 180, 0);
			}
			CardStateUpdated ();
		}
	}

	/// <summary>
	/// Each channel is scaled from the 0–255 range, so 155, 193 and 199 give a light blue-grey
	/// tint.
	/// </summary>
	public Color selectedColor = new Color(1 / 255f * 155, 1 / 255f * 193, 1 / 255f * 199); //#9bc1c7

	public bool selected = false;

	/// <summary>
	/// The getter checks the front image's color instead of the field, so any non-white tint on the
	/// front counts as selected.
	/// </summary>
	public bool Selected {
		get {
			return cardFront.color != Color.white;
		}
		set {
			selected = value;
			if (selected) {
				cardFront.color = selectedColor;
				cardFaceShadow.color = selectedColor;
				groupShadow.color = selectedColor;
				Image[] faceImages = cardFace.GetComponentsInChildren<Image>();
				foreach (Image faceImage in faceImages) {
					faceImage.color = selectedColor;
				}
			} else {
				cardFront.color = Color.white;
				cardFaceShadow.color = Color.white;
				groupShadow.color = Color.white;
				Image[] faceImages = cardFace.GetComponentsInChildren<Image>();
				foreach (Image faceImage in faceImages) {
					faceImage.color = Color.white;
				}
			}
		}
	}

	/// <summary>
	/// XButtonTapped invokes this with the controller itself, and does nothing when no handler is
	/// attached.
	/// </summary>
	public Action<CardController> CardSelected;
	public void XButtonTapped() {
		if (CardSelected != null) {
			CardSelected(this);
		}
	}

	/// <summary>
	/// Enabling or disabling the collider turns hit detection on or off for this card.
	/// </summary>
	public bool userInteractionEnabled {
		get { 
			return boxCollider.enabled;
		}
		set { 
			boxCollider.enabled = value;
		}
	}

	public void Flip() {
		StartCoroutine (AnimatedFlip ());
	}

	public void SetButtonActive(bool active) {
		xButton.gameObject.SetActive (active);
	}

	/// <summary>
	/// Reveal and Hide snap the rotation with no animation, and they skip all work when the card is
	/// already in the requested state.
	/// </summary>
	public void RevealCard() {
		if (card.CurrentState != CardLibrary.CardState.FaceUp) {
			card.CurrentState = CardLibrary.CardState.FaceUp;
			gameObject.transform.rotation = Quaternion.identity;
			CardStateUpdated ();
		}
	}

	public void HideCard() {
		if (card.CurrentState != CardLibrary.CardState.FaceDown) {
			card.CurrentState = CardLibrary.CardState.FaceDown;
			gameObject.transform.rotation = Quaternion.Euler (0, 180, 0);
			CardStateUpdated ();
		}
	}

	/// <summary>
	/// When face-up, the front, both shadows and the face images are shown and the back is hidden.
	/// When face-down, only the back is shown.
	/// </summary>
	private void CardStateUpdated() {
		if (card.CurrentState == CardLibrary.CardState.FaceUp) {
			cardBack.enabled = false;
			cardFront.enabled = true;
			cardFaceShadow.enabled = true;
			groupShadow.enabled = true;
			Image[] faceImages = cardFace.GetComponentsInChildren<Image> ();
			foreach (Image faceImage in faceImages) {
				faceImage.enabled = true;
			}
		} else {
			cardBack.enabled = true;
			cardFront.enabled = false;
			cardFaceShadow.enabled = false;
			groupShadow.enabled = false;
			Image[] faceImages = cardFace.GetComponentsInChildren<Image> ();
			foreach (Image faceImage in faceImages) {
				faceImage.enabled = false;
			}
		}
	}

	private bool isAnimating;

	/// <summary>
	/// The state changes first, then the card turns to 90° over 0.25s. At that point it is edge-on,
	/// so the image swap is unseen, and a second 0.25s turn finishes at 0° or 180°.
	/// </summary>
	private IEnumerator AnimatedFlip() {
		if (card.CurrentState == CardLibrary.CardState.FaceUp) {
			card.CurrentState = CardLibrary.CardState.FaceDown;
			iTween.RotateTo (this.gameObject, new Vector3 (0, 90, 0), 0.25f);
			yield return new WaitForSeconds (0.25f);
			CardStateUpdated ();
			iTween.RotateTo (this.gameObject, new Vector3 (0, 180, 0), 0.25f);
		} else {
			card.CurrentState = CardLibrary.CardState.FaceUp;
			iTween.RotateTo (this.gameObject, new Vector3 (0, 90, 0), 0.25f);
			yield return new WaitForSeconds (0.25f);
			CardStateUpdated ();
			iTween.RotateTo (this.gameObject, new Vector3 (0, 0, 0), 0.25f);
		}
	}

	public void Resize() {
		float maxHeight = 0;
		float maxWidth = 0;

		foreach (RectTransform child in transform) {
			if (child.rect.width > maxWidth) {
				maxWidth = child.rect.width;
			}
			if (child.rect.height > maxHeight) {
				maxHeight = child.rect.height;
			}
		}
	}

	public void Destroy() {
		DestroyObject (this.gameObject);
	}

	public void BringToFront() {
		transform.SetAsLastSibling ();
	}

	/// <summary>
	/// A group of zero or less hides the group shadow. A positive group fetches its sprite from the
	/// factory first, then shows the shadow.
	/// </summary>
	public void UpdateCardFront() {
		if (card.Group > 0) {
			groupShadow.sprite = CardFactory.shared.spriteForCardGroup (card);
		}
		groupShadow.gameObject.SetActive (card.Group > 0);
	}

	public void UpdateCardFace() {
		CardFace = CardFactory.spriteForPlayingCard (card);
	}

	/// <summary>
	/// localPosition is treated as the centre of the frame. For example, a 100x140 rect at scale
	/// 0.5 centred at (10,20) gives a 50x70 frame whose origin is (-15,-15).
	/// </summary>
	public CardLibrary.Rectangle ComputeFrame() {
		RectTransform r = (RectTransform)transform;
		float width = r.rect.width * r.localScale.x;
		float height = r.rect.height * r.localScale.y;
		CardLibrary.Rectangle frame = new CardLibrary.Rectangle (r.localPosition.x - width / 2f, r.localPosition.y - height / 2f, width, height);
		return frame;
	}

	public bool ContainsPoint(Vector2 point) {
		CardLibrary.Rectangle frame = ComputeFrame ();
		return frame.ContainsPoint (point);
	}

	/// <summary>
	/// isAnimating blocks a new bounce while one is running, and Start resets it to false.
	/// </summary>
	public void BounceUp() {
		if (!isAnimating) {
			StartCoroutine (ApplyBounceAnimation ());
		}
	}

	private IEnumerator ApplyBounceAnimation() {
		isAnimating = true;
		yield return new WaitForSeconds (0.1f);

		// The starting position is captured so the card can return to it after rising 60 local
		// units. After a 0.1s delay, each leg of the bounce takes 0.3s.
		Vector3 position = new Vector3 (transform.localPosition.x, transform.localPosition.y);
		Vector3 bouncePos = new Vector3 (transform.localPosition.x, transform.localPosition.y + 60f);

		iTween.MoveTo (gameObject, iTween.Hash ("position", bouncePos, "time", 0.3f, "islocal", true));
		yield return new WaitForSeconds (0.3f);
		iTween.MoveTo (gameObject, iTween.Hash ("position", position, "time", 0.3f, "islocal", true));
		yield return new WaitForSeconds (0.3f);

		isAnimating = false;
	}
}

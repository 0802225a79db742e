using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using Rummy500;

public class StatisticsDialog : MonoBehaviour 
{
	/// <summary>
	/// Currently selected difficulty
	/// </summary>
	private Rummy500.Difficulty currentDifficulty;

	/// <summary>
	/// Reference to underlying scroll view which we will snap on grab / end
	/// </summary>
	[Header("Scroll Rect")]
	public ScrollRect scrollRect;

	/// <summary>
	/// When this event is called, request to kill this dialog, and display last displayed menu.
	/// </summary>
	public event Action DialogDone;

	public Transform facebookButton;

	public PlayerInfoNode playerInfo;

	public Text facebookError;

	#region UnityEvent
	/// <summary>
	/// A default configuration decides which difficulty card is shown first.
	/// </summary>
	private void Start()
	{
		var config = new RummyConfiguration ();
		DifficultytSelected(config.Difficulty);

		// Facebook users do not need the connect button.
		if (PlayerManager.GetAccountType() == PlayerManager.AccountType.Facebook) {
			facebookButton.gameObject.SetActive (false);
		}
	}

	private void Update()
	{
		// Escape, the Android back key, closes the dialog only when a listener is attached.
		if (Input.GetKeyDown (KeyCode.Escape) && DialogDone != null) {
			DialogDone ();
		}
	}
	#endregion

	#region IBActions
	/// <summary>
	/// On end drag, snap rect.
	/// </summary>
	/// <param name="data">Data.</param>
	public void OnEndDrag (BaseEventData data)
	{
		StartCoroutine (SnapRect ());
	}

	/// <summary>
	/// Snap scrollposition within interval
	/// </summary>
	/// <returns>The rect.</returns>
	private IEnumerator SnapRect ()  
	{
		// test if in inertial
		while (Mathf.Abs (scrollRect.velocity.x) > 250f)   {
			// wait until inertia stops
			yield return null;
		}

		AnimationCurve curve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);

		// test scrollrect to snap to
		float start = scrollRect.horizontalNormalizedPosition;
		float target = 0.5f;

		// The normalized position is banded into left, middle and right snap targets of 0, 0.5
		// and 1, where DifficultytSelected places the cards.
		if (scrollRect.horizontalNormalizedPosition <= 0.3f) {
			target = 0f;
		} else if (scrollRect.horizontalNormalizedPosition >= 0.7f) {
			target = 1f;
		}

		// set snap duration
		float duration = Mathf.Abs ((target - start) / 0.5f) ;
		float timer = 0;


		// now do the lerp movement to "pop" to target
		while (timer < 1)
		{
			timer = Mathf.Min(1f, timer + Time.deltaTime / duration);
			float value = Mathf.Lerp(start, target, curve.Evaluate(timer));
			scrollRect.horizontalNormalizedPosition = value;
			yield return new WaitForEndOfFrame ();
		}
	}


	/// <summary>
	/// Update content of dialog to match currently playing game
	/// </summary>
	/// <param name="diff">Difficulty.</param>
	private void DifficultytSelected(Rummy500.Difficulty diff)
	{
		// Easy maps to 0, Medium to 0.5 and Hard to 1 on the horizontal scroll.
		float normalizedPosition = 0;
		if (diff == Rummy500.Difficulty.Medium) {
			normalizedPosition = 0.5f;
		} else if (diff == Rummy500.Difficulty.Hard) {
			normalizedPosition = 1f;
		}

		// Set visible scroll card to match selected difficulty
		scrollRect.horizontalNormalizedPosition = normalizedPosition;
	}

	/// <summary>
	/// handle 'done' button event and trign dialog done event if connected.
	/// </summary>
	public void DismissSelected()
	{
		// Play button sound
		SoundManager.PlaySound(Sounds.ButtonTap);

		// Kill dialog by telling parent done with dialog
		if (DialogDone != null) {
			DialogDone ();
		}			
	}


	public void FacebookConnectTapped()
	{
		SoundManager.PlaySound(Sounds.ButtonTap);

		// The button is hidden only on a successful login; on failure it stays so the user can
		// retry, and the error label tells why.
		PlayerManager.LoginWithFacebook (error => {
			facebookError.text = error;
			if (string.IsNullOrEmpty(error)) {
				facebookButton.gameObject.SetActive(false);
			}
		});
	}
	#endregion
}

using UnityEngine;
using UnityEngine.UI;
using Rummy500;

/// <summary>
/// Welcome scene script. Allows user to login using facebook, or click on the bottom button
/// to proceed to the game. 
/// </summary>
public class WelcomeSceneScript : MonoBehaviour 
{
	#region UnityEditorConfiguration	
	/// <summary>
	/// Prefab for side menu.
	/// </summary>
	[Header("Prefabs")]
	public Transform sideMenuPrefab;

	/// <summary>
	/// The facebook button.
	/// </summary>
	public Button facebookButton;

	/// <summary>
	/// The guest button.
	/// </summary>
	public Button guestButton;

	#endregion

	#region UnityEvents
	private void Start()
	{		
		// Set first session to be true. This should be turned to false after splash screen
		// loads
		GameAccessLayer.IsFirstSession = true;
	}
	#endregion

	#region IBActions
	/// <summary>
	/// Raises the menu selected event.
	/// </summary>
	public void MenuButtonSelected()
	{
		SoundManager.PlaySound(Sounds.ButtonTap);

		// Create side menu prefab.
		Transform newMenu = GameObject.Instantiate(sideMenuPrefab);
		var menuControls = newMenu.GetComponent<GameMenuScene>();
		newMenu.SetParent(transform, false);

		// Remove side menu when 'Done' event is called
		menuControls.DialogDone += () =>
		{
			DestroyObject(newMenu.gameObject);
		};
	}

	/// <summary>
	/// Both buttons are disabled during the login so a second tap cannot start another request.
	/// </summary>
	public void FacebookConnectSelected()
	{
		SoundManager.PlaySound(Sounds.ButtonTap);

		facebookButton.enabled = false;
		guestButton.enabled = false;

		PlayerManager.LoginWithFacebook (error => {
			if (string.IsNullOrEmpty(error)) {
				// The chosen sign-in mode is stored only once the login has succeeded.
				StorageManager.SetLocalValue ("Welcome.FacebokConnect", "true");
				Application.LoadLevel("MainMenu");
			}
			else {
				// The buttons are enabled again only on failure; on success the scene changes.
				facebookButton.enabled = true;
				guestButton.enabled = true;
			}
		});
	}

	public void GuestSelected()
	{
		SoundManager.PlaySound(Sounds.ButtonTap);
			
		facebookButton.enabled = false;
		guestButton.enabled = false;

		StorageManager.SetLocalValue ("Welcome.FacebokConnect", "false");
		// The guest profile is created before the main menu loads, so that scene has a player.
		PlayerManager.CreateGuestProfile ();
		Application.LoadLevel ("MainMenu");
	}
	#endregion

}

using UnityEngine;
using UnityEngine.UI;
using System;
using Rummy500;

/// <summary>
/// Builds the main menu once the game access layer is ready, and opens side-menu and statistics
/// dialogs on top of it. Only one game-type menu is alive at a time, tracked in currentMenu.
/// </summary>
public class MainMenuScript : MonoBehaviour 
{
	[Header("Prefabs")]
	public Transform singlePlayerOptionsPrefab;
	public Transform singleConfigPrefab;
	public Transform sideMenuPrefab;
	public Transform statisticsPrefab;

	[Header("MenuElements")]
	public Transform scrollSuface;
	public PlayerInfoNode playerInfo;

	private Transform currentMenu;

#region UnityEvents	
	private void Start()
	{
		// Main loop should run at 60 fps, no matter the device.
		Application.targetFrameRate = 60;

		// Initializes sounds by setting volume and whether to play bg.
		SoundManager.Initialize();
		// Cache interstitial ad
		AdManager.LoadInterstitalAd();

		playerInfo.PlayerInfoSelected += () => {
			DisplayStatistics();
		};

		// The options menu is only built inside this callback, so nothing game-specific is shown
		// before the access layer has finished initializing.
		GameAccessLayer.Initialize(() => {
			GameTypeSelected(GameType.Single);
		});
	}
#endregion

#region MenuControls	
	/// <summary>
	/// Replaces any existing options menu, so calling this again never leaves two menus stacked in
	/// the scroll surface.
	/// </summary>
	private void GameTypeSelected(Rummy500.GameType type)
	{
		// Remove old menu if it exists. 
		if (currentMenu != null)
		{
			DestroyObject(currentMenu.gameObject);
		}

		// Update internal game access layer
		GameAccessLayer.UpdateCurrentGame(type);

		// Create new menu
		Transform newMenu = GameObject.Instantiate(singlePlayerOptionsPrefab);			
		currentMenu = newMenu;
		GameTypeOptions newMenuControls = newMenu.GetComponent<GameTypeOptions>();
		newMenu.gameObject.SetActive(true);
		// Passing false keeps the prefab's local layout instead of preserving its world position
		// under the new parent.
		newMenu.SetParent(scrollSuface, false);

		// Connect new dialog to intercept actions
		newMenuControls.ResumeGame += (sender) => {
			// Show interstitial ad, then load game scene
			AdManager.ShowInterstitialAd(() => {
				// Update Rummy500 game layer.
				GameAccessLayer.UpdateLoadSavedGame(true);
				// Load game scene
				Application.LoadLevel("GameScene");					
			});
		};

		// Connect new dialog to intercept actions
		newMenuControls.StartGame += (sender) => {
			// Show interstitial ad, then load game scene
			AdManager.ShowInterstitialAd(() => {
				// Update Rummy500 game layer.
				GameAccessLayer.UpdateLoadSavedGame(false);
				// Load game scene
				Application.LoadLevel("GameScene");					
			});
		};		
	}
#endregion

#region IBActions
	/// <summary>
	/// Each tap instantiates a new side menu; it stays until its DialogDone event fires.
	/// </summary>
	public void MenuButtonSelected()
	{
		// Play button sound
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
	/// Opened from the player info node; the dialog is destroyed only when it raises DialogDone.
	/// </summary>
	private void DisplayStatistics()
	{
		// Create side menu prefab.
		Transform newMenu = GameObject.Instantiate(statisticsPrefab);
		var menuControls = newMenu.GetComponent<StatisticsDialog>();
		newMenu.SetParent(transform, false);

		// Remove side menu when 'Done' event is called
		menuControls.DialogDone += () =>
		{
			DestroyObject(newMenu.gameObject);
		};
	}
#endregion
}

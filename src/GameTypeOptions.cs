/*
 * Handles the buttons that resume a saved game or start a new one at a chosen difficulty. Each
 * handler plays the tap sound and disables the panel's buttons so further taps do nothing. It then
 * raises ResumeGame or StartGame with this component as the sender. The start handlers set the
 * difficulty on a new configuration before raising the event.
 */
using Rummy500; 
using UnityEngine;

public class GameTypeOptions : MonoBehaviour {

    #region Handler Events
    public event ResumeGameEventHandler ResumeGame;
	public event StartGameEventHandler StartGame;
    #endregion
    
    #region Startup Methods
    void Start () 
	{
	}
    #endregion

    #region Supporting Methods
    public void ResumeGameTapped()
    {
        SoundManager.PlaySound (Sounds.ButtonTap);
        DisableButtons ();
        // With no subscriber, the tap only plays the sound and disables the buttons.
        if (ResumeGame != null)
        {
            ResumeGame(this);
        }
    }

    private void DisableButtons()
    {
        // GetComponentsInChildren without arguments skips inactive objects, so buttons under
        // inactive children keep their state.
        var buttons = gameObject.GetComponentsInChildren<UnityEngine.UI.Button>();
        foreach (var button in buttons)
        {
			button.interactable = false;
        }
    }

    public void StartNewEasyGame()
    {
        SoundManager.PlaySound(Sounds.ButtonTap);
        DisableButtons();
		// The difficulty is not passed along: its setter stores it in PlayerPrefs, where the game
		// scene's new configuration reads it. StartGame receives only this component.
		var config = new RummyConfiguration ();
		// This runs before StartGame, so handlers that read the stored difficulty see the new
		// choice.
		config.Difficulty = Difficulty.Easy;
        if (StartGame != null)
        {
            StartGame(this);
        }
    }

    public void StartNewMediumGame()
    {
        SoundManager.PlaySound(Sounds.ButtonTap);
        DisableButtons();
		var config = new RummyConfiguration ();
		config.Difficulty = Difficulty.Medium;
        if (StartGame != null)
        {
            StartGame(this);
        }
    }

    public void StartNewHardGame()
    {
        SoundManager.PlaySound(Sounds.ButtonTap);
        DisableButtons();
		var config = new RummyConfiguration ();
		config.Difficulty = Difficulty.Hard;
        if (StartGame != null)
        {
            StartGame(this);
        }
    }
    #endregion
}

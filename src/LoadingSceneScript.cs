/*
 * Waits one frame, initializes the player manager, then loads MainMenu if the stored welcome value
 * exists, otherwise WelcomeScene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rummy500;

public class LoadingSceneScript : MonoBehaviour
{
    #region Startup Methods
    
	void Start()
	{
		StartCoroutine (LoadMainMenu ());
	}

	private IEnumerator LoadMainMenu()
	{
		yield return null;
		PlayerManager.Initialize(() => {
			if (StorageManager.LocalValue("Welcome.FacebokConnect") != null) {
				Application.LoadLevel("MainMenu");
			}
			else {
				Application.LoadLevel("WelcomeScene");
			}
		});
	}
    #endregion
}

/*
 * Holds string constants used as notification names, so that posters and observers agree on one
 * spelling per event.
 */
using UnityEngine;

public class Notifications 
{
	public const string GameControllerLoaded = "GameControllerLoaded";
	public const string MainMenuLoaded = "MainMenuLoaded";
	public const string UserProfileUpdated = "UserProfileUpdated";
	public const string SoundOff = "SoundOff";
	public const string SoundOn = "SoundOn";
	public const string CardSelected = "CardSelected";
}

/*
 * Reads and writes user settings in PlayerPrefs, with defaults when a key is absent: sounds on,
 * Fast speed and Easy difficulty. Each setter saves at once. The sound setter refreshes
 * SoundManager, and the speed setter posts SPEED_NOTIFICATION.
 */
using UnityEngine;

namespace Rummy500 
{
	public static class SettingsAccessLayer 
	{
		public const string SPEED_NOTIFICATION = "Settings.SpeedUpdated";
		
		public static bool GetPlaySounds() 
		{
			bool result = true;
			if (PlayerPrefs.HasKey("PlaySounds"))
			{
				var state = PlayerPrefs.GetString("PlaySounds");
				// The value is stored as the text bool.ToString produces, so any other stored
				// string reads as off.
				if (state == true.ToString())
				{
					result = true;
				} else
				{
					result = false;
				}
			}
			return result;
		}
		
		public static void UpdateSounds(bool sounds) 
		{
			PlayerPrefs.SetString("PlaySounds", sounds.ToString());
			PlayerPrefs.Save();
			SoundManager.UpdatePlaySounds();
		}
		
		public static GameSpeed GetSpeed() 
		{
			GameSpeed result = GameSpeed.Fast;
			if (PlayerPrefs.HasKey("GameSpeed")) 
			{
				// Stored as the enum's integer value, so reordering GameSpeed changes what saved
				// values mean.
				result = (GameSpeed)PlayerPrefs.GetInt("GameSpeed");
			}
			return result;
		}
		
		public static void UpdateGameSpeed(GameSpeed speed) 
		{
			PlayerPrefs.SetInt("GameSpeed", (int)speed);
			PlayerPrefs.Save();
			// Posted with a null sender, so observers cannot tell who changed the speed.
			NotificationManager.PostNotification(null, SPEED_NOTIFICATION);
		}
		
		public static Difficulty GetDifficulty() 
		{
			Difficulty result = Difficulty.Easy;
			if (PlayerPrefs.HasKey("Difficulty")) 
			{
				result = (Difficulty)PlayerPrefs.GetInt("Difficulty");
			}
			return result;
		}
		
		public static void UpdateDifficulty(Difficulty difficulty) 
		{
			PlayerPrefs.SetInt("Difficulty", (int)difficulty);
			PlayerPrefs.Save();
		}
	}
}

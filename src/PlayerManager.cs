/*
 * Keeps the local player's profile (account type, name, image, level and progress) behind a static
 * singleton. Awake keeps the first instance, listens for Facebook sign-in and experience updates,
 * and may start an automatic Facebook login that retries every two minutes while offline.
 * Initialize restores the saved account type and name from PlayerPrefs and calls its handler once
 * no sign-in is pending. Levels follow a JSON table from Resources, with 2000 experience per level
 * past its last entry. The static getters return defaults when there is no instance.
 */
using UnityEngine;
using System;
using System.Text;
using Facebook.MiniJSON;
using Parse;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Rummy500;

public class PlayerManager : MonoBehaviour
{
	/// <summary>
	/// Invoked after a Facebook sign-in, a guest profile or an experience change.
	/// </summary>
	public static System.Action PlayerInfoUpdated = null;

	public enum State 
	{
		Started,
		Loading,
		Offline,
		SignedIn
	}
	
	public enum AccountType 
	{
		None,
		Guest,
		Facebook
	}
	
	private static PlayerManager shared;
	/// <summary>
	/// Loading means a Facebook sign-in is pending, and WhenLoaded waits until the state leaves it.
	/// </summary>
	private State currentState = State.Started;

	private AccountType type = AccountType.None;
	private string playerName;
	private Sprite image;
	private int level;
	private int experience;
	private float percentLevelCompletion;

	[JsonObject]
	private class LevelDefinition 
	{
		[JsonProperty("level")]
		public int level;
		
		[JsonProperty("xp")]
		public int xpThreshold;

		public LevelDefinition(int level, int xpThreshold)
		{	
			this.level = level;
			this.xpThreshold = xpThreshold;
		}
	}

	/// <summary>
	/// Loaded from Resources on first use and then cached for all instances.
	/// </summary>
	private static List<LevelDefinition> m_levels = null;
	private static List<LevelDefinition> levels {
		get {
			if (m_levels == null) 
			{
				// The asset is read as a JSON array of objects with "level" and "xp" fields.
				var obj = Resources.Load("Data/Levels");
				var jsonText = obj as TextAsset;
				if (obj == null)
				{
					Debug.LogError("Could not load levels");
				}
				m_levels = JsonConvert.DeserializeObject<List<LevelDefinition>>(jsonText.text);
			}
			return m_levels;
		}
	}

	void Awake() 
	{
		// Only the first instance registers anything. Later instances are neither made shared nor
		// destroyed.
		if (shared == null) 
		{
			shared = this;
			DontDestroyOnLoad(this.gameObject);
			NotificationManager.AddObserver("FacebookUserStateUpdated", notification => {
				// Any Facebook state update marks the player signed in. The Parse login, the saved
				// name and the account type follow only while Facebook is enabled.
				shared.currentState = State.SignedIn;
				if (FacebookManager.IsFacebookEnabled()) 
				{
					StorageManager.SetLocalValue("AutoLoginToFacebook", true);
					ParseManager.Login(error => {
						// Offline statistics migrate only after a Parse login that reports no
						// error.
						if (string.IsNullOrEmpty(error)) 
						{
							StatisticsAccessLayer.MigrateOfflineStatistics();
						}
					});
					UpdatePlayerName(FacebookManager.CurrentUser["first_name"]);
					UpdateAccountType(AccountType.Facebook);
					if (PlayerInfoUpdated != null)
					{
						PlayerInfoUpdated();
					}
				}
			});
			
			StatisticsAccessLayer.PlayerExperienceUpdated += delegate {
				UpdateExperience();
				if (PlayerInfoUpdated != null)
				{
					PlayerInfoUpdated();
				}
			};
			
			// The automatic login runs only if an earlier enabled Facebook session stored the
			// flag.
			if (AutoLoginToFacebook()) 
			{
				LoginWithFacebook(error => {
					if (!string.IsNullOrEmpty(error)) 
					{
						StartCoroutine(RetryFacebookConnection());
					}
				});
			}
		}
	}
	
	public static bool AutoLoginToFacebook() 
	{
		object value = StorageManager.LocalValue("AutoLoginToFacebook");
		if (value != null)
		{
			return (bool)value;
		}
		return false;
	}
	
	public static void Initialize(Action handler) 
	{
		if (shared != null) 
		{
			shared._Initialize(handler);
		}
	}
	
	void _Initialize(Action handler) 
	{
		type = AccountType.None;
		if (PlayerPrefs.HasKey("Player.AccountType")) 
		{
			// The account type is stored as the enum's integer value, so reordering AccountType
			// changes what saved values mean.
			type = (AccountType)PlayerPrefs.GetInt("Player.AccountType");
		}
		UpdateExperience();
		if (type != AccountType.None) 
		{
			// A Facebook account without an active session stays Loading until the sign-in
			// notification sets SignedIn, or Offline once its sign-in has failed.
			if  (type == AccountType.Facebook && !FacebookManager.IsFacebookEnabled()) 
			{
				if (currentState != State.Offline)
				{
					currentState = State.Loading;
				}
			} else 
			{
				currentState = State.SignedIn;
			}
			
			if (PlayerPrefs.HasKey("Player.PlayerName")) 
			{
				playerName = PlayerPrefs.GetString("Player.PlayerName");
			}
			if (type == AccountType.Facebook) 
			{
				image = null;
			} else 
			{
				// A guest gets the default cameo; a Facebook image comes from FacebookManager
				// instead.
				image = (Sprite)Instantiate(Resources.Load("Player/DefaultCameo", typeof(Sprite)));
			}
		}
		
		if (handler != null) 
		{
			// StartCoroutine runs WhenLoaded up to its first yield, so when the state is not
			// Loading the handler runs before this call returns.
			StartCoroutine(WhenLoaded(handler));
		}
	}

	/// <summary>
	/// The handler runs once a sign-in under way has finished, signed in or offline.
	/// </summary>
	IEnumerator WhenLoaded(Action handler)
	{
		while (currentState == State.Loading)
		{
			yield return null;
		}
		handler();
	}
	
	IEnumerator RetryFacebookConnection() 
	{
		// Retries only if the state is still Offline after 120 seconds. Each failed attempt
		// schedules another, so the retries go on until one succeeds or the state changes.
		yield return new WaitForSeconds(120);
		if (currentState == State.Offline) 
		{
			LoginWithFacebook(error => {
				if (!string.IsNullOrEmpty(error)) 
				{
					StartCoroutine(RetryFacebookConnection());
				}
			});
		}
	}
	
	/// <summary>
	/// For example, with a table ending in {level 2, xp 100} and 150 xp, the level is 2 and the
	/// level bounds are 100 and 2100. That gives 50 / 2000 = 0.025 progress.
	/// </summary>
	void UpdateExperience() 
	{
		experience = StatisticsAccessLayer.GetStatistic(StatisticType.Experience, Difficulty.Easy);
		level = LevelForExperience(experience);
		var minThreshold = ExperienceNeededForLevel(level);
		var nextThreshold = ExperienceNeededForLevel(level + 1);
		float levelDiff = nextThreshold - minThreshold;
		float currentDiff = experience - minThreshold;
		percentLevelCompletion = currentDiff / levelDiff;
		
		// Floored at 1% so that the progress never shows as empty.
		if (this.percentLevelCompletion <= 0.01f) 
		{
			this.percentLevelCompletion = 0.01f;
		}
	}
	
	/// <summary>
	/// Takes the last table entry whose threshold is at or below xp, then adds one level per full
	/// 2000 xp past the final entry. With a final entry of {2, 100}, 4100 xp gives 2 + 4000 / 2000
	/// = level 4.
	/// </summary>
	int LevelForExperience(int xp) 
	{
		int calculatedLevel = 0;
		int threshold = 0;
		foreach(var item in levels) 
		{
			if (xp >= item.xpThreshold) 
			{
				calculatedLevel = item.level;
			}
			threshold = item.xpThreshold;
		}
		if (xp > threshold) {
			calculatedLevel += (xp - threshold) / 2000;
		}
		return calculatedLevel;
	}
	
	/// <summary>
	/// Returns the table threshold for the level, or extrapolates 2000 per level from the final
	/// entry. With a final entry of {2, 100}, level 3 needs 100 + 2000 = 2100.
	/// </summary>
	int ExperienceNeededForLevel(int level) 
	{
		int experience = 0;
		int previousLevel = 0;
		foreach (var item in levels) 
		{
			if (item.level == level) 
			{
				return item.xpThreshold;
			}
			experience = item.xpThreshold;
			previousLevel = item.level;
		}
		
		return experience + (level - previousLevel) * 2000;
	}
	
	public static void LoginWithFacebook(Action<string> handler) 
	{
		if (shared != null) 
		{
			FacebookManager.Signin(error => {
				if (string.IsNullOrEmpty(error)) 
				{
					UpdateAccountType(AccountType.Facebook);
					// Success sets Loading, not SignedIn. The FacebookUserStateUpdated observer
					// sets SignedIn later.
					shared.currentState = State.Loading;
				} else {
					shared.currentState = State.Offline;
				}
				handler(error);
			});
		}
	}

	public static void CreateGuestProfile() 
	{
		if (shared != null)
		{
			// The float Range includes both ends and the cast truncates, so names run from
			// Guest10000 to Guest20000.
			int guestNumber = (int)(UnityEngine.Random.Range(10000f, 20000f));
			UpdatePlayerName("Guest" + guestNumber);
			UpdateAccountType(AccountType.Guest);
			shared.currentState = State.SignedIn;

			if (PlayerInfoUpdated != null)
			{
				PlayerInfoUpdated();
			}
		}
	}
	
	public static State GetCurrentState() 
	{
		if (shared == null) 
		{
			return State.Started;
		}
		return shared.currentState;
	}

	public static AccountType GetAccountType() 
	{
		if (shared == null) 
		{
			return AccountType.None;
		}
		return shared.type;
	}

	/// <summary>
	/// A Facebook account gets the loading cameo only while Facebook is not enabled, and otherwise
	/// keeps its current image. The type is saved to PlayerPrefs immediately.
	/// </summary>
	static void UpdateAccountType(AccountType type)
	{
		shared.type = type;
		
		if (type == AccountType.Facebook) 
		{
			if (!FacebookManager.IsFacebookEnabled()) 
			{
				shared.image = (Sprite)Instantiate(Resources.Load("Player/LoadingCameo", typeof(Sprite)));
			}
		} else 
		{
			shared.image = (Sprite)Instantiate(Resources.Load("Player/DefaultCameo", typeof(Sprite)));
		}
		
		PlayerPrefs.SetInt("Player.AccountType", (int)type);
		PlayerPrefs.Save();
	}
	
	public static string GetPlayerName() 
	{
		if (shared == null) 
		{
			return null;
		}
		return shared.playerName;
	}

	static void UpdatePlayerName(string playerName) 
	{
		shared.playerName = playerName;
		
		PlayerPrefs.SetString("Player.PlayerName", playerName);
		PlayerPrefs.Save();
	}
	
	public static int GetCurrentLevel() 
	{
		if (shared == null) 
		{
			return 0;
		}
		return shared.level;
	}
	
	public static int GetExperience() 
	{
		if (shared == null) 
		{
			return 0;
		}
		return shared.experience;
	}
	
	public static Sprite GetPlayerImage() 
	{
		if (shared == null) 
		{
			return null;
		}

		// Any state other than SignedIn shows the shared loading cameo, which is loaded here
		// without being copied.
		if (shared.currentState != State.SignedIn) 
		{
			return (Sprite)Resources.Load("Player/LoadingCameo", typeof(Sprite));
		} else {
			if (shared.type == AccountType.Facebook) 
			{
				return FacebookManager.ProfileSprite;
			} else {
				return shared.image;
			}
		}
		
	}
	
	public static float GetLevelCompletionPercent() 
	{
		if (shared == null) 
		{
			return 0;
		}
		return shared.percentLevelCompletion;
	}
}

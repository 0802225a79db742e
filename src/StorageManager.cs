/*
 * Persists the game's local data in PlayerPrefs and exposes it through static members that forward
 * to one MonoBehaviour instance. It keeps four stores under separate keys: a queue of AppEvents
 * waiting for upload, an app state dictionary holding statistics and sessions, the saved board as
 * compressed base64 JSON, and a local settings dictionary. Awake loads all four, posts
 * INITIALIZED_NOTIFICATION, and then listens for ParseUpdatedNotification. That handler clears the
 * queue, takes sessions from the server and merges statistics through StatisticsAccessLayer. Every
 * static member dereferences sharedManager, so none may be called before Awake has run; IsReady
 * reports that.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System;
using Rummy500;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class StorageManager: MonoBehaviour {
	public const string INITIALIZED_NOTIFICATION = "StorageManagerInitializedNotification";
	
	private const string kGameStateClassName = "GameState";
	private const string kSavedGameKey = "SavedGame";
	private const string kAppSettingsKey = "AppSettings";

	/// <summary>
	/// Set by the first instance to run Awake; a later instance leaves it unchanged and loads
	/// nothing.
	/// </summary>
	private static StorageManager sharedManager = null;
	/// <summary>
	/// Null means no game is saved; _SaveGame also stores null for a finished game.
	/// </summary>
	private RummyBoard localSavedGame;
	/// <summary>
	/// Ready allows a new upload; Uploading blocks further PublishPendingEvents calls until the
	/// ParseUpdatedNotification handler resets it.
	/// </summary>
	private State currentState = State.Ready;
	List<AppEvent> pendingEvents;
	const string LOCAL_APP_STATE_KEY = "localAppState";
	private Dictionary<string, System.Object> appState;
	private Dictionary<string, System.Object> localSettings;

	public static void AddAppEvent (AppEvent appEvent)
	{
		sharedManager._AddAppEvent(appEvent);
	}
	
	public static void RemoveAppEvents (Func<AppEvent,bool> filter)
	{
		sharedManager._RemoveAppEvents(filter);
	}
	
	/// <summary>
	/// Creates the entry on first use and returns the live dictionary, so callers' writes change
	/// appState directly; they reach PlayerPrefs only when StatisticsUpdated runs.
	/// </summary>
	public static Dictionary<string,object> StatisticsObject {
		get {
			if (!sharedManager.appState.ContainsKey("statistics")) {
				sharedManager.appState["statistics"] = new Dictionary<string,object>();
			}
			return (Dictionary<string,object>) sharedManager.appState["statistics"];
		} 
	}
	
	public static Dictionary<string,object> SessionsObject {
		get {
			if (!sharedManager.appState.ContainsKey("sessions")) {
				sharedManager.appState["sessions"] = new Dictionary<string,object>();
			}
			return (Dictionary<string,object>) sharedManager.appState["sessions"];
		} 
	}

	/// <summary>
	/// Returns the live queue, not a copy.
	/// </summary>
	public static List<AppEvent> PendingAppEvents {
		get {
			if (sharedManager.pendingEvents == null) {
				Debug.LogWarning("Have to fix up pending AppEvents");
				sharedManager.pendingEvents = new List<AppEvent>();
			}
			return sharedManager.pendingEvents;
		}
	}
	
	public static void StatisticsUpdated()
	{
		sharedManager.AppStateUpdated();
	}
	
	void Awake ()
	{
		if (!sharedManager) {
			sharedManager = this;
			DontDestroyOnLoad (gameObject);
			currentState = State.Ready;

			// The queue, app state and saved game each fall back to empty or null when nothing
			// valid is stored.
			pendingEvents = LoadPendingEvents();
			appState = LoadLocalAppState();
			localSavedGame = LoadLocalSavedGame();

			localSettings = LoadLocalSettings();
						
			// Posted after loading, so observers can read stored data right away.
			NotificationManager.PostNotification (this, INITIALIZED_NOTIFICATION);

			NotificationManager.AddObserver ("ParseUpdatedNotification", delegate (Notification obj) {
				// parse game update
				currentState = State.Ready;
				// Resets the upload state and empties the queue; AppEventsUpdated then clears the
				// stored copy as well.
				pendingEvents.Clear();
				AppEventsUpdated ();
				
				// apply online session data
				appState["sessions"] = ParseManager.ObjectNamed ("sessions");
				
				// apply online statistic data
				var stats = (Dictionary<string, System.Object>) ParseManager.ObjectNamed ("statistics");
				// Sessions above are replaced outright, whereas statistics are merged value by
				// value.
				StatisticsAccessLayer.StatisticsSynchronized(stats);
				
				AppStateUpdated ();
			});


		}
		
	}

	void OnDisable()
	{
		NotificationManager.RemoveObserver(this);
	}
	
	enum State
	{
		Ready,
		Uploading
	}

	private void _AddAppEvent (AppEvent appEvent)
	{
		pendingEvents.Add(appEvent);
		AppEventsUpdated ();
	}
	
	/// <summary>
	/// Iterates over a copy because removing from the list inside its own foreach would throw. The
	/// stored queue is not rewritten here and changes in PlayerPrefs at the next AppEventsUpdated.
	/// </summary>
	private void _RemoveAppEvents (Func<AppEvent,bool> filter)
	{
		var events = pendingEvents.ToArray ();
		foreach (var evt in events) {
			if (filter(evt)) {
				Debug.Log ("Removing app event: " + evt.type);
				pendingEvents.Remove(evt);
			}
		}
	}

	/// <summary>
	/// Empty or unreadable JSON both yield an empty list, as ObjectFromJson returns null on
	/// failure.
	/// </summary>
	List<AppEvent> LoadPendingEvents ()
	{
		List<AppEvent> events = null;
		var json = PlayerPrefs.GetString("pendingEvents");
		if (json != null && json.Length > 0) {
			events = ObjectFromJson<List<AppEvent>>(json);
		}
		if (events == null) {
			events = new List<AppEvent> ();
		}
		return events;
	}
	
	Dictionary<string,object> LoadLocalSettings()
	{
		Dictionary<string,object> settings = null;
		var json = PlayerPrefs.GetString ("localSettings");
		if (json != null && json.Length > 0) {
			settings = ObjectFromJson<Dictionary<string,object>>(json);
		}
		if (settings == null) {
			// Default settings hold empty sessions and statistics dictionaries.
			settings = new Dictionary<string,object>() { {"sessions", new Dictionary<string,object>()}, {"statistics", new Dictionary<string,object>()}  };
		}
		return settings;
	}

	void LocalSettingsUpdated ()
	{
		if (localSettings.Count == 0) {
			PlayerPrefs.SetString("localSettings", null);
		} else {
			string json = ObjectToJson (localSettings);
			PlayerPrefs.SetString("localSettings", json);
		}
	}

	Dictionary<string,object> LoadLocalAppState ()
	{
		Dictionary<string,object> appState = null;
		var json = PlayerPrefs.GetString(LOCAL_APP_STATE_KEY);
		if (json != null && json.Length > 0) {
			appState = ObjectFromJson<Dictionary<string,object>>(json);
		}
		if (appState == null) {
			appState = new Dictionary<string, object> ();
		}
		return appState;
	}

	/// <summary>
	/// A save that fails to decompress or parse is logged and treated as no save.
	/// </summary>
	RummyBoard LoadLocalSavedGame ()
	{
		try {
			RummyBoard localGame = null;
			var json = PlayerPrefs.GetString ("localSavedGame");
			if (json != null && json.Length > 0) {
				json = UnZip(json);
				localGame = BoardFromJson(json);
			}
			return localGame;
		} catch (Exception exp) {
			Debug.LogException (exp);
			return null;
		}
	}

	/// <summary>
	/// UTF-8 bytes are compressed, then base64-encoded so the result fits a PlayerPrefs string;
	/// UnZip reverses each step in the opposite order.
	/// </summary>
	public static string Zip (string text)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(text);
		bytes = Compression.Compress (bytes);
		return Convert.ToBase64String(bytes);
	}
	
	public static string UnZip (string base64)
	{
		byte[] bytes = Convert.FromBase64String(base64);
		bytes = Compression.Decompress (bytes);
		return Encoding.UTF8.GetString(bytes);
	}

	void LocalSavedGameUpdated ()
	{
		if (localSavedGame != null) {
			// BoardToJson stamps lastSavedDate first, so each write records when it was saved.
			string json = BoardToJson (localSavedGame);
			json = Zip(json);
			PlayerPrefs.SetString ("localSavedGame", json);
		} else {
			PlayerPrefs.SetString ("localSavedGame", null);
		}
	}
	
	void AppEventsUpdated ()
	{
		if (pendingEvents.Count == 0) {
			PlayerPrefs.SetString("pendingEvents", null);
		} else {
			string json = ObjectToJson (pendingEvents);
			PlayerPrefs.SetString("pendingEvents", json);

			// Uploads are batched: publishing starts only once 10 or more events are queued, the
			// player is logged in, and no upload is already running. The server's update sets the
			// state back to Ready.
			if (pendingEvents.Count >= 10 && ParseManager.IsLoggedIn () && currentState == State.Ready) {
				currentState = State.Uploading;
				ParseManager.PublishPendingEvents();
			}
		}
	}
		
	void _SetObjectNamed (string name, System.Object o)
	{
		// Null removes an existing key; null for a missing key falls through and stores a null
		// entry.
		if (o == null && localSettings.ContainsKey(name)) {
			localSettings.Remove(name);
		} else {
			localSettings[name] = o;
		}
		
		LocalSettingsUpdated ();
	}
	
	public static void SaveGame (RummyBoard game)
	{
		sharedManager._SaveGame(game);
	}
	
	public static void ClearSavedGame ()
	{
		sharedManager._ClearSavedGame();
	}
	
	public static RummyBoard SavedGame {
		get {
			return sharedManager._SavedGame;
		}
	}
	
	public RummyBoard _SavedGame {
		get {
			return localSavedGame;
		}
	}
	
	string ObjectToJson (System.Object o)
	{
		// TypeNameHandling.All writes $type fields, so a List<AppEvent> comes back with each
		// element as its own subclass; ObjectFromJson must use the same settings to read them.
		var settings = new JsonSerializerSettings () {
			TypeNameHandling = TypeNameHandling.All, 
			TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple
		};
		
		var json = JsonConvert.SerializeObject(o, Formatting.None, settings);
		return json;
	}
	
	T ObjectFromJson<T> (string json)
	{	
		
		try {
			var settings = new JsonSerializerSettings () { 
				TypeNameHandling = TypeNameHandling.All, 
				TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple 
			};
					
			var obj = JsonConvert.DeserializeObject<T>(json, settings);
	
			return obj;
		}catch (Exception e) {
			Debug.LogException (e);
			return default(T);
		}
	}
	
	/// <summary>
	/// Plain base64 of the JSON with no compression, unlike Zip; null in gives null out.
	/// </summary>
	string ObjectToBase64 (System.Object o)
	{
		if (o == null) {
			return null;
		}
		
		var json = ObjectToJson (o);
		var bytes = Encoding.UTF8.GetBytes(json);
		return Convert.ToBase64String(bytes);
	}

	string BoardToJson (RummyBoard board)
	{
		if (board == null) {
			return null;
		}
		board.lastSavedDate = DateTime.UtcNow;
		return ObjectToJson (board);
	}
	
	T ObjectFromBase64<T> (string base64)
	{
		byte[] bytes = Convert.FromBase64String(base64);		
		var json = Encoding.UTF8.GetString(bytes);
		return ObjectFromJson<T> (json);
	}

	RummyBoard BoardFromJson (string json)
	{
		RummyBoard board = ObjectFromJson<RummyBoard> (json);
		return board;
	}
		
	RummyBoard BoardFromBase64 (string base64)
	{
		RummyBoard board = ObjectFromBase64<RummyBoard> (base64);
		return board;
	}

	/// <summary>
	/// Expects bytes holding base64 text of JSON; decoding or parsing errors give null with a
	/// warning.
	/// </summary>
	RummyBoard BoardFromData (byte[] data)
	{
		RummyBoard board = null;
		if (data != null) {
			try {
				string base64 = Encoding.UTF8.GetString (data);
				board = BoardFromBase64 (base64);
			} catch (Exception e) {
				Debug.LogWarning ("BoardFromData:Failed to deserialize board: " + e.ToString ());
				board = null;
			}
		}
		
		return board;
	}

	Dictionary<string,object> LoadLocalGameState ()
	{
		Dictionary<string,object> gameState = null;
		
		string json = PlayerPrefs.GetString (kGameStateClassName);

		if (json != null && json != string.Empty) {
			// Read without type-name settings, so this JSON carries no $type data; with no stored
			// state, isCloudBackup defaults to false.
			gameState = JsonConvert.DeserializeObject<Dictionary<string,object>> (json);
		}
		
		if (gameState == null) {
			gameState = new Dictionary<string,object> ();
			gameState ["isCloudBackup"] = false;			 
		}
	
		return gameState;
	}
	
	bool UseLocalStorage {
		get {
			// False only on the Windows and OS X web player platforms.
			return Application.platform != RuntimePlatform.WindowsWebPlayer && Application.platform != RuntimePlatform.OSXWebPlayer;
		}
	}

	void _SaveGame (RummyBoard gameBoard)
	{
		// A board in GameOver clears the save instead of storing it, so SavedGame returns null
		// after this call.
		if (gameBoard.Stage == GameStage.GameOver) {
			localSavedGame = null;
		} else {
			localSavedGame = gameBoard;
		}
		
		LocalSavedGameUpdated ();
	}
	
	void _ClearSavedGame ()
	{
		localSavedGame = null;
		this.LocalSavedGameUpdated ();
	}
		
	void AppStateUpdated ()
	{
		var json = ObjectToJson (appState);
		
		// persist it locally
		PlayerPrefs.SetString (LOCAL_APP_STATE_KEY, json);
		// Save writes the prefs to disk now; the other update methods here only set values.
		PlayerPrefs.Save();
	}


	public static bool IsReady ()
	{
		return sharedManager != null;
	}
	
	public static System.Object LocalValue (string settingName)
	{
		return sharedManager._LocalValue (settingName);
	}
	
	public static void SetLocalValue (string settingName, System.Object value)
	{
		sharedManager._SetLocalValue(settingName, value);
	}
	
	/// <summary>
	/// Returns null both for a missing setting and for one stored as null.
	/// </summary>
	System.Object _LocalValue (string settingName)
	{
		if (localSettings.ContainsKey (settingName)) {
			return localSettings[settingName];
		}
		
		return null;
	}
	
	void _SetLocalValue (string settingName, System.Object value)
	{
		// Unlike _SetObjectNamed, a null value is kept as an entry here.
		localSettings[settingName] = value;
		LocalSettingsUpdated ();
	}
}

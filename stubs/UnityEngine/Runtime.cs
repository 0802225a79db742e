// Stand-in for the Unity engine's runtime services: logging, time, input, application, preferences, resources and assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
	}

	public static class Time
	{
		public static float deltaTime { get { return Engine.FrameTime; } }
	}

	public enum KeyCode { None, Escape }

	public static class Input
	{
		public static bool GetKeyDown(KeyCode key) { return Engine.keysDown.Contains(key); }
	}

	public enum RuntimePlatform { LinuxPlayer, WindowsWebPlayer, OSXWebPlayer }

	public static class Application
	{
		public static string loadedLevelName { get; internal set; }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isWebPlayer { get { return false; } }
		public static int targetFrameRate { get; set; }

		public static void LoadLevel(string name) { Engine.LoadScene(name); }

		public static void ExternalCall(string functionName, params object[] args) { }
	}

	public enum DeviceType { Unknown, Handheld, Console, Desktop }

	public static class SystemInfo
	{
		public static string deviceModel { get { return RuntimeInformation.OSDescription + " " + RuntimeInformation.OSArchitecture; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static DeviceType deviceType { get { return DeviceType.Desktop; } }
		public static int maxTextureSize { get { return 16384; } }
	}

	/// <summary>
	/// Kept in a JSON file, PLAYERPREFS_PATH or playerprefs.json in the working folder; written on
	/// Save and when the host quits.
	/// </summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;

		static string Path {
			get { return Environment.GetEnvironmentVariable("PLAYERPREFS_PATH") ?? "playerprefs.json"; }
		}

		static Dictionary<string, object> Values {
			get {
				if (values == null) {
					values = File.Exists(Path)
						? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(Path))
						: new Dictionary<string, object>();
				}
				return values;
			}
		}

		internal static void Reload() { values = null; }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static int GetInt(string key) { return HasKey(key) ? Convert.ToInt32(Values[key]) : 0; }
		public static string GetString(string key) { return HasKey(key) ? Convert.ToString(Values[key]) : ""; }
		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; }

		public static void Save()
		{
			File.WriteAllText(Path, JsonConvert.SerializeObject(Values, Formatting.Indented));
		}
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public class Texture2D : Object
	{
		public int width { get; private set; }
		public int height { get; private set; }

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public byte[] EncodeToJPG() { return new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }; }
	}

	/// <summary>
	/// No pixels: a sprite is known by its name.
	/// </summary>
	public class Sprite : Object
	{
		public Sprite(string name) { this.name = name; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite(texture.name);
		}
	}

	public class AudioClip : Object { }

	/// <summary>
	/// A sound device stand-in: it logs the clip played.
	/// </summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;

		public void Play() { Debug.Log("Sound: " + (clip == null ? "none" : clip.name)); }
	}

	/// <summary>
	/// Files under the Resources folder next to the program: .json/.txt as TextAsset, .png as a
	/// blank Sprite, .wav as an AudioClip.
	/// </summary>
	public static class Resources
	{
		public static string Folder = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string file = System.IO.Path.Combine(Folder, path);
			string name = System.IO.Path.GetFileName(path);
			Object result = null;
			if (File.Exists(file + ".json") || File.Exists(file + ".txt")) {
				result = new TextAsset { name = name, text = File.ReadAllText(File.Exists(file + ".json") ? file + ".json" : file + ".txt") };
			} else if (File.Exists(file + ".png")) {
				result = new Sprite(name);
			} else if (File.Exists(file + ".wav")) {
				result = new AudioClip { name = name };
			}
			return systemTypeInstance.IsInstanceOfType(result) ? result : null;
		}
	}

	/// <summary>
	/// No network: the texture is a blank one, ready the next frame.
	/// </summary>
	public class WWW
	{
		public WWW(string url) { }

		public Texture2D texture { get { return new Texture2D(128, 128) { name = "Picture" }; } }
	}

	public class Camera : Behaviour { }

	public class Collider2D : Behaviour { }

	public class BoxCollider2D : Collider2D { }

	/// <summary>
	/// Keeps its bools. The host gives it the animation events the real clips carry: "when bool B
	/// turns true, after S seconds send message M to the object's scripts" and "S seconds after
	/// start, send M". A message once sent drops the other pending events for it, as the state
	/// machine reaches that state once. The host waits for a bool's events, not for a clip that
	/// plays by itself, so the player sees what such a clip shows until it ends.
	/// </summary>
	public class Animator : Behaviour
	{
		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		[SerializeField] List<AnimationEvent> events = new List<AnimationEvent>();
		readonly List<KeyValuePair<float, string>> scheduled = new List<KeyValuePair<float, string>>();

		[Serializable]
		public class AnimationEvent
		{
			public string boolName;
			public float delay;
			public string message;
		}

		public void AddEvent(string boolName, float delay, string message)
		{
			events.Add(new AnimationEvent { boolName = boolName, delay = delay, message = message });
		}

		public bool GetBool(string name)
		{
			bool value;
			return bools.TryGetValue(name, out value) && value;
		}

		public void SetBool(string name, bool value)
		{
			bool old = GetBool(name);
			bools[name] = value;
			if (value && !old) {
				Schedule(name);
			}
		}

		void Schedule(string boolName)
		{
			foreach (var e in events.Where(e => e.boolName == boolName)) {
				scheduled.Add(new KeyValuePair<float, string>(Engine.Now + e.delay, e.message));
			}
			if (boolName != null && scheduled.Count > 0 && !Engine.busy.Contains(this)) {
				Engine.busy.Add(this);
			}
		}

		void Start()
		{
			Schedule(null);
		}

		void Update()
		{
			foreach (var e in scheduled.ToArray()) {
				if (Engine.Now >= e.Key - 0.0001f && scheduled.Contains(e)) {
					scheduled.RemoveAll(s => s.Value == e.Value);
					gameObject.SendMessage(e.Value);
				}
			}
			if (scheduled.Count == 0) {
				Engine.busy.Remove(this);
			}
		}

		void OnDisable()
		{
			scheduled.Clear();
			Engine.busy.Remove(this);
		}
	}
}

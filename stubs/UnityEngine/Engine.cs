// Stand-in for the Unity engine's player loop: object lifetimes, messages, coroutines, the virtual clock and scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.UI;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done, endOfFrame;
		internal float resumeAt;
		internal int resumeFrame;
		internal Coroutine waitingOn;
	}

	/// <summary>
	/// What the host drives: frames on a virtual clock of 1/60 s, the scene builders, the objects
	/// alive and whether anything is still pending.
	/// </summary>
	public static class Engine
	{
		public const float FrameTime = 1f / 60f;

		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Object> toDestroy = new List<Object>();
		static readonly HashSet<Graphic> dirtyGraphics = new HashSet<Graphic>();
		static readonly Dictionary<Tuple<Type, string>, MethodInfo> methods = new Dictionary<Tuple<Type, string>, MethodInfo>();
		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		internal static readonly List<Behaviour> busy = new List<Behaviour>();
		static string sceneToLoad;

		/// <summary>
		/// The scene builders, by scene name; Application.LoadLevel runs them.
		/// </summary>
		public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();

		public static int FrameCount { get; private set; }

		public static float Now { get; private set; }

		public static IEnumerable<GameObject> Objects { get { return objects.Where(go => !go.destroyed); } }

		/// <summary>
		/// A coroutine, a busy component (a tween, an animator's timed event), a script to start,
		/// an object to destroy or a scene to load.
		/// </summary>
		public static bool Pending {
			get {
				return coroutines.Count > 0 || busy.Any(b => b.isActiveAndEnabled) || toDestroy.Count > 0 || sceneToLoad != null
					|| Objects.Any(go => go.activeInHierarchy && go.components.OfType<Behaviour>().Any(b => !b.started && b.enabled));
			}
		}

		/// <summary>
		/// Destroys every object at once and starts a new clock, as a new run of the program.
		/// </summary>
		public static void Reset()
		{
			foreach (var go in objects.ToArray()) {
				if (go.transform.parent == null) {
					DestroyNow(go);
				}
			}
			objects.Clear();
			coroutines.Clear();
			toDestroy.Clear();
			dirtyGraphics.Clear();
			busy.Clear();
			keysDown.Clear();
			sceneToLoad = null;
			Application.loadedLevelName = null;
			Now = 0;
			FrameCount = 0;
			PlayerPrefs.Reload();
		}

		public static void PressKey(KeyCode key)
		{
			keysDown.Add(key);
		}

		/// <summary>
		/// Runs frames until nothing is pending or maxSeconds of virtual time have passed.
		/// </summary>
		public static void RunUntilIdle(float maxSeconds)
		{
			float end = Now + maxSeconds;
			do {
				Frame();
			} while (Pending && Now < end);
		}

		public static void RunFor(float seconds)
		{
			float end = Now + seconds;
			while (Now < end) {
				Frame();
			}
		}

		public static void Frame()
		{
			FrameCount++;
			var behaviours = Objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<Behaviour>()).ToArray();
			foreach (var b in behaviours) {
				if (!b.started && b.awoken && b.isActiveAndEnabled) {
					b.started = true;
					Send(b, "Start");
				}
			}
			// Only Start and Update are sent each frame; Unity also sends messages such as
			// FixedUpdate and LateUpdate.
			foreach (var b in behaviours) {
				if (b.started && b.isActiveAndEnabled) {
					Send(b, "Update");
				}
			}
			keysDown.Clear();
			foreach (var c in coroutines.ToArray()) {
				if (!c.endOfFrame && Ready(c)) {
					Resume(c);
				}
			}
			foreach (var g in dirtyGraphics.ToArray()) {
				dirtyGraphics.Remove(g);
				if (!g.destroyed) {
					g.Rebuild();
				}
			}
			foreach (var c in coroutines.ToArray()) {
				if (c.endOfFrame && c.resumeFrame <= FrameCount) {
					Resume(c);
				}
			}
			foreach (var obj in toDestroy.ToArray()) {
				toDestroy.Remove(obj);
				DestroyNow(obj);
			}
			if (sceneToLoad != null) {
				string scene = sceneToLoad;
				sceneToLoad = null;
				foreach (var go in objects.ToArray()) {
					if (go.transform.parent == null && !go.persistent) {
						DestroyNow(go);
					}
				}
				Application.loadedLevelName = scene;
				// The scene is built by calling its registered builder, not loaded from scene
				// files as in Unity.
				Scenes[scene]();
			}
			// Time moves a fixed 1/60 s per frame however long the frame took, unlike Unity's
			// clock, which follows real time.
			Now += FrameTime;
		}

		internal static void LoadScene(string name)
		{
			if (!Scenes.ContainsKey(name)) {
				Debug.LogError("No scene named " + name);
				return;
			}
			sceneToLoad = name;
		}

		internal static void MarkDirty(Graphic g)
		{
			dirtyGraphics.Add(g);
		}

		internal static void MarkForDestroy(Object obj)
		{
			if (!ReferenceEquals(obj, null) && !toDestroy.Contains(obj)) {
				toDestroy.Add(obj);
			}
		}

		static void DestroyNow(Object obj)
		{
			if (obj.destroyed) {
				return;
			}
			GameObject go = obj as GameObject;
			Component component = obj as Component;
			if (go != null) {
				foreach (var child in go.transform.children.ToArray()) {
					DestroyNow(child.gameObject);
				}
				foreach (var c in go.components.Skip(1).ToArray()) {
					DestroyNow(c);
				}
				if (go.transform.parent != null) {
					go.transform.parent.children.Remove(go.transform);
				}
				objects.Remove(go);
				go.transform.destroyed = true;
			} else if (component != null) {
				Behaviour b = component as Behaviour;
				if (b != null && b.awoken) {
					if (b.isActiveAndEnabled) {
						Send(b, "OnDisable");
					}
					Send(b, "OnDestroy");
				}
				StopCoroutines(component);
				busy.Remove(b);
				component.gameObject.components.Remove(component);
			}
			obj.destroyed = true;
		}

		internal static void Awaken(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b != null && !b.awoken) {
				b.awoken = true;
				Send(b, "Awake");
				if (b.isActiveAndEnabled) {
					Send(b, "OnEnable");
				}
			}
		}

		internal static void Disabled(Behaviour b)
		{
			if (b.awoken && b.enabled) {
				Send(b, "OnDisable");
			}
		}

		/// <summary>
		/// Calls a script's message method, private or inherited, logging what it throws as the
		/// engine does.
		/// </summary>
		internal static void Send(Behaviour b, string message)
		{
			var key = Tuple.Create(b.GetType(), message);
			MethodInfo method;
			if (!methods.TryGetValue(key, out method)) {
				for (Type t = b.GetType(); method == null && t != typeof(Behaviour); t = t.BaseType) {
					method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				}
				methods[key] = method;
			}
			if (method == null) {
				return;
			}
			try {
				object result = method.Invoke(b, null);
				if (result is IEnumerator && b is MonoBehaviour) {
					StartCoroutine((MonoBehaviour)b, (IEnumerator)result);
				}
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(c);
			Resume(c);
			return c;
		}

		internal static void StopCoroutines(Component owner)
		{
			foreach (var c in coroutines.Where(c => c.owner == (object)owner).ToArray()) {
				c.done = true;
				coroutines.Remove(c);
			}
		}

		static bool Ready(Coroutine c)
		{
			if (c.waitingOn != null) {
				return c.waitingOn.done;
			}
			return FrameCount > c.resumeFrame && Now >= c.resumeAt - 0.0001f;
		}

		static void Resume(Coroutine c)
		{
			c.waitingOn = null;
			c.endOfFrame = false;
			c.resumeAt = 0;
			c.resumeFrame = FrameCount;
			bool more;
			try {
				more = c.routine.MoveNext();
			} catch (Exception e) {
				Debug.LogException(e);
				more = false;
			}
			if (!more || c.done) {
				c.done = true;
				coroutines.Remove(c);
				return;
			}
			object current = c.routine.Current;
			if (current is WaitForSeconds) {
				c.resumeAt = Now + ((WaitForSeconds)current).seconds;
			} else if (current is WaitForEndOfFrame) {
				c.endOfFrame = true;
				c.resumeFrame = FrameCount;
			} else if (current is Coroutine) {
				c.waitingOn = (Coroutine)current;
			} else if (current is IEnumerator) {
				c.waitingOn = StartCoroutine(c.owner, (IEnumerator)current);
			}
		}
	}
}

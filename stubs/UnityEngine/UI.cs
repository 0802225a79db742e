// Stand-in for the Unity engine's UI: graphics rebuilt at the end of a frame, images, texts, buttons and scroll views.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	/// <summary>
	/// A listener whose target is an engine object is kept as the editor keeps one (that object
	/// and a method name), so an instantiated copy calls the copied object.
	/// </summary>
	[Serializable]
	public class UnityEvent
	{
		[Serializable]
		public class PersistentCall
		{
			public Object target;
			public string methodName;
		}

		[SerializeField] List<PersistentCall> calls = new List<PersistentCall>();
		readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			// A delegate on an engine object is stored as a persistent call and so is copied by
			// Instantiate, whereas Unity's AddListener adds only runtime listeners, which copies
			// do not inherit.
			if (call.Target is Object) {
				calls.Add(new PersistentCall { target = (Object)call.Target, methodName = call.Method.Name });
			} else {
				listeners.Add(call);
			}
		}

		public void Invoke()
		{
			foreach (var c in calls.ToArray()) {
				c.target.GetType().GetMethod(c.methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(c.target, null);
			}
			foreach (var l in listeners.ToArray()) {
				l();
			}
		}
	}
}

namespace UnityEngine.UI
{
	public struct UIVertex
	{
		public Vector3 position;
		public Color color;

		public static UIVertex simpleVert { get { return new UIVertex { color = Color.white }; } }
	}

	public class Graphic : Behaviour
	{
		[SerializeField] Color m_Color = Color.white;

		public Color color {
			get { return m_Color; }
			set { m_Color = value; }
		}

		public RectTransform rectTransform { get { return (RectTransform)transform; } }

		public void SetVerticesDirty() { Engine.MarkDirty(this); }
		public void SetAllDirty() { Engine.MarkDirty(this); }

		void OnEnable() { SetAllDirty(); }

		internal void Rebuild()
		{
			// Rebuilding fills an empty vertex list that nothing reads, so no mesh is made, unlike
			// Unity, which draws the filled vertices.
			OnFillVBO(new List<UIVertex>());
		}

		protected virtual void OnFillVBO(List<UIVertex> vbo) { }
	}

	public class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public Sprite sprite;
	}

	public class Text : MaskableGraphic
	{
		public string text;
	}

	public class Selectable : Behaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class ScrollRect : Behaviour
	{
		public Vector2 velocity;
		public Vector2 normalizedPosition;

		public float horizontalNormalizedPosition {
			get { return normalizedPosition.x; }
			set { normalizedPosition.x = value; }
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class BaseEventData { }

	public class PointerEventData : BaseEventData
	{
		public Vector2 position;
		public Camera pressEventCamera;
		public int pointerId;
	}

	public interface IPointerEnterHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}
}

namespace UnityEngine
{
	public static class RectTransformUtility
	{
		/// <summary>
		/// No camera or canvas scaling: the screen point less the rect's world position.
		/// </summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = screenPoint - (Vector2)rect.position;
			return true;
		}
	}
}

namespace UnityEngine.Cloud.Analytics
{
	public enum AnalyticsResult { Ok }

	/// <summary>
	/// Logs what it is given.
	/// </summary>
	public static class UnityAnalytics
	{
		public static AnalyticsResult StartSDK(string appId)
		{
			Debug.Log("Analytics started: " + appId);
			return AnalyticsResult.Ok;
		}

		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			var values = new List<string>();
			foreach (var pair in eventData) {
				values.Add(pair.Key + "=" + pair.Value);
			}
			Debug.Log("Analytics event: " + customEventName + " " + string.Join(", ", values));
			return AnalyticsResult.Ok;
		}
	}
}

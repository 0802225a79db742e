// Stand-in for the Unity engine's objects: Object with its null rules, GameObject, components and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class HeaderAttribute : Attribute
	{
		/// <summary>
		/// The header text is dropped here, unlike Unity's HeaderAttribute, which keeps it in its
		/// header field for the Inspector.
		/// </summary>
		public HeaderAttribute(string header) { }
	}

	public class Object
	{
		internal bool destroyed;

		public string name { get; set; }

		static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		/// <summary>
		/// A destroyed object equals null and is false, as in the engine.
		/// </summary>
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && IsNull(this); }

		public override int GetHashCode() { return base.GetHashCode(); }

		/// <summary>
		/// This gives the bare name, while Unity adds the type in parentheses after it.
		/// </summary>
		public override string ToString() { return name; }

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static Object Instantiate(Object original)
		{
			GameObject go = original as GameObject;
			Component c = original as Component;
			if (go == null && c == null) {
				Object copy = (Object)original.MemberwiseClone();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			GameObject root = (go ?? c.gameObject).CloneHierarchy(map);
			root.name = (go ?? c.gameObject).name + "(Clone)";
			foreach (var pair in map) {
				Component from = pair.Key as Component;
				if (from != null && !(from is Transform)) {
					Copier.CopyFields(from, pair.Value, map);
				}
			}
			root.Activated();
			return map[original];
		}

		public static void Destroy(Object obj)
		{
			Engine.MarkForDestroy(obj);
		}

		public static void DestroyObject(Object obj)
		{
			Engine.MarkForDestroy(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			// This marks the root of the hierarchy persistent even when given a child, whereas
			// Unity applies DontDestroyOnLoad only to root objects and warns for others.
			GameObject go = target as GameObject ?? ((Component)target).gameObject;
			go.transform.root.gameObject.persistent = true;
		}
	}

	/// <summary>
	/// Copies what the engine serializes: public and [SerializeField] fields, lists and arrays
	/// copied, references into the copied hierarchy pointed at the copies.
	/// </summary>
	static class Copier
	{
		static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

		static FieldInfo[] Serialized(Type type)
		{
			FieldInfo[] result;
			if (!fields.TryGetValue(type, out result)) {
				var list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType) {
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						// There is no check for [NonSerialized], so such a public field is still
						// copied, unlike Unity, which skips it.
						if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly
							&& !typeof(Delegate).IsAssignableFrom(f.FieldType)) {
							list.Add(f);
						}
					}
				}
				fields[type] = result = list.ToArray();
			}
			return result;
		}

		public static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			foreach (var f in Serialized(from.GetType())) {
				object value;
				if (TryCopy(f.GetValue(from), map, out value)) {
					f.SetValue(to, value);
				}
			}
		}

		static bool TryCopy(object value, Dictionary<Object, Object> map, out object copy)
		{
			copy = value;
			// A null field of a [Serializable] class stays null in the copy, whereas Unity's
			// serializer would give the copy a new instance.
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) {
				return true;
			}
			Object obj = value as Object;
			if (obj != null) {
				Object mapped;
				if (map.TryGetValue(obj, out mapped)) {
					copy = mapped;
				}
				return true;
			}
			Type type = value.GetType();
			if (type.IsArray) {
				Array source = (Array)value;
				Array array = Array.CreateInstance(type.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++) {
					object item;
					TryCopy(source.GetValue(i), map, out item);
					array.SetValue(item, i);
				}
				copy = array;
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				IList list = (IList)Activator.CreateInstance(type);
				foreach (var element in (IList)value) {
					object item;
					TryCopy(element, map, out item);
					list.Add(item);
				}
				copy = list;
				return true;
			}
			if (type.IsValueType) {
				return true;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false)) {
				copy = Activator.CreateInstance(type, true);
				CopyFields(value, copy, map);
				return true;
			}
			return false;
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool persistent;
		bool activeSelfValue = true;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			bool rect = components.Contains(typeof(RectTransform));
			Attach(rect ? new RectTransform() : new Transform());
			Engine.objects.Add(this);
			foreach (Type t in components) {
				if (t != typeof(RectTransform) && t != typeof(Transform)) {
					AddComponent(t);
				}
			}
		}

		public Transform transform { get { return (Transform)components[0]; } }

		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return activeSelfValue; } }

		public bool activeInHierarchy {
			get { return activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		void Attach(Component c)
		{
			c.gameObject = this;
			c.name = name;
			components.Add(c);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			if (activeInHierarchy) {
				Engine.Awaken(c);
			}
			return c;
		}

		public void SetActive(bool value)
		{
			if (value == activeSelfValue) {
				return;
			}
			bool wasActive = activeInHierarchy;
			activeSelfValue = value;
			if (!wasActive && activeInHierarchy) {
				Activated();
			} else if (wasActive && !activeInHierarchy) {
				foreach (var go in Hierarchy(false)) {
					foreach (var b in go.components.OfType<Behaviour>()) {
						Engine.Disabled(b);
						Engine.StopCoroutines(b);
					}
				}
			}
		}

		/// <summary>
		/// Awake for what had never been awake, OnEnable for the enabled behaviours.
		/// </summary>
		internal void Activated()
		{
			if (!activeInHierarchy) {
				return;
			}
			foreach (var go in Hierarchy(false)) {
				foreach (var c in go.components.ToArray()) {
					Engine.Awaken(c);
				}
			}
		}

		/// <summary>
		/// This object and its children, depth first; only the active ones unless asked.
		/// </summary>
		internal IEnumerable<GameObject> Hierarchy(bool includeInactive)
		{
			if (!includeInactive && !activeSelfValue) {
				yield break;
			}
			yield return this;
			foreach (var child in transform.children.ToArray()) {
				foreach (var go in child.gameObject.Hierarchy(includeInactive)) {
					yield return go;
				}
			}
		}

		internal GameObject CloneHierarchy(Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(name, transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
			copy.activeSelfValue = activeSelfValue;
			map[this] = copy;
			map[transform] = copy.transform;
			transform.CopyTo(copy.transform);
			foreach (var c in components.Skip(1)) {
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.Attach(cc);
				map[c] = cc;
			}
			foreach (var child in transform.children) {
				GameObject childCopy = child.gameObject.CloneHierarchy(map);
				childCopy.transform.SetParent(copy.transform, false);
			}
			return copy;
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}

		public T[] GetComponents<T>()
		{
			return components.OfType<T>().ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentsInChildren<T>().FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return Hierarchy(includeInactive).SelectMany(go => go.components.OfType<T>()).ToArray();
		}

		public void SendMessage(string methodName)
		{
			foreach (var b in components.OfType<Behaviour>().ToArray()) {
				Engine.Send(b, methodName);
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform { get { return gameObject.transform; } }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;
		internal bool awoken, started;

		public bool enabled {
			get { return m_Enabled; }
			set {
				if (value != m_Enabled) {
					m_Enabled = value;
					if (awoken && gameObject.activeInHierarchy) {
						if (value) {
							Engine.Send(this, "OnEnable");
						} else {
							Engine.Send(this, "OnDisable");
						}
					}
				}
			}
		}

		/// <summary>
		/// This is internal here, while Unity's Behaviour exposes isActiveAndEnabled publicly.
		/// </summary>
		internal bool isActiveAndEnabled { get { return m_Enabled && gameObject.activeInHierarchy && !destroyed; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine);
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform parentValue;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent { get { return parentValue; } }

		public Transform root { get { return parentValue == null ? this : parentValue.root; } }

		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

		public Vector3 lossyScale {
			get { return parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale); }
		}

		public Vector3 position {
			get {
				if (parentValue == null) {
					return localPosition;
				}
				return parentValue.position + parentValue.rotation * Vector3.Scale(parentValue.lossyScale, localPosition);
			}
			set { localPosition = ToLocal(parentValue, value); }
		}

		public Quaternion rotation {
			get { return parentValue == null ? localRotation : parentValue.rotation * localRotation; }
			set { localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
		}

		static Vector3 ToLocal(Transform parent, Vector3 world)
		{
			if (parent == null) {
				return world;
			}
			Vector3 v = Quaternion.Inverse(parent.rotation) * (world - parent.position);
			Vector3 s = parent.lossyScale;
			return new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 world = position;
			Quaternion worldRotation = rotation;
			bool wasActive = gameObject.activeInHierarchy;
			if (parentValue != null) {
				parentValue.children.Remove(this);
			}
			parentValue = p;
			if (p != null) {
				p.children.Add(this);
			}
			// Only position and rotation are kept, whereas Unity with worldPositionStays also
			// adjusts localScale to keep the world scale.
			if (worldPositionStays) {
				position = world;
				rotation = worldRotation;
			}
			if (!wasActive) {
				gameObject.Activated();
			}
		}

		public void SetAsFirstSibling()
		{
			if (parentValue != null) {
				parentValue.children.Remove(this);
				parentValue.children.Insert(0, this);
			}
		}

		public void SetAsLastSibling()
		{
			if (parentValue != null) {
				parentValue.children.Remove(this);
				parentValue.children.Add(this);
			}
		}

		internal virtual void CopyTo(Transform t)
		{
			t.localPosition = localPosition;
			t.localRotation = localRotation;
			t.localScale = localScale;
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta = new Vector2(100, 100);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);

		public Rect rect {
			// Anchors are not modelled, so the rect is sizeDelta placed around the pivot, which in
			// Unity holds only when the anchors coincide. Example: a size of 100 by 100 with pivot
			// 0.5, 0.5 gives a rect starting at -50, -50.
			get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
		}

		internal override void CopyTo(Transform t)
		{
			base.CopyTo(t);
			((RectTransform)t).sizeDelta = sizeDelta;
			((RectTransform)t).pivot = pivot;
		}
	}
}

// Stand-in for the iTween animation add-on: tweens that move, rotate and scale objects over the engine's clock.
using System.Collections;
using UnityEngine;

/// <summary>
/// One tween, a component of the object it moves; a new tween of the same kind replaces the
/// running one, and it removes itself once done. Motion is linear.
/// </summary>
public class iTween : MonoBehaviour
{
	enum Kind { Move, Rotate, Scale }

	Kind kind;
	bool isLocal;
	float duration, elapsed;
	Vector3 from, to;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable();
		for (int i = 0; i < args.Length - 1; i += 2) {
			table[((string)args[i]).ToLower()] = args[i + 1];
		}
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		bool local = args.ContainsKey("islocal") && (bool)args["islocal"];
		// Only position, islocal and time are read, and the easing, delay and callback keys that
		// iTween accepts are ignored.
		Launch(target, Kind.Move, local, (Vector3)args["position"], args);
	}

	public static void RotateTo(GameObject target, Vector3 rotation, float time)
	{
		Launch(target, Kind.Rotate, false, rotation, Hash("time", time));
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Vector3 scale = target.transform.localScale;
		if (args.ContainsKey("x")) {
			// Only x is read, whereas iTween also takes scale, y and z.
			scale.x = (float)args["x"];
		}
		Launch(target, Kind.Scale, true, scale, args);
	}

	public static void Stop(GameObject target)
	{
		foreach (var tween in target.GetComponents<iTween>()) {
			tween.Finish(false);
		}
	}

	static void Launch(GameObject target, Kind kind, bool isLocal, Vector3 to, Hashtable args)
	{
		foreach (var running in target.GetComponents<iTween>()) {
			if (running.kind == kind) {
				running.Finish(false);
			}
		}
		iTween tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.isLocal = isLocal;
		tween.to = to;
		tween.duration = args.ContainsKey("time") ? System.Convert.ToSingle(args["time"]) : 1f;
		tween.from = tween.Value;
		Engine.busy.Add(tween);
	}

	Vector3 Value {
		get {
			if (kind == Kind.Move) {
				return isLocal ? transform.localPosition : transform.position;
			}
			return kind == Kind.Rotate ? transform.rotation.eulerAngles : transform.localScale;
		}
		set {
			if (kind == Kind.Move && isLocal) {
				transform.localPosition = value;
			} else if (kind == Kind.Move) {
				transform.position = value;
			} else if (kind == Kind.Rotate) {
				transform.rotation = Quaternion.Euler(value);
			} else {
				transform.localScale = value;
			}
		}
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		if (elapsed >= duration) {
			Finish(true);
		} else {
			Value = Vector3.Lerp(from, to, elapsed / duration);
		}
	}

	void Finish(bool arrive)
	{
		if (arrive) {
			Value = to;
		}
		Engine.busy.Remove(this);
		enabled = false;
		Destroy(this);
	}
}

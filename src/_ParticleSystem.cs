using UnityEngine;

/// <summary>
/// Shared by the _Particle children: the size of the view they scatter in and the point where
/// bursts start.
/// </summary>
public class _ParticleSystem : MonoBehaviour {
	public static _ParticleSystem instance;

	public Vector2 _View;											// Size of the view
	public Vector2 _Origin;											// Where bursts start

	void Awake () {
		instance = this;
	}

	/// <summary>
	/// Moves the origin to a random point of the view, which is centred on zero.
	/// </summary>
	public void GetNewOrigin () {
		_Origin = new Vector2 (
			Random.Range (-(_View.x / 2), _View.x / 2),
			Random.Range (-(_View.y / 2), _View.y / 2)
		);
	}
}

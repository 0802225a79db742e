using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives one UI Image particle: it waits, appears, moves, spins, flickers, then fades or expires,
/// and is destroyed in burst mode or reset otherwise.
/// </summary>
public class _Particle : MonoBehaviour {
	public Sprite _sprite;											// Sprite of particle
	public bool _burst;												// Burst or continues
	public int _scatter_reset;										// Delay before activation cycle
	public float _fade;												// Decay rate
	public float _speed;											// Direction movement speed
	public float _throttle;											// Direction speed movement
	public int _life;												// Holding time - temporary method
	public Vector2 _gravity;										// Downward movement vector - temporary method cast into class variables
	public float _sizer;											// Particle scaler
	public Vector2 _aofx;											// Particle scatter XY movement
	public bool _use_full_view;										// Full camera view particle scatter 	( cancel _aofx )
	public int _flicker_counter_reset;								// Toggle flutter - zero will disable update
	public Vector3 _rotate;											// Spin rotation
	public int _start_randomizer;									// Random delay range on start
	public int _poppop_counter_reset;								// Count total lives
	public bool _colour_mixer;										// Will check reset values and Random.Randge() both inclusive
	public bool _lock_red;											// Locks retaining provided values then skips Random.Range()
	public bool _lock_green;
	public bool _lock_blue;
	public bool _no_red;											// Kills the colour
	public bool _no_green;
	public bool _no_blue;
	public Vector2 _texture_size;

	private Image _image;											// Parent Sport Image
	private Color _colour;											// Visible alpha method to retain texture overlay
	private Color _colour_reset;
	private Color _alpha;											// Invisible method retains texture overlay
	private bool _flicker;											// Toggle alpha
	private int _flicker_counter;									// The actual counter
	private bool _rotate_flip;
	private int _scatter;											// The actual counter
	private float _speed_reset;										// Speed cloned to a local variable
	private int _lifetime_reset;
	private Vector2 _direction;
	private Vector2 _gravity_reset;
	private int _ticktock;
	private int _poppop_counter;
	private bool _poppop;

	public _Particle() {
	}

	// Use this for initialization
	void Start () {
		_poppop_counter = _poppop_counter_reset;

		_image = this.transform.GetComponent<Image> ();
		_colour_reset = _image.color;
		// Zeroed channels stay zero, because the colour mixer skips any channel whose _no_ flag is
		// set.
		if (_no_red) {
			_colour_reset.r = 0;
		}
		if (_no_green) {
			_colour_reset.g = 0;
		}
		if (_no_blue) {
			_colour_reset.b = 0;
		}

		// Fixed once here, so every later reset spawns at the shared _Origin instead of being
		// scattered.
		if (_poppop_counter > 0) {
			_poppop = true; 													// Same effect as _burst providing multiple bursts from the single point
		}

		_speed_reset = _speed;
		_lifetime_reset = _life;
		_gravity_reset = _gravity;

		if (_burst) {
			_ticktock = 0; 														// Burst need no start delays
		} else {
			// The integer Random.Range excludes its maximum, so 5 gives a delay of 0 to 4 frames,
			// and 0 gives none.
			_ticktock = Random.Range (0, _start_randomizer);					// Delay the continual release of the particle
		}

		ResetParticle();
	}

	void ResetParticle() {
		// Random.Range(0, 2) returns 0 or 1, which gives an even chance.
		if (Random.Range (0, 2) == 1) { 										// Random initial flicker state
			_flicker = !_flicker;
		}

		if (_colour_mixer) {
			if (!_lock_red && !_no_red) {
				_colour_reset.r = Random.Range (0f, 1f);
			}
			if (!_lock_green && !_no_green) {
				_colour_reset.g = Random.Range (0f, 1f);
			}
			if (!_lock_blue && !_no_blue) {
				_colour_reset.b = Random.Range (0f, 1f);
			}
		}

		_colour = _colour_reset;
		_colour.a = 0; 															// Manually muffle visual alpha

		// Integer range with the maximum excluded, so a reset of 10 gives 5 to 9. A reset of 0
		// gives 0.
		_flicker_counter = Random.Range (_flicker_counter_reset / 2, _flicker_counter_reset); 	// Set startup toggles

		_scatter = Random.Range (_scatter_reset / 2, _scatter_reset);

		// The float range includes both ends, so 4 gives a speed between 2 and 4.
		_speed = Random.Range (_speed_reset / 2, _speed_reset);					// Give a speed range instead of the exact-matching particles

		_life = _lifetime_reset;												// Reset Lifetime

		_direction = new Vector2 (
			Random.Range (-1f , 1f ),											// Direction of these Particles which are relative currently to the initiator
			Random.Range (-1f , 1f )
		);

		_gravity = _gravity_reset;

		// Spin direction reverses on every reset.
		_rotate = -_rotate;

		// Uniform scale between _sizer and 1. Z is kept at 1.
		float r = Random.Range (_sizer, 1f);
		transform.localScale = new Vector3 (r, r, 1f );

		if (!_poppop) {
			// Method 1
			if (_use_full_view) {
				transform.localPosition = new Vector2 (
					Random.Range (-(_ParticleSystem.instance._View.x / 2), _ParticleSystem.instance._View.x / 2), 				// X &Y Application Camera View
					Random.Range (-(_ParticleSystem.instance._View.y / 2), _ParticleSystem.instance._View.y / 2)
				);
			} else { 			// Method 2
				transform.localPosition = new Vector2 (														// X &Y by _ParticleEffect relative to movement	
					transform.parent.localPosition.x + Random.Range (-_aofx.x, _aofx.x), 					// X Area of ( _aofx ) Field Particle effect - parent transform
					transform.parent.localPosition.y + Random.Range (-_aofx.y, _aofx.y)						// Y
				);
			}
		} else {
			transform.localPosition = _ParticleSystem.instance._Origin;
		}
	} 

	// Update is called once per frame
	void Update () {

		bool recover = false;

		// Every particle counts down on its own, and each one asks the system for a new origin
		// when its count runs out.
		if (_poppop_counter > 0) {
			_poppop_counter--;
		} else {
			_poppop_counter = _poppop_counter_reset;
			_ParticleSystem.instance.GetNewOrigin ();
		}

		if (_ticktock > 0) {
			_ticktock--;
		} else {
			// Throttle is applied only while the result stays positive, so a negative throttle
			// slows the particle but never reverses it.
			if (_speed + _throttle > 0) {
				_speed += _throttle;
			}
			// Movement is per frame, not scaled by Time.deltaTime. Rotation below is per second.
			Vector2 position = new Vector2 ( transform.position.x + _direction.x * _speed, transform.position.y + _direction.y * _speed );

			// Gravity accumulates. With a reset of (0, -0.1), frame n adds -0.1·n, so the fall
			// speeds up until the next reset.
			_gravity = new Vector2 (
				_gravity.x = _gravity.x + _gravity_reset.x, 
				_gravity.y = _gravity.y + _gravity_reset.y
			);

			position = new Vector2 (
				position.x += _gravity.x,
				position.y += _gravity.y 
			);

			transform.position = position;
			transform.Rotate (_rotate.x * Time.deltaTime , _rotate.y * Time.deltaTime , _rotate.z * Time.deltaTime);

			// Alpha was zeroed at reset, so the particle stays hidden until this count reaches 0.
			// It is then revealed once and parked at -1.
			if (_scatter > 0) { 															// Hold back the particle before it appears
				_scatter--; 																// Counting down the delay - then the particle starts
				_colour.a = 0; 																// Maintain unvisibility
			} else if (_scatter == 0) { 													// Initiate Particle both visibility is here and no longer on above matching
				_colour = _colour_reset; 													// Visibility is critical to no-matching above
				_scatter = -1; 																// Push this clause back out of the equation
			} else {
				// Method 2
				if (_flicker_counter > 0) {													// Reset Flicker
					_flicker_counter--;
				} else if (_flicker_counter_reset > 0) { 									// No output means no updates - reset of 0 will kill the switch
					_flicker_counter = _flicker_counter_reset;
					_flicker = !_flicker;
				}

				// A positive _fade takes precedence, and _life is ignored until the particle has
				// faded out.
				if (_fade > 0) { 															// Fire continuously
					if (_colour.a > 0) { 													// Must remain visible until faded
						_colour.a -= _fade;
					} else {
						recover = true;
					}
				} else if (_life > 0) {
					_life--;
				} else { 																	// decide which methods end the particle
					recover = true;
				}

				if (recover) { 
					if (_burst) {
						Destroy (this.gameObject);
					} else {
						ResetParticle (); 													// Effects - Recovery Room - Transitioning
					}
				}
			}
		}

		// Flicker hides only the displayed colour. _colour keeps its alpha, so fading continues
		// while the particle is hidden.
		if (_flicker) {
			_alpha = _colour;
			_alpha.a = 0;
			_image.color = _alpha;
		} else {
			_image.color = _colour;
		}
	}
}

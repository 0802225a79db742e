/*
 * Enlarges the object by hoverScale while the pointer is over it, and restores the scale captured
 * in Awake on exit or Disable.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HoverBehavior : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
	private Vector3 initialScale;
	public float hoverScale = 1.2f;

	private void Awake() {
		initialScale = transform.localScale;
	}

	public void Disable() {
		transform.localScale = initialScale;
	}

	#region IPointerEnterHandler implementation
	public virtual void OnPointerEnter (PointerEventData eventData) {
		// Scaling from the saved scale keeps repeated enters from compounding.
		transform.localScale = initialScale * hoverScale;
	}
	#endregion

	#region IPointerExitHandler implementation
	public virtual void OnPointerExit (PointerEventData eventData) {
		transform.localScale = initialScale;
	}
	#endregion


}

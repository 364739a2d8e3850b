/*
 * Holds a swappable pointer, a mouse pointer by default, and forwards ray requests to it.
 */
using UnityEngine;

public class PointingSystem : MonoBehaviour {
	public static PointingSystem inst;

	IPointer pointer;

	void Awake() {
		inst = this;
		pointer = new MousePointer();
	}

	public void ReplacePointer(IPointer pointer) {
		this.pointer = pointer;
	}

	public Ray GetRay() {
		return pointer.GetRay();
	}
}

using UnityEngine;

public class WindmillDisplayBlades : MonoBehaviour {
	public Transform blades;
	// Update is called once per frame
	void Update () {
		// Unscaled time keeps the blades turning when the time scale is 0. They turn at 30 degrees
		// per second.
		blades.Rotate(Time.unscaledDeltaTime * -30f, 0, 0);
	}
}

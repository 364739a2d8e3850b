/*
 * Orbits this object about the world up axis around the target position captured once at Start.
 */
using UnityEngine;

public class RotateAround : MonoBehaviour {

	public Transform Target;

	protected Vector3 m_TargetPosition;
	public float Speed = 1.0f;
	void Start () {
		m_TargetPosition = Target.position;
	}
	
	void Update () {
		transform.RotateAround(m_TargetPosition, Vector3.up, Time.deltaTime * Speed);
	}
}

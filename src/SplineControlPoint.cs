using UnityEngine;


//denotes a control point in a spline
[System.Serializable]
public class SplineControlPoint<T> where T : class
{
	public T data;
	public SerializableVector3 pos;

	/// <summary>
	/// customData can default to null because T is constrained to a class.
	/// </summary>
	public SplineControlPoint(Vector3 pos, T customData = null)
	{
		this.pos = (SerializableVector3)pos;
		data = customData;
	}
}

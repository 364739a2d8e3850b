using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Tracks a resource amount a villager has committed to a construction.
/// </summary>
public class PromisedBuildResource {
	public Assets.Code.ResourceAmount amount;
	public Villager promiser;
}

/// <summary>
/// Plain field copy of Vector3 usable by .NET serialization; implicit conversions let it stand in
/// for Vector3 either way.
/// </summary>
[Serializable]
public struct SerializableVector3
{
	/// <summary>
	/// x component
	/// </summary>
	public float x;
	
	/// <summary>
	/// y component
	/// </summary>
	public float y;
	
	/// <summary>
	/// z component
	/// </summary>
	public float z;
	
	/// <summary>
	/// Constructor
	/// </summary>
	public SerializableVector3(float rX, float rY, float rZ)
	{
		x = rX;
		y = rY;
		z = rZ;
	}
	
	/// <summary>
	/// Returns a string representation of the object
	/// </summary>
	public override string ToString()
	{
		return String.Format("[{0}, {1}, {2}]", x, y, z);
	}

	/// <summary>
	/// Automatic conversion from SerializableVector3 to Vector3
	/// </summary>
	public static implicit operator Vector3(SerializableVector3 rValue)
	{
		return new Vector3(rValue.x, rValue.y, rValue.z);
	}

	/// <summary>
	/// Automatic conversion from Vector3 to SerializableVector3
	/// </summary>
	public static implicit operator SerializableVector3(Vector3 rValue)
	{
		return new SerializableVector3(rValue.x, rValue.y, rValue.z);
	}
}
/// <summary>
/// Stores components as given, with no normalisation, so a round-trip returns the same quaternion.
/// </summary>
[Serializable]
public struct SerializableQuaternion
{
	/// <summary>
	/// x component
	/// </summary>
	public float x;
	
	/// <summary>
	/// y component
	/// </summary>
	public float y;
	
	/// <summary>
	/// z component
	/// </summary>
	public float z;
	
	/// <summary>
	/// w component
	/// </summary>
	public float w;
	
	/// <summary>
	/// Constructor
	/// </summary>
	public SerializableQuaternion(float rX, float rY, float rZ, float rW)
	{
		x = rX;
		y = rY;
		z = rZ;
		w = rW;
	}
	
	/// <summary>
	/// Returns a string representation of the object
	/// </summary>
	public override string ToString()
	{
		return String.Format("[{0}, {1}, {2}, {3}]", x, y, z, w);
	}      

	/// <summary>
	/// Automatic conversion from SerializableQuaternion to Quaternion
	/// </summary>
	public static implicit operator Quaternion(SerializableQuaternion rValue)
	{
		return new Quaternion(rValue.x, rValue.y, rValue.z, rValue.w);
	}
	
	/// <summary>
	/// Automatic conversion from Quaternion to SerializableQuaternion
	/// </summary>
	public static implicit operator SerializableQuaternion(Quaternion rValue)
	{
		return new SerializableQuaternion(rValue.x, rValue.y, rValue.z, rValue.w);
	}
}

/*
 * Static helpers that advance a rotation or a position by one explicit time step, updating the
 * velocity passed by ref.
 */
using UnityEngine;

public static class Kmtcs {

	public static Quaternion IntegrateRotation(Quaternion Rot,
                                               ref Vector3 AngVel,
									 		   Vector3 Torque,
                                               float dt)
	{
	    Quaternion RotAngVel = new Quaternion(AngVel.x, AngVel.y, AngVel.z, 0);
	    
	    // The angular velocity as a pure quaternion times the current rotation. Half of this,
	    // scaled by dt, is the first-order change in the rotation.
	    Quaternion TempRot = RotAngVel * Rot;
	    
	    // Velocity changes after TempRot is taken, so the rotation step uses the old angular
	    // velocity, while IntegratePos moves with the new one.
	    AngVel += Torque * dt;
	    
	    Quaternion NewRot = new Quaternion
	    (
	        Rot.x + 0.5f * dt * TempRot.x,
	        Rot.y + 0.5f * dt * TempRot.y,
	        Rot.z + 0.5f * dt * TempRot.z,
	        Rot.w + 0.5f * dt * TempRot.w
	    );
	    
	    return Mathff.Normalized(NewRot);
	}

	public static Vector3 IntegratePos(Vector3 Pos,
									   ref Vector3 Velocity,
									   Vector3 Accel,
									   float dt)
	{
		Velocity += Accel * dt;
		Vector3 newPos = Pos;
		newPos +=  Velocity * dt;
		return newPos;
	}

	public static Vector3 IntegratePosClamped(Vector3 Pos,
									   ref Vector3 Velocity,
									   Vector3 Accel,
									   float dt, float MaxSpeed)
	{
		Velocity += Accel * dt;
		// Clamped before moving: with MaxSpeed 5, a velocity of (6,0,8) becomes (3,0,4).
		Velocity = Vector3.ClampMagnitude(Velocity, MaxSpeed);
		Vector3 newPos = Pos;
		newPos +=  Velocity * dt;
		return newPos;
	}
}

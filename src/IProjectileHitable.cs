/*
 * A target a projectile can aim at, using radius, velocity and predicted position, and can damage.
 */
using UnityEngine;

public interface IProjectileHitable {
	float GetRadius();
	Vector3 GetPosition();
	Vector3 GetVelocity();
	Vector3 GetPredictedPosition(float time);
	void TakeProjectileDamage(float dmg, Vector3 incomingVel);
}

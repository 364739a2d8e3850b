/*
 * Launches pooled projectiles with a lead. It estimates flight time from the current distance at a
 * fixed speed, asks the target where it will be after that time, and aims there. The component
 * registers itself as the static inst in Start, so callers reach it through ProjectileSystem.inst.
 */
using System;
using UnityEngine;

public class ProjectileSystem : MonoBehaviour
{
	private void Start()
	{
		ProjectileSystem.inst = this;
	}

	public void FireProjectile(Transform start, IProjectileHitable target, Projectile projectilePrefab)
	{
		Vector3 position = start.position;
		Projectile projectile = projectilePrefab.Alloc(position) as Projectile;
		projectile.initPos = position;
		projectile.transform.rotation = start.rotation;
		// Flight time is the straight distance divided by speed: a target 18 units away at speed 9
		// gives a 2 second lead.
		float magnitude = (position - target.GetPosition()).magnitude;
		float d = magnitude / this.projectileSpeed;
		Vector3 predictedPosition = target.GetPredictedPosition(d);
		Vector3 vector = predictedPosition - position;
		Debug.DrawLine(predictedPosition, position, Color.red);
		vector.Normalize();
		vector.y += UnityEngine.Random.Range(0.15f, 0.15f);
		vector.Normalize();
		Vector3 initVel = vector * this.projectileSpeed;
		// The projectile only receives its start position, velocity and target here; it moves
		// itself from these values.
		projectile.initVel = initVel;
		projectile.target = target;
	}

	private void Update()
	{
	}

	public static ProjectileSystem inst;

	private float projectileSpeed = 9f;
}

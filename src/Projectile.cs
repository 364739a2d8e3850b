/*
 * Moves a pooled projectile along a gravity arc toward its target and damages the target on
 * contact.
 */
using UnityEngine;

public class Projectile : PooledObject {
	public IProjectileHitable target;
	public Vector3 initVel;
	public Vector3 initPos;
    public float attackDamage = 1;
	public float hitRadius = 1;

	Vector3 gravity = new Vector3(0,-2.5f,0);
	float time = 0f;

	enum State {
		InFlight,
		Hit
	}
	State state = State.InFlight;

    public override void Init() {
        state = State.InFlight;
        time = 0f;
        base.Init();
    }
    void Update () {
		switch(state) {
			case State.InFlight:
			time += Time.deltaTime;
			Vector3 vel = initVel + gravity * time;
			transform.rotation = Quaternion.LookRotation(vel.normalized, new Vector3(0, 1, 0));
			// Position is computed in closed form from initPos, so the frame rate does not add
			// drift.
			transform.position = initPos + initVel*time + 0.5f * gravity * (time * time);
			if (transform.position.y<0f)
				Release();

			float dist = (target.GetPosition() - transform.position).sqrMagnitude;
			// hitRadius is compared to the squared distance, so a value of 4 means a 2 unit reach.
			if (dist < hitRadius) {
				target.TakeProjectileDamage(attackDamage,vel);
					Release();
			}
			break;
			case State.Hit:
			break;
		}
	}
}

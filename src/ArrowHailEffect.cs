/*
 * Aims a particle-system arrow volley at a moving target and keeps each particle pointing along
 * its flight. SetTarget measures horizontal distance, derives a launch speed and flight time for
 * the emitter's pitch, then repeats the calculation once for where the target will be after that
 * flight. It then turns the emitter toward the target and returns the flight time. LateUpdate
 * reapplies a launch speed from the stored targetDist every frame, plays a shoot sound paced to
 * the emission rate, and rotates the live particles.
 */
using UnityEngine;

public class ArrowHailEffect : MonoBehaviour
{
    public ParticleSystem ps;
    float emitSoundTracking = 0.0f;
    private ParticleSystem.Particle[] particles;
    private Transform xform;
    void Start()
    {
        particles = new ParticleSystem.Particle[ps.main.maxParticles];
        xform = transform;
    }
    void Update()
    {
    }
    float targetDist = 0;
    float emitSound = 0f;
    public float SetTarget(Vector3 target, Vector3 targetVel)
    {
        // Only the xz distance is used here, because height enters CalcInitVel separately.
        targetDist = Mathf.Sqrt(Mathff.Sqr(target.x - xform.position.x) + Mathff.Sqr(target.z - xform.position.z));

        //predicted position using actual target dist:
        float angle = transform.rotation.eulerAngles.x;
        float vInit = CalcInitVel(targetDist, transform.position.y, angle, Mathf.Abs(Physics.gravity.y * ps.main.gravityModifierMultiplier));

        // Predictive targeting refinements:
        float flightTime = targetDist / (vInit * Mathf.Cos(angle * Mathf.Deg2Rad));
        // One refinement pass: lead the target by its velocity times the first flight estimate,
        // then recompute distance and speed for that point.
        Vector3 predTarget = target + targetVel * flightTime;

        targetDist = Mathf.Sqrt(Mathff.Sqr(predTarget.x - xform.position.x)+ Mathff.Sqr(predTarget.z - xform.position.z));
        vInit = CalcInitVel(targetDist, transform.position.y, angle, Mathf.Abs(Physics.gravity.y * ps.main.gravityModifierMultiplier));

        float relTargetDeg = Mathf.Atan2(target.x - xform.position.x, target.z - xform.position.z);

        // Pitch is fixed at -45 degrees, and only the yaw follows the target.
        transform.rotation = Quaternion.Euler(-45, relTargetDeg * Mathf.Rad2Deg, 0);
        return targetDist / (vInit * Mathf.Cos(angle * Mathf.Deg2Rad));
    }

    private static float CalcInitVel(float targetDist, float yDelta, float launchAngle, float gravity)
    {
        float x = targetDist;
        float y = yDelta;
        float angle = launchAngle;
        float g = gravity;
        // Computes x·sqrt(g)/cos(a) divided by sqrt(2x·|tan a| + 2y). The Abs calls keep the
        // square root defined and the returned speed non-negative.
        float num = x * Mathf.Sqrt(g) * (1f / Mathf.Cos(angle));
        float den = Mathf.Sqrt(Mathf.Abs(2 * x * Mathf.Abs(Mathf.Tan(angle)) + 2 * (y)));
        return Mathf.Abs(num / den);
    }

    void LateUpdate()
    {
        float ret = CalcInitVel(targetDist, transform.position.y, transform.rotation.eulerAngles.x, Mathf.Abs(Physics.gravity.y * ps.main.gravityModifierMultiplier));
        var mainMod = ps.main;
        mainMod.startSpeed = ret;
        if(ps.IsAlive() && ps.isEmitting) { 
            emitSound -= Time.deltaTime;
            if( emitSound <= 0) {
                // The sound interval equals one emission period. A rate of 4 per second plays the
                // sound every 0.25 s.
                emitSound = (1f / ps.emission.rateOverTime.constant);
                SfxSystem.inst.PlayFromBank("arrowshoot", this.transform.position);
            }
        }
        // Particles can only be edited by copying them into the buffer (sized to maxParticles in
        // Start), changing them and writing them back.
        int numParticles = ps.GetParticles(particles);
        for (int i = 0; i < numParticles; i++)
        {
            // Zero-velocity particles are skipped because LookRotation needs a non-zero direction.
            if (particles[i].velocity.sqrMagnitude > 0)
            {
                particles[i].rotation3D = Quaternion.LookRotation(particles[i].velocity).eulerAngles;
            }
        }
        ps.SetParticles(particles, numParticles);
    }
}

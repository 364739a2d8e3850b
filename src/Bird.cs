/*
 * Simulates decorative birds that fly with boid-style forces inside a box, perch near trees and
 * flap through blend shapes. Each frame, a caller passes every bird, the shared BirdSystem
 * settings and the bounds to UpdateBird. Physics runs in fixed 0.1 s steps, and the transform is
 * interpolated between the last two step results. Flying and Landing alternate on random timers,
 * and winter keeps birds perched. A perched bird takes off when workers come near a busy landing
 * spot.
 */
using Assets;
using Assets.Code;
using UnityEngine;

/// <summary>
/// Cycles through the blend shapes in order. The current shape's weight rises by dt while the one
/// before it fades at 1.1 times that rate. When the current weight reaches 1, the index advances
/// and wraps, unless it equals playToIndex, where it holds. A value of -1 never matches, so the
/// animation loops.
/// </summary>
public class BlendShapeAnim {
    SkinnedMeshRenderer renderer;
    int NumShapes;
    float[] weights;
    public int playToIndex = -1;
    int idx = 0;

    /// <summary>
    /// Must run before Update, since it zeros the first num shapes on the renderer.
    /// </summary>
    public void Init(int num, SkinnedMeshRenderer r) {
        renderer = r;
        NumShapes = num;
        weights = new float[NumShapes];
        for (int i = 0; i < weights.Length; i++) {
            renderer.SetBlendShapeWeight(i, 0);
        }
        idx = 0;
    }
    
    public void Update(float dt) {

        // For idx 0 the previous shape is the last one, for example 3 when there are four.
        int prevIdx = idx - 1;
        if (prevIdx < 0)
            prevIdx = NumShapes - 1;

        weights[prevIdx] = Mathf.Clamp01(weights[prevIdx] - dt*1.1f);
		// Weights are kept in 0..1 and scaled to the renderer's 0..100 blend shape range.
		renderer.SetBlendShapeWeight(idx, weights[idx] * 100);
        renderer.SetBlendShapeWeight(prevIdx, weights[prevIdx] * 100);
        weights[idx] += dt;
        if (weights[idx] >= 1) {
            if (idx != playToIndex) {
                idx++;
                if (idx >= NumShapes)
                    idx = 0;
            }

        }
        weights[idx] = Mathf.Clamp01(weights[idx]);
    }

    
}


public class Bird : MonoBehaviour {

    Vector3 LandingPos;
    Vector3 velocity;
    Vector3 rotVel;
    public SkinnedMeshRenderer meshRenderer;
    BlendShapeAnim anim = new BlendShapeAnim();

    Vector3 CurrLoc;
    Vector3 NextLoc;
    Quaternion CurrRot;
    Quaternion NextRot;

    enum State {
        Flying, Landing
    }
    State state = State.Flying;
    float FlyingTime = 3;
    float Duration = 0;
    float LandingTime = -999;
    void Start() {
        
        Reset();
        anim.Init(4, meshRenderer);
    }
    float timeStep = 0.1f;
    float totalTime = 0f;
    public void Reset() {
        Fly();
        // Range(0,100) yields 0..99, so 49 of the 100 values halve the first flight.
        if (UnityEngine.Random.Range(0, 100) > 50)
            Duration *= 0.5f;

        // A random phase inside one step spreads the birds' fixed steps over different frames.
        totalTime = UnityEngine.Random.value * timeStep;
    }
	internal void SetPosition(Vector3 P) {
		transform.position = P;
		CurrLoc = NextLoc = P;
	}

    void Land() {
        state = State.Landing;
        // Fallback perch on the ground 3 units away, kept only when no tree exists.
        LandingPos = new Vector3(transform.position.x + 3, 0, transform.position.z + 3);
        Vector3 P = transform.position;

        TreeSystem.TreeData target = new TreeSystem.TreeData();
        float closest = float.MaxValue;
        for (int i = 0; i < TreeSystem.inst.GetTreeCount();i++) {
            float dist = (TreeSystem.inst.treeData[i].pos - P).sqrMagnitude;
            // The int overload gives 0..4, which adds 0 to 16 to the squared distance, so nearby
            // trees win at random.
            float rand = UnityEngine.Random.Range(0, 5);
            dist += rand * rand;
            if (dist < closest) {
                closest = dist;
                target = TreeSystem.inst.treeData[i];
            }
        }
        if (closest < float.MaxValue) {
            // The perch is jittered by up to 15% of the tree's scale on each axis.
            Vector3 randScaleVec = target.scale*0.15f;
            LandingPos = target.pos + new Vector3(UnityEngine.Random.Range(-randScaleVec.x, randScaleVec.x),
            UnityEngine.Random.Range(-randScaleVec.y, randScaleVec.y),
             UnityEngine.Random.Range(-randScaleVec.z, randScaleVec.z));
        }
        LandingTime = Time.time;
        Duration = UnityEngine.Random.Range(15, 20);
    }
    void Fly() {
        state = State.Flying;
        FlyingTime = Time.time;
        Duration = UnityEngine.Random.Range(18, 25);
    }

    void CalcFlyingForces(float dt,Bird[] birds,BirdSystem sys, Transform Bounds, ref Vector3 Accel) {
        Vector3 P = NextLoc;
        Vector3 forward = transform.forward;
        Vector3 heading = velocity.normalized;
        int count = 0;
        float RepelRadius = sys.repelRadius;
        float RepelRadiusSq = RepelRadius * RepelRadius;
        float AlignRadius = sys.alignRadius;
        float AlignRadiusSq = AlignRadius * AlignRadius;
        float AttractRadius = sys.attractRadius;
        float AttractRadiusSq = AttractRadius * AttractRadius;

        // Neighbours are read from NextLoc, the latest step result, and perched birds are ignored.
        for (int i = 0; i < birds.Length; i++) {
            if (birds[i] == this)
                continue;
            if (birds[i].state == State.Landing)
                continue;
            Vector3 Q = birds[i].NextLoc;
            Vector3 offset = Q - P;
            float distSq = offset.sqrMagnitude;

            if (distSq>AlignRadiusSq && distSq>RepelRadiusSq && distSq>AttractRadiusSq)
                continue;
            // The check runs before the increment, so at most 21 neighbours are used per step.
            if (count>20) {
                break;
            }
            count++;

            float dist = Mathf.Sqrt(distSq)  +0.001f;
            Vector3 n = offset / dist;

            //do attract
            if (dist < sys.attractRadius) {
                // The pull falls linearly from 1 at zero distance to 0 at attractRadius.
                float attractPower = Mathf.Clamp01((AttractRadius - dist) / AttractRadius);
                Accel += n * (dt * sys.attract * attractPower);
            }

            //do repel
            float repelPower = Mathf.Clamp01(1 - (dist / RepelRadius));
            // Removes the part of the heading that points at the neighbour, which leaves a
            // sideways steer. When the heading points straight at it, the bird's right vector is
            // used instead.
            Vector3 unflyingDir = (heading - (Mathf.Clamp01(Vector3.Dot(n, heading))) * n);
            if (unflyingDir == Vector3.zero) unflyingDir = transform.right;
            unflyingDir.Normalize();
            Accel += unflyingDir * (dt* repelPower * sys.repel);

            Accel += (-n) * (dt* repelPower * sys.repel);



            //do align
            float alignPower = Mathf.Clamp01(AlignRadius - dist);
            alignPower *= Mathf.Clamp01(Vector3.Dot(heading, n));
            Accel += birds[i].velocity * (dt*alignPower * sys.align);
        }

        //do bounds
        if (!Mathff.BoxContains(Bounds, P)) {
            Vector3 ClosestPtInBox = Mathff.ClosestPointOnBox(Bounds, P);
            Vector3 boundOpen = (ClosestPtInBox - P);
            // Outside the box, the pull back is capped at magnitude 10, multiplied by 10 and not
            // scaled by dt. The next lines damp only the velocity moving away from the box.
            Accel += Vector3.ClampMagnitude(boundOpen, 10f) * 10f;
            Vector3 revHeading = -boundOpen.normalized;
            Vector3 pparallel = revHeading * Mathf.Clamp01(Vector3.Dot(velocity, revHeading));
            Accel += (-pparallel) * (dt * 10f);
        }else {
            float range = 0.5f;
            Vector3 ClosestPtInBox = Mathff.ClosestPointOnBox(Bounds, P);
            Vector3 boundOpen = (ClosestPtInBox - P);
            float dd = boundOpen.magnitude;
            if (dd > 0) {
                boundOpen /= dd;
            } else {
                boundOpen = Vector3.zero;
            }

            // Within 0.5 units of the closest box point, steering and damping grow linearly; a
            // point 0.25 away gives power 0.5.
            if (dd< range) {
                float power = (1 - (dd / range));
                Vector3 unflyingDir = (heading - (Mathf.Clamp01(Vector3.Dot(heading, -boundOpen))) * (-boundOpen));
                unflyingDir.Normalize();
                Accel += unflyingDir * (20 * power);

                Vector3 revHeading = boundOpen * Mathf.Clamp01(Vector3.Dot(velocity, boundOpen));
                Accel += (-revHeading) * (dt * 10f*power);
            }




        }
        Accel += -velocity * (sys.drag * dt);
    }

    void CalcLandingForces(float dt, Bird[] birds, BirdSystem sys, Transform Bounds, ref Vector3 Accel) {
        Vector3 P = transform.position;
        Vector3 forward = transform.forward;
        Vector3 LandingOffset = LandingPos - P;
        float distToLanding = LandingOffset.magnitude;
        LandingOffset /= distToLanding;
        // The pull toward the perch is capped at 2, and drag is ten times the flying value so the
        // bird settles.
        float power = Mathf.Clamp(distToLanding, 0f,2f);
        Accel += LandingOffset * power;

        Accel += -velocity * sys.drag * dt * 10f;
    }

    void FixedBirdUpdate(float dt, Bird[] birds, BirdSystem sys, Transform Bounds) {
        Vector3 P = NextLoc;
        Vector3 forward = NextRot* Vector3.forward;
        // The previous target becomes the start of the new interpolation span before any forces
        // are applied.
        CurrLoc = NextLoc;
        CurrRot = NextRot;

        Vector3 Accel = new Vector3(0, 0f, 0);
        switch (state) {
            case State.Flying:
                CalcFlyingForces(dt,birds,sys,Bounds,ref Accel);
                if (Time.time-FlyingTime>Duration) {
                    if (Weather.inst.season != Weather.Season.Winter)
                    Land();
                }
                // In winter a flying bird lands on every step, so one scared into flight lands
                // again on the next step.
                if (Weather.inst.season == Weather.Season.Winter) {
                    Land();
                }


                break;
            case State.Landing:
                CalcLandingForces(dt, birds, sys, Bounds, ref Accel);
                if (IsScared()) {
                    Fly();
                }
                if (Time.time-LandingTime>Duration) {
                    Fly();
                }
                break;
        }

        // Only NextLoc moves here. transform.position follows it through UpdateBird's
        // interpolation.
        NextLoc = Kmtcs.IntegratePosClamped(NextLoc,ref velocity, Accel, dt, sys.maxSpeed);
        Vector3 AngAccel = Vector3.zero;
        Vector3 Z = new Vector3(0, 1, 0);

        //do unroll
        Vector3 up = Vector3.Cross(forward, Z);
        // vup is the forward direction's own up in the vertical plane, and the torque rolls
        // transform.up toward it to level the wings.
        Vector3 vup = Vector3.Cross(up, forward).normalized;
        Debug.DrawLine(P, P + vup, Color.red);
        Vector3 T = Vector3.Cross(transform.up, vup);
        AngAccel += T * sys.unroll;

        //do face forward
        Vector3 vel = Vector3.Cross(transform.forward, velocity);
        AngAccel += vel * sys.rotAlign;
        AngAccel += -rotVel * dt * sys.rotDrag;
        rotVel += AngAccel * dt;

        NextRot = Kmtcs.IntegrateRotation(NextRot, ref rotVel, AngAccel, dt);

    }

    public void UpdateBird(float dt, Bird[] birds, BirdSystem sys, Transform Bounds) {
        totalTime += dt;
        // At most one step runs per call, and the modulo keeps only the remainder. For example, a
        // totalTime of 0.25 runs one step and leaves 0.05.
        if (totalTime > timeStep) {
            FixedBirdUpdate(timeStep, birds, sys, Bounds);
            totalTime = totalTime % timeStep;
        }
        float a = Mathf.Clamp01(totalTime / timeStep);
        transform.position = Vector3.Lerp(CurrLoc, NextLoc, a);
		transform.rotation = Quaternion.Slerp(CurrRot, NextRot, a);

        // Slower birds flap harder: at rest the factor is 1, and near maxSpeed it bottoms out at
        // 0.6.
        float powerOnWings = (sys.maxSpeed-velocity.magnitude) / sys.maxSpeed;
        powerOnWings = Mathf.Clamp(powerOnWings, 0.6f, 1f);

        anim.Update(dt*powerOnWings*10f);

        // Within 0.35 units of the perch, the wings stop cycling and settle on shape 0.
        if (state == State.Landing && (LandingPos - transform.position).sqrMagnitude < 0.35f*0.35f)
            anim.playToIndex = 0;
        else {
            anim.playToIndex = -1;
        }
	}







    bool IsScared() {
        Vector3 P = transform.position;
        int x, z;
        World.inst.ToGridCoord(LandingPos, out x, out z);
        // The clamp keeps the 3 by 3 block of cells checked below inside the grid.
        x = Mathf.Clamp(x, 2, World.inst.GridWidth-2);
        z = Mathf.Clamp(z, 2, World.inst.GridHeight-2);
        bool busy = false;
        busy |= World.inst.GetCellDataUnsafe(x, z).Busy;
        busy |= World.inst.GetCellDataUnsafe(x+1, z).Busy;
        busy |= World.inst.GetCellDataUnsafe(x, z+1).Busy;
        busy |= World.inst.GetCellDataUnsafe(x+1, z+1).Busy;
        busy |= World.inst.GetCellDataUnsafe(x-1, z).Busy;
        busy |= World.inst.GetCellDataUnsafe(x, z-1).Busy;
        busy |= World.inst.GetCellDataUnsafe(x-1, z-1).Busy;
        busy |= World.inst.GetCellDataUnsafe(x-1, z+1).Busy;
        busy |= World.inst.GetCellDataUnsafe(x+1, z-1).Busy;
        // The bird is scared only when a cell by its perch is busy and a worker is within 2 units
        // of the bird itself.
        if (busy) {
            for (int i = 0; i < Player.inst.Workers.Count; i++) {
                float d = (P - Player.inst.Workers[i].transform.position).sqrMagnitude;
                if (d<2*2)
                    return true;
            }
        }


        return false;
    }
}

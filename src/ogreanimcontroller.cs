using UnityEngine;

/// <summary>
/// Drives the ogre's animation. The walk cycle runs at fwdVel, and the attack cycle swings once
/// per attackInterval after easing the ogre into its attack pose. In place of the animation
/// events, it calls the ogre's Step once per stride and Hit once per swing.
/// </summary>
public class ogreanimcontroller : MonoBehaviour
{
    public float fwdVel;
    public float strideLength = 0.6f;
    public float attackInterval = 1f;

    enum State
    {
        Walking,
        Attacking,
        Dying
    }

    State state = State.Walking;
    Animator animator;
    float stride;
    float swing;
    float blend;
    float blendTime;
    Vector3 fromPos, posePos;
    Quaternion fromRot, poseRot;

    void Awake()
    {
        animator = GetComponentInChildren<Animator>();
    }

    public void TransitionToWalking()
    {
        state = State.Walking;
        Play("walk");
    }

    public void TransitionToAttacking(Vector3 position, Quaternion facing, float time)
    {
        state = State.Attacking;
        fromPos = transform.position;
        fromRot = transform.rotation;
        posePos = position;
        poseRot = facing;
        blend = 0;
        blendTime = time;
        swing = 0;
        Play("attack");
    }

    public void TransitionToDying()
    {
        state = State.Dying;
        Play("die");
    }

    void Update()
    {
        float dt = Time.deltaTime;
        if (state == State.Walking)
        {
            // Root motion: the walk carries the ogre forward at fwdVel.
            transform.position += transform.forward * fwdVel * dt;
            stride += fwdVel * dt;
            if (stride >= strideLength)
            {
                stride -= strideLength;
                SendMessage("Step", SendMessageOptions.DontRequireReceiver);
            }
        }
        else if (state == State.Attacking)
        {
            blend = Mathf.Min(blend + dt, blendTime);
            float t = blendTime > 0 ? blend / blendTime : 1f;
            transform.position = Vector3.Lerp(fromPos, posePos, t);
            transform.rotation = Quaternion.Slerp(fromRot, poseRot, t);

            swing += dt;
            if (swing >= attackInterval)
            {
                swing -= attackInterval;
                SendMessage("Hit", SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    void Play(string stateName)
    {
        if (animator)
            animator.Play(stateName);
    }
}

/*
 * Drives a portcullis. Every half second the gate checks for the nearest raider: one within 3
 * units sets it to lower, otherwise it rises. Each tick a 0..1 progress value then moves and is
 * eased into the portcullis height.
 */
using UnityEngine;

public class Gate : Tickable
{
    public Transform portcullis;

    float gateDir = 1;
    Vector3 gatePos = Vector3.zero;
    float gateTime = 0;
    public float gateSpeed = 2;

    Timer updateOpenClose = new Timer(0.5f);

    public override void OnEnableInternal()
    {
        base.OnEnableInternal();
        // Starting each gate at a random point in its interval spreads the raider checks of many
        // gates over different frames.
        updateOpenClose.CurrTime = Random.Range(0, updateOpenClose.Duration);
    }



    public override void Tick(float dt)
    {
        base.Tick(dt);

        if (updateOpenClose.Update(dt))
        {
            gateDir = 1;
            GameObject ga = RaiderSystem.inst.ClosestRaider(transform.localPosition, false);
            if (ga)
            {
                float d = (ga.transform.position - transform.position).sqrMagnitude;
                // Squared distance is compared with 3*3, so no square root is needed; a raider 2.5
                // units away gives 6.25 and lowers the gate.
                if (d < 3 * 3)
                {
                    gateDir = -1;
                }
            }
        }

        // With gateSpeed 2 the progress crosses the whole 0..1 range in half a second; clamping
        // keeps it from overshooting, so a reversal takes effect at once.
        gateTime += gateDir * dt * gateSpeed;
        gateTime = Mathf.Clamp01(gateTime);

        // Progress 0 puts the portcullis at height 0.45 and progress 1 at 1.1, eased at both ends;
        // x and z stay zero.
        gatePos.y = Mathf.SmoothStep(0.45f, 1.1f, gateTime);
        portcullis.localPosition = gatePos;
    }
}

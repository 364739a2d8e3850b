/*
 * Runs a defensive tower that, while built and staffed, fires an ArrowHailEffect volley at a
 * target from ProjectileDefense and applies damage in fixed chunks. Tick searches for a target
 * only once every frameSpread ticks. Each instance gets its own offset in Start, so tower searches
 * are spread across frames. EffectiveDPS scales base damage by staffing and average skill, and it
 * feeds both the hits and the IOutputInfo readout. OnInit must run before Tick or any IOutputInfo
 * call, because those read the Building it caches.
 */
using UnityEngine;

public class ArcherTower : WagePayer, IOutputInfo
{
    private Building b;
    public GameObject flag;
    public ArrowHailEffect arrowHail;
    private float fullAttackTime;
    int updateFrame = 0;
    int frameSpread = 30;

    public float AttackRange = 5f;
    int frameCount = 0;
    GameObject attackTarget = null;
    float targetSwitchTime = 0f;
    public float DPS = 2f;
    Timer hitTimer = new Timer(0.25f);

    string IOutputInfo.GetError()
    {
        if(Player.inst.Resources.Get(FreeResourceType.Gold) <= 0) {
            return ("No gold with which to pay soldiers.");
        } else if(b.GetWorkerPercent() <= 0) {
            return ("No one manning this tower, need more workers.");
        } else {
            return null;
        }
    }
    string IOutputInfo.GetTitle()
    {
        return "Damage:";
    }
    string IOutputInfo.GetNum()
    {
        // The figure is scaled by ten and truncated. For example, DPS 2 with a 0.15 skill bonus
        // and full staff gives 2.3, shown as 23.
        return ((int)(EffectiveDPS() * 10)).ToString();
    }
    string IOutputInfo.GetExplanation()
    {
        string ret = "Soldier skill: +" + ((int)(GetSkillBonusPercent() * 100)).ToString() + "%\n";
        float staffPercent = b.GetWorkerPercent();
        if (staffPercent < 0.999f) {
            ret += "Need more soldiers for full dmg output.\n";
        }
        if(staffPercent > 0) {
            float goldPerYear = wage.Get(FreeResourceType.Gold) * PaydaysPerYear();
            ret += "Wages: " + ((int)goldPerYear) + " gold per year.\n";
        }
        return ret;
    }

    string IOutputInfo.GetUnit()
    {
        return "per second";
    }

    public bool ShowStaffDeficiencyMessage() {
        return true;
    }

    private float EffectiveDPS() {
        return DPS * (1.0f + GetSkillBonusPercent()) * b.GetWorkerPercent();
    }
    void Start()
    {
        // Each new tower takes the next value of the shared static counter modulo frameSpread.
        // With 30, the 31st tower shares slot 0 with the first.
        updateFrame = updateFrameCount++;
        updateFrame %= frameSpread;
    }
    private static int updateFrameCount = 0;
    void OnInit()
    {
        b = GetComponentInParent<Building>();
    }
    private float GetSkillBonusPercent() {
        // Skill adds at most 30% per unit of average skill. An average of 0.5 gives 0.15, so
        // EffectiveDPS becomes DPS × 1.15 × staffing.
        return (0.3f) * b.GetAvgSkill();
    }
    void OnBuildingPlacement() {
        RefreshRangeUI();
    }
    internal void RefreshRangeUI() {
        RadiusDisplay rd = GetComponent<RadiusDisplay>();
        // Moves the ring's centre down by the tower's own height, so the circle is drawn near
        // ground level instead of at the tower's elevation.
        rd.middle.y = -base.transform.position.y + 0.1f;
        rd.Radius = ProjectileDefense.FullRange(AttackRange, transform.position);
        rd.UpdateRadius();
    }
    public override void Tick(float dt)
    {
        // The range depends on position, so the ring is recomputed every tick while this building
        // is the cursor object.
        if(GameUI.inst.CursorObj == b) {
            RefreshRangeUI();
        }

        bool targetChanged = false;
        frameCount++;
        if (frameCount % frameSpread == updateFrame)
        {
            GameObject newTarget;
            newTarget = ProjectileDefense.GetTarget(transform.position, ProjectileDefense.FullRange(AttackRange, transform.position));
            // This is true only on a search tick that returns a different object. It restarts the
            // flight-time delay below.
            targetChanged = (newTarget != attackTarget);
            attackTarget = newTarget;
        }
        float staffPercent = b.GetWorkerPercent();
        flag.SetActive(staffPercent > 0);
        if (attackTarget && b.IsBuilt() && staffPercent > 0)
        {
            if (arrowHail.ps.isPlaying == false) {
                arrowHail.ps.Play();
            }
            IProjectileHitable hitableObj = attackTarget.GetComponent<MonoBehaviour>() as IProjectileHitable;
            // SetTarget returns the arrows' flight time. After a target switch, damage waits that
            // long so the first hits coincide with arrows landing.
            var tempTargetWaitTime = arrowHail.SetTarget(hitableObj.GetPredictedPosition(1f), hitableObj.GetVelocity());
            if (targetChanged) {
                targetSwitchTime = tempTargetWaitTime;
            }
            targetSwitchTime -= dt;
            if (targetSwitchTime <= 0) {
                // Each hit deals EffectiveDPS times the timer's duration (0.25 here). For example,
                // 2.3 DPS deals 0.575 per hit.
                if (hitTimer.Update(dt)) {
                    hitableObj.TakeProjectileDamage(EffectiveDPS() * hitTimer.Duration, hitableObj.GetPosition() - transform.position);
                }
            }
        }
        else if (arrowHail.ps.isPlaying)
        {
            arrowHail.ps.Stop();
        }
        base.Tick(dt);
    }
}

/*
 * Animates a ballista building and reports its damage output. Each Tick aims the rotating part at
 * the ProjectileDefense target's predicted position, holds fire until it is roughly aimed, and
 * loops a pull-back then release animation of the arms, bolt and strings. The readout methods
 * derive damage per second from staffing and average skill. OnInit must run before Tick or any
 * readout, since it caches the Building and ProjectileDefense components and the base attack time.
 */
using Assets;
using Assets.Code;
using UnityEngine;

public class Ballista : WagePayer,IOutputInfo {
	
	public Transform RotateParent;

	public Transform ArmR;
	public Transform ArmL;
	public Transform StringR;
	public Transform StringL;
	public Transform Bolt;

	enum State {
		PullBack,
		Firing
	}

	Ballista.State state = State.PullBack;

	ProjectileDefense pd;
	Building b;
	float pullbackAngle = 25f;
	float pullbackTime = 0f;
	float fireTime = 0f;
	float fullAttackTime;
	public float LongestAttackTime = 6f;
	public float MinTargetAngleForFiring = 15f;
    public float RotateSpeed = 10f;

    Quaternion rotOffset = Quaternion.Euler(0, 90, 0);
	string IOutputInfo.GetError() { return null; }
	string IOutputInfo.GetTitle() { return "Damage:";  }
	/// <summary>
	/// Damage is divided by the seconds per shot, so 5 damage every 2 s gives 2.5, shown as 25.
	/// With no staff the time is float.MaxValue, so this reads 0.
	/// </summary>
	string IOutputInfo.GetNum() { float n = GetTimeBetweenShots(); return ((int)((pd.projectilePrefab.attackDamage/n)*10)).ToString();  } //last 10x is for 1 decimal
	string IOutputInfo.GetExplanation() {
		string T = "Soldier skill: +" + ((int)(GetSkillBonusPercent() * 100f)).ToString()+"%\n";
		var workerPercent = b.GetWorkerPercent();
		if (workerPercent < 0.999f)
			T += "Need more soldiers for full dmg output.\n";

		if (workerPercent>0)
			T += "Wages: " + (int)(wage.Get(FreeResourceType.Gold)* (float)PaydaysPerYear()) + " gold per year.\n";
		
		return T;
	}
	string IOutputInfo.GetUnit() { return "per second"; }

	public bool ShowStaffDeficiencyMessage() {
        return true;
    }
	private void OnInit() {
		b = GetComponent<Building>();
		pd = GetComponent<ProjectileDefense>();
		fullAttackTime = pd.AttackTime;

        RotateParent.GetComponent<MeshRenderer>().material = World.inst.uniMaterial;
        Bolt.GetComponent<MeshRenderer>().material = World.inst.uniMaterial;
        StringR.GetComponent<MeshRenderer>().material = World.inst.uniMaterial;
        StringL.GetComponent<MeshRenderer>().material = World.inst.uniMaterial;
        ArmL.GetComponentInChildren<MeshRenderer>().material = World.inst.uniMaterial;
        ArmR.GetComponentInChildren<MeshRenderer>().material = World.inst.uniMaterial;
    }

	float GetSkillBonusPercent() {
		return 0.3f * b.GetAvgSkill();
	}

	float GetTimeBetweenShots() {
		float skillBonus = GetSkillBonusPercent();
		float workerPercent = b.GetWorkerPercent();
		// Worked example: with LongestAttackTime 6, fullAttackTime 3 and a bonus of 0.3, a fully
		// staffed shot takes 2.1 s. At half staff, Lerp gives 4.05 s.
		float atkTime = Mathf.Lerp( LongestAttackTime, fullAttackTime * (1f - skillBonus), workerPercent);
		if (workerPercent == 0) atkTime = float.MaxValue;
		return atkTime;
	}

	void SetRotationY(Transform t,float y) {
		Quaternion q = t.localRotation;
		Vector3 vv = q.eulerAngles;
		vv.y = y;
		q.eulerAngles = vv;
		t.localRotation = q;
	}

    private void FireProjectile() {
        if (state == State.PullBack) {
            // A request is ignored until the pull-back has finished, so a shot cannot cut that
            // animation short.
            if (pullbackTime >= 0.999f) {
                state = State.Firing;
                pullbackTime = 1f;
                fireTime = 0f;
                SfxSystem.inst.PlayFromBank("BallistaFireBolt", transform.position);
                Bolt.gameObject.SetActive(false);
            }
        }
    }
    public override void Tick(float dt) {
		base.Tick(dt);

		if (pd.attackTarget) {
			// The vector runs from the predicted target position to the ballista, so LookRotation
			// of it gives the heading the model turns toward.
			Vector3 VectorToTarget = RotateParent.position - pd.attackTarget.GetComponent<IProjectileHitable>().GetPredictedPosition(1f);
			Quaternion targetRot = Quaternion.LookRotation(VectorToTarget);
			float ang = Vector3.Dot(VectorToTarget.normalized, RotateParent.forward);
			// Firing is held while the angle to the target exceeds MinTargetAngleForFiring. At 15
			// degrees, that means a dot product below about 0.966.
			pd.suppressFiring = ang < Mathf.Cos(Mathf.Deg2Rad * MinTargetAngleForFiring);
			// Turns at most RotateSpeed degrees per second of frame time, so at 10 a 90 degree
			// turn takes 9 s.
			RotateParent.rotation = Quaternion.RotateTowards(RotateParent.rotation, targetRot, Time.deltaTime * RotateSpeed);
		}


        if (state == State.PullBack) {
			pullbackTime += dt;
			if (pullbackTime>1f) {pullbackTime = 1f;}
			// Pull-back lasts one second of dt. SmoothStep eases the arms to plus and minus
			// pullbackAngle and slides the bolt from -0.15 to 0.15.
			float a = Mathf.SmoothStep(0, 1, pullbackTime);
			SetRotationY(ArmL, Mathf.Lerp(0, -pullbackAngle, a));
			SetRotationY(ArmR, Mathf.Lerp(0, pullbackAngle, a));
			Vector3 p = Bolt.localPosition;
			p.z = Mathf.Lerp(-0.15f, 0.15f, a);
			Bolt.localPosition = p;

		}
		else if (state == State.Firing) {
			// The release runs five times faster than the pull-back, taking 0.2 s.
			fireTime += (dt * 5f);
			if (fireTime>1f) {
				fireTime = 1f;
                state = State.PullBack;
                pullbackTime = 0f;
                SfxSystem.inst.PlayFromBank("BallistaPullBack", transform.position);
                Bolt.gameObject.SetActive(true);
				Vector3 p = Bolt.localPosition;
				p.z = 0;
				Bolt.localPosition = p;
			}
			float a = Mathf.SmoothStep(0, 1, fireTime);
			SetRotationY(ArmL, Mathf.Lerp(-pullbackAngle, 0, a));
			SetRotationY(ArmR, Mathf.Lerp(pullbackAngle, 0, a));
		}
		UpdateString(StringL, ArmL);
		UpdateString(StringR, ArmR);
	}

	void UpdateString(Transform Xform,Transform arm) {
        // One end is the bolt's first child and the other is the arm's first grandchild, so the
        // model's child order must match this.
        Vector3 pA = Bolt.GetChild(0).transform.position;
		Vector3 pB = arm.GetChild(0).GetChild(0).position;
		Xform.position = (pA + pB) / 2f;
		// rotOffset turns the mesh a quarter turn about y, so its local x axis, scaled below, lies
		// along the line between the two points.
		Xform.rotation = Quaternion.LookRotation(pB - pA) * rotOffset;
		Vector3 s = Xform.localScale;
		s.x = (pA-pB).magnitude* 0.6666667f;
		Xform.localScale = s;
	}
}

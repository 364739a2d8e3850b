/*
 * Raiders pick a goal, walk a World foot path to it, act on arrival and walk back. Target holds
 * the goal as either a live GameObject or a fixed point. Raider is a pooled unit whose Tick drives
 * a small state machine: Attack moves it from Waiting to HeadingToTarget. On arrival a Swordsman
 * carries off a villager and a Torchman sets a fire, then it returns to the point where Attack was
 * called and becomes Done. Init resets each reused instance, and Shutdown hands back any carried
 * villager and target mark.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A goal is either an object whose current position is followed, or a fixed point; t records which
/// one applies.
/// </summary>
public class Target
{
	/// <summary>
	/// pos is left as it was, and Get prefers obj while it is non-null.
	/// </summary>
	public void Set(GameObject o)
	{
		this.obj = o;
		this.t = Target.TargetType.Object;
	}

	/// <summary>
	/// obj is cleared so that Get and Arrived fall back to pos.
	/// </summary>
	public void Set(Vector3 loc)
	{
		this.pos = loc;
		this.obj = null;
		this.t = Target.TargetType.Position;
	}

	public Vector3 Get()
	{
		// The Unity object comparison treats a destroyed object as null, so a destroyed target
		// falls back to pos.
		return this.obj != null ? this.obj.transform.position : this.pos;
	}

	/// <summary>
	/// This has a side effect: an Object goal whose object has been destroyed is demoted to
	/// Invalid, so it stays invalid afterwards.
	/// </summary>
	public bool IsValid()
	{
		bool result = true;
		if (this.t == Target.TargetType.Object)
		{
			if (!this.obj)
			{
				this.t = Target.TargetType.Invalid;
				result = false;
			}
		}
		else
		{
			result = (this.t != Target.TargetType.Invalid);
		}
		return result;
	}

	/// <summary>
	/// pos is kept, so Get after Invalidate still returns the last stored point.
	/// </summary>
	public void Invalidate()
	{
		this.t = Target.TargetType.Invalid;
		this.obj = null;
	}

	/// <summary>
	/// The object's position is used only while t is Object; otherwise pos is used. Squared lengths
	/// avoid a square root: r = 0.25 means arrival within a squared distance of 0.0625.
	/// </summary>
	public bool Arrived(Vector3 ourPos, float r)
	{
		Vector3 vector = this.pos;
		if (this.obj && this.t == Target.TargetType.Object)
		{
			vector = this.obj.transform.position;
		}
		Vector3 vector2 = ourPos - vector;
		return vector2.sqrMagnitude < r * r;
	}

	public GameObject obj;

	private Vector3 pos;

	/// <summary>
	/// A new Target stays invalid until one of the Set overloads is called.
	/// </summary>
	private Target.TargetType t = Target.TargetType.Invalid;

	private enum TargetType
	{
		Invalid,
		Object,
		Position
	}
}

public class Raider : PooledObject, IProjectileHitable
{
	float IProjectileHitable.GetRadius()
	{
		return 0.3f;
	}

	/// <summary>
	/// The aim point sits 0.1 units above the pivot.
	/// </summary>
	Vector3 IProjectileHitable.GetPosition()
	{
		return base.transform.position + new Vector3(0f, 0.1f, 0f);
	}

	/// <summary>
	/// The time argument is ignored and the same raised point as GetPosition is returned, so
	/// shooters aim at where the raider stands now.
	/// </summary>
	Vector3 IProjectileHitable.GetPredictedPosition(float time)
	{
		return base.transform.position + new Vector3(0f, 0.1f, 0f);
	}

	/// <summary>
	/// This reports forward motion at MoveSpeed whatever the raider's status is.
	/// </summary>
	Vector3 IProjectileHitable.GetVelocity()
	{
		return base.transform.forward * this.MoveSpeed;
	}

	void IProjectileHitable.TakeProjectileDamage(float dmg, Vector3 incomingVel)
	{
		this.TakeDamage(dmg, incomingVel);
	}

	/// <summary>
	/// Shutdown, Tick and CarryingVillager rely on personMount, which is the "PersonMount" child of
	/// the model under child 0.
	/// </summary>
	private void Start()
	{
		this.personMount = base.transform.GetChild(0).Find("PersonMount");
		this.xform = base.transform;
	}

	/// <summary>
	/// The pooled instance is placed at the origin, so the caller must position it.
	/// </summary>
	public Raider Create(Raider.RaiderType type)
	{
		Raider raider = this.Alloc(Vector3.zero) as Raider;
		raider.SetType(type);
		return raider;
	}

	/// <summary>
	/// Each type hides the other weapon and plays its holding animation. The animator integer
	/// receives 1 or 2 from the enum values. Init turns both weapons back on, so for the hiding to
	/// last this must run after Init.
	/// </summary>
	private void SetType(Raider.RaiderType type)
	{
		if (type != Raider.RaiderType.Swordsman)
		{
			if (type == Raider.RaiderType.Torchman)
			{
				this.sword.SetActive(false);
				base.GetComponent<Animator>().Play("raider_torchhold");
			}
		}
		else
		{
			this.torch.SetActive(false);
			base.GetComponent<Animator>().Play("raider_swordhold");
		}
		base.GetComponent<Animator>().SetInteger("raidertype", (int)type);
		this.type = type;
	}

	public Raider.RaiderType GetRaiderType()
	{
		return this.type;
	}

	/// <summary>
	/// The first Init caches every child mesh's original colour by GameObject name. Later calls
	/// restore those colours over the red tint left by TakeDamage and Kill. Child names must be
	/// unique, because Dictionary.Add throws on a duplicate key.
	/// </summary>
	public override void Init()
	{
		this.guid = Guid.NewGuid();
		this.wake.Stop();
		if (this.meshColorLookup == null)
		{
			this.meshColorLookup = new Dictionary<string, Color>();
			MeshRenderer[] componentsInChildren = base.GetComponentsInChildren<MeshRenderer>();
			foreach (MeshRenderer meshRenderer in componentsInChildren)
			{
				this.meshColorLookup.Add(meshRenderer.gameObject.name, meshRenderer.material.color);
			}
		}
		this.life = this.lifeMax;
		this.status = Raider.Status.Waiting;
		this.target.Invalidate();
		// With negative infinity, the first Tick in an active status passes the two-second check
		// at once and computes a path.
		this.lastPathUpdate = float.NegativeInfinity;
		this.startPos = Vector3.zero;
		this.sword.SetActive(true);
		this.torch.SetActive(true);
		MeshRenderer[] componentsInChildren2 = base.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer meshRenderer2 in componentsInChildren2)
		{
			// Any renderer whose name was not cached on the first Init makes this indexer throw.
			meshRenderer2.material.color = this.meshColorLookup[meshRenderer2.gameObject.name];
		}
		this.PutOutTorch();
	}

	/// <summary>
	/// A carried villager is detached and given to Player.DestroyPerson. The mark RaiderSystem
	/// holds on the target object is removed as well.
	/// </summary>
	public override void Shutdown()
	{
		this.wake.Stop();
		if (this.personMount.childCount > 0)
		{
			// Killing with completion ends the looping shake before the villager is unparented.
			TweenExtensions.Kill(this.struggleTween, true);
			Transform child = this.personMount.GetChild(0);
			child.transform.SetParent(null);
			Villager component = child.gameObject.GetComponent<Villager>();
			Player.inst.DestroyPerson(component);
		}
		if (this.target.obj)
		{
			RaiderSystem.inst.RemoveMark(this.target.obj);
		}
	}

	public Vector3 PredictPosition(float timeAhead)
	{
		return base.transform.position + base.transform.forward * timeAhead * this.MoveSpeed;
	}

	/// <summary>
	/// The path is written into travelPath by ref; an empty list means no route was found.
	/// </summary>
	private bool UpdatePathToTarget(Vector3 newPos)
	{
		World.inst.FindFootPathVikings(base.transform.position, newPos, ref this.travelPath);
		return this.travelPath.Count != 0;
	}

	public override void Tick(float dt)
	{
		base.Tick(dt);
		if (!this.IsAlive())
		{
			return;
		}
		if (this.debugDrawPath && this.travelPath.Count > 1)
		{
			Debug.DrawLine(this.travelPath[0], base.transform.position, Color.red);
			for (int i = 1; i < this.travelPath.Count; i++)
			{
				Debug.DrawLine(this.travelPath[i], this.travelPath[i - 1], Color.red);
			}
		}
		// Movement, water handling and the walk bounce run only while the raider is heading out or
		// returning.
		if (this.status != Raider.Status.Waiting && this.status != Raider.Status.Done)
		{
			// The path is recomputed at most once every 2 seconds, the value PATH_UPDATE_INTERVAL
			// names.
			if (this.target.IsValid() && Time.time > this.lastPathUpdate + 2f)
			{
				this.lastPathUpdate = Time.time;
				bool flag = this.UpdatePathToTarget(this.target.Get());
				// With no route and no SiegeMonster within 30 units, the raider gives up and goes
				// straight to Done.
				if (!flag && !SiegeMonster.AnyAliveNearby(30f, base.transform.position))
				{
					this.status = Raider.Status.Done;
					this.target.Invalidate();
					// Invalidate has just cleared obj, so Get returns the stored pos here.
					Cell cellData = World.inst.GetCellData(this.target.Get());
					// No route could be found to a cell that does not itself block foot travel, so
					// RaiderSystem is flagged to spawn siege weapons.
					if (cellData != null && !World.BlocksFootPathForVikings(cellData))
					{
						RaiderSystem.inst.spawnSiegeWeapons = true;
					}
				}
			}
			this.MoveAlongPath(dt);
			float num = 0f;
			float num2 = 1f;
			float num3 = 1f;
			Cell cellData2 = World.inst.GetCellData(this.xform.localPosition);
			// A cell counts as water only if it is water and has no path structure on it.
			this.inWater = (cellData2 != null && cellData2.Type == ResourceType.Water && !cellData2.StructureCompareCategory("path"));
			if (this.inWater)
			{
				if (this.wake.isStopped)
				{
					this.wake.Play();
				}
				// In water the model sinks 0.3 units, its bounce height drops to 35 % and its
				// bounce rate to 50 %.
				num = -0.3f;
				num2 = 0.35f;
				num3 = 0.5f;
			}
			else if (!this.wake.isStopped)
			{
				this.wake.Stop();
			}
			// totalTime is the 0 to 1 phase of the walk bounce curve and wraps back to 0 once it
			// passes 1.
			this.totalTime += dt * this.bounceSpeed * num3;
			if (this.totalTime > 1f)
			{
				this.totalTime = 0f;
			}
			if (this.travelPath.Count > 0)
			{
				num += Player.inst.walkBounce.Evaluate(this.totalTime) * this.bounceMagnitude * num2;
			}
			Vector3 localPosition = base.transform.GetChild(0).transform.localPosition;
			// With t = dt * 30, a frame at 60 fps closes half the height gap. Lerp clamps t, so
			// frames longer than 1/30 s snap straight to the target height.
			localPosition.y = Mathf.Lerp(localPosition.y, num, dt * 30f);
			base.transform.GetChild(0).transform.localPosition = localPosition;
		}
		if (this.status == Raider.Status.HeadingToTarget)
		{
			// A target that has become invalid, such as a destroyed villager, sends the raider
			// back to its start point.
			if (!this.target.IsValid())
			{
				this.status = Raider.Status.ReturningToBoat;
				this.target.Set(this.startPos);
			}
			else if (this.target.Arrived(base.transform.position, 0.25f))
			{
				if (this.type == Raider.RaiderType.Swordsman)
				{
					// The villager is placed on the mount, and it and its first child are zeroed
					// so that it sits exactly there.
					this.target.obj.transform.SetParent(this.personMount, false);
					this.target.obj.transform.localPosition = Vector3.zero;
					this.target.obj.transform.localRotation = Quaternion.identity;
					this.target.obj.transform.GetChild(0).localPosition = Vector3.zero;
					this.target.obj.transform.GetChild(0).localRotation = Quaternion.identity;
					Player.inst.AbductPerson(this.target.obj.GetComponent<Villager>());
					// An endless small shake shows the villager struggling; Shutdown kills it.
					this.struggleTween = this.target.obj.transform.DOShakePosition(0.5f, 0.01f, 10, 90f, false).SetLoops(-1);
					Player.inst.SetDespairForVikings();
				}
				else if (this.type == Raider.RaiderType.Torchman)
				{
					// The fire starts on the cell of the target building, with every numeric
					// argument passed as -1.
					Assets.Code.FireManager.inst.StartFireAt(this.target.obj.GetComponent<Building>().GetCell(), -1f, -1f, -1f, -1f);
					Player.inst.SetDespairForVikings();
				}
				this.status = Raider.Status.ReturningToBoat;
				this.target.Set(this.startPos);
			}
		}
		else if (this.status == Raider.Status.ReturningToBoat)
		{
			if (this.target.Arrived(base.transform.position, 0.25f))
			{
				this.status = Raider.Status.Done;
			}
		}
		else if (this.status == Raider.Status.Done && !base.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("raider_battlecry") && this.personMount.childCount == 0)
		{
			base.GetComponent<Animator>().SetTrigger("battlecry");
		}
	}

	/// <summary>
	/// Any active move tween is replaced. Duration is distance times MoveSpeed, so 4 units at
	/// MoveSpeed 2 takes 8 seconds.
	/// </summary>
	public void MoveWithTween(Vector3 newPos)
	{
		if (this.moveTween != null && TweenExtensions.IsActive(this.moveTween))
		{
			TweenExtensions.Kill(this.moveTween, false);
		}
		this.moveTween = DOTween.Sequence();
		Vector3 position = base.transform.position;
		this.moveTween.Append(base.transform.DOMove(newPos, Vector3.Distance(position, newPos) * this.MoveSpeed, false).SetEase(Ease.Linear));
		this.moveTween.Join(base.transform.DOLookAt(newPos, 0.2f, AxisConstraint.Y, new Vector3?(Vector3.up)));
	}

	public bool IsAlive()
	{
		return this.life > 0f;
	}

	/// <summary>
	/// Each mesh turns red and fades back to its cached colour over 0.2 s. The hit sound plays once
	/// for every mesh renderer.
	/// </summary>
	public void TakeDamage(float damage, Vector3 dir)
	{
		Sequence sequence = DOTween.Sequence();
		MeshRenderer[] componentsInChildren = base.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer meshRenderer in componentsInChildren)
		{
			meshRenderer.material.color = Color.red;
			sequence.Join(meshRenderer.material.DOColor(this.meshColorLookup[meshRenderer.gameObject.name], 0.2f));
			SfxSystem.inst.PlayFromBank("VikingHitByArrow", base.transform.position, null);
		}
		// With lifeMax 3 and 1 damage per hit, the third hit calls Kill.
		this.life -= damage;
		if (this.life <= 0f)
		{
			this.Kill(dir);
		}
		SfxSystem.inst.PlayFromBank("VikingDeath", base.transform.position, null);
	}

	/// <summary>
	/// The raider tints red and tips toward the blow, sinks 1 unit over 5 seconds, then releases
	/// itself back to the pool.
	/// </summary>
	private void Kill(Vector3 killingBlowDirection)
	{
		SfxSystem.inst.PlayFromBank("vikingdeath", base.transform.position, null);
		Sequence sequence = DOTween.Sequence();
		MeshRenderer[] componentsInChildren = base.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer meshRenderer in componentsInChildren)
		{
			sequence.Join(meshRenderer.material.DOColor(Color.red, 0.5f));
		}
		// The up axis is rotated toward killingBlowDirection.xz() and combined with the current
		// rotation, so the body falls along the blow.
		Quaternion quaternion = Quaternion.FromToRotation(Vector3.up, killingBlowDirection.xz());
		quaternion *= base.transform.rotation;
		sequence.Join(base.transform.DOLocalRotate(quaternion.eulerAngles, 0.5f, RotateMode.Fast));
		sequence.Append(base.transform.DOMoveY(base.transform.position.y - 1f, 5f, false));
		sequence.AppendCallback(delegate()
		{
			this.Release();
		});
	}

	public void _SetTarget(GameObject t)
	{
		this.target.Set(t);
	}

	public bool IsDone()
	{
		return this.status == Raider.Status.Done;
	}

	/// <summary>
	/// The random delay plus the padding always totals 0.25 s. For example, a 0.1 delay is followed
	/// by 0.15 of padding, so staggered cries stay in step.
	/// </summary>
	public Sequence BattleCry()
	{
		Sequence sequence = DOTween.Sequence();
		float num = UnityEngine.Random.value * 0.25f;
		sequence.AppendInterval(num);
		sequence.AppendCallback(delegate()
		{
			base.GetComponent<Animator>().SetTrigger("battlecry");
		});
		sequence.AppendInterval(0.25f - num);
		return sequence;
	}

	/// <summary>
	/// Only Torchmen light their torch; Init puts every torch out.
	/// </summary>
	public void LightTorch()
	{
		if (this.type == Raider.RaiderType.Torchman)
		{
			this.torch.GetComponentInChildren<ParticleSystem>().enableEmission = true;
		}
	}

	public void PutOutTorch()
	{
		this.torch.GetComponentInChildren<ParticleSystem>().enableEmission = false;
	}

	/// <summary>
	/// The current position becomes the return point. _SetTarget must come first, or the next Tick
	/// finds the target invalid and sends the raider back at once.
	/// </summary>
	public void Attack()
	{
		this.startPos = base.transform.position;
		this.status = Raider.Status.HeadingToTarget;
	}

	public bool CarryingVillager()
	{
		return this.personMount.childCount > 0;
	}

	public void MoveAlongPath(float dt)
	{
		// The distance budget for this frame is MoveSpeed * dt, cut to 35 % in water. For example,
		// speed 1 and dt 0.5 give 0.5; a waypoint 0.2 away is reached and removed, leaving 0.3 for
		// the next one.
		float num = this.MoveSpeed * dt * (this.inWater ? 0.35f : 1f);
		float num2 = this.activeRotationalSpeed * dt;
		while (this.travelPath.Count > 0 && num > 0f)
		{
			float num3 = Vector3.Distance(this.xform.localPosition, this.travelPath[0]);
			Vector3 vector = Vector3.MoveTowards(this.xform.localPosition, this.travelPath[0], num);
			if (vector != base.transform.position)
			{
				base.transform.rotation = Quaternion.LookRotation(vector.xz() - this.xform.localPosition.xz());
			}
			this.xform.localPosition = vector;
			// A waypoint is removed only if the budget reaches it; otherwise the budget goes
			// negative and the loop ends.
			if (num >= num3)
			{
				this.travelPath.RemoveAt(0);
			}
			num -= num3;
		}
	}

	public System.Guid guid;

	public GameObject sword;

	public GameObject torch;

	private Transform personMount;

	/// <summary>
	/// Built once on the first Init and then reused across pool cycles.
	/// </summary>
	private Dictionary<string, Color> meshColorLookup;

	private Raider.Status status = Raider.Status.Waiting;

	private Transform xform;

	private Raider.RaiderType type;

	private bool inWater;

	public bool debugDrawPath;

	public ParticleSystem wake;

	private Tween struggleTween;

	internal Sequence moveTween;

	/// <summary>
	/// Phase of the walk bounce, from 0 to 1.
	/// </summary>
	private float totalTime;

	public float bounceSpeed = 1f;

	public float bounceMagnitude = 1f;

	private float lifeMax = 3f;

	private float life = 3f;

	private Target target = new Target();

	private Vector3 startPos;

	private float lastPathUpdate;

	private const float PATH_UPDATE_INTERVAL = 2f;

	private List<Vector3> travelPath = new List<Vector3>();

	private float activeRotationalSpeed = 360f;

	public float MoveSpeed = 1f;

	/// <summary>
	/// Pack captures position, rotation, start point and whether a villager is carried, and returns
	/// this same instance. Unpack restores only position and rotation.
	/// </summary>
	[Serializable]
	public class RaiderSaveData : SaveClass<Raider, Raider.RaiderSaveData>
	{
		public override Raider.RaiderSaveData Pack(Raider r)
		{
			this.position = r.transform.position;
			this.rotation = r.transform.rotation;
			this.startPosition = r.startPos;
			this.carryingVillager = r.CarryingVillager();
			return this;
		}

		public override Raider Unpack(Raider r)
		{
			r.transform.position = this.position;
			r.transform.rotation = this.rotation;
			return r;
		}

		public SerializableVector3 position;

		public SerializableQuaternion rotation;

		public SerializableVector3 startPosition;

		public bool carryingVillager;
	}

	/// <summary>
	/// Numbering starts at 1, and these values are passed to the animator's raidertype integer.
	/// </summary>
	public enum RaiderType
	{
		Swordsman = 1,
		Torchman
	}

	/// <summary>
	/// The usual order is Waiting, HeadingToTarget, ReturningToBoat, Done; Done can also be reached
	/// directly when no route is found.
	/// </summary>
	private enum Status
	{
		Waiting,
		HeadingToTarget,
		ReturningToBoat,
		Done
	}
}

/*
 * Runs an ogre that sleeps until Wake, then picks a building, walks to a reachable neighbouring
 * cell, and attacks until the building is gone. Once it has destroyed its quota or finds no
 * target, it walks back to where it woke and sleeps again. Update drives the Status state machine.
 * It also handles sinking in water, the damage flash, felling trees in each newly entered cell,
 * and the velocity estimate. All enabled, living monsters share the static monsters list, which
 * spreads their targets apart and answers nearest and nearby queries. The class also exposes
 * itself to projectiles through IProjectileHitable.
 */
using System.Collections.Generic;
using UnityEngine;
public class SiegeMonster : MonoBehaviour, IProjectileHitable
{
	private enum Status
	{
		Sleeping,
		Seeking,
		Attacking,
		Dying,
		Dead
	}
	/// <summary>
	/// Filled in OnEnable and emptied in OnDisable. A monster also leaves the list as soon as it
	/// starts dying, so the static queries ignore dying ogres.
	/// </summary>
	public static List<SiegeMonster> monsters = new List<SiegeMonster>();
	private Status status = Status.Sleeping;
	private Timer attackTimer = new Timer(1f);
	public float Speed = 0.5f;
	public float targetSyncDist=1.5f;
	public bool debugDrawPath=false;
	private Timer pathUpdateTimer=new Timer(0.5f);
	private List<Vector3> path=new List<Vector3>();
	private int pathIndex=0;
	private ogreanimcontroller animController;
	private Vector3 sleepPos;
	internal Vector3 lastPos;
	private Vector3 lastVel;
	private float damageFlashTime = 0f;
	public ParticleSystem wake;
	private Cell lastCell;
	private GameObject target;
	private Cell targetCell;
	public SkinnedMeshRenderer mesh;
	public Transform handBone;
	public Transform leftFoot;
	public Transform rightFoot;

	/// <summary>
	/// Buildings destroyed so far. Once this reaches desiredKill, Seeking heads back to sleepPos
	/// instead of a target.
	/// </summary>
	private int killCount = 0;

	private int desiredKill = 5;

	float IProjectileHitable.GetRadius()
	{
		return 1.0f;
	}
	
	Vector3 IProjectileHitable.GetPosition()
	{
		// The aim point is raised one unit above the feet, and the prediction ignores time and
		// returns that same point.
		return transform.position + new Vector3 (0, 1, 0);
	}
	
	Vector3 IProjectileHitable.GetPredictedPosition(float time)
	{
		return transform.position + new Vector3 (0, 1, 0);
	}
	
	Vector3 IProjectileHitable.GetVelocity()
	{
		return lastVel;
	}
	
	void IProjectileHitable.TakeProjectileDamage(float dmg, Vector3 incomingVel)
	{
		TakeDamage (dmg);
	}

	private void Start()
	{
		animController = GetComponent<ogreanimcontroller>();

		int TotalOgres = Player.inst.TotalWorkers();

		// Integer Random.Range excludes its maximum, so below 100 workers the quota is 1, from 100
		// to 300 it is 2 to 4, and above 300 it is 3 to 6.
		if(TotalOgres < 100)
			desiredKill = 1;
		else if(TotalOgres >=100 && TotalOgres <= 300)
			desiredKill = Random.Range(2,5);
		else
			desiredKill = Random.Range(3,7);
	}

	internal bool IsSleeping()
	{
		return status == Status.Sleeping;
	}

	internal bool IsDead()
	{
		return status == Status.Dead || status == Status.Dying;
	}

	public void TakeDamage(float D)
	{
		// The flash lasts longer for bigger hits: 10 damage gives 0.03 + 0.1 = 0.13 seconds.
		damageFlashTime = 0.030f + D * 0.01f;
		life -= D;
		if (life <= 0)
		{
			animController.TransitionToDying();
			status = Status.Dying;
			SiegeMonster.monsters.Remove(this);

			SfxSystem.inst.PlayFromBank("OgreDeath", transform.position);
		}
		else
		{
			SfxSystem.inst.PlayFromBank("OgreHitByArrow", transform.position);
		}
	}
	void OnEnable()
	{
		SiegeMonster.monsters.Add(this);
	}

	void OnDisable()
	{
		SiegeMonster.monsters.Remove(this);
		if (target)
		{
			RaiderSystem.inst.RemoveMark(target);
		}
	}

	private GameObject FindClosestTarget(List<Building> ignoreList)
	{
		var center = transform.position;
		// Despite the name, this holds a plain distance plus a crowding penalty, not a squared
		// distance.
		float closestSqrDist = float.MaxValue;
		GameObject closestBuilding = null;

		for (int i = 0; i < Player.inst.Buildings.Count; i++)
		{
			var building = Player.inst.Buildings[i];
			if (building.CategoryName == "rubble")
				continue;
			if(building.UniqueName == "keep")
				continue;
			if(building.CategoryName == "path")
				continue;

			if (ignoreList.Contains(building))
				continue;

			// target mark check
			if (RaiderSystem.inst.IsTargetMarked(building.gameObject))
				continue;

			if (building.IsDestroyed() == true)
				continue;
			
			float dist = ((building.transform.position) - center).magnitude;
			
			// Other monsters' targets within 3 units add (3 - d) * 5 to the distance. A target 1
			// unit away adds 10, which spreads ogres over different buildings. This monster's own
			// target is null here, because FindTargetIfNeeded returns early when one exists.
			for (int j = 0; j < SiegeMonster.monsters.Count; j++)
			{
				if (monsters[j].target)
				{
					float d = Vector3.Distance(monsters[j].target.transform.localPosition, building.transform.localPosition);
					float m = Mathf.Max(3 - d, 0);
					dist += m * 5;
				}
			}

			if (dist < closestSqrDist)
			{
				closestSqrDist = dist;
				closestBuilding = building.gameObject;
			}
		}
		
		return closestBuilding;
	}

	private void FindTargetIfNeeded()
	{
		if (target)
			return;
		
		List<Building> ignoreList = new List<Building>(Player.inst.Buildings.Count + 1);
		var center = transform.position;
		
		// Up to five candidates are rejected before giving up, and there are never more loop
		// passes than buildings. If no candidate is found, target stays null.
		for (int numTargets = Player.inst.Buildings.Count; ignoreList.Count < 5 && numTargets > 0; numTargets--)
		{
			var closest = FindClosestTarget(ignoreList);
			if (closest)
			{
				Cell closestNeigh = null;
				float closestNeighSqrDist = float.MaxValue;
				World.inst.GetNeighborCells(closest.GetComponent<Building>().GetCell(), ref scratchNeigbhors);
				// Of the four neighbours, the first one that does not block the path and has a
				// non-empty path is taken, because the first reachable one always beats MaxValue
				// and the loop then breaks.
				for (int i = 0; i < 4; i++)
				{
					if (scratchNeigbhors[i] == null)
						continue;
					if (World.BlocksFootPathForVikings(scratchNeigbhors[i]))
						continue;
					World.inst.FindOgrePathVikings(center, scratchNeigbhors[i].Center, ref scratchPath);
					if (scratchPath.Count > 0)
					{
						float sdist = (scratchNeigbhors[i].Center - center).sqrMagnitude;
						if (sdist < closestNeighSqrDist)
						{
							closestNeighSqrDist = sdist;
							closestNeigh = scratchNeigbhors[i];
							break;
						}
					}
				}
	
				if (closestNeigh != null)
				{
					target = closest;
					targetCell = closestNeigh;
					// Marking makes other monsters skip this building in FindClosestTarget.
					// OnDisable removes the mark.
					RaiderSystem.inst.MarkTarget(target);
					break; // found target!
				}

				ignoreList.Add(closest.GetComponent<Building>());
			}
		}
	}

	public void Wake()
	{
		if (status != Status.Sleeping)
			return;
		
		status = Status.Seeking;
		// Where the ogre returns and falls asleep once it has no target or has met its quota.
		sleepPos = transform.position;
	}

	private List<Vector3> scratchPath = new List<Vector3>();
	private Cell[] scratchNeigbhors = new Cell[4];

	private bool MoveTo(Vector3 targetPos, float dt)
	{
		var pos = transform.position;

		if(debugDrawPath)
		{
			for (int i=0; i<path.Count; ++i)
			{
				DebugEx.DrawCircle(path[i], 0.25f, Color.red, new Vector3(0, 1, 0), new Vector3(1, 0, 0), segments: 6);	
			}
		}

		// Arrival is measured only in the xz plane, within 0.25 units. The path is rebuilt
		// whenever the timer fires, and pathIndex restarts at 0.
		if ((pos - targetPos).xz().magnitude > 0.25f)
		{
			if (pathUpdateTimer.Update(dt))
			{
				World.inst.FindOgrePathVikings(pos, targetPos, ref path);
				pathIndex = 0;
			}

			if (path.Count > 0)
			{
				Vector3 targetPathPos = path[pathIndex];

	
				float moveSpeed = Speed * dt;
				animController.fwdVel = Speed;

				Vector3 separationVec = targetPathPos - pos;
				float distancePathPos = separationVec.magnitude;
				// When the step reaches the waypoint, the leftover distance carries on toward the
				// next one. With moveSpeed 0.05 and 0.02 to go, the step lands on the waypoint and
				// moves 0.03 further.
				if (distancePathPos <= moveSpeed || distancePathPos == 0)
				{
					pos = targetPathPos;
					pathIndex++;

					if (pathIndex < path.Count)
					{
						pos = Vector3.MoveTowards(pos, path[pathIndex], moveSpeed - distancePathPos);
					}					
				}
				else
				{
					pos += separationVec / distancePathPos * moveSpeed;
				}



				// The computed step only sets the facing and animController.fwdVel; this method
				// never writes transform.position.
				var lookDir = (pos - transform.position).xz().normalized;
				// Turns at most 120 degrees per second toward the step direction.
				transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(lookDir), 120 * Time.deltaTime); 
			}

			return false;
		}
		else
		{
			return true;
		}
	}

	private void Update()
	{
		float dt = Time.deltaTime;

		switch (status)
		{
		case Status.Sleeping:
			// While asleep, the walk speed decays by 1 per second down to 0.
			animController.fwdVel -= Time.deltaTime;
			animController.fwdVel = Mathf.Max(animController.fwdVel, 0);
			break;

		case Status.Seeking:

			// Force repath
			if(target==null)
				pathUpdateTimer.CurrTime = 999;

			FindTargetIfNeeded();

			// With no target, or with the quota met, the ogre walks home, and reaching sleepPos
			// puts it back to sleep.
			if (!target || killCount >= desiredKill)
			{
				if (MoveTo(sleepPos, dt))
				{
					status = Status.Sleeping;
				}
			}
			else if (target)
			{
				// The direction from the building to its chosen cell is snapped to one axis. The
				// attack faces the opposite way, straight at the building.
				var dirToCell = targetCell.Position - target.transform.position;
				dirToCell = Mathff.GetPrimaryAxis(dirToCell.xz());
				
				if (MoveTo(targetCell.Center, dt))
				{
					status = Status.Attacking;
					animController.TransitionToAttacking(targetCell.Center, Quaternion.LookRotation(-dirToCell), 0.5f);
				}
			}
			break;

		case Status.Attacking:
			// A destroyed target compares equal to null in Unity, so the ogre goes back to
			// seeking.
			if (target == null)
			{				
				TransitionToSeeking();				
			}
			break;

		case Status.Dying:
			// After five seconds of dying the object is destroyed, which runs OnDisable and clears
			// its target mark.
			deathTimer -= Time.deltaTime;
			if (deathTimer <= 0)
			{
				Destroy(gameObject);
			}
			break;

		}

		{
			// Water check
			float yOffset = 0;
			var cell = World.inst.GetCellData(transform.localPosition);
			// Water counts only when no path is built on that cell. There the first child model
			// sinks 0.2 units and the wake particles play.
			bool inWater = cell != null && cell.Type == ResourceType.Water && !cell.StructureCompareCategory("path");
			if( inWater)
			{
				if (wake.isStopped)
					wake.Play();

				yOffset = -0.2f;
			}
			else
			{
				if (!wake.isStopped)
					wake.Stop();
			}

			var model = transform.GetChild(0);
			var pos = model.transform.localPosition;
			// Each frame the model closes dt * 10 of the gap to the target height, about a sixth
			// at 60 fps.
			pos.y = Mathf.Lerp(pos.y, yOffset, dt * 10);
			model.transform.localPosition = pos;
		}

		if (damageFlashTime > 0)
		{
			damageFlashTime -= dt;
			if (damageFlashTime <= 0)
				mesh.material.SetFloat("_DamageAlpha", 0);
			else
				mesh.material.SetFloat("_DamageAlpha", 1);
		}

		if (status != Status.Sleeping)
		{
			var cell = World.inst.GetCellData(transform.position);
			// Trees are felled once per cell entered, not every frame, because lastCell remembers
			// the previous cell.
			if (cell != lastCell && cell != null)
			{
				TreeSystem.inst.FellAllTrees(cell);
			}
			lastCell = cell;
		}

		// A finite-difference velocity over the last frame, reported to projectiles by
		// GetVelocity.
		lastVel = (transform.position - lastPos) / dt;
		lastPos = transform.position;

		DebugEx.DrawSphere (rightFoot.position, 0.25f, Color.red, 16.0f, -1.0f);
		DebugEx.DrawSphere (leftFoot.position, 0.25f, Color.red, 16.0f, -1.0f);
	}

	internal static SiegeMonster ClosestMonster(Vector3 pos)
	{
		SiegeMonster result = null;
		float rSqrMag = float.MaxValue;
		for (int i = 0; i < monsters.Count; ++i)
		{
			// Sleeping monsters are included, and the result is null when the list is empty.
			float sqrMag = (monsters [i].transform.position - pos).sqrMagnitude;
			if (sqrMag < rSqrMag)
			{
				rSqrMag = sqrMag;
				result = monsters [i];
			}
		}
		return result;
	}

	private void Hit()
	{
		Vector3 handPos = handBone.transform.position;
		if (target)
		{
			// The hit point is halfway between the ogre and the building centre, at hand height,
			// and each hit deals 1 damage.
			Vector3 hitPos = Vector3.Lerp(transform.position, target.GetComponent<Building>().Center(), 0.5f);
			hitPos.y = handPos.y;
			target.GetComponent<Building>().TakeDamage(1f, hitPos);
			var hitEffect = EffectsMan.inst.WallHitEffect.Create(handPos);
			hitEffect.transform.rotation = Quaternion.LookRotation(-transform.forward);
			hitEffect.Play();
		}

		// A destroyed building counts toward the quota and triggers the despair effect. In either
		// case the target is cleared and the ogre goes back to seeking.
		if (target == null || target.GetComponent<Building>().IsDestroyed())
		{
			if (target && target.GetComponent<Building>().IsDestroyed())
			{
				Player.inst.SetDespairForVikings();
				killCount++;
			}
			TransitionToSeeking();
		}
	}

	private void TransitionToSeeking()
	{
		target = null;
		status = Status.Seeking;
		animController.TransitionToWalking();
	}

	public float life = 100f;

	private float deathTimer = 5;

	private void Step()
	{
		// The effect spawns at whichever foot is higher at that moment.
		Vector3 footPos = rightFoot.position.y > leftFoot.position.y ? 
			rightFoot.position : leftFoot.position;
		EffectsMan.inst.GroundImpactEffect.CreateAndPlay(footPos);
		DebugEx.DrawSphere(footPos, 0.35f, Color.red, 16.0f, -1.0f);
		// play sfx
		SfxSystem.inst.PlayFromBank("OgreFootstep", transform.position);
	}

	internal static bool AnyAliveNearby(float Radius, Vector3 pos)
	{
		for (int i = 0; i < monsters.Count; i++)
		{
			var sqrMag = (monsters[i].transform.position - pos).sqrMagnitude;
			// Only seeking or attacking ogres count. The radius is squared so no square root is
			// needed.
			if (monsters[i].status == Status.Attacking || monsters[i].status == Status.Seeking)
			{
				if (sqrMag < (Radius * Radius))
					return true;
			}
		}
		return false;
	}
}

/*
 * Gives a built building a ranged attack. Update periodically picks an enemy in range through
 * GetTarget, counts down AttackTime, and asks ProjectileSystem to fire at the target. FullRange
 * extends the base range using the keep level and the structures on the cell, and the radius
 * display shows the same value.
 */
using UnityEngine;

public class ProjectileDefense : MonoBehaviour {

	public Projectile          projectilePrefab;
	private Building b;
	private static int updateFrameCount = 0;
	private int updateFrame=0;
	public Transform  overrideFireTransform;

	public float AttackRange = 2;
	public float AttackTime  = 2;

	private float attackTimer = 0;

	internal GameObject attackTarget = null;
	internal bool suppressFiring = false;
	// Use this for initialization
	void Start () {
		// A shared counter gives each defense its own frame offset, which spreads retargeting over
		// different frames.
		updateFrame = updateFrameCount++;
		b = GetComponentInParent <Building>();
	}
	void OnBuildingPlacement(){
		RefreshRangeUI ();
	}
	internal void RefreshRangeUI(){
		RadiusDisplay d = GetComponent <RadiusDisplay>();
		d.middle.y = -transform.position.y + 0.1f;
		d.Radius = FullRange (AttackRange, transform.position);
		d.UpdateRadius ();
	}

	private int frameCount=0;
	public static float FullRange(float baseRange, Vector3 pos){
		int keepBonus = 0;
		Keep keep = Player.inst.keep;
		if (keep != null) 
		{
			if (keep.level == 2)
				keepBonus = 1;
		}
		Cell c = World.inst.GetCellData (pos);
		// For example, base 2 with the keep at level 2 and two structures on the cell gives 2 + 1
		// + 1.5 = 4.5.
		return baseRange + keepBonus + (c != null ? (c.OccupyingStructure.Count * 0.75f) : 0);
	}
	public static GameObject GetTarget(Vector3 pos, float range)
	{
		GameObject target = null;
		GameObject t = RaiderSystem.inst.ClosestRaider(pos,true);
		if (TestRange (t, pos, range))
			target = t;


		// Later checks overwrite earlier ones, so an in-range siege monster wins over a dragon,
		// and a dragon wins over a raider.
		if (DragonSpawn.inst.currentDragons.Count > 0) 
		{
			var dragon = DragonSpawn.inst.ClosestDragon (pos);
			if (dragon && TestRange(dragon.gameObject,pos,range))
				target =dragon.gameObject;

		}
		var siegeMonster = SiegeMonster.ClosestMonster(pos);
		if (siegeMonster != null  && TestRange(siegeMonster.gameObject, pos,range)) target = siegeMonster.gameObject;
		return target;
	}

	public static bool TestRange(GameObject target, Vector3 pos,float range)
	{
		if (target) 
		{
			// Distance is measured on the horizontal xz plane, so height differences are ignored;
			// the target must be strictly closer than range.
			Vector3 dif = target.transform.position.xz () - pos.xz ();
			float distance = dif.magnitude;
			if (distance < range) 
			{
				return true;
			}
		}
		return false;
	}


	// Update is called once per frame
	void Update () {

		if (GameUI.inst.CursorObj == b) 
		{
			RefreshRangeUI ();
		}


		if (!b.IsBuilt ())
			return;

		frameCount++;

		if (frameCount % 30 == updateFrame) {
			attackTarget = GetTarget (transform.position, FullRange (AttackRange, transform.position));
		}
		attackTimer = Mathf.Max (0f, attackTimer - Time.deltaTime);
		if (attackTimer <= 0f && attackTarget && !suppressFiring) {
			attackTimer = AttackTime;
			// The target is picked again just before firing, since the cached one may have left
			// range or been destroyed.
			attackTarget =GetTarget( transform.position, FullRange (AttackRange, transform.position));
			if (attackTarget) 
			{
					// Lets other components on this object react to the shot; no receiver is
					// required.
					SendMessage ("FireProjectile", SendMessageOptions.DontRequireReceiver);
					Transform firePos=transform;
					if (overrideFireTransform) firePos = overrideFireTransform;
                    ProjectileSystem.inst.FireProjectile(firePos, attackTarget.GetComponent<MonoBehaviour>() as IProjectileHitable, projectilePrefab); 
            }
		}

	}
}

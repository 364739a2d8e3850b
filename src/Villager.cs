/*
 * Models one pooled townsperson: identity, home and job links, hunger and sickness flags, skills,
 * carried resources, foot-path movement and thought display. UpdateMind advances along travelPath,
 * animates bounce and turning, and every half second runs FixedTick for speed, thought text, the
 * thought bubble and skill learning. UpdatePlacement picks a destination from the job and home
 * state, and MoveTo or TeleportTo then set travelPath. Carried resources are parented to
 * ShoulderMount in a stack and handed back through DropResources. VillagerSaveData stores the
 * persistent fields and rebuilds carried items on load.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Assets;
using Assets.Interface;
using Assets.Code;

public class Villager : PooledObject, IResourceCarrier
{
    public Guid guid;
    public string name = "";
    public Guid Guid { get => guid; }
    internal IResidence home;
    internal Job job;
	public string textThought = "";
    public float hunger;
    /// <summary>
    /// Compared against 1: one missed meal shows the hungry variant, and two or more show the
    /// critical one.
    /// </summary>
    internal int missedMeal = 0;
    public List<Skill> skills = new List<Skill>();
    public bool sick = false;
    public float sickTime = 0.0f;
	float activeRotationalSpeed = 360f;
    float activeSpeed = 1.0f;
    const float defaultSpeed = 1.0f;
    /// <summary>
    /// Speed multiplier for water cells without a path. For example, it cuts speed 1 to 0.25.
    /// </summary>
    float waterMult = 0.25f;
    internal bool paralyzed = false;
    List<Vector3> travelPath = new List<Vector3>();
    private Vector3 workPosition = Vector3.zero;
    public bool debugDrawPath = false;
    public GameObject Item;
    public GameObject Hose;
    public GameObject Hammer;
    public GameObject Axe;
    public GameObject Pick;
    public GameObject Hoe;
    public GameObject DoctorOutfit;
    public GameObject FarmerOutfit;
    public GameObject ShoulderMount;
    Quaternion desiredDirection = Quaternion.identity;
	Quaternion stoppedDirection = Quaternion.identity;
    float learnRate = 0.001f;
    public ThoughtBubble thought;
    public Transform body;
    public Transform head;
    float textThoughtTime = 0.0f;
    Transform xform;
    List<FreeResource> HeldResources = new List<FreeResource>();
	public ResourceAmount defaultCarryCapacity;
	float happyThought = 0.0f;
	float fixedTime = 0.0f; // Keeps track of time passed for use in FixedTick() method.

	void Awake() {
        disableBuiltInTickable = true;
    }
    public Villager Create(Vector3 p) {
        return (Villager)Alloc(p);
    }
    public override void Init()
    {
        // Objects come back from the pool, so Init resets every per-life field. Hunger starts at a
        // random value in [0, SecondsPerEat).
        xform = transform;
        name = NameList.GetRandomName();
        totalTime = UnityEngine.Random.Range(0.0f, 10.0f);
        hunger = UnityEngine.Random.Range(0.0f, Player.inst.SecondsPerEat);
        guid = System.Guid.NewGuid();
		home = null;
		job = null;
		workPosition = Vector3.zero;
		body.GetComponent<MeshRenderer>().material = World.inst.villagerColors[UnityEngine.Random.Range(0, World.inst.villagerColors.Count())];
        head.GetComponent<MeshRenderer>().material = World.inst.villagerSkin[UnityEngine.Random.Range(0, World.inst.villagerSkin.Count())];
        // The bubble is created on the first Init only. Shutdown just deactivates it, so later
        // lives reuse the same instance.
        if (!thought) {
            thought = Instantiate(Player.inst.thoughtPrefab);
            thought.anchorObj = this.transform;
        }
        thought.scaleMod = 0.7f;
        thought.SetVisible(false, true);
        textThought = "";
        missedMeal = 0;
        sick = false;
        sickTime = 0.0f;
        happyThought = 0.0f;
        paralyzed = false;
    }
    public override void Shutdown()
    {
        thought.gameObject.SetActive(false);
        base.Shutdown();
    }
    public IResidence Residence { get => home;
		set {
			home = value;
		}
    }
    public void HealSickness() {
        sick = false;
    }
    public void BecomeSick() {
        sick = true;
        sickTime = 0.0f;
    }
    public void Paralyze() {
        paralyzed = true;
    }
	public void QuitJob()
	{
        // The tools are hidden in every case. When employed, the job is notified first, both links
        // are cleared, and UpdatePlacement sends the villager home or to a road.
        Axe.SetActive(false);
        Hammer.SetActive(false);
		if (job != null)
        {
            job.OnEmployeeQuit();

            job.employee = null;
            job = null;
            UpdatePlacement(false);
        }
	}
	public void SetHome(IResidence home)
    {
        // The residence registers the villager before the link is stored. A previous home is not
        // detached here; LeaveHome does that.
        home.AddResident(this);
        Residence = home;
    }
    public void LeaveHome() {
        if (home != null) home.RemoveResident(this);
        Residence = null;
    }

	public void UpdatePlacement(bool instant = false)
    {
        if (paralyzed) {
            return;
        }
        // Only a jobless villager is moved here. With a home, it goes to the slot the home
        // assigns.
        if (job == null && home != null)
        {
            // go to home position
            Vector3 p = home.GetPositionForPerson(this);
            if (instant) {
                TeleportTo(p);
            } else {
                MoveTo(p);
            }
        } else if (job == null && home == null) {
            // find a road to stand on
            Vector3 offset = Vector3.Lerp(Vector3.zero, new Vector3(1, 0, 1), UnityEngine.Random.value);
            // Looks within 10 for a fire-free road cell. The fallback accepts empty non-resource
            // cells or any fire-free non-resource cell. If both searches fail, the villager stays
            // put.
            Cell c = World.inst.FindMatchingSurroundingCell(transform.position, true, 10, (Cell cell) => {
                return cell.BottomStructureIs<Road>() && cell.GetAssociatedData<Fire>()==null;
            });
            if (c == null) {
                // no roads nearby, just stand in some grass
                c = World.inst.FindMatchingSurroundingCell(transform.position, true, 10, (Cell cell) => {
                    return (cell.OccupyingStructure.Count == 0 && cell.Type == ResourceType.None) || (cell.Type == ResourceType.None && cell.GetAssociatedData<Fire>() == null);
                });
            }
            if (c != null) {
                if (instant) {
                    TeleportTo(c.Position + offset);
                } else {
                    MoveTo(c.Position + offset);
                }
            }
        }
    }
    void SetTextThought(string t,float time)
    {
        textThoughtTime = time;
        textThought = t;
    }
    void UpdateTextThoughts(float dt)
    {
        // A new text thought is chosen only when the current one expires. Status messages last 0.1
        // s, so they refresh almost at once, while general thoughts last 15 to 29 s.
        textThoughtTime -= dt;
        if (textThoughtTime < 0.0f)
        {
            if(sick) {
                SetTextThought( "感染瘟疫",0.1f);
            } else if (missedMeal > 0) {
                if (missedMeal == 1)
                {
                    SetTextThought("饥饿，我家没食物了。",0.1f);
                } else
                {
                    SetTextThought("挨饿，我家没食物了。",0.1f);
                }
            }
            else if (Residence == null)
            {
                SetTextThought("想要个居住的地方",0.1f);
            } else
            {
                String thought = "";
                // Dragon thoughts come first. Within 30 s of a placement, r > 50 over 0–99 gives a
                // 49-in-100 chance of the newest building's thoughtOnBuilt. Otherwise a random
                // general thought is used.
                if (DragonSpawn.inst.currentDragons.Count > 0)
                {
                        thought = Player.inst.dragonThoughts[UnityEngine.Random.Range(0,Player.inst.dragonThoughts.Length)];
                }
                if (thought == "" && Time.time - World.inst.timeLastPlaced < 30)
                {
                    int r = UnityEngine.Random.Range(0, 100);
                    if ( r > 50 )
                    {
                        thought = Player.inst.Buildings[Player.inst.Buildings.Count - 1].thoughtOnBuilt;
                    }
                }
                if(thought =="") {
                        thought = Player.inst.villagerThoughts[UnityEngine.Random.Range(0,Player.inst.villagerThoughts.Length)];
                }
                SetTextThought(thought, UnityEngine.Random.Range(15, 30));
            }
        }
    }

    internal void DestroyResources()
    {
        // Each held resource is released rather than dropped, then the list is emptied.
        for (int i = 0; i < HeldResources.Count; i++)
        {
            HeldResources[i].Release();
        }
        HeldResources.Clear();
    }
    void FixedTick(float dt) {
        UpdateSpeed();
        UpdateTextThoughts(dt);
        UpdateThoughtBubble(dt);
        UpdateSkills(dt);
    }
    /// <summary>
    /// Priority order: paralysis hides the bubble, then sickness, hunger and homelessness each show
    /// an icon. When none apply and an image is still showing, the bubble turns Satisfied for 3 s
    /// and then hides.
    /// </summary>
    void UpdateThoughtBubble(float dt) {
        if (paralyzed) {
            thought.SetVisible(false);
        } else if (sick) {
            thought.SetImage(ThoughtBubble.ThoughtImage.Plague);
            thought.SetVisible(true);
        } else if (missedMeal > 0) {
            if (missedMeal == 1) {
                thought.SetImage(ThoughtBubble.ThoughtImage.Food);
                thought.SetVisible(true);
            } else {
                thought.SetImage(ThoughtBubble.ThoughtImage.FoodCritical);
                thought.SetVisible(true);
            }
        }
        else if (Residence == null) {
            thought.SetImage(ThoughtBubble.ThoughtImage.House);
            thought.SetVisible(true);
        }
        else if(thought.gameObject.activeSelf && thought.GetImage() != ThoughtBubble.ThoughtImage.None) {
            thought.SetImage(ThoughtBubble.ThoughtImage.Satisfied);
            happyThought = 3.0f;
        }
        if(happyThought > 0.0f) {
            happyThought -= dt;
            if(happyThought <= 0.0f) {
                thought.SetVisible(false);
            }
        }
    }
    void UpdateSkills(float dt) {
        if(job == null) { return; }
        if(job.employer is Building) {
            bool learn = false;
            Building employer = (job.employer as Building);
            // Learning applies only at a built employer that names a skill. The first tick adds
            // that skill at 0, and gains begin on the next tick.
            if (employer.skillUsed.Length > 0 && employer.IsBuilt()) {
                for(int i = 0; i < skills.Count; i++) {
                    if(skills[i].name == employer.skillUsed) {
						// Editor-only hotkey L sets the skill to its maximum.
						if (UnityEngine.Application.isEditor && GameState.inst.AlphaNumericHotkeysEnabled && Input.GetKeyDown(KeyCode.L))
						{
							skills[i].value = 1.0f;
						}
						// The gain is the accumulator value times learnRate. FixedTick fires once
						// that accumulator passes 0.5, so 0.52 adds 0.00052, capped at 1.
						skills[i].value += fixedTime * learnRate;
                        if (skills[i].value > 1.0f) {
                            skills[i].value = 1.0f;
                        }
                        learn = true;
                        break;
                    }
                }
                if (!learn) {
                    Skill s = new Skill();
                    s.name = employer.skillUsed;
                    s.value = 0;
                    skills.Add(s);
                }
            }
        }
    }
	float totalTime = 0f;
	public float bounceSpeed = 3f;
	public float bounceMagnitude = 0.5f;

	public int GetCarryCapacity(FreeResourceType type)
	{
		// defaultCarryCapacity must be assigned, since it starts at zero.
		return defaultCarryCapacity.Get(type);

	}

	public int GetRemainingCapacity(FreeResourceType type)
	{
		int num = 0;
		for(int i = 0; i < HeldResources.Count; i++)
		{
			if(HeldResources[i].type == type)
			{
				num++;
			}
		}
		// Capacity minus the held items of that type. For example, capacity 3 with two held gives
		// 1.
		return defaultCarryCapacity.Get(type) - num;
		
	}

	public int CarryingCount()
	{
		return HeldResources.Count;
	}

	public ResourceAmount GetCarriedResourceAmount()
	{
		ResourceAmount r = new ResourceAmount();
		for(int i = 0; i < HeldResources.Count; i++)
		{
			// Each held object counts as one unit of its type.
			r.Add(HeldResources[i].type,1);
		}
		return r;
	}

	public void PickupResource(FreeResource resource)
    {
        // Sums the height of the existing stack so the new item slides on top. Two items 0.3 tall
        // put the third at local y 0.6.
        float totalHeight = HeldResources.Aggregate(0.0f, (sum, x) => sum + x.GetComponentInChildren<MeshRenderer>().bounds.size.y);

        // World position is kept on reparenting, so the tween animates from where the item was to
        // its slot.
        resource.transform.SetParent(ShoulderMount.transform, true);
        resource.transform.DOLocalMove(new Vector3(0, totalHeight, 0), 0.5f);
        resource.transform.DOLocalRotate(Quaternion.identity.eulerAngles, 0.5f);
        resource.Holder = this;

		switch (resource.type)
		{
			case FreeResourceType.Tree:
				SfxSystem.inst.PlayFromBank("woodcollect", transform.position);
				break;
			case FreeResourceType.Stone:
				SfxSystem.inst.PlayFromBank("stonecollect", transform.position);
				break;
			case FreeResourceType.Wheat:
				SfxSystem.inst.PlayFromBank("wheatcollect", transform.position);
				break;
		}

		HeldResources.Add(resource);
    }

    public void DropResources(ref List<FreeResource> droppedResources)
    {
        float verticalOffset = 0.0f;

        Vector3 basePos = transform.position;
        Cell dropCell = World.inst.GetCellData(basePos);

        // Off-map drops go to the keep. On a cell that blocks foot paths, the items go to a free
        // cell within 10, or to the keep's cell centre if none is found.
        if (dropCell == null) {
            basePos = Player.inst.keep.transform.position;
        } else if (World.GetBlocksFootPath(dropCell)) {
            Cell free = World.inst.FindMatchingSurroundingCell(World.inst.GetCellData(basePos), false, 10, (cell) => {
                return !World.GetBlocksFootPath(cell);
            });

            if (free == null) {
                free = Player.inst.keep.GetComponent<Building>().GetCell();
            }
            basePos = free.Center;
        }

        foreach (var r in HeldResources)
        {
            droppedResources.Add(r);
            r.transform.SetParent(null);
            // Items stack upward from y 0 by their mesh heights and share one x and z.
            basePos.y = verticalOffset;
            r.transform.DOMove(basePos, 0.75f);
            r.Holder = null;
            verticalOffset += r.GetComponentInChildren<MeshRenderer>().bounds.size.y;
		}

		if(droppedResources.Count > 0)
		{
			// The delivery sound follows the first entry of droppedResources.
			switch (droppedResources[0].type)
			{
				case FreeResourceType.Tree:
					SfxSystem.inst.PlayFromBank("wooddeliver", transform.position);
					break;
				case FreeResourceType.Stone:
					SfxSystem.inst.PlayFromBank("stonedeliver", transform.position);
					break;
				case FreeResourceType.Wheat:
					SfxSystem.inst.PlayFromBank("wheatdeliver", transform.position);
					break;
			}
		}
        HeldResources.Clear();
    }

    public void UpdateMind(float dt)
    {
        // delta is the walking distance available in this call. angDelta is the turning limit in
        // degrees.
        float delta = activeSpeed * dt;
        float angDelta = activeRotationalSpeed * dt;
        if (paralyzed) {
            return;
        }
        if (debugDrawPath)
        {
            if (travelPath.Count > 0)
            {
                Debug.DrawLine(travelPath[0], transform.position, Color.red);
                for (int i = 1; i < travelPath.Count; ++i)
                {
                    Debug.DrawLine(travelPath[i], travelPath[i - 1], Color.red);
                }
            }
        }
        // Spends the budget across waypoints. With budget 1.5 and waypoints 1 and 2 away, it
        // reaches the first, removes it, then moves 0.5 toward the second and exits once delta
        // goes negative.
        while (travelPath.Count > 0 && delta > 0)
        {
            var dist = Vector3.Distance(xform.localPosition, travelPath[0]);
            //natural step towards the destination
            Vector3 naturalStep = Vector3.MoveTowards(xform.localPosition, travelPath[0], delta);

            if(naturalStep != transform.position) {
                desiredDirection = Quaternion.LookRotation(naturalStep.xz() - xform.localPosition.xz());
            }
            xform.localPosition = naturalStep;
            if (delta >= dist)
            {
                travelPath.RemoveAt(0);
                if(travelPath.Count == 0) {
                    // Arriving at the last waypoint turns the villager to the facing chosen by
                    // MoveTo.
                    desiredDirection = stoppedDirection;
                }
            }
            delta -= dist;
        }

        

        float bounce = 0;
        float time = 1f;
        float speed = 1f;
        Cell xCell = World.inst.GetCellData(xform.localPosition);
        // Wading off-path lowers the body by 0.3, shrinks the bounce to 35% and halves the phase
        // rate.
        if (xCell != null && xCell.Type == ResourceType.Water && xCell.StructureCompareCategory("path") == false) {
            bounce = -0.3f;
            time = .35f;
            speed = .5f;
        }

        // The phase wraps to 0 past 1, the span sampled from walkBounce.
        totalTime += dt * bounceSpeed * speed;
        if (totalTime > 1)
        {
            totalTime = 0;
        }
        if (travelPath.Count > 0)
        {
            bounce += Player.inst.walkBounce.Evaluate(totalTime) * bounceMagnitude * time;
        }

        Vector3 pos = transform.GetChild(0).localPosition;
        // Eases toward the target height. At 30 fps, dt × 30 equals 1, so the body reaches it each
        // frame.
        pos.y = Mathf.Lerp(pos.y, bounce, dt * 30);
        transform.GetChild(0).localPosition = pos;

        transform.rotation = Quaternion.RotateTowards(transform.rotation, desiredDirection, angDelta);

        // FixedTick runs at most once per call with a fixed 0.5 s step, and the modulo keeps the
        // remainder. An accumulation of 1.2 runs once and keeps 0.2.
        float targetedFixedTimeStep = 0.5f;
        fixedTime += dt;
        if (fixedTime > targetedFixedTimeStep) {
            FixedTick(targetedFixedTimeStep);
            fixedTime %= targetedFixedTimeStep;
        }
    }

    public float FindSkill(string name) {
        for(int i = 0; i < skills.Count; i++) {
            if(skills[i].name == name) {
                return skills[i].value;
            }
        }
        // Skills the villager has never used read as 0.
        return 0;
    }
    public void UpdateSpeed() {
        Cell localCell = World.inst.GetCellData(transform.localPosition);
        // Path cells give 1.5 and other cells 1. Off-path water multiplies by waterMult and
        // sickness halves it, so a sick villager wading moves at 0.125.
        if( localCell != null && localCell.OccupyingStructure.Count > 0 && localCell.StructureCompareCategory("path")) {
            activeSpeed = 1.5f;
        } else {
            activeSpeed = 1f;
        }
        if (localCell != null && localCell.Type == ResourceType.Water) {
            if (localCell.StructureCompareCategory("path") == false) {
                activeSpeed *= waterMult;
            }
        }
        if (sick) {
            activeSpeed *= .5f;
        }
    }
    public bool IsTraveling()
    {
        return travelPath.Count > 0;
	}

	public void MoveTo(Vector3 newPos, Quaternion finalRotation)
	{
		MoveTo(newPos);
		// Assigned after MoveTo, so it overrides the facing MoveTo derived, even when no path was
		// found.
		stoppedDirection = finalRotation;
	}

    public void TeleportTo(Vector3 newPos) {
        travelPath.Clear();
        transform.position = newPos;
    }
    public bool MoveTo(Vector3 newPos)
    {
        // Exact equality: a villager already at the target clears its path and reports success.
        if (newPos.Equals(transform.position))
        {
            travelPath.Clear();
            return true;
        }
        World.inst.FindFootPath(transform.position, newPos, ref travelPath);
        // An empty path from FindFootPath counts as no route.
        if (travelPath.Count == 0)
        {
            return false;
        }

		// Appends the exact destination after the path's last point. The resting facing is the
		// horizontal direction of that final leg, left unchanged if the leg has zero length.
		Vector3 originalPos = travelPath.Last();
		travelPath.Add(newPos);
		if((newPos - originalPos).sqrMagnitude > 0)
		{
			stoppedDirection = Quaternion.LookRotation(Vector3.Normalize((newPos - originalPos).xz()), Vector3.up);
		}
		return true;
    }
    public void SetWorkPosition(Vector3 newWorkPosition) {
        workPosition = newWorkPosition;
    }

    [System.Serializable]
    public class VillagerSaveData : SaveClass<Villager, VillagerSaveData>
    {
        public float hunger;
        public Guid guid;
        public string name = "";
        public SerializableVector3 pos;
        public float age = 0;
        public SerializableVector3 workPos;
        public bool sick;
        public float sickTime;
        public List<Skill> skills;
        public int carryCount;
        public FreeResourceType carryType;

        public override VillagerSaveData Pack(Villager v)
        {
            hunger = v.hunger;
            guid = v.guid;
            pos = v.transform.position;
            workPos = v.workPosition;
            sick = v.sick;
            sickTime = v.sickTime;
            skills = v.skills;
            name = v.name;
            // Only the count and the first item's type are stored, so loading recreates that many
            // items, all of one type.
            carryCount = v.HeldResources.Count;
			if(carryCount > 0)
			{
				carryType = v.HeldResources[0].type;
			}
            return this;
        }

        public override Villager Unpack(Villager v)
        {
            v.hunger = hunger;
            v.guid = guid;
            v.transform.position = pos;
            v.workPosition = workPos;
            v.sick = sick;
            v.sickTime = sickTime;
            v.skills = skills;
            v.name = name;
            for (int i = 0; i < carryCount; ++i) {
                // Rebuilt items go through PickupResource so they stack on the shoulder.
                // UpdatePlacement(true) then teleports a jobless villager home or to a nearby
                // road.
                v.PickupResource(FreeResourceManager.inst.GetPrefabFor(carryType).Create(v.transform.position));
            }
            v.UpdatePlacement(true);
            return v;
        }
    }
}

/*
 * Job that sends a villager to put out a fire, with the Fire as its employer. Each Update first
 * makes sure a villager is assigned, taking the closest suitable worker when none is, and then
 * advances a three-step task. The villager walks to the nearest water cell or built well, then to
 * a spot beside the fire or the burning building, and then sprays the fire every frame. A target
 * counts as reached when the villager is within 0.01 units of it.
 */
using UnityEngine;
using System;

public class FireFighter : Job
{
    private enum Task
    {
        NotWorried,FindWater,FightFire
    }

    private Task currentTask = Task.NotWorried;

    private Fire fireTarget = null;

    private Vector3 fireStandPosition;

    private Vector3 waterPosition;

    private bool fighting = false;

    private bool transitToFire = false;

    public FireFighter(Fire Owner) : base(Owner)
    {

    }

    /// <summary>
    /// Picks the worker closest to the place the fire assigns them. It skips workers already
    /// fighting fires, and also workers of ProjectileDefense buildings when a raider is within 40
    /// units of the fire.
    /// </summary>
    private void TryGrabEmployee()
    {
        Villager possibleEmployee = null;

        float closestWorker = float.MaxValue;
        for (int i = 0; i < Player.inst.Workers.Count; i++)
        {
            Villager w = Player.inst.Workers[i];

            if (w.job is FireFighter)
            {
                continue;
            }
            
            if (w.job != null && w.job.employer is Building)
            {
                if ((w.job.employer as Building).GetComponent<ProjectileDefense>())
                {
                    GameObject raider = RaiderSystem.inst.ClosestRaider(fireTarget.transform.position, false);
                    if (raider && Vector3.Distance(raider.transform.position, fireTarget.transform.position) < 40)
                    {
                        continue;
                    }
                }
            }

            if (Vector3.Distance(w.transform.position, employer.GetPositionForPerson(w)) < closestWorker)
            {
                closestWorker = Vector3.Distance(w.transform.position, employer.GetPositionForPerson(w));
                possibleEmployee = w;
            }
        }
        // The chosen worker quits any current job before taking this one.
        if (possibleEmployee)
        {
            if (possibleEmployee.job != null)
            {
                possibleEmployee.QuitJob();
            }

            employee = possibleEmployee;
            employee.job = this;
            employer.OnAssigned(employee);
        }
    }

    public bool Fighting { get { return fighting; } }

    public override void Update()
    {
        // Refreshed every frame from the employer.
        fireTarget = employer as Fire;

        // Without a villager the task resets, so a newly grabbed one starts again by fetching
        // water.
        if (!employee)
        {
            TryGrabEmployee();
            currentTask = Task.NotWorried;
        }
        
        if (!employee)
        {
            return;
        }

        Villager v = employee;
        Vector3 pos = v.transform.position;
        switch (currentTask)
        {
            case Task.NotWorried:
                currentTask = Task.FindWater;

                // A cell counts if it is a water resource or has a built well as its bottom
                // structure.
                bool IsWaterOrWell(Cell c)
                {
                    return c.Type == ResourceType.Water || ((c.BottomStructureIs<Well>() && c.BottomStructure.IsBuilt()));
                }

                Cell waterTarget = World.inst.FindMatchingSurroundingCell(pos, true, int.MaxValue, w => IsWaterOrWell(w));
                // If no water is found, the task stays at NotWorried and the search repeats next
                // frame.
                if (waterTarget != null)
                {
                    // The villager stands half a unit from the water cell's centre, on its own
                    // side.
                    waterPosition = waterTarget.Center + (pos - waterTarget.Center).normalized * 0.5f;
                    employee.MoveTo(waterPosition);
                    fighting = true;
                }
                else
                {
                    currentTask = Task.NotWorried;
                }
                
                break;
            case Task.FindWater:
                if (Vector3.Distance(pos,waterPosition) < 0.01f)
                {
                    employee.Item.SetActive(true);
                    employee.Hose.transform.GetChild(0).GetComponent<ParticleSystem>().enableEmission = false;
                    currentTask = Task.FightFire;
                    // With no structure on the fire's cell, stand half a unit from its centre on
                    // the villager's side; otherwise aim at a point on the building's box.
                    if (fireTarget.Cell.OccupyingStructure.Count <= 0)
                    {
                        fireStandPosition = fireTarget.Cell.Center + (pos - fireTarget.Cell.Center).normalized * 0.5f;
                    }
                    else
                    {
                        //We want to find the exit vector point for the fire
                        Building b = fireTarget.Cell.BottomStructure;
                        Vector3 dim = b.GetBounds();
                        Vector3 fireFlatPos = fireTarget.transform.position.xz();
                        // The box's min corner is the fire's flattened position and its size is
                        // the building's dimensions.
                        Bounds bounds = new Bounds(fireFlatPos + dim / 2.0f, dim);

                        //Ok we have our bounding box, now we should draw a vector from the worker to a random position in the box, and then get the exit point
                        //If this fails, something is wrong
                        Vector3 target = new Vector3(Mathf.Lerp(bounds.min.x, bounds.max.x,UnityEngine.Random.value), 0.1f, 
                                                        Mathf.Lerp(bounds.min.z, bounds.max.z, UnityEngine.Random.value));
                        // The target lies inside the box at height 0.1, so the ray from the
                        // villager should meet the box.
                        Ray ray = new Ray(pos, (target - pos).normalized);

                        float exitDistance;
                        if (!bounds.IntersectRay(ray, out exitDistance))
                        {
                            Debug.LogWarning("The raycast to building can only fail if building's bounding box is less than 0.1f tall");
                        }

                        Vector3 minimumCorner = b.GetCell().Position + new Vector3(0.1f, 0.0f, 0.1f);
                        Vector3 maximumCorner = minimumCorner + b.GetBounds() - new Vector3(0.1f, 0.0f, 0.1f);

                        // The point where the ray meets the box, flattened to the ground.
                        fireStandPosition = ray.GetPoint(exitDistance).xz();
                        // If that spot blocks walking, it is clamped into the rectangle between
                        // minimumCorner and maximumCorner.
                        if (World.GetBlocksFootPath(World.inst.GetCellData(fireStandPosition)))
                        {
                            //Remap it to be inside instead
                            fireStandPosition = new Vector3(Mathf.Clamp(fireStandPosition.x, minimumCorner.x, maximumCorner.x),
                                                            Mathf.Clamp(fireStandPosition.y, minimumCorner.y, maximumCorner.y),
                                                            Mathf.Clamp(fireStandPosition.z, minimumCorner.z, maximumCorner.z));
                        }
                        
                        // Debug line along the box diagonal, kept for 100 seconds.
                        Debug.DrawLine(fireTarget.transform.position, fireTarget.transform.position + dim, Color.cyan, 100);
                    }

                    employee.MoveTo(fireStandPosition);
                    transitToFire = true;

                }
                break;
            case Task.FightFire:
                if (transitToFire)
                {
                    // On arrival the hose is aimed at the fire cell's centre, its particles are
                    // turned on and a splash sound plays; spraying begins in the same frame.
                    if (Vector3.Distance(pos, fireStandPosition) < 0.01f)
                    {
                        transitToFire = false;
                        employee.Hose.transform.rotation = Quaternion.LookRotation(fireTarget.Cell.Center - employee.transform.position);
                        employee.Hose.transform.GetChild(0).GetComponent<ParticleSystem>().enableEmission = true;

                        SfxSystem.inst.PlayFromBank("VillagerWaterBucket", employee.transform.position);
                    }
                }
                if (!transitToFire)
                {
                    // Passes 0.025 per second of game time to PutOut, about 0.0004 per frame at 60
                    // frames per second.
                    fireTarget.PutOut(Time.deltaTime*0.025f);
                }
                break;
        }
    }

    /// <summary>
    /// After the base class handles the quit, the carried item is hidden and placement is updated.
    /// </summary>
    public override void OnEmployeeQuit()
    {
        base.OnEmployeeQuit();
        employee.Item.SetActive(false);
        employee.UpdatePlacement(false);
    }
}

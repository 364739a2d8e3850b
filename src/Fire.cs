/*
 * A pooled burning effect on a grid cell that also acts as an employer for fire-fighting jobs.
 * Init registers the fire on its cell or over a whole building footprint and creates maxFighters
 * FireFighter jobs. It also tweens particle emission up until spreadTime and down to 20% by
 * burnoutTime. Update rolls one spread attempt per neighbour when spreadTime passes, then burns
 * out at burnoutTime or once PutOut has drained life to zero. Burnout removes the jobs, may wreck
 * the building or trees, and releases the object five seconds later; Shutdown unregisters it from
 * the cells.
 */
using Assets.Code.Jobs;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class Fire : PooledObject, IEmployer
{
    public Building RubblePrefab;
    public AudioSource burnSound;
    private float spreadTime;
    /// <summary>
    /// NaN marks that the prefab's emission rate has not been captured yet. Later Init calls on a
    /// reused object keep the first value, even though Init zeroes the live rate.
    /// </summary>
    private float startingEmissionRate = float.NaN;
    private ParticleSystem fireParticles;
    private Sequence emissionSequence;
    private Cell cell;

    public OneOffEffect putOutEffect;
    /// <summary>
    /// The fraction of the fire left: PutOut lowers it, Init resets it to 1, and at zero or below
    /// the fire counts as put out.
    /// </summary>
    public float life = 1;
    public int maxFighters = 5;
    /// <summary>
    /// Init creates one job per allowed fighter. Burnout removes them all, and ActiveFighters
    /// counts those that have an employee.
    /// </summary>
    internal List<Job> FireFightingJobs = new List<Job>();
    private float burnTime = 0.0f;
    public MinMax BurnoutTimeRange = new MinMax(8, 15);
    private float burnoutTime = 15.0f;
    public float burnMaxVolume = 0.35f;
    private bool dying = false;

    public float forestChance = 0.50f; // chance to spread to trees.
    public float meadowChance = 0.20f; // chance to spread to meadow.
    public float castleChance = 0.00f; // chance to spread to castles.
    /// <summary>
    /// An override only takes effect when it is above zero; FireManager passes -1 by default.
    /// </summary>
    internal float overrideForestChance = 0.0f;
    internal float overrideCastleChance = 0.0f;
    internal float overrideMeadowChance = 0.0f;
    internal float overrideBuildingChance = 0.0f;
    public bool IsOpen()
    {
        return true;
    }

    /// <summary>
    /// Every fighter is sent to the fire's own position.
    /// </summary>
    public Vector3 GetPositionForPerson(Villager p)
    {
        return transform.position;
    }

    public void OnAssigned(Villager p)
    {
        p.SetWorkPosition(GetPositionForPerson(p));
    }

    string IEmployer.GetUsedSkill()
    {
        return "";
    }

    public Fire Create(Vector3 p, Quaternion r)
    {
        return Alloc(p, r) as Fire;
    }

    public bool Dying
    {
        get { return dying; }
    }
    public Cell Cell
    {
        get { return cell; }
    }

    /// <summary>
    /// True only when the number of staffed jobs equals maxFighters exactly.
    /// </summary>
    public bool FullOfFighters()
    {
        return ActiveFighters() == maxFighters;
    }

    public int ActiveFighters()
    {
        int count = 0;
        for (int i = 0; i < FireFightingJobs.Count; i++)
        {
            if (FireFightingJobs[i].employee != null)
            {
                count++;
            }
        }
        return count;
    }

    public override void Init()
	{
        // When another fire is already registered on this cell, this one is a duplicate and calls
        // Release.
        this.cell = World.inst.GetCellData(transform.position);
        var fire = cell.GetAssociatedData<Fire>();
        if (fire == null)
        {
            cell.AddAssociatedData(this);
        }
        else if (fire != this)
        {
            Release();
        }

        if (!fireParticles)
        {
            // The particle system is found once by its child name and stays cached across pool
            // reuse.
            fireParticles = transform.Find("FireParticles").gameObject.GetComponent<ParticleSystem>();
        }

        if (float.IsNaN(startingEmissionRate))
        {
            startingEmissionRate = fireParticles.emissionRate;
        }

        // The random burnout time is lengthened by the length of the top structure's xz size, so a
        // 3 by 4 building adds 5 seconds.
        this.burnoutTime = BurnoutTimeRange.Rand();
        if (cell.TopStructure) {
            this.burnoutTime += cell.TopStructure.size.xz().magnitude;
        }

        this.burnTime = 0.0f;
        this.life = 1.0f;
        this.dying = false;

        transform.parent = Assets.Code.FireManager.inst.fireContainer.transform;

        for (int i = 0; i < this.maxFighters; i++)
        {
            FireFighter fighter = new FireFighter(this);
            JobSystem.inst.AddNewJob(fighter);
            FireFightingJobs.Add(fighter);
        }

        fireParticles.Play(true);
        transform.localScale = new Vector3(1, 1, 1);

        // On a built cell the fire is stretched over the building's footprint, and every covered
        // tile gets this fire as associated data.
        if (cell.OccupyingStructure.Count > 0)
        {
            SpreadOverBuilding();
            transform.position = cell.TopStructure.transform.position;
        }

        // Spread happens a third of the way through. A burnout time of 12 s gives a spread roll at
        // 4 s; emission rises to the starting rate over those 4 s and falls to 20% of it over the
        // remaining 8 s.
        this.spreadTime = this.burnoutTime / 3.0f;

        // Starting the loop at a random point keeps nearby fires from sounding in step.
        burnSound.time = burnSound.clip.length * Random.value;
        burnSound.DOFade(burnMaxVolume, 1.0f);

        fireParticles.emissionRate = 0;

        emissionSequence = DOTween.Sequence();
        emissionSequence.Append(DOTween.To(
                     () => fireParticles.emissionRate,
                       r => fireParticles.emissionRate = r,
                       startingEmissionRate, this.spreadTime));
        emissionSequence.Append(DOTween.To(
                     () => fireParticles.emissionRate,
                       r => fireParticles.emissionRate = r,
                       startingEmissionRate * 0.2f, this.burnoutTime - this.spreadTime));
        emissionSequence.OnUpdate(() =>
        {
            // Gravity rises as emission falls below the starting rate, reaching 0.016 at 20%.
            // Scaling by life makes a fire that is being fought visibly shrink.
            fireParticles.gravityModifier = (1 - fireParticles.emissionRate / startingEmissionRate) * 0.02f;
            fireParticles.emissionRate *= life;
        });
    }

    private void SpreadOverBuilding()
    {
        Building b = cell.TopStructure;

        // The fire is placed using the building bounds with height zeroed. It sits half the bounds
        // below the centre, is raised by half the building's height except on roads, and is scaled
        // flat to the footprint.
        var center = b.Center();
        var size = b.GetBounds();
        size.y = 0;

        b.ForEachTileInBounds((x, z, c) =>
        {
            c.AddAssociatedData(this);
        });

        var yOff = new Vector3(0, b.size.y*0.5f, 0);
        if (b.GetComponent<Road>()) {
            yOff = Vector3.zero;
        }
        transform.position = center - (size / 2.0f) + yOff;
        transform.localScale = new Vector3(size.x, 0, size.z);
    }

    private void Burnout(bool burndown)
    {
        // The dying flag lets Burnout run only once, whichever of burnout time or life reaches its
        // limit first.
        if (dying)
        {
            return;
        }

        for (int i = 0; i < FireFightingJobs.Count; i++)
        {
            JobSystem.inst.RemoveJob(FireFightingJobs[i]);
        }
        FireFightingJobs.Clear();

        // Release is delayed five seconds so the particles can fade. Meanwhile the fire stays in
        // the scene marked as dying, and saving skips it.
        var sequence = DOTween.Sequence();
        sequence.AppendInterval(5.0f); // wait five secs for the particles to die off.
        sequence.AppendCallback(() => {
            Release();
        });
        dying = true;

        fireParticles.Stop(true);
        burnSound.DOFade(0, 3.0f);

        // Only a true burndown deletes the cell's trees and wrecks its top building; a fire that
        // was put out leaves both.
        if (burndown)
        {
            if (cell.TreeAmount > 0)
            {
                TreeSystem.inst.DeleteTreesAt(cell);
                cell.Type = ResourceType.None;
            }

            if (cell.OccupyingStructure.Count > 0)
            {
                Building b = cell.TopStructure;
                string sDesc = b.FriendlyName;
                Vector3 position = b.transform.position;

                World.inst.WreckBuilding(b);
            }
        }

        // The cell stops being busy at once, even while the fire is still fading.
        cell.RemoveBusy(this);
    }

    public void PutOut(float amount)
    {
        life -= amount;
    }

    void Update()
    {
        burnTime += Time.deltaTime;

        if (!dying)
        {
            // Setting spreadTime to infinity makes the spread roll happen only once per fire.
            if (burnTime > spreadTime)
            {
                spreadTime = float.PositiveInfinity;

                // Protection is taken from the burning cell, not from the neighbour, and it scales
                // every neighbour's chance.
                float protection = Well.GetProtectionPercentageOfCell(cell);

                var neighbors = cell.Neighbors;
                foreach (var n in neighbors)
                {
                    // A neighbour with trees uses the forest chance and a cell with no resource
                    // uses the meadow chance. Any structure replaces either: castle blocks use the
                    // castle chance and other buildings their own fireChance. Cells with other
                    // resource types keep zero.
                    float chance = 0.0f;
                    if (n.TreeAmount > 0)
                    {
                        chance = overrideForestChance > 0 ? overrideForestChance : forestChance;
                    }else if(n.Type == ResourceType.None)
                    {
                        chance = overrideMeadowChance > 0 ? overrideMeadowChance : meadowChance;
                    }

                    if (n.OccupyingStructure.Count > 0)
                    {
                        if (n.TopStructure.GetComponent<CastleBlock>())
                        {
                            chance = overrideCastleChance > 0 ? overrideCastleChance : castleChance;
                        }
                        else
                        {
                            chance = overrideBuildingChance > 0 ? overrideBuildingChance : n.TopStructure.fireChance;
                        }
                    }

                    // Handle the wells here, protection decreases chance of spread.
                    chance *= 1 - protection;
                    // Any weather other than None subtracts a flat 0.25 after protection. For
                    // example, forest 0.5 with 50% protection gives 0.25, and weather then brings
                    // it to 0, so that neighbour never catches.
                    if (Weather.inst.currentWeather != Weather.WeatherType.None)
                        chance -= 0.25f;

                    if (Random.value < chance)
                    {
                        // Neighbours that already burn are skipped, and StartFireAt repeats this
                        // check.
                        if (n.GetAssociatedData<Fire>() == null)
                        {
                            Assets.Code.FireManager.inst.StartFireAt(n);
                        }
                    }
                }
            }


            if (burnTime > burnoutTime)
            {
                // Castle blocks and keeps burn out without being wrecked.
                bool burndown = !cell.TopStructureIs<CastleBlock>()
                    && !cell.TopStructureIs<Keep>();
                Burnout(burndown);
            }

            if (life <= 0)
            {
                // A fire that was put out never destroys what is on its cell, and it plays the
                // extinguish effect.
                Burnout(false);

                putOutEffect.CreateAndPlay(transform.position);
            }
        }

    }

    public override void Shutdown()
    {
        // Unregisters from every tile of the top building if one still stands, otherwise from its
        // own cell only.
        fireParticles.Stop(false);

        if (cell.OccupyingStructure.Count > 0)
        {
            cell.TopStructure.ForEachTileInBounds((x, z, c) =>
            {
                c.RemoveAssociatedData(this);
            });
        }
        else
        {
            cell.RemoveAssociatedData(this);
        }
    }

    private void OnDrawGizmos()
    {
        // Drawn only in the main camera's view, with a radius of half the remaining life.
        if (Camera.current != Camera.main) return;
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(cell.Center, life * 0.5f);
    }

    [System.Serializable]
    public class FireSaveData : SaveClass<Fire, FireSaveData>
    {
        public float spreadTime;
        public SerializableVector3 pos;
        public float burnTime;
        public float life;
        public bool dying = false;

        /// <summary>
        /// Stores only the cell position, the timers, life and the dying flag. FireManager
        /// recreates the fire at the saved position before Unpack copies the rest back.
        /// </summary>
        public override FireSaveData Pack(Fire f)
        {
            this.spreadTime = f.spreadTime;
            this.dying = f.dying;
            this.pos = f.cell.Position;
            this.burnTime = f.burnTime;
            this.life = f.life;

            return this;
        }

        public override Fire Unpack(Fire f)
        {
            f.spreadTime = this.spreadTime;
            f.dying = this.dying;
            f.burnTime = this.burnTime;
            f.life = this.life;
            return f;
        }

        
    }

    

    

    
}

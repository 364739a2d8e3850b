/*
 * Grows a block of fruit trees over several game years and, once they are mature, turns the
 * building's yield into food on a stack that villagers claim from. OnInit places a tree and a post
 * under every child of treeContainer and collects their fruit components. Tick grows the trees
 * with time open, pauses the yield in winter or before maturity, scales the fruit with yield
 * progress and clears leftover food when winter ends. OnYieldResources adds fertility and skill
 * bonuses, fills the stack, hides the fruit and triggers the harvester jobs. Food is tracked as
 * the Wheat resource type throughout.
 */
using System;
using System.Collections.Generic;
using Assets;
using Assets.Code;
using Assets.Code.Jobs;
using UnityEngine;

public class Orchard : Tickable, IOutputInfo, Assets.Code.Interface.IResourceProvider
{
    public Transform treeContainer;
    public GameObject treePrefab;
    public GameObject postPrefab;
    public int YearsToMature;

    Building b;

    public Assets.Code.ResourceStack AppleStack;

    public Material sharedOrchardWoodMat;
    public Material sharedOrchardTreeTop;

    Weather.Season seasonLastUpdate;

    /// <summary>
    /// Seconds the building has been open; the orchard is mature once this reaches MatureTime.
    /// </summary>
    float lifeTime = 0;
    /// <summary>
    /// Sum of fertility over every tile the building covers.
    /// </summary>
    float bonus = 0;
    public int fertilityBonus = 3;
    int skillBonus;

    /// <summary>
    /// One fruit component per child of treeContainer, in child order; filled by OnInit.
    /// </summary>
    List<OrchardFruit> fruits = new List<OrchardFruit>();

    #region IResourceProvider implementation

    public Vector3 Position(FreeResourceType type)
    {
        return AppleStack.Position(type);
    }
    public bool Available(FreeResourceType type)
    {
        return AppleStack.Available(type);
    }
    public bool ProvidesType(FreeResourceType t)
    {
        return t == FreeResourceType.Wheat;
    }
    public int MakeClaim(FreeResourceType forType, int count, Villager claimer)
    {
        return AppleStack.MakeClaim(forType, count, claimer);
    }
    public void ReleaseClaim(FreeResourceType forType, Villager claimer)
    {
        AppleStack.ReleaseClaim(forType, claimer);
    }
    public FreeResource ProvideResource(FreeResourceType type)
    {
        var result = AppleStack.ProvideResource(type);
        return result;
    }
    #endregion

    string IOutputInfo.GetError()
    {
        return null;
    }
    float BaseYearly()
    {
        return b.Yield.Get(FreeResourceType.Wheat);
    }
    string IOutputInfo.GetUnit()
    {
        return "per year";
    }
    public string GetTitle()
    {
        return "食物产出：";
    }
    public string GetNum()
    {
        var result = b.GetWorkerPercent() * BaseYearly();
        // Both parts are cut to whole numbers. Half staffing, base 10, bonus 2, fertilityBonus 3
        // and skill 0 give (int)(5 + 6) = 11 over 16.
        return ((int)(result + bonus * fertilityBonus + skillBonus)).ToString() + "/" + ((int)(BaseYearly() + bonus * fertilityBonus + skillBonus)).ToString();
    }
    public string GetExplanation()
    {
        var Base = BaseYearly();
        var result = "基础产出：" + ((int)Base).ToString() + "\n";

        result += "Fertility Bonus: +" + ((int)(bonus * fertilityBonus)).ToString();

        if (skillBonus > 0)
        {
            result += "\nMaster workers: +3 ";
        }

        return result;
    }

    public bool ShowStaffDeficiencyMessage()
    {
        return true;
    }

    /// <summary>
    /// Expects fruits to hold one entry per child already, and the post at child index 1, as OnInit
    /// adds it after the tree.
    /// </summary>
    void Start()
    {
        int index = 0;
        foreach (Transform child in treeContainer)
        {
            fruits[index].ResetSharedMaterials();
            var wood = child.GetChild(1);
            wood.GetChild(0).GetComponent<MeshRenderer>().material = sharedOrchardWoodMat;
            ++index;
        }
    }

    void OnAddJobs(Building b)
    {
        while (b.WorkersForFullYield > b.jobs.Count)
        {
            var j = new HarvesterJob(b);
            j.freeResourceType = FreeResourceType.Wheat;
            JobSystem.inst.AddNewJob(j);
            b.jobs.Add(j);
        }
    }

    void OnInit()
    {
        b = GetComponent<Building>();
        float angle = 0;
        // Each slot gets a tree and a post at its origin. The tree starts at zero scale, and each
        // slot's first child is turned 90 degrees further than the previous slot's.
        foreach (Transform child in treeContainer)
        {
            var newTree = Instantiate(treePrefab, Vector3.zero, Quaternion.identity, child);
            var newPost = Instantiate(postPrefab, Vector3.zero, Quaternion.identity, child);
            newTree.transform.localPosition = Vector2.zero;
            newPost.transform.localPosition = Vector2.zero;
            newTree.transform.localScale = Vector3.zero;
            child.GetChild(0).rotation = Quaternion.Euler(0, angle, 0);

            var fruit = child.GetChild(0).GetComponent<OrchardFruit>();
            fruits.Add(fruit);
            fruit.SetFruitScale(Vector3.zero);
            angle += 90;
        }

        lifeTime = 0;
        AppleStack.Clear();
    }

    private void OnBuilt()
    {
        UpdateYieldBonus();
    }

    private void OnShutdown()
    {
    }

    /// <summary>
    /// Sums fertility over all covered tiles: four tiles of fertility 1 give bonus 4, worth 12 food
    /// with fertilityBonus 3.
    /// </summary>
    void UpdateYieldBonus()
    {
        bonus = 0;
        GetComponent<Building>().ForEachTileInBounds((x, z, cell) =>
        {
            bonus += cell.fertile;
        });
    }

    /// <summary>
    /// Maturity spans YearsToMature game years. A zero or negative result becomes 0.01, so the
    /// division in UpdateTreeScale stays finite and the orchard matures almost at once.
    /// </summary>
    private float MatureTime()
    {
        var result = YearsToMature * Weather.inst.TimeInYear();
        if (result <= 0) result = 0.01f;
        return result;
    }

    private void UpdateTreeScale()
    {
        float t = Mathf.Clamp01(lifeTime / MatureTime());
        var scale = new Vector3(t, t, t);
        for (int i = 0; i < treeContainer.childCount; ++i)
        {
            treeContainer.GetChild(i).GetChild(0).localScale = scale;
        }
    }

    private bool IsOrchardMature()
    {
        return lifeTime >= MatureTime();
    }

    public override void Tick(float dt)
    {
        base.Tick(dt);
        // Set every tick, before the built check, to the summer length reported by Weather.
        b.YieldInterval = Weather.inst.GetSummerTime();

        if (!b.IsBuilt())
            return;

        if (lifeTime < MatureTime())
        {
            UpdateTreeScale();
        }
        if (b.IsOpen())
        {
            // Ageing uses Time.deltaTime rather than the dt passed in, and counts only while the
            // building is open.
            lifeTime += Time.deltaTime;
        }

        // Winter and immaturity both pay out any progress past 5% and then pause the yield.
        if (Weather.inst.season == Weather.Season.Winter || !IsOrchardMature())
        {
            if (b.GetYieldProgress() > 0.05f)
                b.DoYield();
            b.PauseYield = true;
        }
        else
        {
            b.PauseYield = false;

            // Fruit size follows yield progress scaled by staffing; 50% progress with full staff
            // gives 0.5.
            float t = b.GetYieldProgress() * b.GetWorkerPercent();
            var t3 = new Vector3(t, t, t);

            for (int i = 0; i < fruits.Count; ++i)
                fruits[i].SetFruitScale(t3);

            // Leftover food rots on the first mature tick after winter, with an advisor message
            // but no loss figure.
            if (seasonLastUpdate == Weather.Season.Winter)
            {
                if (AppleStack.AvailableAmount().Get(FreeResourceType.Wheat) > 0)
                {
                    Player.inst.keep.SetAdvisorMessage("croprot");
                }
                AppleStack.Clear();
            }
        }


        seasonLastUpdate = Weather.inst.season;
    }

    void OnYieldResources(ResourceAmount Yield)
    {
        float wheat = Yield.Get(FreeResourceType.Wheat);
        if (wheat > 0)
        {
            // 3 per yield when DoSkillBonus succeeds, matching the explanation text.
            skillBonus = GetComponent<Building>().DoSkillBonus() ? 3 : 0;

            UpdateYieldBonus();
            // Only the bonus part is doubled under the streamer Crops bonus: yield 10, bonus 4 and
            // skill 3 give 10 + 15 = 25, or 40 when doubled.
            wheat += (fertilityBonus * bonus + skillBonus) * (StreamerUI.inst.activeBonus == TwitchBonuses.Crops ? 2 : 1);
            AppleStack.Add((int)wheat);

            var b = GetComponent<Building>();
            Assets.ResourceTextStackManager.inst.ShowResourceAmount(this, b.Center(), FreeResourceType.Wheat, (int)wheat, -1);

            var setScaleZero = Vector3.zero;
            // Fruit is hidden only once past maturity.
            if (lifeTime > MatureTime())
                for (int i = 0; i < fruits.Count; ++i)
                    fruits[i].SetFruitScale(setScaleZero);

            // Every job is cast to HarvesterJob; OnAddJobs creates only that kind.
            for (int i = 0; i < b.jobs.Count; ++i)
            {
                if (b.jobs[i] != null)
                {
                    (b.jobs[i] as HarvesterJob).Harvest();
                }
            }
        }
    }
    [System.Serializable]
    public class OrchardSaveData : SaveClass<Orchard, OrchardSaveData>
    {
        public float lifeTime = 0;
        public int apples = 0;
        public override OrchardSaveData Pack(Orchard obj)
        {
            lifeTime = obj.lifeTime;
            apples = obj.AppleStack.Count();
            return this;
        }
        /// <summary>
        /// Clears the stack before adding the saved count, then sizes the trees for the saved age.
        /// </summary>
        public override Orchard Unpack(Orchard obj)
        {
            obj.lifeTime = lifeTime;
            obj.AppleStack.Clear();
            obj.AppleStack.Add(apples);
            obj.UpdateTreeScale();
            return obj;
        }
    }
}

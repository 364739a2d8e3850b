/*
 * Drives the keep building: it stores wood, stone and wheat in three ResourceStack piles, offers
 * them to villagers through the storage and provider interfaces, and runs an advisor system that
 * picks messages from a fixed table as town conditions change. Update ages every message's
 * cooldown by scaled game time. On each tick of a five-second timer, it reads food, housing,
 * church and happiness figures from Player.inst and calls SetAdvisorMessage with a tag.
 * SetAdvisorMessage shows a message only once its cooldown has passed, then restarts that
 * cooldown. The keep also creates gatherer jobs with a provider filter, checks upgrade eligibility
 * from three special buildings, and saves and restores its stack counts.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Assets;
using Assets.Interface;
using Assets.Code.Interface;
using Assets.Code;
using Assets.Code.Jobs;
using System.Linq;

public class Keep : MonoBehaviour, IOutputInfo, IResourceStorage, IResourceProvider, IWorkerUIDisplay {
    public Sprite advisorImage;

    /// <summary>
    /// One pile per stored resource: woodStack holds Tree, stoneStack holds Stone and foodStack
    /// holds Wheat. Every storage and provider method below routes by resource type to one of these
    /// three.
    /// </summary>
    public ResourceStack woodStack;
    public ResourceStack stoneStack;
    public ResourceStack foodStack;

    public float test;

    /// <summary>
    /// The values are passed to AdvisorUI as advisor indices 0, 1 and 2, so their order must match
    /// the greeting sounds set in OnInit.
    /// </summary>
    enum EAdvisor
    {
        Food,
        City,
        Military,
    }
    /// <summary>
    /// One advisor line with its own cooldown. It can be shown again only when timeSinceLastHeard
    /// exceeds timeToWaitFromLast, and both are counted in scaled game seconds.
    /// </summary>
    private class AdvisorMsg
    {
        public EAdvisor advisor;
        public string tag = "";
        public string message;
        public string sound;
        public float timeSinceLastHeard = 0.0f;
        public float timeToWaitFromLast;

        /// <summary>
        /// Arguments run advisor, sound, tag, wait, message, which differs from the field order.
        /// The cooldown starts at zero, so even a zero-wait message needs some elapsed time before
        /// it can be shown for the first time.
        /// </summary>
        public AdvisorMsg(EAdvisor a, string _sound, string _tag, float _timeToWait, string _msg)
        {
            advisor = a;
            tag = _tag;
            sound = _sound;
            message = _msg;
            timeSinceLastHeard = 0;
            timeToWaitFromLast = _timeToWait;
        }
    }

    /// <summary>
    /// Lookup is by tag and the first match wins, so tags must be unique; a tag missing from this
    /// table is ignored by SetAdvisorMessage. The number is the cooldown: 240 means the same line
    /// cannot repeat within 240 scaled seconds.
    /// </summary>
    private AdvisorMsg[] advisorMessages = new AdvisorMsg[]
    {
        new AdvisorMsg(EAdvisor.Food, "AgricultureAdvisorThinking", "farmneed0", 0, "日安，陛下，我们先需要农场来供养工人。"),
        new AdvisorMsg(EAdvisor.Food, "AgricultureAdvisorBad", "croprot", 140, "陛下，储藏收获的庄稼花的时间太久了。有些已经因为寒冬的花掉了。改善通往谷仓的道路会起到作用。"),
        new AdvisorMsg(EAdvisor.Food, "AgricultureAdvisorThinking", "farmadvise1", 90, "陛下，我们的食物储藏太低了，也许增加农民数量会起到作用？"),
        new AdvisorMsg(EAdvisor.Food, "AgricultureAdvisorBad", "farmadvise2", 70, "陛下，我们在为冬天的食物而担心。我们必须做点什么！"),
        new AdvisorMsg(EAdvisor.Food, "AgricultureAdvisorBad", "farmadvise3", 45, "陛下，平民们正在挨饿！不尽快提供食物的话，他们会饿死的！"),
        new AdvisorMsg(EAdvisor.Food, "AgricultureAdvisorThinking", "maxfood", 240, "陛下，我们产出的食物没地方储藏了，多出来的被老鼠吃掉了！我们需要更多的谷仓。"),
        new AdvisorMsg(EAdvisor.Food, "AgricultureAdvisorAcceptance", "maxfood-construction", 120, "陛下，我们仍在损失过剩的食物，但是我看到新的谷仓已经在建造了，明智的决定！"),

        new AdvisorMsg(EAdvisor.City, "CityAdvisorAcceptance", "houseneed0", 0, "日安，陛下，我们用修路，盖屋来扩大我们的王国吧。"),
        new AdvisorMsg(EAdvisor.City, "CityAdvisorAcceptance", "houseneed", 0, "陛下，我们要增加人口，试试建造更多的房屋让人们来居住吧。"),
        new AdvisorMsg(EAdvisor.City, "CityAdvisorThinking", "churchneed", 240, "陛下，平民们不太高兴啊，他们需要教堂。"),
        new AdvisorMsg(EAdvisor.City, "CityAdvisorBad", "churchcrowd", 240, "陛下，平民们不太高兴啊，教堂太拥挤了！"),
        new AdvisorMsg(EAdvisor.City, "CityAdvisorDispleased", "happy1", 240, "陛下，平民们太惨了。我们至少得让他们吃饱吧。"),
        new AdvisorMsg(EAdvisor.City, "CityAdvisorThinking", "happy2", 240, "陛下，如果我们无法改善条件的话，就没人会来我们的王国定居。务必拥有足够的食物补给。"),
        new AdvisorMsg(EAdvisor.City, "CityAdvisorThinking", "happy3", 480, "陛下，平民们生活得不错，不过我们可以做得更好。试试查看房屋来了解如何改善平民的条件。"),
        new AdvisorMsg(EAdvisor.City, "CityAdvisorAcceptance", "happy4", 480, "陛下，平民觉得你是位出色的统治者。恭喜！"),
        new AdvisorMsg(EAdvisor.City, "CityAdvisorAcceptance", "happy5", 540, "陛下，平民们非常高兴。这意味着我们可以收更多的税，增加皇室的金库！"),
        new AdvisorMsg(EAdvisor.City, "CityAdvisorPompous", "happy6", 660, "陛下，你的王国一片欣欣向荣。或许我们该提高赋税了？"),

        new AdvisorMsg(EAdvisor.City, "CityAdvisorAcceptance", "happy3-house", 480, "陛下，让我们将平民的生活变得更美好。试试建造优质的大屋舍，或其他平民会喜欢的东西。"),
        new AdvisorMsg(EAdvisor.City, "CityAdvisorAcceptance", "happy3-tavern", 420, "陛下，我敢打赌，农民们肯定喜欢酒馆！我也很喜欢呢……"),
        new AdvisorMsg(EAdvisor.City, "CityAdvisorAcceptance", "happy3-townsquare", 480, "陛下，如果我们建造广场，就能举行宴会了。农民们肯定会喜欢的。"),

        new AdvisorMsg(EAdvisor.City, "CityAdvisorBad", "productionhalt-quarry", 240, "陛下，一些采石场已经没地方存放石料了。工作只好停止，我们需要更多的储存空间。"),
        new AdvisorMsg(EAdvisor.City, "CityAdvisorBad", "productionhalt-forester", 240, "陛下，有些护林人砍了太多的树，都没地方放了。我们需要更多的库存来存储木头。"),

        new AdvisorMsg(EAdvisor.Military, "MilitaryAdvisorThinking", "vikingwarning1", 300, "陛下，据说维京人的船要来了。我们或许应该建造城墙，准备弓箭手。"),
        new AdvisorMsg(EAdvisor.Military, "MilitaryAdvisorThinking", "vikingwarning2", 300, "陛下，维京入侵者就要来了，我们赶紧设防吧。"),

        new AdvisorMsg(EAdvisor.Military, "MilitaryAdvisorAccepance", "dragonkill", 600, "抓住他们了，陛下！巨龙根本不是我们的对手！"),
        new AdvisorMsg(EAdvisor.Military, "MilitaryAdvisorThinking", "dragonnokill", 600, "陛下，我们没法抵挡巨龙的进攻。或许应该建造更多弓箭塔和弩炮。"),
        new AdvisorMsg(EAdvisor.Military, "MilitaryAdvisorAccepance", "dragonnokillretreat", 600, "哈哈！巨龙这下不敢再来了吧！"),
        new AdvisorMsg(EAdvisor.Military, "MilitaryAdvisorNo", "dragonwarn", 600, "陛下，看到龙了吗？或许我们应该建造防御，防止它们再回来。"),
    };

    /// <summary>
    /// The building panel's custom button is labelled Advisors, shows advisorImage and opens the
    /// advisor window, while the open/close and demolish controls are hidden.
    /// </summary>
    public bool ShowCustomButton()
    {
        return true;
    }
    public bool ShowOpenClose()
    {
        return false;
    }
    public bool ShowDemolish()
    {
        return false;
    }
    public string CustomButtonTitle()
    {
        return "Advisors";
    }
    public string CustomButtonText()
    {
        return "";
    }
    public Sprite CustomButtonImage()
    {
        return advisorImage;
    }
    public void CustomButtonClicked()
    {
        AdvisorUI.Show();
    }

    /// <summary>
    /// Constant info-panel values; none of them depend on the keep's state.
    /// </summary>
    string IOutputInfo.GetTitle() { return "Prestige:"; }
    string IOutputInfo.GetUnit() { return ""; }
    string IOutputInfo.GetError() { return null; }
    string IOutputInfo.GetNum() { return "Lots"; }
    string IOutputInfo.GetExplanation()
    {
        return "A mighty keep to house royalty such as yourself.";
    }

    /*** IWORKERDISPLAY ***/
    public bool ShowStaffDeficiencyMessage()
    {
        return true;
    }
    /// <summary>
    /// Every villager is placed at the same spot, the first entry of the Building's
    /// personPositions, so that list must hold at least one entry.
    /// </summary>
    public UnityEngine.Vector3 GetPositionForPerson(Villager p)
    {
        UnityEngine.Vector3 workpos;
        Building work = GetComponent<Building>();
        workpos = work.personPositions[0].position;
        return workpos;
    }
    /*** END IWORKERDISPLAY ***/

    public bool Open()
    {
        return true;
    }
    public int GetHappiness()
    {
        return 100;
    }

    /// <summary>
    /// Credits the Building with its whole Cost as build resources at placement time.
    /// </summary>
    void OnBuildingPlacement()
    {
        var b = GetComponent<Building>();
        b.AddBuildResource(b.Cost);
    }

    /// <summary>
    /// Resets the starting stock to 12 wood, no stone, and wheat equal to the player's starting
    /// wheat. Any earlier contents are cleared first.
    /// </summary>
    void OnInit()
    {
        woodStack.Clear();
        woodStack.Add(12);
        stoneStack.Clear();
        foodStack.Clear();

        foodStack.Add(Player.inst.StartingResources.Get(FreeResourceType.Wheat));

        // Greeting sounds are indexed by advisor, so position i must line up with EAdvisor value
        // i. The loop runs (int)EAdvisor.Military + 1 = 3 times.
        string[] Messages = { "AgricultureAdvisorAcceptance", "CityAdvisorAcceptance", "MilitaryAdvisorAccepance" };
        for (int i = 0; i < (int)EAdvisor.Military + 1; i++)
        {
            AdvisorUI.SetAdvisorMessage(i, "Good day, sire", Messages[i]);
        }

        // Every Cloth found on this object or its descendants gets the player's banner material on
        // its SkinnedMeshRenderer.
        Cloth[] clothItems = Util.ComponentsInNodeAndAllDescendants<Cloth>(gameObject).ToArray();
        foreach (var cloth in clothItems)
        {
            var x = cloth.GetComponent<SkinnedMeshRenderer>();
            x.material = Player.inst.GetBannerMaterial();
        }
    }

    /// <summary>
    /// Picks the warning by whether any building has the unique name archer: with none it requests
    /// vikingwarning1, otherwise vikingwarning2. Each warning has its own 300-second cooldown.
    /// </summary>
    internal void AdviseVikings()
    {
        if (!Player.inst.DoesAnyBuildingHaveUniqueName("archer"))
        {
            SetAdvisorMessage("vikingwarning1");
        }
        else
        {
            SetAdvisorMessage("vikingwarning2");
        }
    }

    /// <summary>
    /// Finds the first table entry whose tag matches and stops searching there, whether or not the
    /// entry is shown. If its cooldown has passed, the timer restarts at zero and the text and
    /// sound go to AdvisorUI under the advisor's index. A building issue is raised only while the
    /// advisor window is inactive. Example: happy1 shown at t = 0 can be shown again only after
    /// more than 240 scaled seconds.
    /// </summary>
    internal void SetAdvisorMessage(string tag)
    {
        for(int i = 0; i < advisorMessages.Length; i++)
        {
            if(tag == advisorMessages[i].tag)
            {
                AdvisorMsg msg = advisorMessages[i];
                if(msg.timeSinceLastHeard > msg.timeToWaitFromLast)
                {
                    msg.timeSinceLastHeard = 0;
                    AdvisorUI.SetAdvisorMessage((int)msg.advisor, msg.message, msg.sound);
                    if (!AdvisorUI.inst.gameObject.activeSelf)
                    {
                        BuildingIssueButton.inst.RaiseIssue(GetComponent<Building>());
                    }
                }
                break;
            }
        }
    }

    /// <summary>
    /// Requests the opening housing and farm advice. Both have a zero cooldown, so they appear as
    /// long as any scaled time has accumulated in Update since the table was created.
    /// </summary>
    void OnBuilt()
    {
        SetAdvisorMessage("houseneed0");
        SetAdvisorMessage("farmneed0");
    }

    /// <summary>
    /// Clicking the issue raised in SetAdvisorMessage opens the advisor window.
    /// </summary>
    void OnBuildingIssueClicked()
    {
        AdvisorUI.Show();
    }

    /// <summary>
    /// houseAdviseTime grows by the timer's Duration on each check tick while a road exists and is
    /// not reset anywhere here. updateLogTimer paces the advisor checks.
    /// </summary>
    float houseAdviseTime = 0.0f;
    Timer updateLogTimer = new Timer(5.0f);
    void Update()
    {
        // Closes the advisor window when the player has a cell selected whose bottom structure is
        // some other building. With no selection, the window is left as it is.
        if(GameUI.inst.GetCellSelected() != null && GameUI.inst.GetCellSelected().BottomStructure != GetComponent<Building>())
        {
            AdvisorUI.Hide();
        }

        //Check for advisor messages!

        float tScale = Time.deltaTime * Player.inst.timeScale;
        // All cooldowns advance together by deltaTime times the player's timeScale, so a timeScale
        // of 2 halves the real time a message needs before it becomes eligible again.
        for (int i = 0; i < advisorMessages.Length; i++)
        {
            advisorMessages[i].timeSinceLastHeard += tScale;
        }

        // The checks below run only on frames where the timer's Update returns true. Each tag is
        // requested at most once per such tick.
        if (updateLogTimer.Update(tScale))
        {
            var res = Player.inst;
            int food = res.Resources.Get(FreeResourceType.Wheat);
            // The food bands overlap at the low end: 10 wheat requests farmadvise1, 3 wheat
            // requests farmadvise2, and 0 wheat requests both farmadvise2 and farmadvise3. Each is
            // still subject to its own cooldown.
            if(food <= 15 && food > 5)
            {
                SetAdvisorMessage("farmadvise1");
            }
            if(food <= 5)
            {
                SetAdvisorMessage("farmadvise2");
            }
            if(food <= 0)
            {
                SetAdvisorMessage("farmadvise3");
            }

            // At or above the storage cap, the advice depends on whether any granary, matched by
            // CategoryName, is placed but not yet built. One such site is enough to pick the
            // construction variant.
            if(food >= res.MaxFoodStorage)
            {
                //Build more granaries!
                bool foundBuildingSite = false;
                for(int i = 0; i < Player.inst.Buildings.Count; i++)
                {
                    Building b = Player.inst.Buildings[i];
                    if(b.CategoryName == "granary" && !b.IsBuilt())
                    {
                        foundBuildingSite = true;
                    }
                }
                if (foundBuildingSite)
                {
                    SetAdvisorMessage("maxfood-construction");
                }
                else
                {
                    SetAdvisorMessage("maxfood");
                }
            }

            // For example, with a Duration of 5, houseAdviseTime passes 120 on the 25th tick with
            // a road present. After that, houseneed is requested every tick for as long as no
            // small or large house exists.
            if (res.DoesAnyBuildingHaveUniqueName("road"))
            {
                houseAdviseTime += updateLogTimer.Duration;
                if(houseAdviseTime > 120 && !res.DoesAnyBuildingHaveUniqueName("smallhouse") && !res.DoesAnyBuildingHaveUniqueName("largehouse"))
                {
                    SetAdvisorMessage("houseneed");
                }
            }

            //Church
            if (res.ChurchNeed > 0.2f)
            {
                // A church need above 0.2 takes the place of every happiness message on this tick.
                // A missing church and a crowded one get different lines.
                if(!res.DoesAnyBuildingHaveUniqueName("church"))
                {
                    SetAdvisorMessage("churchneed");
                }
                else
                {
                    SetAdvisorMessage("churchcrowd");
                }
            }
            else if (res.TownHappiness > 0 && res.TownHappiness < 35) // Only below 35 on town happiness
            {
                // Happiness bands: below 35 requests happy1, 35 to under 50 requests happy2, 50 to
                // under 75 requests one of the happy3 lines, and 75 and above reaches the random
                // praise branch.
                SetAdvisorMessage("happy1");
            }
            else if(res.TownHappiness >= 35 && res.TownHappiness < 50)
            {
                SetAdvisorMessage("happy2");
            }
            else if(res.TownHappiness >= 50 && res.TownHappiness < 75)
            {
                // Only the first missing building in the order well, largehouse, townsquare,
                // tavern is suggested. With all four present, nothing is requested.
                if(!res.DoesAnyBuildingHaveUniqueName("well"))
                {
                    SetAdvisorMessage("happy3");
                }
                else if(!res.DoesAnyBuildingHaveUniqueName("largehouse"))
                {
                    SetAdvisorMessage("happy3-house");
                }
                else if(!res.DoesAnyBuildingHaveUniqueName("townsquare"))
                {
                    SetAdvisorMessage("happy3-townsquare");
                }
                else if(!res.DoesAnyBuildingHaveUniqueName("tavern"))
                {
                    SetAdvisorMessage("happy3-tavern");
                }
            }
            else
            {
                // Random.Range with int arguments excludes the upper bound, so r is 0, 1 or 2 and
                // exactly one of happy4 to happy6 is requested. That line still needs its own
                // cooldown to have passed.
                int r = UnityEngine.Random.Range(0, 3);

                if(r == 0)
                {
                    SetAdvisorMessage("happy4");
                }
                if(r == 1)
                {
                    SetAdvisorMessage("happy5");
                }
                if(r == 2)
                {
                    SetAdvisorMessage("happy6");
                }
            }
        }
    }
    
    /// <summary>
    /// Tops up the building's job list with gatherer jobs until its count reaches
    /// WorkersForFullYield, registering each new job with JobSystem as well. Existing jobs are
    /// kept, so a call adds only the shortfall: if full yield needs 4 and 1 job exists, 3 are made.
    /// </summary>
    void OnAddJobs()
    {
        Building work = GetComponent<Building>();
        while (work.WorkersForFullYield > work.jobs.Count)
        {
            FreeResourceGathererJob j = new FreeResourceGathererJob(work);
            j.filter = JobFilter;
            JobSystem.inst.AddNewJob(j);
            work.jobs.Add(j);
        }
    }
    /// <summary>
    /// Jobs restored from a save get JobFilter set again here, so they skip the same providers as
    /// jobs created in OnAddJobs. Other job types are left alone.
    /// </summary>
    void OnFinishedLoad()
    {
        foreach (var j in GetComponent<Building>().jobs)
        {
            if (j is FreeResourceGathererJob)
                (j as FreeResourceGathererJob).filter = JobFilter;
        }
    }
    /// <summary>
    /// Rejects providers whose exact runtime type is Stockpile, Keep, Market or Baker, so these
    /// gatherers take only from other sources. Subclasses of those types pass, because GetType is
    /// compared exactly.
    /// </summary>
    private bool JobFilter(IResourceProvider x)
    {
        return (x.GetType() != typeof(Stockpile)) && (x.GetType() != typeof(Keep)) && (x.GetType() != typeof(Market)) && (x.GetType() != typeof(Baker));
    }

    /// <summary>
    /// Reads the current level from the Upgradeable component on each access; foodStorage uses it
    /// as an index into upgrades.
    /// </summary>
    public int level
    {
        get { return GetComponent<Upgradeable>().level; }
    }

    /// <summary>
    /// Saves only the three stack counts. Unpack empties each stack before re-adding, so loading
    /// replaces whatever OnInit placed there rather than adding to it.
    /// </summary>
    [System.Serializable]
    public class KeepSaveData : SaveClass<Keep, KeepSaveData>
    {
        int stone;
        int wood;
        int food;

        public override KeepSaveData Pack(Keep k)
        {
            stone = k.stoneStack.Count();
            wood = k.woodStack.Count();
            food = k.foodStack.Count();
            return this;
        }

        public override Keep Unpack(Keep k)
        {
            k.stoneStack.Clear();
            k.woodStack.Clear();
            k.foodStack.Clear();
            k.stoneStack.Add(stone);
            k.woodStack.Add(wood);
            k.foodStack.Add(food);
            return k;
        }
    }

    /// <summary>
    /// upgrades must hold an entry for every level the Upgradeable can reach, or the index goes out
    /// of range.
    /// </summary>
    internal int foodStorage()
    {
        return upgrades[this.level].foodStorage;
    }


    public KeepUpgrade[] upgrades;
    /// <summary>
    /// Does nothing while a save is loading. support counts how many distinct kinds among
    /// chamberofwar, throneroom and greathall exist, from 0 to 3, with duplicates counting once.
    /// When the level is below that count, TryUpgrade is called once per call. Example: two throne
    /// rooms and a great hall give support 2, so a level 1 keep calls TryUpgrade and a level 2 keep
    /// does not.
    /// </summary>
    public void TryLevelUp()
    {
        if (LoadSave.Loading)
            return;

        var upg = GetComponent<Upgradeable>();

        int support = 0;
        bool chamberOfWar = false;
        bool throneRoom = false;
        bool greatHall = false;
        for(int i = 0; i < Player.inst.Buildings.Count; i++)
        {
            Building b = Player.inst.Buildings[i];
            if(b.UniqueName == "chamberofwar" && !chamberOfWar)
            {
                chamberOfWar = true;
                support += 1;
            }
            if(b.UniqueName == "throneroom" && !throneRoom)
            {
                throneRoom = true;
                support += 1;
            }
            if(b.UniqueName == "greathall" && !greatHall)
            {
                greatHall = true;
                support += 1;
            }
        }

        if(upg.level < support)
        {
            upg.TryUpgrade();
        }
    }

    /// <summary>
    /// Refreshes the range display of the first ProjectileDefense found under each of the player's
    /// buildings. The Unity object check skips buildings that have none.
    /// </summary>
    void UpgradeTo(int newLevel)
    {
        for (int i = 0; i < Player.inst.Buildings.Count; i++)
        {
            ProjectileDefense pd = Player.inst.Buildings[i].GetComponentInChildren<ProjectileDefense>();
            if (pd)
                pd.RefreshRangeUI();
        }
    }

    /*** RESOURCE MANAGEMENT ***/
    #region IResourceStorage
    public bool AcceptsType(FreeResourceType t)
    {
        return t == FreeResourceType.Wheat;
    }

    /// <summary>
    /// Adds each positive wheat, stone and tree amount to the matching stack; other resource types
    /// in the amount are ignored. The ref amount itself is not reduced here.
    /// </summary>
    public void Deposit(ref ResourceAmount resources)
    {
        if (resources.Get(FreeResourceType.Wheat) > 0)
        {
            foodStack.Add(resources.Get(FreeResourceType.Wheat));
        }
        if (resources.Get(FreeResourceType.Stone) > 0)
        {
            stoneStack.Add(resources.Get(FreeResourceType.Stone));
        }
        if (resources.Get(FreeResourceType.Tree) > 0)
        {
            woodStack.Add(resources.Get(FreeResourceType.Tree));
        }
    }

    /// <summary>
    /// Enum values 0 to 6 are checked first: a positive request for any of them other than Tree,
    /// Stone and None returns false. After that, the stone, wood and wheat requests must each be
    /// covered by their stack's available amount.
    /// </summary>
    bool IResourceStorage.HasResources(ResourceAmount amount)
    {
        for (int i = 0; i < 7; i++)
        {
            FreeResourceType t = (FreeResourceType)i;
            if (t == FreeResourceType.Tree || t == FreeResourceType.Stone || t == FreeResourceType.None)
                continue;
            if (amount.Get(t) > 0)
                return false;
        }
        return (stoneStack.AvailableAmount().Get(FreeResourceType.Stone) >= amount.Get(FreeResourceType.Stone))
            && (woodStack.AvailableAmount().Get(FreeResourceType.Tree) >= amount.Get(FreeResourceType.Tree))
              && (foodStack.AvailableAmount().Get(FreeResourceType.Wheat) >= amount.Get(FreeResourceType.Wheat));
    }

    /// <summary>
    /// Each stack receives its own type's requested amount, so a zero entry is passed through as a
    /// zero removal.
    /// </summary>
    void IResourceStorage.Remove(ResourceAmount amount)
    {
        foodStack.Remove(amount.Get(FreeResourceType.Wheat));
        stoneStack.Remove(amount.Get(FreeResourceType.Stone));
        woodStack.Remove(amount.Get(FreeResourceType.Tree));
    }

    /// <summary>
    /// Free room per stack is its capacity minus its count; for example, a wood stack holding 12 of
    /// 40 reports 28.
    /// </summary>
    public ResourceAmount SpaceAvailable()
    {
        ResourceAmount r = new ResourceAmount();
        r.Set(FreeResourceType.Wheat, foodStack.MaxCapacity() - foodStack.Count());
        r.Set(FreeResourceType.Stone, stoneStack.MaxCapacity() - stoneStack.Count());
        r.Set(FreeResourceType.Tree, woodStack.MaxCapacity() - woodStack.Count());
        return r;
    }

    /// <summary>
    /// Reports full counts for the three stacked types only, matching the types covered by
    /// SpaceAvailable.
    /// </summary>
    ResourceAmount IResourceStorage.StoredPublicResources()
    {
        ResourceAmount r = new ResourceAmount();
        r.Set(FreeResourceType.Wheat, foodStack.Count());
        r.Set(FreeResourceType.Stone, stoneStack.Count());
        r.Set(FreeResourceType.Tree, woodStack.Count());
        return r;
    }

    /// <summary>
    /// Stone and wood use the matching stack's position. Wheat goes to a child named
    /// resourceDropoff under the first child transform, which must exist. Any other type fails a
    /// debug assertion and returns the world origin.
    /// </summary>
    public UnityEngine.Vector3 DropOffLocation(FreeResourceType type)
    {
        switch (type)
        {
            case FreeResourceType.Stone:
                return stoneStack.Position(type);
            case FreeResourceType.Tree:
                return woodStack.Position(type);
            case FreeResourceType.Wheat:
                return this.transform.GetChild(0).Find("resourceDropoff").transform.position;
            default:
                Debug.Assert(false, "Dropping off invalid type to keep:" + type.ToString());
                return UnityEngine.Vector3.zero;
        }
    }
    #endregion
    /*** RESOURCE STORAGE END ***/

    /*** RESOURCE PROVIDER ***/
    #region IResourceProvider
    UnityEngine.Vector3 IResourceProvider.Position(FreeResourceType type)
    {
        // Pickups happen at the same point as drop-offs.
        return DropOffLocation(type);
    }
    /// <summary>
    /// This and the following provider calls forward to the stack for the given type. Unhandled
    /// types fail a debug assertion and return false, 0 or null.
    /// </summary>
    bool IResourceProvider.Available(FreeResourceType type)
    {
        switch (type)
        {
            case FreeResourceType.Stone:
                return stoneStack.Available(type);
            case FreeResourceType.Tree:
                return woodStack.Available(type);
            case FreeResourceType.Wheat:
                return foodStack.Available(type);
            default:
                Debug.Assert(false, "Available for unhandled type");
                return false;
        }
    }
    bool IResourceProvider.ProvidesType(FreeResourceType type)
    {
        return type == FreeResourceType.Stone || type == FreeResourceType.Tree || type == FreeResourceType.Wheat;
    }

    int IResourceProvider.MakeClaim(FreeResourceType type, int count, Villager claimer)
    {
        switch (type)
        {
            case FreeResourceType.Stone:
                return stoneStack.MakeClaim(type, count, claimer);
            case FreeResourceType.Tree:
                return woodStack.MakeClaim(type, count, claimer);
            case FreeResourceType.Wheat:
                return foodStack.MakeClaim(type, count, claimer);
            default:
                Debug.Assert(false, "Claim for unhandled type");
                return 0;
        }
    }
    void IResourceProvider.ReleaseClaim(FreeResourceType type, Villager claimer)
    {
        switch (type)
        {
            case FreeResourceType.Stone:
                stoneStack.ReleaseClaim(type, claimer);
                return;
            case FreeResourceType.Tree:
                woodStack.ReleaseClaim(type, claimer);
                return;
            case FreeResourceType.Wheat:
                foodStack.ReleaseClaim(type, claimer);
                return;
            default:
                Debug.Assert(false, "Claim for unhandled type");
                return;
        }
    }

    FreeResource IResourceProvider.ProvideResource(FreeResourceType type)
    {
        switch (type)
        {
            case FreeResourceType.Stone:
                return stoneStack.ProvideResource(type);
            case FreeResourceType.Tree:
                return woodStack.ProvideResource(type);
            case FreeResourceType.Wheat:
                return foodStack.ProvideResource(type);
            default:
                Debug.Assert(false, "Provide for unhandled type");
                return null;
        }
    }
    #endregion
    /*** END RESOURCE PROVIDER ***/


}

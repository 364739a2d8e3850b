/*
 * Builds one prefab per row of a table of buildings, then fits each to its role. NewBuilding turns
 * a row into a Building with default stats, an "Offset" child centred on the footprint, a blank
 * model and worker markers, and stores it in Buildings under its id. BuildCastle, BuildTown,
 * BuildFood and BuildIndustry then fetch prefabs by id from Buildings and add the building's own
 * component: stacks, parts, meshes and the values its code reads. They must run after the table
 * loop, because Buildings[id] only finds ids that loop has stored. The three fields are set first
 * in BuildBuildings because Part, GStack and the granary roof read them.
 */
using Assets.Code;
using UnityEngine;
using static FreeResourceType;

namespace Host
{
    /// <summary>
    /// The building prefabs: a root with Building and the building's own component, a first child
    /// "Offset" at the footprint's centre whose first child is the blank model, and the parts, stacks
    /// and markers each building's code reads.
    /// </summary>
    public partial class GameScene
    {
        /// <summary>
        /// buildingMat colours every blank model and the keep's level models; partMat is shared by
        /// every Part cube, the stack item, the granary roof and the radius line.
        /// </summary>
        Material buildingMat, partMat;
        /// <summary>
        /// The one small cube that every Stack made by GStack uses as its resourcePrefab.
        /// </summary>
        GameObject stackItem;

        /// <summary>
        /// The materials and stack item must exist before any row is built, and every row before
        /// the group methods run.
        /// </summary>
        void BuildBuildings()
        {
            buildingMat = Mat("building", "Custom/Building");
            partMat = Mat("part");
            stackItem = Prefab("stackitem");
            Add<MeshFilter>(stackItem).sharedMesh = Cube();
            Add<MeshRenderer>(stackItem).sharedMaterial = partMat;
            stackItem.transform.localScale = Vector3.one * 0.1f;

            // id | friendly name | wood | stone | size | workers | description
            string[] table =
            {
                "keep|Keep|0|0|3|2|The seat of your rule, where your first villagers gather.",
                "gate|Gate|0|10|1|0|Lets villagers through the walls and shuts on raiders.",
                "castleblock|Castle Block|0|2|1|0|A block of wall; stack them to build towers.",
                "archer|Archer Tower|5|5|1|2|Soldiers shoot arrows at raiders and dragons.",
                "ballista|Ballista Tower|10|10|1|2|Fires heavy bolts; sits on castle blocks.",
                "throneroom|Throne Room|10|20|2|0|Raises the keep a level.",
                "chamberofwar|Chamber of War|10|20|2|0|Raises the keep a level and unlocks war machines.",
                "greathall|Great Hall|10|20|2|0|Raises the keep a level.",
                "moat|Moat|2|0|1|0|Floods a cell to hold back raiders.",
                "road|Road|1|0|1|0|Extends your territory.",
                "bridge|Bridge|5|0|1|0|A road across water.",
                "smallhouse|Small House|4|0|1|1|A home for three villagers.",
                "largehouse|Large House|8|4|2|1|A better home for five villagers.",
                "manorhouse|Manor|12|12|2|2|A fine home for eight villagers.",
                "well|Well|2|2|1|0|Protects nearby homes from fire.",
                "church|Church|10|20|2|1|Makes villagers in its radius happier.",
                "townsquare|Town Square|0|5|2|0|A place for feasts near homes.",
                "tavern|Tavern|10|5|2|1|Makes villagers in its radius happier.",
                "herbalist|Herbalist|6|0|1|1|Tends the sick.",
                "pier|Pier|4|0|1|0|A walkway over water.",
                "farm|Farm|3|0|3|2|Grows wheat on fertile land.",
                "orchard|Orchard|6|0|2|1|Fruit trees that bear food once grown.",
                "smallgranary|Small Granary|5|0|1|0|Stores food.",
                "granary|Granary|10|5|2|0|Stores more food.",
                "windmill|Windmill|10|5|1|0|Farms nearby yield more.",
                "baker|Baker|8|4|1|2|Bakes bread from wheat and charcoal.",
                "market|Market|10|5|2|2|Brings food and charcoal close to homes.",
                "quarry|Quarry|4|0|1|2|Cuts stone; build next to a stone deposit.",
                "forester|Forester|4|0|1|2|Fells and replants trees nearby.",
                "smallstockpile|Small Stockpile|2|0|1|1|Stores wood, stone, charcoal, iron and tools.",
                "stockpile|Stockpile|6|0|2|1|Stores more wood, stone, charcoal, iron and tools.",
                "charcoalmaker|Charcoal Maker|6|2|1|1|Burns wood into charcoal.",
                "ironmine|Iron Mine|8|0|1|2|Mines iron ore; build next to an iron deposit.",
                "blacksmith|Blacksmith|8|6|1|2|Makes tools from iron ore and charcoal.",
                "buildersguild|Builders Guild|10|5|2|0|Home of the builders.",
                "mason|Mason|8|4|1|0|Works stone for buildings.",
                "rubble|Rubble|0|0|1|0|What is left of a building.",
            };
            // Each row splits into seven fields: "well|Well|2|2|1|0|..." gives 2 wood, 2 stone, a
            // 1 by 1 footprint and 0 workers. int.Parse throws FormatException on a field that is
            // not a number. Only field 6 is read as the description, so a description must not
            // contain '|'.
            foreach (string row in table)
            {
                string[] f = row.Split('|');
                NewBuilding(f[0], f[1], int.Parse(f[2]), int.Parse(f[3]), int.Parse(f[4]), int.Parse(f[5]), f[6]);
            }

            // The group methods index Buildings by id, so they need every row already stored by
            // the loop above.
            BuildCastle();
            BuildTown();
            BuildFood();
            BuildIndustry();
        }

        void BuildCastle()
        {
            Building b = Buildings["keep"];
            Transform off = Off(b);
            // Overrides NewBuilding's defaults of 5 life and 5 build time.
            b.MaxLife = 20;
            b.BuildTimeAtMax = 10;
            var keep = Add<Keep>(b.gameObject);
            // The three stacks sit near three corners of the 3 by 3 footprint, around the Offset
            // centre: wood at (-1, 1), stone at (1, 1), food at (1, -1), each holding up to 100.
            keep.woodStack = RStack(off, "woodStack", FreeResourceType.Tree, 100, -1, 1);
            keep.stoneStack = RStack(off, "stoneStack", Stone, 100, 1, 1);
            keep.foodStack = RStack(off, "foodStack", Wheat, 100, 1, -1);
            // The drop-off sits near the footprint's -z edge, which lies 1.5 from the centre.
            Obj("resourceDropoff", off).transform.localPosition = new Vector3(0, 0, -1.3f);
            // Ten markers spaced 0.3 apart along x: i = 1 gives -1.35, i = 10 gives 1.35,
            // symmetric about the centre.
            for (int i = 1; i <= 10; i++)
            {
                Obj("InitialWorker" + i, off).transform.localPosition = new Vector3(-1.65f + 0.3f * i, 0, -1.3f);
            }
            // Four keep levels. Level 0 reuses the blank model NewBuilding put first under Offset,
            // and later levels get their own models. Only level 0 starts active.
            var up = Add<Upgradeable>(b.gameObject);
            up.upgrades = new Upgrade[4];
            for (int i = 0; i < 4; i++)
            {
                // Model adds later children after it, so GetChild(0) still finds the original
                // blank model.
                GameObject model = i == 0 ? off.GetChild(0).gameObject : Model("level" + i, off, buildingMat).gameObject;
                model.SetActive(i == 0);
                up.upgrades[i] = new Upgrade { description = "Keep level " + i, model = model };
            }

            b = Buildings["gate"];
            Add<Gate>(b.gameObject).portcullis = Part("portcullis", Off(b), 0, 0.45f, 0);

            b = Buildings["castleblock"];
            b.MaxLife = 20;
            // Castle blocks are the only prefab here given a StackHeight, which lets towers stack
            // on them.
            b.StackHeight = 1;
            var block = Add<CastleBlock>(b.gameObject);
            // Six mesh holders, one per MeshRef name, each a separate prefab object carrying a
            // cube mesh.
            block.Open = MeshRef("Open");
            block.Single = MeshRef("Single");
            block.Opposite = MeshRef("Opposite");
            block.Adjacent = MeshRef("Adjacent");
            block.Threeside = MeshRef("Threeside");
            block.Closed = MeshRef("Closed");
            var box = Add<BoxCollider>(b.gameObject);
            // With the default size of 1, the box fills the one cell from the root corner to (1,
            // 1, 1). This matches the Offset that NewBuilding puts at (0.5, 0, 0.5) for size 1.
            box.center = new Vector3(0.5f, 0.5f, 0.5f);

            b = Buildings["archer"];
            var archer = Add<ArcherTower>(b.gameObject);
            // Each tower is paid 2 gold as its wage.
            archer.wage = ResourceAmount.Make(Gold, 2);
            archer.flag = Part("flag", Off(b), 0, 1, 0).gameObject;
            // The arrow hail gets its own child object and particle system, with gravity fully
            // applied to its particles.
            archer.arrowHail = Add<ArrowHailEffect>("arrowHail", Off(b));
            archer.arrowHail.ps = Add<ParticleSystem>(archer.arrowHail.gameObject);
            archer.arrowHail.ps.gravityModifier = 1;
            // Radius gives the tower a LineRenderer and a RadiusDisplay on its root.
            Radius(b);

            b = Buildings["ballista"];
            // The only prefab in this category; the table text says it sits on castle blocks.
            b.CategoryName = "projectiletopper";
            var pd = Add<ProjectileDefense>(b.gameObject);
            pd.projectilePrefab = projectilePrefab;
            // Bolts reach 5 and are fired with an attack time of 3.
            pd.AttackRange = 5;
            pd.AttackTime = 3;
            Radius(b);
            var ballista = Add<Ballista>(b.gameObject);
            ballista.wage = ResourceAmount.Make(Gold, 2);
            // Bolt, strings and arms are parented to RotateParent, so they turn with it.
            Transform rp = ballista.RotateParent = Part("RotateParent", Off(b), 0, 0.7f, 0);
            ballista.Bolt = Part("Bolt", rp, 0, 0.2f, 0);
            Obj("tip", ballista.Bolt);
            ballista.StringR = Part("StringR", rp, 0.2f, 0.2f, 0);
            ballista.StringL = Part("StringL", rp, -0.2f, 0.2f, 0);
            // The arms are empty pivots. Each carries one arm cube set 0.3 outward on its own side
            // and a "tip" marker on that cube.
            ballista.ArmR = Obj("ArmR", rp).transform;
            ballista.ArmL = Obj("ArmL", rp).transform;
            Obj("tip", Part("arm", ballista.ArmR, 0.3f, 0, 0));
            Obj("tip", Part("arm", ballista.ArmL, -0.3f, 0, 0));

            // All three keep-level rooms share the ChamberOfWar component.
            foreach (string id in new[] { "throneroom", "chamberofwar", "greathall" })
            {
                Add<ChamberOfWar>(Buildings[id].gameObject);
            }

            b = Buildings["moat"];
            // Moat and pier are the two prefabs marked as substructures.
            b.SubStructure = true;
            Add<Moat>(b.gameObject);
        }

        void BuildTown()
        {
            // Road and bridge get the same Road component and meshes. Only the bridge fills the
            // Bridge slot; the road's stays null.
            foreach (string id in new[] { "road", "bridge" })
            {
                Building b = Buildings[id];
                b.CategoryName = "path";
                // Paths take 2 to build, against the default of 5.
                b.BuildTimeAtMax = 2;
                var road = Add<Road>(b.gameObject);
                road.Straight = MeshRef("Straight");
                road.Elbow = MeshRef("Elbow");
                road.Intersection3 = MeshRef("Intersection3");
                road.Intersection4 = MeshRef("Intersection4");
                road.Bridge = id == "bridge" ? MeshRef("Bridge") : null;
            }

            // Parallel arrays: index i pairs a home id with its resident count.
            string[] homes = { "smallhouse", "largehouse", "manorhouse" };
            int[] residents = { 3, 5, 8 };
            for (int i = 0; i < homes.Length; i++)
            {
                var home = Add<Home>(Buildings[homes[i]].gameObject);
                home.MaxResidents = residents[i];
                home.ChimneySmoke = Add<ParticleSystem>("ChimneySmoke", Off(home));
                // Storage scales with residents: the small house holds 15 wheat and 6 charcoal,
                // the large house 25 and 10, the manor 40 and 16.
                home.resourceStorageMax = Amt(Wheat, 5 * residents[i], Charcoal, 2 * residents[i]);
                home.lowHappiness = Mat("lowHappiness");
                home.mediumHappiness = Mat("mediumHappiness");
                home.highHappiness = Mat("highHappiness");
            }

            Add<Well>(Buildings["well"].gameObject);
            Add<Church>(Buildings["church"].gameObject);
            Add<TownSquare>(Buildings["townsquare"].gameObject);
            Add<Tavern>(Buildings["tavern"].gameObject);
            Buildings["pier"].SubStructure = true;
            Add<Assets.Pier>(Buildings["pier"].gameObject);
        }

        void BuildFood()
        {
            Building b = Buildings["farm"];
            // The farm yields 8 wheat per interval of 60, twice the default interval of 30.
            b.Yield = ResourceAmount.Make(Wheat, 8);
            b.YieldInterval = 60;
            var field = Add<Field>(b.gameObject);
            field.CropPrefab = Prefab("crop");
            Add<MeshFilter>(field.CropPrefab).sharedMesh = Cube();
            Add<MeshRenderer>(field.CropPrefab).sharedMaterial = Mat("crop");
            // The crops holder hangs on the root rather than on Offset. It is added after Offset,
            // so Off still returns child 0.
            field.transformRoot = Obj("crops", b.transform).transform;
            // The hay stack sits at (1.3, 1.3), near one corner of the 3-cell footprint.
            field.HayStack = RStack(Off(b), "HayStack", Wheat, 30, 1.3f, 1.3f);
            // The flood plane sits just below the ground, at y -0.1.
            field.flood = Part("flood", Off(b), 0, -0.1f, 0);
            field.floodMaterial = Mat("flood");

            b = Buildings["orchard"];
            // The orchard keeps the default yield interval of 30.
            b.Yield = ResourceAmount.Make(Wheat, 8);
            var orchard = Add<Orchard>(b.gameObject);
            orchard.YearsToMature = 1;
            orchard.treeContainer = Obj("trees", Off(b)).transform;
            for (int i = 0; i < 4; i++)
            {
                // The slots form a 2 by 2 grid. x is i % 2 - 0.5, and z uses integer i / 2, so i =
                // 0 gives (-0.5, -0.5) and i = 3 gives (0.5, 0.5).
                Obj("slot" + i, orchard.treeContainer).transform.localPosition = new Vector3(i % 2 - 0.5f, 0, i / 2 - 0.5f);
            }
            orchard.treePrefab = Prefab("orchardtree");
            var fruit = Add<OrchardFruit>(orchard.treePrefab);
            fruit.fruit = Part("fruit", orchard.treePrefab.transform, 0, 0.6f, 0);
            orchard.postPrefab = Prefab("orchardpost");
            Part("post", orchard.postPrefab.transform, 0.3f, 0.2f, 0);
            orchard.AppleStack = RStack(Off(b), "AppleStack", Wheat, 30, 0.8f, 0.8f);
            orchard.sharedOrchardWoodMat = Mat("orchardwood");
            orchard.sharedOrchardTreeTop = Mat("orchardtop");

            string[] granaries = { "smallgranary", "granary" };
            // Index 0 is the small granary and 1 the granary, so the wheat stack holds 25 + 25 *
            // i: 25 or 50.
            for (int i = 0; i < 2; i++)
            {
                b = Buildings[granaries[i]];
                b.CategoryName = "granary";
                var granary = Add<Granary>(b.gameObject);
                granary.wheatStack = RStack(Off(b), "wheatStack", Wheat, 25 + 25 * i, 0, 0.3f);
                granary.fullContainer = Obj("fullContainer", Off(b)).transform;
                Part("sack", granary.fullContainer, 0.2f, 0.2f, 0);
                Part("sack", granary.fullContainer, -0.2f, 0.2f, 0);
                // The roof is a SkinnedMeshRenderer carrying the plain cube mesh.
                var roof = Add<SkinnedMeshRenderer>("roof", Off(b));
                roof.sharedMesh = Cube();
                roof.sharedMaterial = partMat;
                Obj("resourceDropoff", Off(b)).transform.localPosition = new Vector3(0, 0, -0.45f);
            }

            var windmill = Add<Windmill>(Buildings["windmill"].gameObject);
            windmill.blades = Obj("blades", Off(windmill)).transform;
            // The blades hub sits 1 up and 0.5 toward -z.
            windmill.blades.localPosition = new Vector3(0, 1, -0.5f);
            for (int i = 0; i < 4; i++)
            {
                // Four blades at x 0, in the y-z plane: i = 0 at (0.3, 0.3), 1 at (-0.3, 0.3), 2
                // at (0.3, -0.3) and 3 at (-0.3, -0.3).
                Part("blade" + i, windmill.blades, 0, i % 2 == 0 ? 0.3f : -0.3f, i < 2 ? 0.3f : -0.3f);
            }

            b = Buildings["baker"];
            b.Yield = ResourceAmount.Make(Wheat, 3);
            b.YieldInterval = 20;
            var baker = Add<Baker>(b.gameObject);
            // If ResourcePrefabs has no Wheat entry, TryGetValue leaves breadPrefab at its default
            // of null.
            ResourcePrefabs.TryGetValue(Wheat, out baker.breadPrefab);
            baker.breadStack = Obj("breadStack", Off(b)).transform;
            for (int i = 0; i < 6; i++)
            {
                // Six loaves 0.1 apart, running from x -0.25 to 0.25, each scaled to 0.08.
                Part("loaf", baker.breadStack, 0.1f * i - 0.25f, 0.05f, -0.4f, 0.08f);
            }
            baker.fire = Add<ParticleSystem>("fire", Off(b));
            baker.fire2 = Add<ParticleSystem>("fire2", Off(b));
            baker.fire3 = Add<ParticleSystem>("fire3", Off(b));

            b = Buildings["market"];
            var market = Add<Market>(b.gameObject);
            market.resourceStorageMax = Amt(Wheat, 50, Charcoal, 50);
            market.dropOff = Obj("dropOff", Off(b)).transform;
            market.dropOff.localPosition = new Vector3(0, 0, -0.8f);
            // Stacks adds a ResourceStacks with one stack for wheat and one for charcoal.
            market.stacks = Stacks(b, Wheat, Charcoal);
        }

        void BuildIndustry()
        {
            Building b = Buildings["quarry"];
            b.Yield = ResourceAmount.Make(Stone, 2);
            b.YieldInterval = 20;
            var quarry = Add<Quarry>(b.gameObject);
            quarry.resourceStack = RStack(Off(b), "stoneStack", Stone, 20, 0.3f, -0.3f);
            // The quarry and the forester each get their own halt message key.
            quarry.productionPipelineBlockedMsg = "productionhalt-quarry";
            // The quarry keeps the MeshRenderer of its Stone cube rather than its Transform.
            quarry.Stone = Part("Stone", Off(b), 0, 0.2f, 0.4f).GetComponent<MeshRenderer>();
            Add<Animation>(b.gameObject);

            b = Buildings["forester"];
            // The forester is the only prefab given a skill name.
            b.skillUsed = "Woodcutting";
            var forester = Add<Forester>(b.gameObject);
            forester.resourceStack = RStack(Off(b), "woodStack", FreeResourceType.Tree, 20, 0.3f, -0.3f);
            forester.productionPipelineBlockedMsg = "productionhalt-forester";

            string[] stockpiles = { "smallstockpile", "stockpile" };
            for (int i = 0; i < 2; i++)
            {
                b = Buildings[stockpiles[i]];
                var pile = Add<Stockpile>(b.gameObject);
                // maxPerType is 30 + 70 * i: 30 for the small stockpile and 100 for the stockpile.
                pile.maxPerType = 30 + 70 * i;
                // Both stockpiles get five stacks, one each for wood, stone, charcoal, iron ore
                // and tools.
                pile.stacks = Stacks(b, FreeResourceType.Tree, Stone, Charcoal, IronOre, Tools);
            }

            b = Buildings["charcoalmaker"];
            b.Yield = ResourceAmount.Make(Charcoal, 2);
            b.YieldInterval = 20;
            var kiln = Add<CharcoalMaker>(b.gameObject);
            kiln.charcoalStack = RStack(Off(b), "charcoalStack", Charcoal, 20, 0.3f, -0.3f);
            kiln.fire = Add<ParticleSystem>("fire", Off(b));
            kiln.fireLight = Add<Light>("fireLight", Off(b));

            b = Buildings["ironmine"];
            b.Yield = ResourceAmount.Make(IronOre, 2);
            b.YieldInterval = 20;
            Add<IronMine>(b.gameObject).resourceStack = RStack(Off(b), "oreStack", IronOre, 20, 0.3f, -0.3f);

            b = Buildings["blacksmith"];
            b.Yield = ResourceAmount.Make(Tools, 2);
            b.YieldInterval = 20;
            var smith = Add<Blacksmith>(b.gameObject);
            // The tool stack holds 10, half the 20 of the other producers' stacks.
            smith.resourceStack = RStack(Off(b), "toolStack", Tools, 10, 0.3f, -0.3f);
            smith.fire = Add<ParticleSystem>("fire", Off(b));
            smith.fire2 = Add<ParticleSystem>("fire2", Off(b));
            smith.fireLight = Add<Light>("fireLight", Off(b));

            Add<BuildersGuild>(Buildings["buildersguild"].gameObject);

            b = Buildings["rubble"];
            // Rubble is the only prefab that skips the build animation.
            b.doBuildAnimation = false;
            b.BuildTimeAtMax = -1;
            Add<Rubble>(b.gameObject);
        }

        // ---- small pieces ----

        /// <summary>A building of size x size cells whose model stands in its first child "Offset".</summary>
        Building NewBuilding(string id, string name, int wood, int stone, int size, int workers, string desc)
        {
            // Sets the defaults that the group methods may override later: build time 5, yield
            // interval 30, life 5, and 2 builders for every building.
            var b = Prefab<Building>(id);
            b.UniqueName = id;
            b.CategoryName = "";
            b.FriendlyName = name;
            b.Description = desc;
            // Wood is costed as the Tree resource type. Both amounts are added even when zero.
            b.Cost = Amt(FreeResourceType.Tree, wood, Stone, stone);
            b.size = new Vector3(size, 1, size);
            b.WorkersForFullYield = workers;
            b.BuildAllowedWorkers = 2;
            b.BuildTimeAtMax = 5;
            b.YieldInterval = 30;
            b.MaxLife = 5;
            // The sound lists are empty arrays, not null.
            b.placementSounds = new string[0];
            b.SelectionSounds = new string[0];
            // Offset is the first child made here, which Off depends on. Anything later added to
            // the root must come after it.
            Transform off = Obj("Offset", b.transform).transform;
            // This centres Offset on the footprint measured from the root corner: size 3 gives
            // (1.5, 0, 1.5).
            off.localPosition = new Vector3(size / 2f, 0, size / 2f);
            Transform model = Model("model", off, buildingMat).transform;
            // The model is 90% of the footprint wide and 0.6 tall, lifted by half that height.
            model.localScale = new Vector3(size * 0.9f, 0.6f, size * 0.9f);
            model.localPosition = new Vector3(0, 0.3f, 0);
            // There is at least one worker marker, even for buildings with zero workers such as
            // the gate or moat.
            b.personPositions = new Transform[Mathf.Max(1, workers)];
            for (int i = 0; i < b.personPositions.Length; i++)
            {
                b.personPositions[i] = Obj("person" + i, off).transform;
                // Markers run along x at 0.25 spacing, starting 0.2 in from the -x and -z edges.
                // For size 3 with 2 workers they sit at (-1.3, 0, -1.3) and (-1.05, 0, -1.3).
                b.personPositions[i].localPosition = new Vector3(0.25f * i - size / 2f + 0.2f, 0, 0.2f - size / 2f);
            }
            Buildings[id] = b;
            return b;
        }

        static Transform Off(Component b)
        {
            // Returns the Offset child only while NewBuilding's first child stays at index 0.
            return b.transform.GetChild(0);
        }

        static ResourceAmount Amt(FreeResourceType a, int na, FreeResourceType b, int nb)
        {
            // Merges two typed amounts into one value, used for costs and storage limits.
            var r = ResourceAmount.Make(a, na);
            r.Add(ResourceAmount.Make(b, nb));
            return r;
        }

        /// <summary>A small blank cube at a local position.</summary>
        Transform Part(string name, Transform parent, float x, float y, float z, float scale = 0.3f)
        {
            // Parts default to 0.3 on each side and use the shared part material.
            Transform t = Model(name, parent, partMat).transform;
            t.localPosition = new Vector3(x, y, z);
            t.localScale = Vector3.one * scale;
            return t;
        }

        /// <summary>A holder of a mesh the code swaps into the model (road and wall pieces).</summary>
        static Transform MeshRef(string name)
        {
            // These are separate prefab objects, not children of the building. The building's code
            // reads the cube mesh off each holder.
            var go = Prefab(name);
            Add<MeshFilter>(go).sharedMesh = Cube();
            return go.transform;
        }

        Stack GStack(Transform parent, string name, int max, float x, float z)
        {
            // Every graphical stack piles stackItem cubes in 3 by 3 layers, 0.12 apart, up to max.
            var s = Add<Stack>(name, parent);
            s.transform.localPosition = new Vector3(x, 0, z);
            s.resourcePrefab = stackItem;
            s.maxStackCount = max;
            s.xStackSize = 3;
            s.zStackSize = 3;
            s.spacing = 0.12f;
            return s;
        }

        ResourceStack RStack(Transform parent, string name, FreeResourceType type, int max, float x, float z)
        {
            // ResourceStack goes on the same object as the Stack, so GetComponent<Stack> finds the
            // one just made.
            var r = Add<ResourceStack>(GStack(parent, name, max, x, z).gameObject);
            r.GraphicalStack = r.GetComponent<Stack>();
            r.StackType = type;
            return r;
        }

        /// <summary>ResourceStacks on the building with one small stack per type.</summary>
        ResourceStacks Stacks(Building b, params FreeResourceType[] types)
        {
            var rs = Add<ResourceStacks>(b.gameObject);
            rs.Stacks = new StackTypeBinding[types.Length];
            for (int i = 0; i < types.Length; i++)
            {
                // Each stack holds 30 and is named after its type, for example "CharcoalStack".
                // The stacks are spaced along x by 0.3 * i - 0.5: -0.5, -0.2, 0.1 and so on, all
                // at z -0.3.
                rs.Stacks[i] = new StackTypeBinding { Type = types[i], Stack = GStack(Off(b), types[i] + "Stack", 30, 0.3f * i - 0.5f, -0.3f) };
            }
            return rs;
        }

        void Radius(Building b)
        {
            // The radius line uses the shared part material.
            Add<LineRenderer>(b.gameObject).sharedMaterial = partMat;
            Add<RadiusDisplay>(b.gameObject);
        }
    }
}

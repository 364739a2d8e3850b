/*
 * Builds the scene's world at setup. BuildPrefabs makes the shared prefabs and registers two named
 * resources. BuildWorld then adds the world and simulation components one after another and wires
 * each with prefabs, materials, curves and clips from the small static helpers at the bottom.
 * MakeResource, called from BuildPrefabs, fills ResourcePrefabs and autoStackPrefabs, and
 * BuildWorld copies both into FreeResourceManager, so BuildPrefabs has to run first or those
 * arrays come out without the resource entries. BuildSound runs near the end of BuildWorld and
 * also reads the Buildings collection for per-building sound names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets;
using Assets.Code;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityStandardAssets.ImageEffects;

namespace Host
{
    /// <summary>
    /// The world part: the world and simulation singletons, made in the order their Awake, Start and
    /// first Update need, with the prefabs they hold (villager, raiders, dragons, rocks, resources,
    /// fire, effects ...). BuildPrefabs makes the prefabs the other parts use too.
    /// </summary>
    public partial class GameScene
    {
        // Made here, read by the UI part for GameUI.
        public GameObject cellSelectorPrefab;
        public GameObject cellHighlighterPrefab;
        public GameObject footprintPrefab;
        public ResourceText resourceTextPrefab;

        // The square map's side: World's min and max (exclusive) give it exactly.
        const int MapSize = 32;

        /// <summary>
        /// Keyed by resource type and written once per type by MakeResource. If MakeResource ran
        /// twice for the same type, the second pile would replace the first rather than add another
        /// entry.
        /// </summary>
        readonly Dictionary<FreeResourceType, GameObject> autoStackPrefabs = new Dictionary<FreeResourceType, GameObject>();

        void BuildPrefabs()
        {
            // Walks the enum from Wheat up to but not including NumTypes, so NumTypes works as the
            // end marker. Any value ordered below Wheat gets no prefab.
            for (var t = FreeResourceType.Wheat; t < FreeResourceType.NumTypes; t++)
            {
                MakeResource(t);
            }
            projectilePrefab = Prefab<Projectile>("Bolt");
            Model("Model", projectilePrefab.transform);

            cellSelectorPrefab = Prefab("CellSelector");
            var selector = Add<CellSelector>(cellSelectorPrefab);
            Add<AudioSource>(Obj("Speaker", cellSelectorPrefab.transform));
            // One Frame call fills five selector fields: the return value gives the corners, and
            // the out parameters give the four bars. Only the selector also carries a Speaker
            // child with an AudioSource.
            selector.corners = Frame(cellSelectorPrefab.transform, out selector.northCube, out selector.southCube, out selector.westCube, out selector.eastCube);
            cellHighlighterPrefab = Prefab("CellHighlighter");
            var highlighter = Add<CellHighlighter>(cellHighlighterPrefab);
            highlighter.corners = Frame(cellHighlighterPrefab.transform, out highlighter.northCube, out highlighter.southCube, out highlighter.westCube, out highlighter.eastCube);

            // GameUI reads the BoundsChecker on child 0; its collider is the one SelectMode picks by tag.
            footprintPrefab = Prefab("Footprint");
            var bounds = Model("Bounds", footprintPrefab.transform);
            bounds.gameObject.tag = "Bounds";
            Add<BoxCollider>(bounds.gameObject);
            // The checker's mesh is the same Bounds child that carries the tag and the collider,
            // so all three sit on one object.
            Add<BoundsChecker>(bounds.gameObject).mesh = bounds;

            resourceTextPrefab = Prefab<ResourceText>("ResourceText");
            // This text object is not kept in a field. It is handed to EngineHost.RegisterResource
            // under the name "Resource", with a TextMeshPro and a TextContainer on it.
            var text = Prefab("Resource");
            Add<TextMeshPro>(text);
            Add<TextContainer>(text);
            EngineHost.RegisterResource("Resource", text);
            EngineHost.RegisterResource("scaledaxe", ModelPrefab("ScaledAxe"));
        }

        void BuildWorld()
        {
            // TimeManager and KeyboardControl go through AddHidden, which looks up their types by
            // full name in World's assembly instead of naming them in code.
            Add<Settings>("Settings");
            AddHidden(Obj("TimeManager"), "Assets.TimeManager");
            Add<PointingSystem>("PointingSystem");
            AddHidden(Obj("KeyboardControl"), "Assets.Code.KeyboardControl");

            var camObj = Obj("Main Camera");
            camObj.tag = "MainCamera";
            // The Camera, Cam, the image effects and the fog all share one object tagged
            // MainCamera, and mainCamera keeps the Camera.
            mainCamera = Add<Camera>(camObj);
            var cam = Add<Cam>(camObj);
            cam.ssao = Add<SSAOPro>(camObj);
            cam.bloom = Add<Bloom>(camObj);
            cam.colorCorrection = Add<ColorCorrectionCurves>(camObj);
            cam.levels = Add<Colorful.Levels>(camObj);
            Add<GlobalFog>(camObj);
            // Keys reads its arguments as time, value pairs with flat tangents. This curve runs
            // from value 5 at time 1 to value 40 at time 75.
            cam.HoverSpeedToDist = Keys(1, 5, 75, 40);
            // A single key at (0, 0), so the curve gives 0 everywhere.
            cam.DistToPhiOffset = Keys(0, 0);
            var sun = Add<Light>("Sun");
            Add<Sun>(sun.gameObject).light = sun;

            // Player and Weather start before GameState and DragonSpawn use them.
            var player = Add<Player>("Player");
            // Two single-type amounts are joined with the ResourceAmount + operator: 30 wheat and
            // 100 gold.
            player.StartingResources = ResourceAmount.Make(FreeResourceType.Wheat, 30) + ResourceAmount.Make(FreeResourceType.Gold, 100);
            player.thoughtPrefab = Prefab<ThoughtBubble>("Thought");
            player.thoughtPrefab.offset = new Vector3(0, 1, 0);
            // One inactive child per ThoughtImage value, named by the value's ToString, so each
            // child's name matches its enum name.
            foreach (ThoughtBubble.ThoughtImage image in Enum.GetValues(typeof(ThoughtBubble.ThoughtImage)))
            {
                Model(image.ToString(), player.thoughtPrefab.transform).gameObject.SetActive(false);
            }
            // Keys (0, 0), (0.5, 0.1), (1, 0) rise to 0.1 halfway and return to 0. showBounce has
            // the same shape but peaks at 0.2.
            player.walkBounce = Keys(0, 0, 0.5f, 0.1f, 1, 0);
            player.showBounce = Keys(0, 0, 0.5f, 0.2f, 1, 0);
            player.bannerMaterials = new[] { Mat("Banner red"), Mat("Banner blue"), Mat("Banner green") };
            player.villagerThoughts = new[] { "What a fine day.", "I could do with a meal.", "Long live the king!" };
            player.dragonThoughts = new[] { "A dragon! Run!", "Save us from the dragon!" };

            // The water model has no parent. With MapSize 32 it is centred at (16, -0.1, 16), just
            // below height 0.
            var water = Add<Assets.Code.Water>(Model("Water", null).gameObject);
            water.mode = FilterMode.Bilinear;
            water.transform.position = new Vector3(MapSize / 2f, -0.1f, MapSize / 2f);
            var weather = Add<Weather>("Weather");
            weather.Rain = Particles("Rain", weather.transform);
            weather.Snow = Particles("Snow", weather.transform);
            weather.Light = sun;
            weather.thunder = Add<AudioSource>(weather.gameObject);
            weather.SFX_thunder = new[] { Clip("thunder") };
            weather.Water = water.transform;
            weather.skyCam = Add<Camera>("Sky Camera");
            weather.summerSky = new Color(0.6f, 0.8f, 1f);
            weather.winterSky = new Color(0.85f, 0.9f, 0.95f);
            // The fog curve runs from 0 at time 1 to 40 at time 75.
            weather.fogToDistCurve = Keys(1, 0, 75, 40);
            // Summer weather only turns in the middle of a summer longer than 40 s.
            weather.SummerTime = 60;

            var world = Add<World>("World");
            Add<TreeGrowth>(world.gameObject);
            world.gifMakerTimelapse = Add<TimelapseGif>(world.gameObject);
            // All four grid limits are the same 32, so the grid has one fixed size with no range
            // between minimum and maximum.
            world.GridMinWidth = world.GridMinHeight = world.GridMaxWidth = world.GridMaxHeight = MapSize;
            world.personModel = MakeVillager();
            // The rock's mesh sits on a child: World.CombineStone destroys the mesh's parent.
            world.stoneModel = ModelPrefab("Rock");
            // CombineStone sorts rocks by material name: "Light", this marker for iron, else dark.
            world.lightStoneMaterial = Mat("Light stone");
            world.darkStoneMaterial = Mat("Dark stone");
            world.ironDepositMaterial = Mat("Iron 铁");
            world.uniMaterial = Mat("Uni", "Custom/Building");
            world.villagerColors = new[] { Mat("Tunic red"), Mat("Tunic blue"), Mat("Tunic brown") };
            world.villagerSkin = new[] { Mat("Skin light"), Mat("Skin dark") };
            // The table model is made without a parent and kept on the World as a plain
            // GameObject.
            world.Table = Model("Table", null).gameObject;

            var terrain = Add<TerrainGen>("TerrainGen");
            terrain.chunkPrefab = Prefab("Chunk");
            Add<TerrainChunk>(terrain.chunkPrefab);
            Add<MeshFilter>(terrain.chunkPrefab);
            Add<MeshRenderer>(terrain.chunkPrefab).sharedMaterial = Mat("Terrain");
            terrain.chunkSize = 16;
            // The chunk list starts empty.
            terrain.terrainChunks = new List<TerrainChunk>();
            // Two water settings: the first keeps the defaults, and the second sets waterFreq 4,
            // waterThreshold 0.25 and borderGrowth 2.
            terrain.settings = new[] { new TerrainGen.WaterGenSettings(), new TerrainGen.WaterGenSettings { waterFreq = 4, waterThreshold = 0.25f, borderGrowth = 2 } };

            var waves = Add<WavePlacer>("WavePlacer");
            waves.wavePrefabX = Prefab<Wave>("WaveX").transform;
            waves.wavePrefabZ = Prefab<Wave>("WaveZ").transform;
            // Each wave prefab gets its own Model child after the prefab exists, one for the X
            // wave and one for the Z wave.
            Model("Model", waves.wavePrefabX);
            Model("Model", waves.wavePrefabZ);
            var trees = Add<TreeSystem>("TreeSystem");
            trees.treeMesh = Cube();
            trees.material = Mat("Tree");

            // GameState's first Update generates the map, before the Updates after it need one.
            var state = Obj("GameState");
            gameState = Add<GameState>(state);
            // The three mode components share GameState's object instead of having objects of
            // their own.
            gameState.playingMode = Add<PlayingMode>(state);
            gameState.mainMenuMode = Add<MainMenuMode>(state);
            gameState.VRMenuMode = Add<VRMenuMode>(state);
            gameState.world = world;
            // internalPrefabs gets every value of Buildings, in the dictionary's enumeration
            // order.
            gameState.internalPrefabs.AddRange(Buildings.Values);

            Add<JobSystem>("JobSystem");
            Add<Pathfinder>("Pathfinder");
            var resources = Add<FreeResourceManager>("FreeResourceManager");
            // Each dictionary pair becomes one array element, so the array follows the
            // dictionary's enumeration order.
            resources.prefabs = ResourcePrefabs.Select(p => new FreeResourceManager.ResourceToPrefab { type = p.Key, prefab = p.Value }).ToArray();
            resources.autoStackPrefabs = autoStackPrefabs.Select(p => new FreeResourceManager.ResourceToStackPrefab { type = p.Key, prefab = p.Value }).ToArray();
            var fires = Add<FireManager>("FireManager");
            // The fire prefab carries a particle child, an AudioSource with the fireburn clip and
            // its own put-out effect. Fire Container is a separate empty object.
            fires.FirePrefab = Prefab<Fire>("Fire");
            Particles("FireParticles", fires.FirePrefab.transform);
            fires.FirePrefab.burnSound = Add<AudioSource>(fires.FirePrefab.gameObject);
            fires.FirePrefab.burnSound.clip = Clip("fireburn");
            fires.FirePrefab.putOutEffect = Effect("PutOutEffect");
            fires.fireContainer = Obj("Fire Container");

            var raiders = Add<RaiderSystem>("RaiderSystem");
            // The crew count sets the number of slots: the small boat gets Slot0 to Slot5, and the
            // large boat gets Slot0 to Slot9.
            raiders.smallBoatPrefab = Boat("SmallBoat", 6);
            raiders.largeBoatPrefab = Boat("LargeBoat", 10);
            raiders.spawnPrefab = Prefab<RaiderSpawn>("RaiderSpawn");
            // The spawn prefab holds both the raider and the ogre prefab, each made once and
            // shared.
            raiders.spawnPrefab.raiderPrefab = MakeRaider();
            raiders.spawnPrefab.ogrePrefab = MakeOgre();
            var dragons = Add<DragonSpawn>("DragonSpawn");
            // The two dragons differ in prefab name, controller type and ground destruction: a
            // single cell against three by three. Each also gets its own fire breath prefab named
            // after it.
            dragons.dragonLevel1Prefab = MakeDragon("Dragon", DragonController.DragonType.Dragon, Dragon.GroundDestructionType.SingleCell);
            dragons.dragonLevel2Prefab = MakeDragon("BigDragon", DragonController.DragonType.BigDragon, Dragon.GroundDestructionType.ThreeByThree);
            dragons.currentDragons = new List<DragonController>();
            Add<ProjectileSystem>("ProjectileSystem");

            var effects = Add<EffectsMan>("EffectsMan");
            // Every effect here comes from Effect, so each is one non-looping particle system with
            // white color.
            effects.BuildEffect = Effect("BuildEffect");
            effects.WallHitEffect = Effect("WallHitEffect");
            effects.GroundImpactEffect = Effect("GroundImpactEffect");
            effects.LightingStrikeEffect = Effect("LightningStrikeEffect");
            effects.BuildingCollapseExplode = Effect("BuildingCollapseExplode");
            effects.BuildPuff = Effect("BuildPuff");
            Add<ResourceTextStackManager>("ResourceTextStackManager");
            BuildSound();

            // The cloud thread reads GameState.inst from its start on, so GameState starts first.
            // Each cloud gets 24 vertices, so the model is one cube on the root.
            var clouds = Add<CloudSystem>("CloudSystem");
            // With MapSize 32, x and z are -(50 - 32) / 2 = -9, so the cloud system's origin sits
            // at (-9, 0, -9).
            clouds.transform.position = new Vector3(-(50 - MapSize) / 2f, 0, -(50 - MapSize) / 2f);
            Add<MeshRenderer>(clouds.gameObject).sharedMaterial = Mat("Clouds");
            clouds.cloudModel = Prefab("Cloud");
            Add<MeshFilter>(clouds.cloudModel).sharedMesh = Cube();
            Add<MeshRenderer>(clouds.cloudModel).sharedMaterial = Mat("Cloud");
            // Keys give value 0 at time 1 and 20 at time 75.
            clouds.CamFadeRadiusToCamZoomDist = Keys(1, 0, 75, 20);
            // Plain clouds are white with emission 0.3. Rain clouds are grey 0.5 with emission
            // 0.1. The top and bottom layers get the same value in each case.
            clouds.CloudColor = clouds.BottomCloudColor = Color.white;
            clouds.RainCloudColor = clouds.BottomRainCloudColor = new Color(0.5f, 0.5f, 0.5f);
            clouds.CloudEmission = clouds.BottomCloudEmission = new Color(0.3f, 0.3f, 0.3f);
            clouds.RainCloudEmission = clouds.BottomRainCloudEmission = new Color(0.1f, 0.1f, 0.1f);

            var birds = Add<BirdSystem>("BirdSystem");
            birds.BirdPrefab = Prefab("Bird");
            var birdSkin = Add<SkinnedMeshRenderer>(Obj("Model", birds.BirdPrefab.transform));
            birdSkin.sharedMesh = Cube();
            // The Bird component sits on the prefab root but gets the skinned renderer from the
            // Model child below it.
            Add<Bird>(birds.BirdPrefab).meshRenderer = birdSkin;
            birds.Bounds = Obj("BirdBounds").transform;
            // Position (16, 2, 16) and scale (32, 4, 32) centre the bird box on the map, two units
            // up.
            birds.Bounds.position = new Vector3(MapSize / 2f, 2, MapSize / 2f);
            birds.Bounds.localScale = new Vector3(MapSize, 4, MapSize);

            var steam = Obj("Steam");
            // SteamManager and SteamIntegration share one object.
            Add<SteamManager>(steam);
            Add<SteamIntegration>(steam);
        }

        /// <summary>Music layers and mixers, and a sound bank of one silent clip per name the code plays.</summary>
        void BuildSound()
        {
            var music = Add<MusicSystem>("MusicSystem");
            // A local helper, so every music source it makes is a child of the MusicSystem object.
            AudioSource Source(string name, AudioClip clip)
            {
                var source = Add<AudioSource>(name, music.transform);
                source.clip = clip;
                return source;
            }
            // The three layer sources start with no clip.
            music.Layer = new[] { Source("Layer1", null), Source("Layer2", null), Source("Layer3", null) };
            music.mainMenuMusic = Source("MainMenuMusic", Song("menu"));
            music.vikingMusic = Source("VikingMusic", Song("vikings"));
            music.vikingStinger = Source("VikingStinger", Clip("stinger"));
            music.musicMixer = new AudioMixer();
            music.menuMixer = new AudioMixer();
            // Layers base, middle and full. Base mix plays only the first layer, medium mix the
            // first two, and full mix all three, each at volume 1.
            var track = new MusicSystem.LayeredTrack { layer = new[] { Song("base"), Song("middle"), Song("full") } };
            track.baseMixVolumes = new[] { 1f, 0, 0 };
            track.medMixVolumes = new[] { 1f, 1, 0 };
            track.fullMixVolumes = new[] { 1f, 1, 1 };
            music.tracks = new[] { track };

            var sfx = Add<SfxSystem>("SfxSystem");
            // One template AudioSource is shared by every group in the bank.
            var template = Add<AudioSource>("Template", sfx.transform);
            string names = "defaultplacement buildingcollapse EnvRooster woodcollect stonecollect wheatcollect wooddeliver stonedeliver wheatdeliver"
                + " treechop treechopfinal treefall VillagerWaterBucket OgreStrikeStone OgreStrikeWood OgreDeath OgreHitByArrow OgreFootstep"
                + " arrowshoot BallistaFireBolt BallistaPullBack VikingHitByArrow VikingDeath vikingdeath vikingbattlecry"
                + " DragonWingFlap DragonFlameThrower DragonRoar DragonFallHit ui_openbuildmenu ui_pickbuilding ui_changetab ui_buttonclick"
                + " TileSelectStone TileSelectWater TileSelectTree TileSelectGrass AdvisorUIOpen AdvisorUIClose"
                + " AgricultureAdvisorThinking AgricultureAdvisorBad AgricultureAdvisorAcceptance CityAdvisorAcceptance CityAdvisorThinking"
                + " CityAdvisorBad CityAdvisorDispleased CityAdvisorPompous MilitaryAdvisorThinking MilitaryAdvisorAccepance MilitaryAdvisorNo";
            // A building with no placement or selection sounds adds nothing, because a null array
            // is replaced by an empty one before Concat.
            var buildingSounds = Buildings.Values.SelectMany(b => (b.placementSounds ?? new string[0]).Concat(b.SelectionSounds ?? new string[0]));
            // The list is split on single spaces and empty names are dropped. Distinct then
            // removes exact repeats only, so VikingDeath and vikingdeath both keep a group. Each
            // name gets one group holding one clip made by Clip under that name.
            sfx.sfxBank = names.Split(' ').Concat(buildingSounds).Where(n => !string.IsNullOrEmpty(n)).Distinct()
                .Select(n => new SfxGroup { name = n, audioSourceTemplate = template, sfxGroup = new[] { Clip(n) } }).ToArray();
        }

        // ---- the world part's own helpers ----

        /// <summary>Adds a game class the host cannot name (it is internal to the game).</summary>
        static Component AddHidden(GameObject go, string typeName)
        {
            // Passing true makes GetType throw when the name is not found in World's assembly,
            // rather than return null. The result is an untyped Component, so setting its fields
            // needs reflection, as MakeResource does.
            return go.AddComponent(typeof(World).Assembly.GetType(typeName, true));
        }

        static GameObject ModelPrefab(string name)
        {
            var go = Prefab(name);
            // The model goes under the prefab's root as a child named Model.
            Model("Model", go.transform);
            return go;
        }

        static ParticleSystem Particles(string name, Transform parent, bool loop = true)
        {
            // Each system lasts one second. Looping is on unless the caller passes false, as
            // Effect does.
            var ps = Add<ParticleSystem>(name, parent);
            var main = ps.main;
            main.loop = loop;
            main.duration = 1;
            return ps;
        }

        /// <summary>A pooled effect of one particle system that ends after a second.</summary>
        static OneOffEffect Effect(string name)
        {
            var fx = Prefab<OneOffEffect>(name);
            fx.color = Color.white;
            Particles("Particles", fx.transform, false);
            return fx;
        }

        /// <summary>A silent clip long enough for a music layer.</summary>
        static AudioClip Song(string name)
        {
            // 44100 × 120 = 5,292,000 mono samples at 44100 Hz, which is 120 seconds. The clip is
            // not streamed.
            return AudioClip.Create(name, 44100 * 120, 1, 44100, false);
        }

        /// <summary>A curve through the given time, value pairs.</summary>
        static AnimationCurve Keys(params float[] tv)
        {
            // Integer halving of the count drops an unpaired last value: Keys(1, 5, 75) gives the
            // single key (1, 5). Every key has zero in and out tangents.
            return new AnimationCurve(Enumerable.Range(0, tv.Length / 2).Select(i => new Keyframe(tv[2 * i], tv[2 * i + 1], 0, 0)).ToArray());
        }

        /// <summary>The four side bars and four corners of a cell frame; returns the corners.</summary>
        static GameObject[] Frame(Transform root, out GameObject north, out GameObject south, out GameObject west, out GameObject east)
        {
            GameObject Bar(string name)
            {
                var bar = Model(name, root).gameObject;
                // Every bar and corner is scaled to 0.1 on all axes.
                bar.transform.localScale = Vector3.one * 0.1f;
                return bar;
            }
            north = Bar("North");
            south = Bar("South");
            west = Bar("West");
            east = Bar("East");
            // The corners are made after the bars, so under root the children run North, South,
            // West, East, then Corner0 to Corner3.
            return Enumerable.Range(0, 4).Select(i => Bar("Corner" + i)).ToArray();
        }

        /// <summary>The loose resource (one unit), and the ground pile of the type that empties itself away.</summary>
        void MakeResource(FreeResourceType type)
        {
            // One material, named after the type, is shared by the loose resource's model, its
            // material field and the pile's item.
            var mat = Mat(type.ToString());
            var res = Prefab<Assets.FreeResource>(type.ToString());
            Model("Model", res.transform, mat);
            res.type = type;
            res.material = mat;
            // A loose resource starts at one unit of its own type.
            res.initAmount = ResourceAmount.Make(type, 1);
            ResourcePrefabs[type] = res;

            // Stack reads the renderer of its inactive copies, so it sits on the item's root.
            var item = Prefab(type + " item");
            Add<MeshFilter>(item).sharedMesh = Cube();
            Add<MeshRenderer>(item).sharedMaterial = mat;
            // Each item in a pile is a cube scaled to 0.2.
            item.transform.localScale = Vector3.one * 0.2f;
            var pile = Prefab(type + " pile");
            var stack = Add<Stack>(pile);
            stack.resourcePrefab = item;
            // The pile is a 2 by 2 grid, one item high, with 0.3 between items.
            stack.maxStackCount = 1;
            stack.xStackSize = stack.zStackSize = 2;
            stack.spacing = 0.3f;
            var resourceStack = Add<ResourceStack>(pile);
            resourceStack.GraphicalStack = stack;
            resourceStack.StackType = type;
            var manager = AddHidden(pile, "Assets.Code.ResourceStackAutoManager");
            // DeleteOnEmpty is set by reflection because the component's type is only known at run
            // time. If no public field has that name, GetField returns null and SetValue throws.
            manager.GetType().GetField("DeleteOnEmpty").SetValue(manager, true);
            autoStackPrefabs[type] = pile;
        }

        /// <summary>
        /// Child 0 is the bouncing body holding body, head, the tools (hidden), the bucket with its
        /// hose spray and the shoulder mount for carried goods.
        /// </summary>
        static Villager MakeVillager()
        {
            var v = Prefab<Villager>("Villager");
            // All parts below are children of the Model object, not of the villager's root.
            var model = Obj("Model", v.transform).transform;
            v.body = Model("body", model).transform;
            v.head = Model("head", model).transform;
            GameObject Tool(string name)
            {
                var tool = Model(name, model).gameObject;
                tool.SetActive(false);
                return tool;
            }
            v.Axe = Tool("Axe");
            v.Hammer = Tool("Hammer");
            v.Pick = Tool("Pick");
            v.Hoe = Tool("Hoe");
            v.DoctorOutfit = Tool("DoctorOutfit");
            v.FarmerOutfit = Tool("FarmerOutfit");
            v.Item = Tool("Item");
            // The hose hangs under Item, so it is hidden while Item is.
            v.Hose = Obj("Hose", v.Item.transform);
            Particles("Spray", v.Hose.transform);
            v.ShoulderMount = Obj("ShoulderMount", model);
            // Adds 2 of every type from Wheat up to NumTypes to the default carry capacity.
            for (var t = FreeResourceType.Wheat; t < FreeResourceType.NumTypes; t++)
            {
                v.defaultCarryCapacity += ResourceAmount.Make(t, 2);
            }
            return v;
        }

        /// <summary>Child 0 holds the person mount and the parts, each renderer named apart.</summary>
        static Raider MakeRaider()
        {
            var raider = Prefab<Raider>("Raider");
            // The raider's Animator sits on the root, while the ogre's sits on its Model child.
            Add<Animator>(raider.gameObject);
            var model = Obj("Model", raider.transform).transform;
            Obj("PersonMount", model);
            // Named like the villager's parts: a hit looks up every renderer, a carried villager's too.
            Model("body", model);
            Model("head", model);
            raider.sword = Model("Sword", model).gameObject;
            raider.torch = Model("Torch", model).gameObject;
            Particles("Flame", raider.torch.transform);
            // The wake hangs on the root, next to the Model child rather than under it.
            raider.wake = Particles("Wake", raider.transform);
            return raider;
        }

        static SiegeMonster MakeOgre()
        {
            var ogre = Prefab<SiegeMonster>("Ogre");
            // The ogre's animation controller sits on the root, while its Animator is on the Model
            // child.
            Add<ogreanimcontroller>(ogre.gameObject);
            var model = Obj("Model", ogre.transform).transform;
            Add<Animator>(model.gameObject);
            ogre.mesh = Add<SkinnedMeshRenderer>(Obj("Skin", model));
            ogre.mesh.sharedMesh = Cube();
            ogre.mesh.sharedMaterial = Mat("Ogre");
            ogre.handBone = Obj("Hand", model).transform;
            ogre.leftFoot = Obj("LeftFoot", model).transform;
            ogre.rightFoot = Obj("RightFoot", model).transform;
            ogre.wake = Particles("Wake", ogre.transform);
            return ogre;
        }

        /// <summary>A boat with a slot per raider, an ogre slot and its prow spray.</summary>
        static GameObject Boat(string name, int crew)
        {
            var boat = Prefab(name);
            Model("Hull", boat.transform);
            var slots = Obj("CrewPositions", boat.transform).transform;
            for (int i = 0; i < crew; i++)
            {
                Obj("Slot" + i, slots);
            }
            // The ogre slot sits directly under the boat, not among the CrewPositions slots.
            Obj("OgreSlot", boat.transform);
            Particles("prowfx", boat.transform);
            return boat;
        }

        static GameObject MakeDragon(string name, DragonController.DragonType type, Dragon.GroundDestructionType destruction)
        {
            var go = Prefab(name);
            // The falling clip's event starts the fall.
            Add<Animator>(go).clipEvents.Add(new Animator.ClipEvent { trigger = "Falling", function = "Fall" });
            var dragon = Add<Dragon>(go);
            Add<DragonController>(go).dragonType = type;
            Model("Body", go.transform);
            dragon.head = Obj("Head", go.transform);
            // The breath prefab's name is built from the dragon's name, for example
            // DragonFireBreath and BigDragonFireBreath.
            dragon.fireBreathPrefab = Prefab(name + "FireBreath");
            Particles("Flames", dragon.fireBreathPrefab.transform);
            dragon.destructionType = destruction;
            return go;
        }
    }
}

/*
 * Builds the game's whole UI under one canvas, GameUI, and wires each component's fields and
 * button callbacks directly. BuildUI creates the event system and canvas, registers the canvas in
 * Canvases, and fills it in order: the playing screen with its HUD, cell panels and build menu,
 * then the main menu, share, record and tooltip panels. The small helpers at the end create
 * sliding panels, prefabs kept out of the scene, menu screens, confirmations, filters and speed
 * toggles. Whether each panel starts active is set where it is created, and several components
 * rely on that state when they wake. BuildUI reads gameState, mainCamera, several prefabs and
 * Buildings, so these must be built before it runs.
 */
using Assets.Code.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The UI: GameUI as the canvas root, the playing screen (HUD, the panels over the selected cell,
    /// the build menu) and the main menu's screens. Each button's object is named by the words a user
    /// types after `click`.
    /// </summary>
    public partial class GameScene
    {
        /// <summary>
        /// GameHost's click and screen commands search only canvases listed in Canvases, so the
        /// root canvas must be added there.
        /// </summary>
        void BuildUI()
        {
            Add<EventSystem>("EventSystem");

            var root = UI("GameUI", null);
            // The root is sized to the full screen.
            root.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
            var canvas = Add<Canvas>(root);
            canvas.worldCamera = mainCamera;
            Canvases.Add(canvas);
            Add<AudioSource>(root);
            var ui = Add<GameUI>(root);
            ui.Ads = Add<Ads>(root);
            ui.FootprintPrefab = footprintPrefab;
            ui.CellSelectorPrefab = cellSelectorPrefab;
            ui.CellHighlighterPrefab = cellHighlighterPrefab;
            ui.ResourceText = resourceTextPrefab;
            ui.WorldCamera = mainCamera;
            ui.scaleInCurve = Curve();

            // Active while loading, so every panel in it wakes; GameState.Start hides it until play.
            var playing = UI("Playing", root.transform);
            // The playing mode receives the playing screen it shows and hides.
            gameState.playingMode.playingUI = playing;
            BuildHud(playing.transform, ui);
            BuildPanels(playing.transform, ui);
            BuildBuildMenu(playing.transform, ui);
            // The main menu and the share panel hang on the root, beside the playing screen rather
            // than inside it.
            BuildMainMenu(root.transform);
            ui.ShareUI = BuildShare(root.transform);

            // The record panel starts hidden and holds a status label and a record label.
            ui.RecordUI = UI("RecordUI", root.transform, false);
            Label("status", ui.RecordUI.transform);
            Label("record", ui.RecordUI.transform);

            // GameUI finds it by name on its first Update, so it must be active then.
            var tip = Add<Tooltip>(UI("Tooltip", root.transform));
            tip.tipText = Tmp("Tip", tip.transform);
            tip.rt = tip.GetComponent<RectTransform>();
        }

        void BuildHud(Transform p, GameUI ui)
        {
            var hud = UI("HUD", p).transform;
            // Each button's name is the text a user types after click, so "click Menu" opens the
            // menu.
            Btn("Menu", hud, gameState.playingMode.OnClickedMenu);
            Btn("Build", hud, ui.OnBuildClicked);
            foreach (string tab in new[] { "Castle", "Town", "Food", "Industry" })
            {
                // Each foreach iteration captures its own tab, so every tab button passes its own
                // tab name.
                Btn(tab, hud, () => ui.OnShowBuildTabClicked(tab));
            }
            Btn("Share", hud, ui.ShowShare);

            // With ControlVisibility false, the resource panel stays active even when slid out.
            var res = Add<ResourceUI>(Slide("Resources", hud, false));
            res.woodTextUI = Tmp("Wood", res.transform);
            res.stoneTextUI = Tmp("Stone", res.transform);
            res.foodTextUI = Tmp("Food", res.transform);
            res.goldTextUI = Tmp("Gold", res.transform);
            res.charcoalTextUI = Tmp("Charcoal", res.transform);
            res.ironTextUI = Tmp("Iron", res.transform);
            res.toolsTextUI = Tmp("Tools", res.transform);
            ui.resourceUI = res;

            var pop = Add<PopulationUI>(Slide("Population", hud, false));
            pop.workerTextUI = Tmp("Workers", pop.transform);
            pop.freeWorkerTextLabel = Tmp("Idle label", pop.transform, "Idle");
            pop.freeWorkerTextUI = Tmp("Idle", pop.transform);
            pop.totalResidentialTextUI = Tmp("Housing", pop.transform);

            var gold = Add<GoldInfo>(UI("Gold info", hud));
            gold.goldInfo = UI("Gold plan", gold.transform);
            gold.Text = Tmp("Text", gold.goldInfo.transform);
            var trigger = Add<EventTrigger>(gold.gameObject);
            // The gold panel reacts to pointer enter and exit through trigger entries, which
            // GameHost's click fires through Fire.
            On(trigger, EventTriggerType.PointerEnter, gold.OnPointerEnter);
            On(trigger, EventTriggerType.PointerExit, gold.OnPointerExit);
            // Each click of Tax rate calls Player.inst.CycleTaxRate once.
            Btn("Tax rate", gold.transform, () => Player.inst.CycleTaxRate());

            // Each speed toggle tells TimeManager when it is turned on; TimeManager sets them back.
            var speed = Add<SpeedControlUI>(UI("Speed", hud));
            var group = Add<ToggleGroup>(speed.gameObject);
            // Only Speed 1 starts on. The shared ToggleGroup keeps the four toggles to one on at a
            // time.
            speed.pauseButton = SpeedToggle("Pause", speed.transform, group, false, "SetPaused");
            speed.playButton1 = SpeedToggle("Speed 1", speed.transform, group, true, "SetPlay1");
            speed.playButton2 = SpeedToggle("Speed 2", speed.transform, group, false, "SetPlay2");
            speed.playButton3 = SpeedToggle("Speed 3", speed.transform, group, false, "SetPlay3");

            var town = Add<TownNameUI>(UI("Town title", hud));
            town.citySizeLabel = Tmp("Size", town.transform);
            town.cityNameInput = Add<TMP_InputField>(UI("TownName", town.transform));
            town.townName = "Newtown";
            // The thresholds rise from 0 to 100 people, from Hamlet through City.
            town.townSizeThresolds = new[]
            {
                new TownSizeThresolds { name = "Hamlet", peopleRequired = 0 },
                new TownSizeThresolds { name = "Village", peopleRequired = 20 },
                new TownSizeThresolds { name = "Town", peopleRequired = 50 },
                new TownSizeThresolds { name = "City", peopleRequired = 100 },
            };

            // Outside the playing screen: the menus log to it and World.Setup clears its rows there.
            var log = Add<KingdomLog>(Slide("KingdomLog", p.parent, true));
            log.Container = log.gameObject;
            log.VerticalScrollBar = Add<Scrollbar>(UI("Scrollbar", log.transform));
            log.Content = UI("Content", log.transform);
            // The entry prefab is a 400 by 24 child of Content, with an image and a text label.
            log.NewEntryPrefab = UI("Entry", log.Content.transform);
            log.NewEntryPrefab.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 24);
            Add<Image>(log.NewEntryPrefab);
            Label("Text", log.NewEntryPrefab.transform);

            var onScreen = Add<OnScreenLog>(Slide("OnScreenLog", hud, false));
            onScreen.bg = Add<Image>(onScreen.gameObject);
            onScreen.text = Tmp("Text", onScreen.transform);

            // Hidden by its slide until shown; the banner slides on its own, outside the panel.
            var streamer = Slide("Streamer", p, true);
            Add<TwitchIRC>(streamer);
            var s = Add<StreamerUI>(streamer);
            var st = streamer.transform;
            s.dragonVoteUI = Label("Dragon votes", st);
            s.raiderVoteUI = Label("Raider votes", st);
            s.floodVoteUI = Label("Flood votes", st);
            s.cropsVoteUI = Label("Crops votes", st);
            s.axeVoteUI = Label("Axe votes", st);
            s.safeVoteUI = Label("Safe votes", st);
            s.woodVoteUI = Label("Wood votes", st);
            s.stoneVoteUI = Label("Stone votes", st);
            s.goldVoteUI = Label("Gold votes", st);
            s.check = Add<Image>(UI("Check", st));
            // TwitchUsername runs when the field's edit ends, which GameHost's type command
            // triggers through EndEdit.
            Add<InputField>(UI("TwitchUser", st)).onEndEdit.AddListener(s.TwitchUsername);
            Btn("Reset votes", st, s.ResetVotes);
            // The banner is a sibling of the streamer panel under the playing screen, so it can
            // show while that panel is hidden.
            s.banner = Slide("Banner", p, true);
            s.bannerTitle = Label("Title", s.banner.transform);
            s.bannerDescription = Label("Description", s.banner.transform);
            // The HUD's Streamer button toggles the panel.
            Btn("Streamer", hud, s.ToggleVisible);

            // The button is made with no listener, because the DangerViewer it calls does not
            // exist until the next line.
            var danger = Btn("Danger", p, null);
            var viewer = Add<DangerViewer>(danger.gameObject);
            viewer.moveCurve = Curve();
            viewer.endPos = new Vector3(0, -100, 0);
            danger.onClick.AddListener(viewer.OnViewClicked);
        }

        void BuildPanels(Transform p, GameUI ui)
        {
            // The scaling panels wake while loading, for their RectTransform; GameUI.Start and their
            // own Update hide them.
            var worker = Add<WorkerUI>(UI("WorkerUI", p));
            // DoorControl shares the object with WorkerUI, which then holds both the worker and
            // door controls.
            var door = Add<DoorControl>(worker.gameObject);
            worker.workerUI = UI("Workers", worker.transform);
            Tmp("PersonDesc", worker.workerUI.transform);
            Tmp("Count", worker.workerUI.transform);
            Tmp("Desc", worker.workerUI.transform);
            Btn("垃圾", worker.workerUI.transform, null);
            // Its own listener comes first, so WorkerUI reads the state after the flip.
            var doorButton = Btn("Door", worker.transform, door.ToggleOpen);
            // WorkerUI and DoorControl share one door object.
            worker.doorUI = door.openCloseUI = doorButton.gameObject;
            door.anim = Add<Animator>(doorButton.gameObject);
            // The door's state label starts as "Closed".
            door.OpenClosedText = Tmp("State", doorButton.transform, "Closed");
            // The custom button has no listener here; its title, info text and icon are exposed to
            // WorkerUI.
            var custom = Btn("Custom", worker.transform, null);
            worker.customButton = custom.gameObject;
            worker.customButtonTitle = Tmp("Title", custom.transform);
            worker.customButtonText = Tmp("Info", custom.transform);
            worker.customButtonImage = Add<Image>(UI("Icon", custom.transform));
            ui.workerUI = worker;

            var construct = Add<ConstructUI>(UI("ConstructUI", p));
            var ct = construct.transform;
            construct.buildingTitle = Tmp("Building", ct);
            construct.progressBar = Add<Slider>(UI("Progress", ct)).gameObject;
            construct.infoTextUI = Tmp("Builders", ct);
            construct.remainingTitle = Tmp("Remaining", ct);
            construct.stoneRemainingGroup = UI("Stone left", ct);
            // The stone count sits 40 left of centre and the wood count 40 right.
            construct.stoneRemainingGroup.transform.localPosition = new Vector3(-40, 0, 0);
            construct.stoneRemaining = Tmp("Stone", construct.stoneRemainingGroup.transform);
            construct.woodRemainingGroup = UI("Wood left", ct);
            construct.woodRemainingGroup.transform.localPosition = new Vector3(40, 0, 0);
            construct.woodRemaining = Tmp("Wood", construct.woodRemainingGroup.transform);
            // Demolish is created with no listener; only its object is handed to ConstructUI.
            construct.trashUI = Btn("Demolish", ct, null).gameObject;
            ui.constructUI = construct;

            var tile = Add<TileInfoUI>(UI("TileInfoUI", p));
            tile.infoTextUI = Tmp("Info", tile.transform);
            tile.tile = Add<Image>(UI("Tile", tile.transform));
            tile.VeryFertileColor = new Color(0.2f, 0.8f, 0.2f);
            tile.FertileColor = new Color(0.5f, 0.7f, 0.3f);
            tile.BarrenColor = new Color(0.6f, 0.5f, 0.3f);
            // Its label must be child 1.
            tile.ChopButton = UI("Chop", tile.transform);
            Add<Image>(tile.ChopButton);
            Add<Button>(tile.ChopButton).onClick.AddListener(tile.ClickedChop);
            // The icon is made before the label, which puts the label at index 1.
            Add<Image>(UI("Icon", tile.ChopButton.transform));
            Tmp("Label", tile.ChopButton.transform);
            ui.tileInfoUI = tile;

            // The output panel and its error box both start hidden.
            var output = Add<OutputUI>(UI("OutputUI", p, false));
            output.title = Tmp("Title", output.transform);
            output.num = Tmp("Num", output.transform);
            output.unit = Tmp("Unit", output.transform);
            output.explanation = Tmp("Explanation", output.transform);
            output.warning = Tmp("Warning", output.transform);
            output.errorUI = UI("Error", output.transform, false).GetComponent<RectTransform>();
            output.errorText = Tmp("Text", output.errorUI);
            ui.outputUI = output;

            var person = Add<PersonUI>(UI("PersonUI", p));
            person.villagerName = Tmp("Name", person.transform);
            person.thought = Tmp("Thought", person.transform);
            for (int i = 0; i < 3; i++)
            {
                // This writes indices 0 to 2 of skillName and skillValue, so both arrays must hold
                // at least three entries.
                person.skillName[i] = Tmp("Skill " + (i + 1), person.transform);
                person.skillValue[i] = Tmp("Level " + (i + 1), person.transform);
            }
            // Drawn by hand into the portrait, so it is no camera of the scene's own.
            person.villagerCam = Add<Camera>("VillagerCam");
            // The camera is disabled.
            person.villagerCam.enabled = false;
            var portrait = UI("Portrait", person.transform);
            Add<RawImage>(portrait);
            // GlueCameraToUI on the portrait gets the villager camera as its cam.
            person.uiTV = Add<GlueCameraToUI>(portrait);
            person.uiTV.cam = person.villagerCam;
            person.villagerThoughtIcon = Add<RawImage>(UI("ThoughtIcon", person.transform));
            // These set the framing offset, distance and height the portrait view uses.
            person.villagerFramingOffset = new Vector3(0, 0.2f, 0);
            person.villagerFramingDistance = 1;
            person.villagerFramingHeight = 0.5f;
            ui.personUI = person;

            // The keep panel starts hidden.
            var keep = Add<KeepUI>(UI("KeepUI", p, false));
            keep.upgradeDesc = Label("Upgrade desc", keep.transform);
            keep.upgradeCost = Label("Upgrade cost", keep.transform);
            Btn("Upgrade", keep.transform, keep.ClickedUpgrade);
            ui.keepUI = keep;

            var filter = Add<ResourceFilterUI>(UI("FilterUI", p, false));
            filter.WoodToggleButton = Filter("Wood", filter.transform);
            filter.StoneToggleButton = Filter("Stone", filter.transform);
            filter.CharcoalToggleButton = Filter("Charcoal", filter.transform);
            filter.IronToggleButton = Filter("Iron", filter.transform);
            filter.ToolsToggleButton = Filter("Tools", filter.transform);
            ui.resourceFilterUI = filter;

            var info = Add<BuildInfoUI>(UI("BuildInfo", p));
            // The rule and description holders start hidden inside the always-active BuildInfo.
            info.buildRuleParent = UI("Rule", info.transform, false).transform;
            info.ruleTextUI = Tmp("Text", info.buildRuleParent);
            info.buildDescParent = UI("Description", info.transform, false).transform;
            Tmp("Text", info.buildDescParent);

            var floating = Add<BuildInfoFloating>(UI("BuildInfoFloating", p));
            Add<CanvasRenderer>(floating.gameObject);
            // The floating window starts hidden.
            floating.window = UI("Window", floating.transform, false);
            floating.description = Tmp("Description", floating.window.transform);
            floating.cost = Tmp("Cost", floating.window.transform);
            floating.wood = Label("Wood", floating.window.transform);
            floating.stone = Label("Stone", floating.window.transform);
            floating.gold = Label("Gold", floating.window.transform);

            // Both hide themselves in Awake, so they must be active while loading.
            var advisors = Add<AdvisorUI>(UI("Advisors", p));
            advisors.message = UI("Message", advisors.transform, false);
            advisors.messageTxt = Tmp("Text", advisors.message.transform);
            // Three advisors, so both arrays have three slots, indexed like names.
            advisors.messagePreview = new GameObject[3];
            advisors.dialogArrows = new GameObject[3];
            string[] names = { "Food advisor", "City advisor", "Military advisor" };
            for (int i = 0; i < 3; i++)
            {
                // A for loop shares one i across iterations. Without this copy, every advisor
                // button would call OnAdvisorClicked(3).
                int idx = i;
                var b = Btn(names[i], advisors.transform, () => advisors.OnAdvisorClicked(idx));
                advisors.messagePreview[i] = UI("New message", b.transform, false);
                advisors.dialogArrows[i] = UI("Arrow", b.transform, false);
            }

            var issue = Btn("Issue", p, null);
            var issueButton = Add<BuildingIssueButton>(issue.gameObject);
            issueButton.bounceCurve = Curve(0, 10);
            // The listener is added only after BuildingIssueButton exists.
            issue.onClick.AddListener(issueButton.OnClick);
        }

        /// <summary>The menu hides itself once slid out and shows again when opened.</summary>
        void BuildBuildMenu(Transform p, GameUI ui)
        {
            // BuildUI uses the SlideAnim that Slide just added as its anim.
            var build = Add<BuildUI>(Slide("BuildMenu", p, true));
            build.anim = build.GetComponent<SlideAnim>();
            Btn("Hide", build.transform, ui.OnHideBuildClicked);

            // The tab prefab is 1200 by 300. Its TabButton is 150 by 30 with an image, an event
            // trigger and a title, over a 1200 by 260 ButtonPanel.
            var tab = UIPrefab("Tab", new Vector2(1200, 300)).AddComponent<BuildTab>();
            var tabButton = UI("TabButton", tab.transform);
            tabButton.GetComponent<RectTransform>().sizeDelta = new Vector2(150, 30);
            Add<Image>(tabButton);
            Add<EventTrigger>(tabButton);
            Label("Title", tabButton.transform);
            tab.TabButton = tabButton.transform;
            var panel = UI("ButtonPanel", tab.transform);
            panel.GetComponent<RectTransform>().sizeDelta = new Vector2(1200, 260);
            tab.ButtonPanel = panel.transform;
            build.tabPrefab = tab;

            // Child 1 must be the model display, which the button turns each frame.
            var button = UIPrefab("BuildButton", new Vector2(100, 120)).AddComponent<BuildingCostUpdater>();
            Add<Image>(button.gameObject);
            Add<Button>(button.gameObject);
            Add<EventTrigger>(button.gameObject);
            // The title is created first, so modelDisplay becomes child 1.
            button.titleText = Tmp("title", button.transform);
            UI("modelDisplay", button.transform);
            button.costText = Tmp("cost", button.transform);
            button.highlight = Add<Light>(UI("highlight", button.transform));
            tab.buttonPrefab = button;

            // Each menu slot is filled by id. A missing id logs an error and leaves the slot null
            // instead of stopping the build.
            build.keepPrefab = BuildingFor("keep");
            build.gatePrefab = BuildingFor("gate");
            build.castleBlock = BuildingFor("castleblock");
            build.archeryTower = BuildingFor("archer");
            build.ballistaTower = BuildingFor("ballista");
            build.throneRoom = BuildingFor("throneroom");
            build.chamberOfWarRoom = BuildingFor("chamberofwar");
            build.greatHall = BuildingFor("greathall");
            build.moatPrefab = BuildingFor("moat");
            build.roadPrefab = BuildingFor("road");
            build.bridgePrefab = BuildingFor("bridge");
            build.housePrefab = BuildingFor("smallhouse");
            build.wellPrefab = BuildingFor("well");
            build.largeHousePrefab = BuildingFor("largehouse");
            build.manorPrefab = BuildingFor("manorhouse");
            build.churchPrefab = BuildingFor("church");
            build.townSquarePrefab = BuildingFor("townsquare");
            build.tavernPrefab = BuildingFor("tavern");
            build.herbalistPrefab = BuildingFor("herbalist");
            build.pierPrefab = BuildingFor("pier");
            build.farmPrefab = BuildingFor("farm");
            build.orchardPrefab = BuildingFor("orchard");
            build.smallGranaryPrefab = BuildingFor("smallgranary");
            build.granaryPrefab = BuildingFor("granary");
            build.windmillPrefab = BuildingFor("windmill");
            build.bakerPrefab = BuildingFor("baker");
            build.marketPrefab = BuildingFor("market");
            build.quarryPrefab = BuildingFor("quarry");
            build.foresterPrefab = BuildingFor("forester");
            build.smallStockpilePrefab = BuildingFor("smallstockpile");
            build.stockpilePrefab = BuildingFor("stockpile");
            build.charcoalMakerPrefab = BuildingFor("charcoalmaker");
            build.ironMinePrefab = BuildingFor("ironmine");
            build.blacksmithPrefab = BuildingFor("blacksmith");
            build.masonPrefab = BuildingFor("mason");
            build.buildersGuildPrefab = BuildingFor("buildersguild");
        }

        Building BuildingFor(string uniqueName)
        {
            Building b;
            // It logs an error and returns null when the id is missing, unlike Buildings[id],
            // which throws.
            if (!Buildings.TryGetValue(uniqueName, out b))
            {
                Debug.LogError("No building prefab " + uniqueName);
            }
            return b;
        }

        void BuildMainMenu(Transform root)
        {
            var mode = gameState.mainMenuMode;
            mode.mainMenuUI = UI("MainMenu", root);
            var m = mode.mainMenuUI.transform;
            // Every menu screen starts hidden, with one button per tuple in the given order.
            mode.topLevelUI = MenuScreen("TopLevel", m, ("New", mode.OnClickedNew), ("Load", mode.OnClickedLoad),
                ("Settings", mode.OnClickedShowSettings), ("Quit", mode.OnClickedQuit));
            mode.chooseDifficultyUI = MenuScreen("ChooseDifficulty", m, ("Peaceful", mode.OnClickedPeacefulMode),
                ("Easy", mode.OnClickedEasyMode), ("Hard", mode.OnClickedHardMode), ("Back", mode.OnClickedBackToTopLevel));
            mode.newMapUI = MenuScreen("NewMap", m, ("Start map", mode.OnClickedStartMap), ("Regenerate", mode.OnClickedRegenMap),
                ("Back", mode.OnClickedBackToDifficultySelect));
            mode.nameBannerUI = MenuScreen("NameAndBanner", m, ("Accept", mode.OnClickedAcceptNameBanner),
                ("Back", mode.OnClickedBackToMapSelect));
            mode.pauseMenuUI = MenuScreen("PauseMenu", m, ("Return to game", mode.OnClickedReturnToGame), ("Save", mode.OnClickedSave),
                ("Load", mode.OnClickedLoad), ("Settings", mode.OnClickedShowSettings),
                ("Return to main menu", mode.OnClickedReturnToMainMenu), ("Quit", mode.OnClickedQuit));

            // The settings panel starts hidden, with two volume sliders and seven toggles.
            var settings = Add<SettingsMenuUI>(UI("SettingsMenu", m, false));
            var s = settings.transform;
            settings.MusicVolume = Add<Slider>(UI("Music volume", s));
            settings.SfxVolume = Add<Slider>(UI("Sfx volume", s));
            settings.InvertZoom = Tgl("Invert zoom", s);
            settings.ShowClouds = Tgl("Clouds", s);
            settings.ShowSSAO = Tgl("SSAO", s);
            settings.ShowPostEffects = Tgl("Post effects", s);
            settings.Shadows = Tgl("Shadows", s);
            settings.Birds = Tgl("Birds", s);
            settings.Waves = Tgl("Waves", s);
            Btn("Save settings", s, settings.SaveChanges);
            Btn("Revert", s, settings.RevertChanges);
            mode.settingsUI = settings.gameObject;

            // Its close button wires itself to OnClickedClose.
            var saveLoad = Add<SaveLoadUI>(UI("SaveLoad", m, false));
            var sl = saveLoad.transform;
            saveLoad.LoadSaveUI = saveLoad.gameObject;
            saveLoad.LoadSaveTitle = Tmp("Title", sl);
            var scroll = UI("Saves", sl);
            saveLoad.LoadSaveScrollRect = Add<ScrollRect>(scroll);
            saveLoad.LoadSaveContent = UI("Content", scroll.transform);
            // The close button is made without a listener.
            saveLoad.closeButton = Btn("Close", sl, null);
            // All three confirmations start hidden. Only the load and save ones are also handed
            // over as plain objects.
            saveLoad.loadConfirmation = Confirm("Confirm load", sl, "Load this game?");
            saveLoad.saveConfirmation = Confirm("Confirm save", sl, "Save over this game?");
            saveLoad.deleteConfirmation = Confirm("Confirm delete", sl, "Delete this save?");
            saveLoad.ConfirmLoadUI = saveLoad.loadConfirmation.gameObject;
            saveLoad.ConfirmSaveUI = saveLoad.saveConfirmation.gameObject;

            // Load rows listen on the root's Button, save rows on clickable: one Button serves both.
            var option = UIPrefab("Slot", new Vector2(600, 80)).AddComponent<SaveLoadOption>();
            var o = option.transform;
            option.clickable = Add<Button>(option.gameObject);
            option.title = Tmp("Title", o);
            option.date = Tmp("Date", o);
            option.time = Tmp("Time", o);
            option.population = Tmp("Population", o);
            option.year = Tmp("Year", o);
            option.resources = Tmp("Resources", o);
            option.coverImage = Add<RawImage>(UI("Cover", o));
            option.deleteButton = Btn("Delete", o, null);
            // The delete button is hidden in the slot prefab.
            option.deleteButton.gameObject.SetActive(false);
            saveLoad.saveLoadOptionPrefab = option;
            mode.saveLoadUI = saveLoad;
        }

        GameObject BuildShare(Transform root)
        {
            // The share panel starts hidden and is returned to BuildUI for GameUI.
            var share = Add<AnimatedTimeline>(UI("Share", root, false));
            var t = share.transform;
            share.image = Add<RawImage>(UI("Preview", t));
            share.titleField = Add<InputField>(UI("ShareTitle", t));
            share.descriptionField = Add<InputField>(UI("ShareDescription", t));
            share.submitButton = Btn("Upload", t, share.StartExport);
            // This reads the legacy Text on the Upload button's first child. GetComponent gives
            // null if that child carries none.
            share.buttonText = share.submitButton.transform.GetChild(0).GetComponent<Text>();
            share.linkText = Label("Link", t);
            // The link label gets its own Button, which makes it clickable and routes the click to
            // clickStatus.
            Add<Button>(share.linkText.gameObject).onClick.AddListener(share.clickStatus);
            Btn("Close", t, share.Close);
            return share.gameObject;
        }

        // ---- small UI pieces ----

        static TextMeshProUGUI Tmp(string name, Transform parent, string text = "")
        {
            // Labels start empty unless a text is given.
            var t = UI(name, parent).AddComponent<TextMeshProUGUI>();
            t.text = text;
            return t;
        }

        /// <summary>A panel with a SlideAnim; one that controls visibility hides once slid out.</summary>
        static GameObject Slide(string name, Transform parent, bool controlVisibility)
        {
            var go = UI(name, parent);
            // Every sliding panel takes 0.3 to slide.
            var anim = Add<SlideAnim>(go);
            anim.Duration = 0.3f;
            anim.ControlVisibility = controlVisibility;
            return go;
        }

        /// <summary>A root with a RectTransform, kept out of the scene until instantiated.</summary>
        static GameObject UIPrefab(string name, Vector2 size)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.GetComponent<RectTransform>().sizeDelta = size;
            // MakePrefab keeps the object out of the scene until it is instantiated.
            EngineHost.MakePrefab(go);
            return go;
        }

        static GameObject MenuScreen(string name, Transform parent, params (string name, UnityAction onClick)[] buttons)
        {
            // The screen starts hidden, and each button runs its tuple's action.
            var go = UI(name, parent, false);
            foreach (var b in buttons)
            {
                Btn(b.name, go.transform, b.onClick);
            }
            return go;
        }

        static Confirmation Confirm(string name, Transform parent, string question)
        {
            var c = Add<Confirmation>(UI(name, parent, false));
            Label("Question", c.transform, question);
            // Yes and No are made without listeners.
            c.yesButton = Btn("Yes", c.transform, null);
            c.noButton = Btn("No", c.transform, null);
            return c;
        }

        static ResourceToggleButton Filter(string name, Transform parent)
        {
            var b = Btn(name, parent, null);
            var r = Add<ResourceToggleButton>(b.gameObject);
            r.button = b;
            // Each filter gets a fresh OnToggle event. Its "Yes" image starts shown and its "No"
            // image hidden.
            r.OnToggle = new UnityEvent();
            r.yesImage = Add<Image>(UI("Yes", b.transform));
            r.noImage = Add<Image>(UI("No", b.transform, false));
            return r;
        }

        /// <summary>A speed toggle with its icon; turning it on sends the TimeManager method.</summary>
        static Toggle SpeedToggle(string name, Transform parent, ToggleGroup group, bool on, string method)
        {
            var t = Tgl(name, parent, on);
            Add<Image>(UI("Icon", t.transform));
            t.group = group;
            t.onValueChanged.AddListener(v =>
            {
                // Only turning a toggle on sends a message. The toggle the group turns off sends
                // nothing.
                if (v)
                {
                    // There must be an active object named TimeManager when a toggle turns on.
                    // RequireReceiver makes Unity log an error if none of its components has the
                    // method.
                    GameObject.Find("TimeManager").SendMessage(method, SendMessageOptions.RequireReceiver);
                }
            });
            var helper = Add<KCToggleButtonHelper>(t.gameObject);
            // The helper darkens a pressed toggle to mid grey and shifts it 2 down.
            helper.downColor = new Color(0.5f, 0.5f, 0.5f);
            helper.downOffset = new Vector3(0, -2, 0);
            return t;
        }

        static void On(EventTrigger trigger, EventTriggerType type, UnityAction action)
        {
            var entry = new EventTrigger.Entry { eventID = type };
            // The event data is dropped and only the parameterless action runs. Entries are
            // appended, so they fire in the order they were added.
            entry.callback.AddListener(data => action());
            trigger.triggers.Add(entry);
        }
    }
}

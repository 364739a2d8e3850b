/*
 * Runs debug hotkeys that spawn resources, villagers, effects and monsters, change weather, start
 * fires and regenerate the world, and captures frames for a manual GIF time-lapse. Most spawn
 * hotkeys cast the mouse ray onto the ground plane y = 0 and act at the hit point. A timer gates
 * LateUpdate, which grabs a camera shot, turns it into a raw RGB buffer and hands it to
 * gifMakerManual. Update reports that object's progress in statusText and closes the GIF once it
 * has no work left. Outside the editor the component deactivates its own object, so its Update and
 * LateUpdate stop in builds.
 */
using UnityEngine;
using Assets.Code;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DebugUI : MonoBehaviour {

	public GameObject ogre;
	public static DebugUI inst;
	public Text statusText;
    public Text recordText;
	private Timer manualGifTimer;
    Timer showAd = new Timer(240);

    public TimelapseGif gifMakerManual;
    public InputField timeLapseMilliseconds;

	bool firstRecord = true;
	bool gifRecording = false;

	public int gifDelay = 100;

	public GameObject uiNode;

	int width = 400;
	int height = 300;

	void Awake() {
		inst = this;
	}

	// Use this for initialization
	void Start() {
		manualGifTimer = new Timer(0.25f);
		manualGifTimer.Enabled = false;
		// The timer must exist before ResetGifProgress runs, because that method sets its Enabled
		// flag.
		ResetGifProgress();

		// Both text fields are replaced by children named status and record under the record UI,
		// overriding anything set in the inspector.
		statusText = GameUI.inst.RecordUI.transform.Find("status").GetComponent<Text>();
		recordText = GameUI.inst.RecordUI.transform.Find("record").GetComponent<Text>();

        if (!Application.isEditor) {
	        gameObject.SetActive(false);
        }
	}

	public void WeatherTest(int number) {
		// Numbers outside 0 to 3 leave the weather unchanged.
		switch (number) {
		case 0:
			Weather.CurrentWeather = Weather.WeatherType.Snow;
			break;
		case 1:
			Weather.CurrentWeather = Weather.WeatherType.NormalRain;
			break;
		case 2:
			Weather.CurrentWeather = Weather.WeatherType.HeavyRain;
			break;
		case 3:
			Weather.CurrentWeather = Weather.WeatherType.None;
			break;
		}
	}

	// Update is called once per frame
	void Update () {
		// Every hotkey below is skipped while alphanumeric hotkeys are disabled.
		if (!GameState.inst.AlphaNumericHotkeysEnabled)
			return;


		if (Input.GetKeyDown(KeyCode.Backslash))
			{
				uiNode.gameObject.SetActive(!uiNode.gameObject.activeSelf);
			}

		if (Input.GetKeyDown(KeyCode.Alpha7)) {
			Ray pointRay = Camera.main.ScreenPointToRay(Input.mousePosition);
			// The plane passes through the origin and faces up, so the hit point is where the
			// mouse ray meets ground level y = 0.
			Plane p = new Plane(new Vector3(0, 1, 0), new Vector3(0, 0, 0));
			float dist;
			p.Raycast(pointRay, out dist);
			Vector3 hit = pointRay.GetPoint(dist);
			var eff = EffectsMan.inst.BuildingCollapseExplode.CreateAndPlay(hit);
		}

        if (Input.GetKeyDown(KeyCode.Alpha8)) {
            Ray pointRay = Camera.main.ScreenPointToRay(Input.mousePosition);
            Plane p = new Plane(new Vector3(0, 1, 0), new Vector3(0, 0, 0));

            float dist;
            p.Raycast(pointRay, out dist);
            Vector3 hit = pointRay.GetPoint(dist);


            var leaf = FreeResourceManager.inst.GetAutoStackFor(FreeResourceType.Tree, 12);
            leaf.transform.position = hit;
        }

		if (Input.GetKeyDown(KeyCode.Alpha0)) {
			Ray pointRay = Camera.main.ScreenPointToRay(Input.mousePosition);
			Plane p = new Plane(new Vector3(0, 1, 0), new Vector3(0, 0, 0));

			float dist;
			p.Raycast(pointRay, out dist);
			int number = 10000;
			Vector3 hit = pointRay.GetPoint(dist);

			// The tree stack is offset 0.25 along x so it does not sit on the stone stack; gold is
			// added straight to the player's stored resources instead.
			FreeResourceManager.inst.GetAutoStackFor(FreeResourceType.Tree, number).transform.position = hit + new Vector3(0.25f, 0, 0);
			FreeResourceManager.inst.GetAutoStackFor(FreeResourceType.Stone, number).transform.position = hit;

			Player.inst.Resources.Add(ResourceAmount.Make(FreeResourceType.Gold, number));
		}

		if (Input.GetKeyDown(KeyCode.Minus)) {
			Ray pointRay = Camera.main.ScreenPointToRay(Input.mousePosition);
			Plane p = new Plane(new Vector3(0, 1, 0), new Vector3(0, 0, 0));

			float dist;
			p.Raycast(pointRay, out dist);
			Vector3 hit = pointRay.GetPoint(dist);

			// The villager is created at the origin, registered as both a worker and homeless, and
			// then moved to the clicked point.
			var v = World.inst.personModel.Create(Vector3.zero);
			Player.inst.Workers.Add(v);
			Player.inst.Homeless.Add(v);
			v.TeleportTo(hit);
		}

		if (Input.GetKeyDown(KeyCode.Alpha9)) {
			Ray pointRay = Camera.main.ScreenPointToRay(Input.mousePosition);
			Plane p = new Plane(new Vector3(0, 1, 0), new Vector3(0, 0, 0));
			float dist;
			p.Raycast(pointRay, out dist);
			Vector3 hit = pointRay.GetPoint(dist);

			Vector3 spawnLarge = hit;

			FreeResourceManager.inst.GetAutoStackFor(FreeResourceType.Stone, 27).transform.position = spawnLarge;

			Player.inst.Resources.Add(ResourceAmount.Make(FreeResourceType.Stone, 27));
		}

		if (Input.GetKeyDown(KeyCode.O)) {
		    // Uses PointingSystem's ray rather than Camera.main, so a replaced pointer also steers
		    // this spawn.
		    var ray = PointingSystem.inst.GetRay();
			Plane p = new Plane(new Vector3(0, 1, 0), new Vector3(0, 0, 0));
			float dist;
			p.Raycast(ray, out dist);
			Vector3 hit = ray.GetPoint(dist);

			var go = Instantiate(ogre);
			go.transform.position = hit;
			go.GetComponent<SiegeMonster>().Wake();
		}

		if (Input.GetKeyDown(KeyCode.M)) {
			foreach (var v in Player.inst.GetVillagers()) {
				v.MoveTo(GameUI.inst.GetCellSelected().Center);
			}
		}

		if (Input.GetKeyDown(KeyCode.F)) {
			FireManager.inst.StartFireAt(GameUI.inst.GetCellSelected());
		}

		if (Input.GetKeyDown(KeyCode.N)) {
			World.inst.Generate();
		}

		if (Input.GetKeyDown(KeyCode.J)) {
			Building b = GameUI.inst.GetCellSelected().BottomStructure;
			if (b != null) {
				b.TakeDamage(1, Vector3.zero);
			}
		}

		if (Input.GetKeyDown(KeyCode.G))
			DragonSpawn.inst.DragonVisit(1);

		// Ctrl+D triggers the same dragon visit as G.
		if (Input.GetKeyDown(KeyCode.D) && Input.GetKey(KeyCode.LeftControl))
			DragonSpawn.inst.DragonVisit(1);

		if(gifMakerManual.AddingFrames)
		{
			statusText.text = "Please wait...\nFrames remaining: " + gifMakerManual.FramesRemaining;
		}
		
		// This runs on every frame the condition holds, so CloseGif and the Ready text repeat
		// while idle.
		if (!gifRecording && gifMakerManual.FramesRemaining == 0 && !gifMakerManual.AddingFrames)
		{
		    gifMakerManual.CloseGif();
		    statusText.text = "Ready";
		}
	}

	public void ResetGifProgress () {
		// An active recording is closed first; the flags and timer are reset either way.
		if (gifRecording) {
			gifMakerManual.CloseGif();
		}
		gifRecording = false;
		manualGifTimer.Enabled = false;
		firstRecord = true;
	}

	public void UpdateGifDelay(){
		// An empty field falls back to 100; non-numeric text makes int.Parse throw a
		// FormatException and leaves gifDelay unchanged.
		if(timeLapseMilliseconds.text == "")
		{
			gifDelay = 100;
		}
		else
		{
			gifDelay = int.Parse(timeLapseMilliseconds.text);
		}
	}


	void LateUpdate () {
		if (manualGifTimer.Update(Time.deltaTime)) {

			int width = this.width;
			int height = this.height;
			Texture2D image = World.inst.CaptureCameraShot(width, height);

			ImageData data = new ImageData();
			data.width = image.width;
			data.height = image.height;
			// The buffer holds three bytes per pixel, so a 400 x 300 shot gives 360,000 bytes.
			data.pixelData = new byte[data.width * data.height * 3];

			int dataIt = 0;
			// Texture rows start at the bottom in Unity, so reading from height - 1 downward
			// writes the top row first; channels in the range 0 to 1 are scaled and truncated, so
			// 0.5 becomes 127.
			for (int i = data.height-1; i >= 0; i--) {
				for (int j = 0; j < data.width; j++) {
					Color pixel = image.GetPixel(j, i);
					data.pixelData[dataIt] = (byte)(pixel.r * 255);
					dataIt++;
					data.pixelData[dataIt] = (byte)(pixel.g * 255);
					dataIt++;
					data.pixelData[dataIt] = (byte)(pixel.b * 255);
					dataIt++;
				}
			}

			
			gifMakerManual.AddFrame(data);
		}

		
	}
}

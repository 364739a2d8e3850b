/*
 * Drives an advisor panel with three advisors, each holding one pending message, sound and read
 * flag. Other code queues messages through SetAdvisorMessage, and Show opens the panel with a
 * preview on each unread advisor. Clicking an advisor marks it read, shows its text, plays its
 * sound and moves the dialog arrow to it. While active, the panel follows the keep on screen and
 * hides itself once that point leaves the UI rect.
 */
using UnityEngine;
using TMPro;

public class AdvisorUI : MonoBehaviour {
	public static AdvisorUI inst;
	
	public GameObject message;
	public TextMeshProUGUI messageTxt;
	public GameObject[] messagePreview;
	public GameObject[] dialogArrows;
	/// <summary>
	/// Starting as read means no preview appears until a message is queued.
	/// </summary>
	bool[] read = { true, true, true };
	string[] messages = new string[3];
	string[] sounds = new string[3];
	int activeAdvisor = -1;

	void Awake () {
		inst = this;
		gameObject.SetActive(false);

		for (int i = 0; i < messages.Length; i++) {
			messages[i] = "日安，陛下。";
		}
	}
	
	public static void SetAdvisorMessage (int idx, string message, string sound) {
		// Updates for the advisor whose message is open are dropped, so the shown text stays
		// unchanged.
		if (idx == inst.activeAdvisor) {
			return;
		}
		inst.messages[idx] = message;
		inst.read[idx] = false;
		inst.sounds[idx] = sound;
	}
	
	public static void Show () {
		inst.activeAdvisor = -1;

		// sfx
		if (!inst.gameObject.activeSelf) {
			// The open sound plays only when the panel was hidden, not on repeated Show calls.
			SfxSystem.inst.PlayFromBank("AdvisorUIOpen", Camera.main.transform.position);
		}

		inst.gameObject.SetActive(true);
		inst.message.SetActive(false);
		for (int i = 0; i < inst.dialogArrows.Length; i++) {
			inst.dialogArrows[i].SetActive(false);
			// messagePreview uses the same index, so it needs at least as many entries as
			// dialogArrows.
			inst.messagePreview[i].SetActive(!inst.read[i]);
		}
		// okay there really should be a way to easily show/hide interfaces
		GameUI.inst.workerUI.SetVisible(false);
	}
	
	public static void Hide () {
		inst.activeAdvisor = -1;
		inst.message.SetActive(false);
		// sfx
		if (inst.gameObject.activeSelf) {
			SfxSystem.inst.PlayFromBank("AdvisorUIClose", Camera.main.transform.position);
		}

		inst.gameObject.SetActive(false);
		
		for (int i = 0; i < inst.dialogArrows.Length; i++) {
			inst.dialogArrows[i].SetActive(false);
			inst.messagePreview[i].SetActive(false);
		}
	}
	
	public void OnAdvisorClicked (int idx) {
		// A repeat click on the open advisor returns early, so its sound does not replay.
		if (activeAdvisor == idx) {
			return;
		}

		for (int i = 0; i < 3; i++) {
			dialogArrows[i].SetActive(false);
		}
		
		read[idx] = true;
		activeAdvisor = idx;
		message.SetActive(true);
		messageTxt.text = messages[idx];
		SfxSystem.inst.PlayFromBank(sounds[idx], Camera.main.transform.position);
		inst.messagePreview[idx].SetActive(false);
		dialogArrows[idx].SetActive(true);

	}
	
	void Update () {
		// move this whenever the keep gets moved
		Building keep = null;
		if (Player.inst.keep) {
			keep = Player.inst.keep.GetComponent<Building>();
		}
		if (keep) {
			Vector3 pos = keep.transform.position + (keep.size.xz()/2.0f) + new Vector3(0.0f, 1.0f, 0.0f);
			Vector2 screenPos = Mathff.WorldPosToScreen(pos, GameUI.inst.rectT);
			
			GetComponent<RectTransform>().anchoredPosition = screenPos;
			// After Hide deactivates the object, Update stops running, so this hides once per exit
			// from the screen.
			if (!GameUI.inst.rectT.rect.Contains (screenPos)) {
				Hide();
			}
		}
	}
}

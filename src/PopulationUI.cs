/*
 * Each frame, shows worker and housing counts from Player.inst, and slides the panel in or out as
 * a building named keep appears or disappears. FlashIdleWorkers turns the idle-worker text red,
 * and Update fades it back to white after a 0.4 second hold.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PopulationUI : MonoBehaviour {
    private SlideAnim animator;

    private bool Visible = false;

    public static PopulationUI inst;

    public TextMeshProUGUI workerTextUI;
    public TextMeshProUGUI freeWorkerTextUI;
    public TextMeshProUGUI freeWorkerTextLabel;
    public TextMeshProUGUI totalResidentialTextUI;

	// Use this for initialization
	void Start () {
        animator = GetComponent<SlideAnim>();
        inst = this;
    }

    private float freeWorkerTextColorRestoreDelay = 0.0f;
	
	// Update is called once per frame
	void Update () {
        bool keepExists = Player.inst.DoesAnyBuildingHaveUniqueName("keep");
        // Acting only on a change starts the slide once per transition rather than restarting it
        // every frame.
        if (keepExists != Visible) {
            Visible = keepExists;
            animator.Play(Visible ? SlideAnim.PlayMode.Forward : SlideAnim.PlayMode.Reverse);
        }

        totalResidentialTextUI.SetText("{0}", (float)Player.inst.TotalResidentialSlots());

        workerTextUI.SetText("{0}", (float)Player.inst.TotalWorkers());
        freeWorkerTextUI.SetText("{0}", (float)Player.inst.AvailableWorkers());

        // Unscaled time keeps the fade running while the game is paused.
        var delta = Time.unscaledDeltaTime;
        freeWorkerTextColorRestoreDelay -= delta;
        if (freeWorkerTextColorRestoreDelay < 0.0f) {
            // At 60 fps the factor is about 0.17, so each frame closes roughly a sixth of the
            // remaining gap.
            freeWorkerTextUI.color = Color.Lerp(freeWorkerTextUI.color, Color.white, delta * 10f);
            freeWorkerTextLabel.color = Color.Lerp(freeWorkerTextLabel.color, Color.white, delta * 10f);
        }
    }

    internal void FlashIdleWorkers() {
        freeWorkerTextUI.color = Color.red;
        freeWorkerTextLabel.color = Color.red;
        freeWorkerTextColorRestoreDelay = 0.4f;
    }
}

/*
 * Shows one timed message at a time in a sliding on-screen panel. TryLog works through the static
 * instance set in Start and does nothing before that; it filters repeats and competing messages,
 * appends an entry and flashes the background red. Update counts every entry's timer down, shows
 * the newest entry while its timer is positive, and slides the panel in or out.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OnScreenLog : MonoBehaviour {
    public TextMeshProUGUI text;
    public Image bg;
    private SlideAnim animator;
    private bool anyMessageVisible;

    class LogEntry {
        public string text;
        public string id;
        public float Timer = 5f;
        public int priority = 0;

        public LogEntry(string i, string t, float time, int p) {
            id = i;
            text = t;
            Timer = time;
            priority = p;
        }
    }

    List<LogEntry> log = new List<LogEntry>(20);
    private bool visible = true;
    public static OnScreenLog inst;

    public static void TryLog(string id, string text, float interval = 30, float time = 15f, int priority = 0) {
        if (inst != null) {
            for (int i = 0; i < inst.log.Count; i++) {
                // An entry with the same id blocks a repeat until its timer falls to -interval.
                // With the defaults of 15 seconds and interval 30, a repeat is refused for 45
                // seconds after the first message was added.
                if (inst.log[i].id == id && inst.log[i].Timer > -interval) {
                    Debug.Log("Log " + id + " failed due to interval not expired");
                    return; // Don't add this message if its been shown too recently
                }
            }

            if (inst.log.Count > 0) {
                LogEntry lastEntry = inst.log[inst.log.Count - 1];
                // While the newest entry is still showing, it rejects any new message whose
                // priority number is larger than its own.
                if (lastEntry.priority < priority && lastEntry.Timer > 0) {
                    Debug.Log("Log " + id + " failed due to something else having higher priority");
                    // prevent a message from showing if there is a higher priority message active
                    return;
                }
            }

            Debug.Log("Log " + id + " added.");
            inst.log.Add(new LogEntry(id, text, time, priority));
            inst.FlashRed();
        }
    }

    private void Start() {
        inst = this;
        animator = GetComponent<SlideAnim>();
    }

    // Update is called once per frame
    void Update() {
        text.text = "";
        // The slide uses the flag computed in the previous frame, so the panel reacts one frame
        // late.
        if (anyMessageVisible != visible) {
            visible = anyMessageVisible;
            animator.Play(visible ? SlideAnim.PlayMode.Forward : SlideAnim.PlayMode.Reverse);
        } 
        

        if (log.Count <= 0) {
            return;
        }

        float dt = Time.unscaledDeltaTime;
        for (int i = 0; i < log.Count; i++) {
            log[i].Timer -= dt;
        }

        anyMessageVisible = false;
        if (log.Count > 0) {
            if (log[log.Count - 1].Timer > 0) {
                anyMessageVisible = true;
                text.text = log[log.Count - 1].text;
            }
        }

        // After the half-second red flash, the background eases back to translucent black; this
        // step runs only while the log holds entries.
        flashRedTimer -= Time.unscaledDeltaTime;
        if (flashRedTimer < 0) {
            bg.color = Color.Lerp(bg.color, new Color(0,0,0,0.5176471f), Time.unscaledDeltaTime * 5f);
        }
    }

    float flashRedTimer = 0;

    public void FlashRed() {
        flashRedTimer = 0.5f;
        bg.color = new Color(1, 0, 0, 0.5176471f);
    }
}

/*
 * Keeps a scrolling kingdom message log. Start builds ten fixed rows and registers the singleton.
 * TryLog appends messages and refuses repeats of an id within an interval. Update ages the
 * entries, hides the panel when the log is empty and fades the newest row's highlight. The static
 * methods all go through inst, so they need Start to have run; TryLog returns quietly before then.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class KingdomLog : MonoBehaviour
{
    SlideAnim animator;

    public enum LogStatus
    {
        Neutral,
        Warning
    }

    class LogEntry
    {
        public string text;
        public string id;
        public Color color;
        /// <summary>
        /// Timer starts at 0 and only decreases, so its negative value is the entry's age in
        /// unscaled seconds.
        /// </summary>
        public float Timer = 0;

        public LogEntry(string i, string t, Color c)
        {
            id = i; text = t; color = c;
        }
    }

    public static KingdomLog inst;

    public GameObject Container;
    public Scrollbar VerticalScrollBar;
    public GameObject NewEntryPrefab;
    public GameObject Content;
    /// <summary>
    /// Only ten rows ever exist; text shifts through them, while the log list keeps every accepted
    /// entry until Reset.
    /// </summary>
    GameObject[] Entries = new GameObject[10];
    List<LogEntry> log = new List<LogEntry>(20);
    float currY = 0;

    public Color BaseColor = new Color(0, 0, 0, 200);
    public Color NeutralColor = new Color(0, 0, 0, 200);
    public Color WarningColor = new Color(0, 0, 0, 200);

    // Use this for initialization
    void Start()
    {
        animator = GetComponent<SlideAnim>();

        Vector2 newEntrySize = NewEntryPrefab.GetComponent<RectTransform>().rect.size;

        // Rows are stacked downward starting half a row below the top; with a 30-unit prefab they
        // sit at -15, -45 ... -285, and currY ends at -315.
        currY = -newEntrySize.y * 0.5f;
        for (int i = 0; i < Entries.Length; i++)
        {
            GameObject g = GameObject.Instantiate(NewEntryPrefab);
            g.GetComponentInChildren<Text>().text = "";
            g.transform.SetParent(Content.transform, false);
            g.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, currY);
            currY -= newEntrySize.y;

            Entries[i] = g;
        }

        Vector2 s = Content.GetComponent<RectTransform>().sizeDelta;
        // Content height becomes exactly ten rows: 315 - 15 = 300 for 30-unit rows.
        s.y = (Mathf.Abs(currY) - newEntrySize.y * 0.5f);
        Content.GetComponent<RectTransform>().sizeDelta = s;

        VerticalScrollBar.value = 0;

        // The prefab is hidden only after all the clones exist, so the clones stay active.
        NewEntryPrefab.SetActive(false);

        inst = this;
    }

    void Update()
    {
        float dt = Time.unscaledDeltaTime;

        for (int i = 0; i < log.Count; i++)
        {
            log[i].Timer -= dt;
        }

        if (log.Count <= 0)
        {
            // This runs every frame while the log is empty and requests the reverse slide each
            // time.
            SetVisible(false);
        }

        if (log.Count > 0)
        {
            int i = Entries.Length - 1;
            Image im = Entries[i].GetComponent<Image>();
            Color c = im.color;
            // Once the newest entry is over ten seconds old, the bottom row's color drifts toward
            // BaseColor.
            if (log[log.Count - 1].Timer < -10)
            {
                c = Color.Lerp(c, BaseColor, Time.unscaledDeltaTime * 2);
            }
            im.color = c;
        }
    }

    public void Reset()
    {
        // An empty log returns early and leaves the rows and visibility untouched.
        if (log.Count == 0)
            return;

        foreach (GameObject g in inst.Entries)
        {
            g.GetComponentInChildren<Text>().text = "";
            g.GetComponent<Image>().color = BaseColor;
        }

        log.Clear();

        SetVisibleInstant(false);
    }

    public static void TryLog(string id, string message, LogStatus status, float interval = 20)
    {
        if (!inst)
            return;

        for (int i = 0; i < inst.log.Count; i++)
        {
            // An id is refused while any earlier entry with that id is younger than interval
            // seconds. With the default 20, an entry 15 s old has Timer -15 > -20 and blocks; one
            // 25 s old does not.
            if (inst.log[i].id == id && inst.log[i].Timer > -interval)
            {
                Debug.Log("KingdomLog " + id + " failed due to interval not expired");
                return;
            }
        }

        Color col = inst.NeutralColor;
        if (status == LogStatus.Warning)
        {
            col = inst.WarningColor;
        }

        inst.log.Add(new LogEntry(id, message, col));

        if (inst.log.Count > 0)
        {
            SetVisible(true);
        }

        inst.VerticalScrollBar.value = 1;
        inst.VerticalScrollBar.value = 0;

        // Each row takes the text of the row after it, so the text at index 0 drops off and the
        // last row receives the new message; only the last row's color is set here.
        for (int i = 0; i < inst.Entries.Length - 1; i++)
        {
            inst.Entries[i].GetComponentInChildren<Text>().text = inst.Entries[i + 1].GetComponentInChildren<Text>().text;
        }
        inst.Entries[inst.Entries.Length - 1].GetComponentInChildren<Text>().text = (message);
        inst.Entries[inst.Entries.Length - 1].GetComponent<Image>().color = col ;
    }

    public static void SetVisible(bool v)
    {
        inst.animator.Play(v ? SlideAnim.PlayMode.Forward : SlideAnim.PlayMode.Reverse);
    }

    public static void SetVisibleInstant(bool v)
    {
        inst.animator.SetInstant(v ? SlideAnim.PlayMode.Forward : SlideAnim.PlayMode.Reverse);
    }
}

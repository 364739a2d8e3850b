/*
 * Base for pop-up windows. Showing or hiding resets a timer and collapses the scale to zero, then
 * each frame the window grows back along GameUI's shared scale-in curve. Subclasses plug in
 * through StartInternal and UpdateInternal.
 */
using UnityEngine;

public class UIWindowBase : MonoBehaviour {

    protected RectTransform rectT;
    protected float time = 0;

    void Awake()
    {
        rectT = GetComponent<RectTransform>();
    }

    void Start()
    {
        StartInternal();    
    }

    public void SetVisible(bool v)
    {
        if (v)
        {
            gameObject.SetActive(true);

        }
        else
        {
            gameObject.SetActive(false);

        }

        time = 0;

        if (!rectT)
        {
            rectT = GetComponent<RectTransform>();
        }


        rectT.localScale = Vector3.zero;
    }

    public virtual void StartInternal()
    {

    }

    public virtual void UpdateInternal(float dt)
    {


    }

    void Update()
    {
        float dt = Time.unscaledDeltaTime;
        UpdateInternal(dt);

        // Unscaled time runs six times faster here, so the timer reaches 1 after about a sixth of
        // a second, even while game time is paused.
        time += Time.unscaledDeltaTime * 6;
        if (time > 1)
        {
            time = 1;
        }

        float amt = GameUI.inst.scaleInCurve.Evaluate(time);

        rectT.localScale = new Vector3(amt, amt, amt);
    }
}

/*
 * Danger indicator that scales in when shown and then slides from its starting anchored position
 * to endPos, using unscaled time so the animation runs regardless of the time scale. Clicking it
 * makes the camera track the raider system.
 */
using Assets.Code;
using UnityEngine;

public class DangerViewer : MonoBehaviour
{
    private RectTransform rectT;
    public static DangerViewer inst;
    // Start is called before the first frame update
    void Start()
    {
        inst = this;
        rectT = GetComponent<RectTransform>();
        startPos = rectT.anchoredPosition;
    }

    public AnimationCurve moveCurve;

    public Vector3 endPos;
    private Vector3 startPos;

    public float scaleInDuration = 0.5f;

    /// <summary>
    /// Works as a request counter rather than a flag: each true adds one, each false subtracts one,
    /// and the panel grows while the count is above zero.
    /// </summary>
    private int visible = 0;
    private float time = 0;
    private float moveTime = 0;
    public void SetVisible(bool v) {
        // The animation resets only when the count crosses between 0 and 1, so true, true, false
        // leaves the count at 1 with no reset.
        if((visible == 0 && v) || (visible == 1 && !v)) {
            time = 0;
            moveTime = 0;
        }

        visible += v ? 1 : -1;
    }
    void Update()
    {
        if (visible > 0)
        {
            time += Time.unscaledDeltaTime / scaleInDuration;
        }

        time = Mathf.Clamp01(time);
        float val = GameUI.inst.scaleInCurve.Evaluate(time);
        rectT.localScale = new Vector3(val, val, val);

        // The slide begins once the scale passes 0.9, and moveTime clamped to 1 makes it last one
        // second of unscaled time.
        if (val > 0.9f)
        {
            moveTime += Time.unscaledDeltaTime;
            moveTime = Mathf.Clamp01(moveTime);
            rectT.anchoredPosition = Vector3.Lerp(startPos, endPos, moveCurve.Evaluate(moveTime));
        }
    }

    public void OnViewClicked()
    {
        Cam.inst.Track(RaiderSystem.inst);
    }
}

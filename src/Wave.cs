using UnityEngine;

/// <summary>
/// Animates one wave strip: once per period it rolls travel units in towards the shore (its local
/// x axis) while its crest rises and sinks again. The time runs on from SetTime.
/// </summary>
public class Wave : MonoBehaviour
{
    public float period = 6.4f;
    public float travel = 0.5f;

    float time;
    Vector3 basePos;
    float baseHeight;

    public void SetTime(float t)
    {
        time = t;
    }

    public float GetTime()
    {
        return time;
    }

    // The placer moves and stretches the strip in the frame it is made, so its rest pose is taken
    // here.
    void Start()
    {
        basePos = transform.position;
        baseHeight = transform.localScale.y;
    }

    void Update()
    {
        time += Time.deltaTime;
        float phase = time % period / period;
        transform.position = basePos + transform.right * (phase * travel);
        var scale = transform.localScale;
        scale.y = baseHeight * Mathf.Sin(phase * Mathf.PI);
        transform.localScale = scale;
    }
}

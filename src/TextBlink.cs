/*
 * Makes the child Text pulse forever: starting transparent, it fades in, holds for highHold, fades
 * out, holds invisible for lowHold and repeats, on unscaled time so it keeps running when
 * Time.timeScale is 0.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TextBlink : MonoBehaviour
{
    Text text;
    public float fadeSpeed = 2f;
    public float highHold = 2f;
    public float lowHold = 1f;
    float holdTimer = 0;
    bool fadeOut = false;
    // Use this for initialization
    void Start()
    {
        text = GetComponentInChildren<Text>();
        Color c = text.color;
        c.a = 0;
        text.color = c;
    }

    // Update is called once per frame
    void Update()
    {
        Color a = text.color;
        
        if (fadeOut)
        {
            // fadeSpeed is seconds per full fade, so 2 changes alpha by 0.5 per second; hold time
            // counts only once the clamp reaches the end.
            a.a -= (1 / fadeSpeed * Time.unscaledDeltaTime);
            a.a = Mathf.Clamp(a.a, 0, 1);
            if(a.a <= 0)
            {
                holdTimer += Time.unscaledDeltaTime;
            }
            if(holdTimer > lowHold)
            {
                fadeOut = false;
                holdTimer = 0;
            }
        }
        else
        {
            a.a += (1/fadeSpeed * Time.unscaledDeltaTime);
            a.a = Mathf.Clamp(a.a, 0, 1);
            if (a.a >= 1)
            {
                holdTimer += Time.unscaledDeltaTime;
            }
            if (holdTimer > highHold)
            {
                fadeOut = true;
                holdTimer = 0;
            }
        }
        text.color = a;
    }
}

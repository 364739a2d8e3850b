/*
 * Makes a UI toggle look pressed: on press every child shifts by downOffset and takes downColor,
 * and the toggle's Image shows downSprite; release reverses this, using the up values Start
 * records.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class KCToggleButtonHelper : MonoBehaviour {
    public Vector3 downOffset;
    public Sprite downSprite;
    public Color downColor;
    private Sprite upSprite;
    private Color upColor;

    /// <summary>
    /// Starts false, so a toggle that is initially off needs no change in Start.
    /// </summary>
    bool lastButtonState = false;

    private void Start()
    {
        //init
        UnityEngine.UI.Toggle toggle = GetComponent<UnityEngine.UI.Toggle>();
        toggle.onValueChanged.AddListener(ToggleChanged);
        upSprite = GetComponent<Image>().sprite;
        // Only the first child's color is recorded, and all children get it back on release.
        upColor = transform.GetChild(0).GetComponentInChildren<Image>().color;
        ToggleChanged(toggle.isOn);
    }

    void ToggleChanged(bool down)
    {
        // Repeated events with the same value are ignored, so offsets never stack.
        if (down != lastButtonState)
        {
            lastButtonState = down;
            foreach (Transform childButton in transform)
            {
                // With downOffset (0,-4,0), press moves each child down 4 and release moves it
                // back.
                childButton.position += (down ? downOffset : -downOffset);
                if (down)
                    childButton.GetComponentInChildren<Image>().color = downColor;
                else
                    childButton.GetComponentInChildren<Image>().color = upColor;
            }

            //button color and sprite
            if (down)
                GetComponent<Image>().sprite = downSprite;
            else
                GetComponent<Image>().sprite = upSprite;
        }
    }
}

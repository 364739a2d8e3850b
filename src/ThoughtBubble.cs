using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An icon that floats over anchorObj at offset. Showing and hiding scale it in and out; the
/// child named after the current image is the one shown. A Satisfied icon hides itself after a
/// while, since the villager keeps setting it while the bubble is up.
/// </summary>
public class ThoughtBubble : MonoBehaviour
{
    public enum ThoughtImage
    {
        None,
        Plague,
        Food,
        FoodCritical,
        House,
        Satisfied
    }

    const float ShowTime = 0.25f;
    const float SatisfiedTime = 3f;
    static List<ThoughtBubble> live = new List<ThoughtBubble>();

    public Transform anchorObj;
    public Vector3 offset = Vector3.zero;
    public float scaleMod = 1f;

    ThoughtImage image = ThoughtImage.None;
    bool visible = false;
    float shown = 0f;
    float imageTime = 0f;

    void OnEnable()
    {
        live.Add(this);
    }

    void OnDisable()
    {
        live.Remove(this);
    }

    public void SetVisible(bool visible, bool instant = false)
    {
        if (visible && !gameObject.activeSelf)
        {
            imageTime = 0f;
            gameObject.SetActive(true);
        }
        this.visible = visible;
        if (instant)
        {
            shown = visible ? 1f : 0f;
            Place();
            if (!visible)
            {
                gameObject.SetActive(false);
            }
        }
    }

    public void SetImage(ThoughtImage newImage)
    {
        if (newImage == image)
        {
            return;
        }
        image = newImage;
        imageTime = 0f;
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(child.name == image.ToString());
        }
    }

    public ThoughtImage GetImage()
    {
        return image;
    }

    void Place()
    {
        if (anchorObj)
        {
            transform.position = anchorObj.position + offset;
        }
        transform.localScale = Vector3.one * (scaleMod * shown);
    }

    /// <summary>
    /// Steps every active bubble; goes backwards because a bubble that finishes hiding leaves
    /// the list.
    /// </summary>
    public static void TickThoughts(float dt)
    {
        for (int i = live.Count - 1; i >= 0; i--)
        {
            if (i < live.Count)
            {
                live[i].Tick(dt);
            }
        }
    }

    void Tick(float dt)
    {
        imageTime += dt;
        if (image == ThoughtImage.Satisfied && imageTime > SatisfiedTime)
        {
            visible = false;
        }
        shown = Mathf.MoveTowards(shown, visible ? 1f : 0f, dt / ShowTime);
        Place();
        if (!visible && shown <= 0f)
        {
            gameObject.SetActive(false);
        }
    }
}

/*
 * Pooled floating text. Awake instantiates the "Resource" text prefab as a child; Create takes an
 * instance from the pool and gives it new text at full opacity; each Tick turns the text to face
 * along the camera.
 */
using UnityEngine;
using TMPro;

public class ResourceText : PooledObject
{
    GameObject text;

    Transform container;

	// Use this for initialization
	public void Awake()
	{
        text = Instantiate(Resources.Load("Resource")) as GameObject;
        text.transform.SetParent(transform);
        text.transform.localPosition = Vector3.zero;
    }

    public override void Init()
    {
        base.Init();
    }

    public ResourceText Create(string txt)
    {
        // Create is called on one instance but returns another, pooled instance; its alpha is
        // reset to 1 because a reused instance may have been faded through SetAlpha.
        ResourceText newText = Alloc(Vector3.zero) as ResourceText;

                newText.text.GetComponent<TextMeshPro>().text = txt;
                        newText.text.GetComponent<TextContainer>().hasChanged = true;

        LookAtCamera(newText.text.transform, Camera.main);
        newText.SetAlpha(1);

        return newText;
    }

    public void SetAlpha(float a)
    {
        Color col = text.GetComponent<TextMeshPro>().color;
        col.a = a;
        text.GetComponent<TextMeshPro>().color = col;
    }

    public void SetText(string str)
    {
        text.GetComponent<TextMeshPro>().text = str;
    }

    public override void Tick(float dt)
    {
        base.Tick(dt);
        LookAtCamera(text.transform, Camera.main);
    }

    public void LookAtCamera(Transform trans, Camera cam)
    {
        // The look target is the text's position plus the camera's forward vector, so the text
        // points the same way as the camera rather than at the camera's position, and stays
        // parallel to the screen.
        trans.LookAt(trans.position - cam.transform.rotation * -Vector3.forward, 
            cam.transform.rotation * Vector3.up); // Vector3.up tells which way is up in relation to the camera, so this will simply make the text upright on recieving camera
    }
}

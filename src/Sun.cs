using UnityEngine;

public class Sun : MonoBehaviour
{
    public Light light;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Checked every frame so changing the shadows setting takes effect immediately.
        light.shadows = (Assets.Settings.inst.Shadows) ? LightShadows.Hard : LightShadows.None;
    }
}

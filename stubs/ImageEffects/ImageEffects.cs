// Stands in for Unity's Standard Assets image effects (UnityStandardAssets.ImageEffects): camera
// effects that keep their settings and draw nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class GlobalFog : MonoBehaviour
    {
    }

    public class Bloom : MonoBehaviour
    {
        public float bloomIntensity = 0.5f;
    }

    public class ColorCorrectionCurves : MonoBehaviour
    {
    }
}

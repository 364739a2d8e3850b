// Stands in for the Unity engine: Canvas and CanvasRenderer (namespace UnityEngine); they keep their values and draw nothing.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public float planeDistance = 100;
        public Camera worldCamera;
    }

    public class CanvasRenderer : Component
    {
        float alpha = 1;

        public void SetAlpha(float alpha)
        {
            this.alpha = alpha;
        }
    }
}

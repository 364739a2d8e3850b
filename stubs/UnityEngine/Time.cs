// Stands in for the Unity engine: Time, advanced by the host's frame loop.
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float time { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float timeScale { get; set; } = 1f;

        public static float timeSinceLevelLoad => time - EngineHost.loadTime;

        // Unscaled time runs on when timeScale is 0.
        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }
}

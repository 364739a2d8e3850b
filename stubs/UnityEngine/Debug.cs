// Stands in for the Unity engine: Debug, logging to standard error; drawing does nothing.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static bool developerConsoleVisible { get; set; }

        public static void Log(object message) => Console.Error.WriteLine(message);

        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);

        /// <summary>
        /// Internal here, so game code cannot call it, unlike Unity, where Debug.LogException is
        /// public.
        /// </summary>
        internal static void LogException(Exception e) => Console.Error.WriteLine("Exception: " + e);

        public static void Assert(bool condition, string message = null)
        {
            if (!condition)
            {
                LogError("Assertion failed" + (message == null ? "" : ": " + message));
            }
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f)
        {
        }
    }
}

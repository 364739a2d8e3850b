// Stands in for the Unity engine: Application (data folder set by the host, Quit, OpenURL).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static bool isEditor => false;

        public static string persistentDataPath { get; internal set; } = Path.Combine(Path.GetTempPath(), "persistent");

        public static void Quit() => EngineHost.RaiseQuit();

        public static void OpenURL(string url) => Console.WriteLine(url);
    }
}

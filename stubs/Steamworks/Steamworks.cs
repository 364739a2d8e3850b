// Stands in for Steamworks.NET (namespace Steamworks) and its SteamManager script: the Steam
// client is not running here, so Steam never initializes.
using System;

public class SteamManager : UnityEngine.MonoBehaviour
{
    public static bool Initialized => false;
}

namespace Steamworks
{
    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            throw new InvalidOperationException("Steamworks is not initialized.");
        }
    }
}

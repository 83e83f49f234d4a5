using Steamworks;
using UnityEngine;

namespace SelsaRio.Schlicht.Steam
{
    /// <summary>
    /// Starts the Steam API when it wakes and runs Steam's callbacks every frame; Initialized tells
    /// the platform services whether Steam is there.
    /// </summary>
    public class SteamManager : MonoBehaviour
    {
        public static bool Initialized { get; private set; }

        private void Awake()
        {
            if (!Initialized)
                Initialized = SteamAPI.Init();
        }

        private void Update()
        {
            if (Initialized)
                SteamAPI.RunCallbacks();
        }

        private void OnDestroy()
        {
            if (Initialized)
            {
                SteamAPI.Shutdown();
                Initialized = false;
            }
        }
    }
}

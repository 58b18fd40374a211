/*
 * Harmony postfix on GameNetworkManager.Start that registers the terminal network prefab once
 * Start has run.
 */
using HarmonyLib;

namespace LethalCasinoExtended.Patches
{
    [HarmonyPatch(typeof(GameNetworkManager))]
    internal class GameNetworkManagerPatch
    {
        [HarmonyPatch("Start")]
        [HarmonyPostfix]
        public static void StartPatch()
        {
            TerminalManager.RegisterNetworkPrefab();
        }
    }
}

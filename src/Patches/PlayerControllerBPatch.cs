/*
 * Harmony postfix on player death that tells the terminal UI manager, but only when the player who
 * died is the local one.
 */
using HarmonyLib;
using GameNetcodeStuff;

namespace LethalCasinoExtended.Patches
{
    [HarmonyPatch(typeof(PlayerControllerB))]
    internal class PlayerControllerBPatch
    {
        [HarmonyPatch("KillPlayer")]
        [HarmonyPostfix]
        public static void KillPlayerPostfix(PlayerControllerB __instance)
        {
            // If the network manager instance is null, the comparison is against null, so the
            // postfix also returns here.
            if (__instance != GameNetworkManager.Instance?.localPlayerController)
                return;

            TerminalUIManager.Instance?.OnLocalPlayerDied();
        }
    }
}
